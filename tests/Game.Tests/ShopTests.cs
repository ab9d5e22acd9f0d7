using Newtonsoft.Json.Linq;
using Norvenex.Entity;
using Norvenex.MetaMessage;
using StandInServer;
using Xunit;
using static Norvenex.Entity.Catalog;

/// <summary>The shop and free gems against the stand-in server: store packs, avatars, rewarded videos, referral codes.</summary>
public class ShopTests : ServerTest
{
    static MyClientUserData me => UserDataManager.getMyUserData();
    static RalbeZa.RalbeZa api => RalbeZa.RalbeZa.Instance;
    Player player => server.game.GetPlayer(me.id);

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
        player.profile.level = 2;
        Assert.True(call<BuyItemResponse>(cb => api.buyItem(3, cb)).result.res);
        Assert.True(call<UseItemResponse>(cb => api.useItem(3, cb)).result.res);
        Assert.Equal(300, me.gem);
        Assert.Contains(3, me.ownedItems);
        Assert.Equal(BuyableItem.Manager.get(3).pid, me.avatarId);
    }

    [Fact]
    public void WatchedVideoAddsTheCatalogsGems()
    {
        signIn();
        var provider = VideoAdProvider.None;
        var watched = false;
        VideoAdWrapper.PlayVideo((e, p, success) => { provider = p; watched = success; });
        Assert.True(watched);
        var prize = CatalogManager.GetCatalog().prizeOfAddVideo;
        Assert.Equal(prize, call<AddVideoWatchedResult>(cb => api.videoSeen(provider, cb)).result.addedGem);
        Assert.Equal(500 + prize, me.gem);
    }

    [Fact]
    public void TooFewGemsBuyNothing()
    {
        signIn();
        player.profile.level = 3;
        Assert.True(call<BuyItemResponse>(cb => api.buyItem(3, cb)).result.res);
        Assert.False(call<BuyItemResponse>(cb => api.buyItem(4, cb)).result.res);
        Assert.Equal(300, player.profile.gem);
        Assert.DoesNotContain(4, player.profile.ownedItems);
    }

    [Fact]
    public void OwnedItemIsNotSoldTwice()
    {
        signIn();
        player.profile.level = 2;
        Assert.True(call<BuyItemResponse>(cb => api.buyItem(3, cb)).result.res);
        Assert.False(call<BuyItemResponse>(cb => api.buyItem(3, cb)).result.res);
        Assert.Equal(300, player.profile.gem);
    }

    [Fact]
    public void VideosStopAtTheCatalogsLimit()
    {
        signIn();
        var catalog = CatalogManager.GetCatalog();
        for (int i = 0; i < catalog.availbeAddVideoCount; i++)
            Assert.True(call<AddVideoWatchedResult>(cb => api.videoSeen(VideoAdProvider.Test, cb)).result.res);
        var last = call<AddVideoWatchedResult>(cb => api.videoSeen(VideoAdProvider.Test, cb)).result;
        Assert.False(last.res);
        Assert.Equal(0, last.addedGem);
        Assert.Equal(500 + catalog.availbeAddVideoCount * catalog.prizeOfAddVideo, player.profile.gem);
    }

    [Fact]
    public void ReferralCodeCountsOnce()
    {
        signIn();
        var friend = server.accounts.SignUp("friend-device", "norvenex").userId;
        var prize = CatalogManager.GetCatalog().GetFreePackagePrize(FreeGemPackage.Referal);
        Assert.Equal(prize, call<SetReferalResponse>(cb => api.UseReferralCode(friend, cb)).result.gem);
        Assert.False(call<SetReferalResponse>(cb => api.UseReferralCode(friend, cb)).result.res);
        Assert.Equal(500 + prize, me.gem);
    }
}
