/*
 * Exercises the client's shop and free-gem flows end to end against the test server: store
 * purchases and their verification, buying and wearing avatars, rewarded videos and their limit,
 * social-page and referral prizes, and catalog loading. Each test signs in through ServerTest,
 * then acts through client APIs or through UI components that menuScene() and ui<T>() build in
 * code. Results are checked both in the client's cached user data and in the profile the server
 * keeps. A new account holds 500 gems, and most expected totals are built on that.
 */
using System.Collections.Generic;
using System.Linq;
using EnhancedScrollerDemos.SuperSimpleDemo;
using EnhancedUI.EnhancedScroller;
using Newtonsoft.Json.Linq;
using Norvenex.Entity;
using Norvenex.MetaMessage;
using RALVORIA.Client;
using RALVORIAStandalone.Core.ClientMessage;
using StandInServer;
using UnityEngine;
using UnityEngine.UI;
using Xunit;
using static Norvenex.Entity.Catalog;

/// <summary>The shop and free gems against the stand-in server: store packs, avatars, rewarded videos, referral codes.</summary>
public class ShopTests : ServerTest
{
    /// <summary>
    /// me is the client's copy of the profile and player is the server's copy; the tests compare
    /// both because each must change.
    /// </summary>
    static MyClientUserData me => UserDataManager.getMyUserData();
    static RalbeZa.RalbeZa api => RalbeZa.RalbeZa.Instance;
    Player player => server.game.GetPlayer(me.id);

    /// <summary>
    /// What MenuScene holds for these jobs: the dialogs and the MenuManager (not started: its Start builds the whole
    /// menu) with the profile's avatar and the shop's avatar list, a scroller of two avatars a cell.
    /// </summary>
    static ScrollerHandler menuScene()
    {
        // Dialogs opened by shop actions need a container with a prefab to show in.
        new GameObject("DialogContainer").AddComponent<DialogContainer>().dialogPrefab = Program.dialogPrefab();
        var menu = new GameObject("MenuManager").AddComponent<MenuManager>();
        menu.enabled = false;
        menu.menuProfile = ui<MenuProfile>();
        (menu.menuProfile.avatar, menu.menuProfile.avatarProfile) = (ui<Image>(), ui<Image>());
        menu.shopManager = ui<ShopManager>();
        // The cell view serves as the scroller's prefab and holds two AvatarShopItems, each with
        // four status objects, a frame, a price text and an image.
        var cell = ui<CellView>();
        cell.AvatarShopItems = Enumerable.Range(0, 2).Select(_ =>
        {
            var item = ui<AvatarShopItem>(cell.transform);
            item.Status = Enumerable.Range(0, 4).Select(_ => ui<Transform>(item.transform).gameObject).ToArray();
            (item.backFrame, item.priceText, item.avatarImage) = (ui<Transform>(item.transform).gameObject, ui<Text>(item.transform), ui<Image>(item.transform));
            return item;
        }).ToArray();
        var avatars = menu.shopManager.scrollerAvatars = ui<ScrollerHandler>();
        (avatars.scroller, avatars.scrollRect, avatars.cellViewPrefab) = (avatars.gameObject.AddComponent<EnhancedScroller>(), avatars.gameObject.AddComponent<ScrollRect>(), cell);
        // After activation the scroller fills its cells with the catalog's avatars, so tests can
        // find items by id among its children.
        avatars.gameObject.SetActive(true);
        return avatars;
    }

    /// <summary>
    /// The in-app purchase returns an error and no purchase, and the server does not verify a token
    /// the store never paid. Gems stay at 500 on both the client and the server.
    /// </summary>
    [Fact]
    public void PackFromTheStoreEndsUnpaidAndGrantsNothing()
    {
        signIn();
        IAPHandler.IAPError error = null;
        IAPHandler.PurchaseResponse purchase = null;
        IAPHandler.Instance.PurchaseItem("gem_small", new JObject { { "userId", me.id } }, (e, p) => { error = e; purchase = p; });
        Assert.NotNull(error);
        Assert.Null(purchase);

        var (_, check) = call<IAPVerifyResponse>(cb => MainApi.Instance.SendRPC(new IAPVerifyRequest { sku = "gem_small", market = "bazaar", Token = "unpaid" }, cb));
        Assert.False(check.verified);
        Assert.Equal(500, me.gem);
        Assert.Equal(500, player.profile.gem);
    }

    /// <summary>
    /// testPays makes the store plugin report the purchase as paid, and both the hook and the
    /// listener are undone in finally so no later test inherits them. The first check credits 500,
    /// the second check with the same token reports it as already consumed, and the server balance
    /// ends at 1000, not 1500.
    /// </summary>
    [Fact]
    public void OnlyAPurchaseTheStoreRecordedAsPaidIsCreditedAndOnlyOnce()
    {
        signIn();
        BazaarPlugin.BazaarPurchase paid = null;
        System.Action<BazaarPlugin.BazaarPurchase> onPaid = p => paid = p;
        BazaarPlugin.IABEventManager.purchaseSucceededEvent += onPaid;
        BazaarPlugin.BazaarIAB.testPays = sku => true;
        try
        {
            BazaarPlugin.BazaarIAB.purchaseProduct("gem_small", new JObject { { "userId", me.id } }.ToString());
            Assert.True(UnityEngine.EngineLoop.RunUntil(() => paid != null, 5));
        }
        finally
        {
            BazaarPlugin.BazaarIAB.testPays = null;
            BazaarPlugin.IABEventManager.purchaseSucceededEvent -= onPaid;
        }
        var purchase = new IAPHandler.PurchaseResponse { market = "bazaar", token = paid.PurchaseToken };
        Assert.Equal(500, call<IAPVerifyResponse>(cb => IAPApi.Instance.SendIAPCheck("gem_small", purchase, cb)).result.addedCoin);
        Assert.True(call<IAPVerifyResponse>(cb => IAPApi.Instance.SendIAPCheck("gem_small", purchase, cb)).result.allreadyConsumed);
        Assert.Equal(1000, player.profile.gem);
    }

    [Fact]
    public void AvatarBoughtAndSelectedChangesGemsOwnedItemsAndAvatar()
    {
        signIn();
        // The server profile's level is raised before buying, because the test relies on item 3
        // being for sale at this level.
        player.profile.level = 2;
        // Buying through the shop item both charges and equips. The wait ends when the profile
        // wears item 3's pid, and the gems fall from 500 to 300.
        menuScene().GetComponentsInChildren<AvatarShopItem>().Single(x => x.id == 3).BuyItem();
        var bought = BuyableItem.Manager.get(3).pid;
        Assert.True(EngineLoop.RunUntil(() => me.avatarId == bought, 10));
        Assert.Equal(300, me.gem);
        Assert.Contains(3, me.ownedItems);

        // The next login brings the profile the server keeps: the bought avatar is worn.
        signIn();
        Assert.Equal(bought, me.avatarId);
        // useItem takes an item id while avatarId holds the item's pid, so the check goes through
        // BuyableItem.Manager.
        Assert.True(call<UseItemResponse>(cb => api.useItem(1, cb)).result.res);
        Assert.Equal(BuyableItem.Manager.get(1).pid, me.avatarId);
    }

    [Fact]
    public void WatchedVideoAddsTheCatalogsGems()
    {
        signIn();
        // The ad callback reports which provider played the video, and that provider is sent with
        // the watch so the server pays the catalog's prize.
        var provider = VideoAdProvider.None;
        var watched = false;
        VideoAdWrapper.PlayVideo((e, p, success) => { provider = p; watched = success; });
        Assert.True(watched);
        var prize = CatalogManager.GetCatalog().prizeOfAddVideo;
        Assert.Equal(prize, call<AddVideoWatchedResult>(cb => api.videoSeen(provider, cb)).result.addedGem);
        Assert.Equal(500 + prize, me.gem);
    }

    [Fact]
    public void AnOwnedItemIsNotSoldTwiceAndTooFewGemsBuyNothing()
    {
        signIn();
        player.profile.level = 3;
        // With 300 gems left after item 3, item 4 is refused, and so is a second purchase of item
        // 3. Neither attempt changes the gems or the owned items.
        Assert.True(call<BuyItemResponse>(cb => api.buyItem(3, cb)).result.res);
        Assert.False(call<BuyItemResponse>(cb => api.buyItem(3, cb)).result.res);
        Assert.False(call<BuyItemResponse>(cb => api.buyItem(4, cb)).result.res);
        Assert.Equal(300, player.profile.gem);
        Assert.DoesNotContain(4, player.profile.ownedItems);
    }

    [Fact]
    public void GemCounterStartedBeforeThePlayerIsKnownStartsWithoutError()
    {
        var errors = new List<string>();
        // Only exceptions whose text names CurrencyItem are collected, and the handler is removed
        // in finally so it does not outlive the test.
        Application.LogCallback logged = (text, _, type) => { if (type == LogType.Exception && text.Contains(nameof(CurrencyItem))) errors.Add(text); };
        Application.logMessageReceived += logged;
        try
        {
            // The counter is enabled without any sign-in, so it starts before any user data
            // exists, and one frame runs its start.
            var counter = ui<CurrencyItem>();
            counter.currencyTxt = part<Text>(counter.gameObject);
            counter.gameObject.SetActive(true);
            EngineLoop.RunFrame();
        }
        finally { Application.logMessageReceived -= logged; }
        Assert.Empty(errors);
    }

    [Fact]
    public void CatalogListsSkipAnItemTheLocalTableLacks()
    {
        // Item 99 exists only in the server's catalog, so after sign-in the client's lists keep
        // only the items its local table has.
        server.game.data.catalog.buyableItems.Add(new BuyableItemR { itemId = 99, price = 10 });
        signIn();
        var catalog = CatalogManager.GetCatalog();
        Assert.Equal(new[] { 1, 2, 3, 4 }, catalog.getAvatarList().Select(x => x.itemId));
        Assert.Equal(new[] { 1, 2, 3 }, catalog.GetChatPackIds().Select(x => x.id));
    }

    [Fact]
    public void VideosStopAtTheCatalogsLimit()
    {
        signIn();
        var catalog = CatalogManager.GetCatalog();
        // Each allowed view pays. The next one returns res false and no gems, and the server total
        // stays at 500 plus the allowed count times the prize.
        for (int i = 0; i < catalog.availbeAddVideoCount; i++)
            Assert.True(call<AddVideoWatchedResult>(cb => api.videoSeen(VideoAdProvider.Test, cb)).result.res);
        var last = call<AddVideoWatchedResult>(cb => api.videoSeen(VideoAdProvider.Test, cb)).result;
        Assert.False(last.res);
        Assert.Equal(0, last.addedGem);
        Assert.Equal(500 + catalog.availbeAddVideoCount * catalog.prizeOfAddVideo, player.profile.gem);
    }

    [Fact]
    public void TapsellAnswersARequestWithNoAdOnce()
    {
        // The ad is requested with 0.2 and the test waits 0.5 real seconds, then expects exactly
        // one answer: false, meaning no ad.
        var tapsell = BaseVideoAdHandler.Create<TapsellVideoAdHandler>("Tapsell");
        tapsell.Init();
        var answers = new List<bool>();
        tapsell.RequestAd(0.2f, answers.Add);
        var end = EngineLoop.RealSeconds + 0.5;
        EngineLoop.RunUntil(() => EngineLoop.RealSeconds > end, 2);
        Assert.Equal(new[] { false }, answers);
    }

    [Fact]
    public void ASocialPageVisitedPaysTheCatalogsPrizeOnceWhenThePlayerComesBack()
    {
        signIn();
        menuScene();
        // The free-gem menu's four free packages: each a prize text in its own frame, a "used" mark and a button.
        var freeGems = ui<FreeGemMenu>();
        freeGems.videoButtons = new GameObject[0];
        var prizes = Enumerable.Range(0, 4).Select(_ => ui<PersianText>(ui<Transform>(freeGems.transform))).ToArray();
        (freeGems.instagramPrize, freeGems.twitterPrize, freeGems.telegramPrize, freeGems.referPrize) = (prizes[0], prizes[1], prizes[2], prizes[3]);
        freeGems.usedGO = Enumerable.Range(0, 4).Select(_ => ui<Transform>(freeGems.transform).gameObject).ToArray();
        freeGems.socialBtn = Enumerable.Range(0, 4).Select(_ => ui<Image>(freeGems.transform).gameObject.AddComponent<Button>()).ToArray();
        freeGems.gameObject.SetActive(true);
        // Casting the package to int indexes the prize texts, the used marks and the buttons, so
        // their order follows FreeGemPackage.
        var telegram = (int)FreeGemPackage.Telegram;
        var prize = CatalogManager.GetCatalog().GetFreePackagePrize(FreeGemPackage.Telegram);
        Assert.Equal(prize.ToString(), prizes[telegram].text);

        // The page opens, the player leaves for it and comes back; pressed again after it is used, it pays nothing.
        for (int i = 0; i < 2; i++)
        {
            // Opening the page pays nothing by itself: gems are still 500 on the first pass and
            // already 500 plus the prize on the second.
            freeGems.OpenSocialPage(telegram);
            Assert.True(EngineLoop.RunUntil(() => !OverlayCanvas.instance.loadingPage.activeSelf, 10));
            Assert.Equal(500 + i * prize, me.gem);
            // Pausing and resuming the engine loop plays the player leaving for the page and
            // coming back. Only the first return pays, and after it the package counts as used,
            // its mark is shown and its button is disabled.
            EngineLoop.SetPaused(true);
            EngineLoop.SetPaused(false);
            Assert.True(EngineLoop.RunUntil(() => !OverlayCanvas.instance.loadingPage.activeSelf, 10));
            Assert.Equal(500 + prize, me.gem);
            Assert.Equal(500 + prize, player.profile.gem);
            Assert.True(me.IsFreePackageUsed(FreeGemPackage.Telegram));
            Assert.True(freeGems.usedGO[telegram].activeSelf);
            Assert.False(freeGems.socialBtn[telegram].interactable);
        }
        // The other packages are left unused and clickable.
        Assert.False(me.IsFreePackageUsed(FreeGemPackage.Instagram));
        Assert.True(freeGems.socialBtn[(int)FreeGemPackage.Instagram].interactable);
    }

    [Fact]
    public void ReferralCodePaysBothPlayersOnce()
    {
        signIn();
        // The friend is a second account whose user id serves as the referral code. Its own client
        // collects pushed messages to see the server report its new balance.
        var friend = server.accounts.SignUp();
        var pushes = new List<BaseMsg>();
        var owner = new Client(friend.userId, friend.loginToken);
        owner.AddListener(Client.ClientEventType.DirectMessage, e => pushes.Add(((Client.DirectMessageEventArgs)e).body));
        // The client connects over WebSocket to the server's address, with the http scheme swapped
        // for ws.
        owner.Connect(server.Url.Replace("http://", "ws://"));
        Assert.True(EngineLoop.RunUntil(() => owner.SessionState == Client.ClientEventType.SessionStarted));
        menuScene();
        // The free-gem menu's referral entry, used twice.
        var freeGems = ui<FreeGemMenu>();
        freeGems.referralCode = ui<InputField>();
        freeGems.referralCode.text = friend.userId;
        var prize = CatalogManager.GetCatalog().GetFreePackagePrize(FreeGemPackage.Referal);
        // Redeeming twice must pay only once. Both players end at 500 plus the prize, and the
        // friend's balance arrives as a pushed profile that matches the server.
        for (int i = 0; i < 2; i++)
        {
            freeGems.RedeemReferralCode();
            Assert.True(EngineLoop.RunUntil(() => !OverlayCanvas.instance.loadingPage.activeSelf, 10));
        }
        Assert.Equal(500 + prize, me.gem);
        Assert.True(EngineLoop.RunUntil(() => pushes.OfType<MyUserProfileResult>().Any(x => x.data.gem == 500 + prize), 10));
        Assert.Equal(500 + prize, server.game.GetPlayer(friend.userId).profile.gem);
        owner.Dispose();
    }
}
