/*
 * Tests the news and inbox client, EmailNewsApi, against the in-process server. News and emails
 * are fetched, cached per item by lastUpdate and seen again by a fresh instance through loadAll.
 * Claims and gift codes are redeemed at most once, and the news panel's handlers build one row per
 * item, each of which sends only its own code. Some tests seed server data or wrap a server RPC
 * handler before signIn. They rely on the server answering one player's requests in order to know
 * that earlier presses were handled. errorsWhile gathers logged errors so that panel building and
 * late updates can be shown to log none.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Norvenex.Entity;
using Norvenex.NewsModule.Messages;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

/// <summary>News, inbox, claims and gift codes through EmailNewsApi against the stand-in server.</summary>
public class NewsTests : ServerTest
{
    [Fact]
    public void NewsAreFetchedKeptAndOnlyTheChangedOneFetchedAgain()
    {
        signIn();
        var api = EmailNewsApi.Instance;
        var store = server.game.news;
        // Holds when the client list has as many items as the server store and each cached item
        // carries the server's lastUpdate. A missing item gives null, which never matches.
        bool current() => api.getNewsList().Count == store.news.Count && store.news.All(n => api.getNewsList().get(n.id)?.lastUpdate == n.lastUpdate);
        api.loadAll();
        // The server starts with two news items.
        Assert.Equal(2, call<GetNewsResponse>(cb => api.getAllNews(cb)).result.news.Count);
        Assert.True(EngineLoop.RunUntil(current, 20));

        // A new instance that only calls loadAll sees ids 1 and 2, so the fetched news were kept.
        var restarted = new EmailNewsApi();
        restarted.loadAll();
        Assert.Equal(new[] { 1, 2 }, restarted.getNewsList().data.Select(n => n.id).OrderBy(id => id));

        // Item 1's object is kept. After item 2 changes and is fetched again, Assert.Same shows
        // item 1 was not replaced, so only the changed item came again.
        var unchanged = api.getNewsList().get(1);
        store.Update(2);
        call<GetNewsResponse>(cb => api.getAllNews(cb));
        Assert.True(EngineLoop.RunUntil(current, 20));
        Assert.Same(unchanged, api.getNewsList().get(1));
    }

    [Fact]
    public void EmailAndClaimAreListedAndTheClaimCollectedOnce()
    {
        signIn();
        var api = EmailNewsApi.Instance;
        api.loadAllEmail();
        var list = call<EmailListResponse>(cb => api.getEmails(cb)).result;
        // Waits until email 1 and claim 2 carry the lastUpdate values the list response holds for
        // those ids.
        Assert.True(EngineLoop.RunUntil(() => api.getEmailsList().get(1)?.lastUpdate == list.emails[1] && api.getCailmList().get(2)?.lastUpdate == list.claims[2], 20));
        // The inbox shows ids 1 and 2.
        Assert.Equal(new[] { 1, 2 }, api.getUserInboxItem().data.Select(x => x.id).OrderBy(id => id));

        var gem = UserDataManager.getMyUserData().gem;
        // Claim 2 pays 50 gems and is marked collected at once; the profile's gem total catches up
        // later.
        var first = call<UseClaimResponse>(cb => api.claimClaimItem(2, cb)).result;
        Assert.True(first.res);
        Assert.Equal(50, first.addedGem);
        Assert.True(api.getCailmList().get(2).collected);
        Assert.True(EngineLoop.RunUntil(() => UserDataManager.getMyUserData().gem == gem + 50, 20));

        // A second claim of the same item fails, and the total stays at gem + 50.
        Assert.False(call<UseClaimResponse>(cb => api.claimClaimItem(2, cb)).result.res);
        Assert.Equal(gem + 50, UserDataManager.getMyUserData().gem);
    }

    [Fact]
    public void GiftCodeIsUsedOnceAndOneNotStartedWorksLater()
    {
        signIn();
        var api = EmailNewsApi.Instance;
        var gem = UserDataManager.getMyUserData().gem;
        var used = call<UseGitCardResponse>(cb => api.useGiftCode("WELCOME", cb)).result;
        Assert.True(used.res);
        Assert.Equal(100, used.addedGem);
        Assert.True(EngineLoop.RunUntil(() => UserDataManager.getMyUserData().gem == gem + 100, 20));
        // Marks the code used on the client. The server still answers a second use with UseBefor,
        // and a new instance sees the mark after loadAll.
        api.setCodeUsed("WELCOME");
        var again = call<UseGitCardResponse>(cb => api.useGiftCode("WELCOME", cb)).result;
        Assert.Equal(UseGitCardResponse.ErrorType.UseBefor, again.errorType);

        var restarted = new EmailNewsApi();
        restarted.loadAll();
        Assert.True(restarted.getCodeUsed("WELCOME"));

        // S50 stands for the server's code SOON, whose start lies ahead, so it gives NotStarted
        // until that start is set to now.
        Assert.Equal(UseGitCardResponse.ErrorType.NotStarted, call<UseGitCardResponse>(cb => api.useGiftShortCode("S50", cb)).result.errorType);
        server.game.news.giftCodes.Find(c => c.code == "SOON").start = DateTime.UtcNow;
        Assert.True(call<UseGitCardResponse>(cb => api.useGiftShortCode("S50", cb)).result.res);
    }

    /// <summary>A news item on the server, published five minutes ago, whose button sends the gift code.</summary>
    void addGiftNews(int id, string title, string code)
    {
        // Five minutes in the past, so the item is already published when fetched.
        var at = DateTime.UtcNow.AddMinutes(-5);
        server.game.news.news.Add(new News { id = id, title = title, body = "", publishDate = at, lastUpdate = at,
            buttons = { new News.Button { behaviour = News.Behaviour.openGiftCard, text = "Get", data = code } } });
    }

    /// <summary>
    /// The news tab as the menu fills it: NewsHandler lists each news item as a copy of one item prefab; a press on
    /// one item's gift button sends that item's code alone.
    /// </summary>
    [Fact]
    public void ANewsItemsButtonSendsItsOwnGiftCodeOnly()
    {
        addGiftNews(3, "Another gift", "HELLO");
        signIn();
        var sent = new List<string>();
        // Wraps the server's handler: each requested gift code is recorded, then the request is
        // passed on unchanged.
        var use = server.game.rpcHandlers[typeof(UseGitCardRequest)];
        server.game.rpcHandlers[typeof(UseGitCardRequest)] = (s, r) => { sent.Add(((UseGitCardRequest)r).giftCode); return use(s, r); };
        var api = EmailNewsApi.Instance;
        api.loadAll();
        call<GetNewsResponse>(cb => api.getAllNews(cb));
        // Three news items: the server's two plus item 3 added above.
        Assert.True(EngineLoop.RunUntil(() => api.getNewsList().Count == 3, 20));

        var screen = new GameObject("NewsScreen");
        // Screen and prefab holder start inactive, so the handler starts only once fully wired and
        // the prefab never runs as a live row.
        screen.SetActive(false);
        var prefabs = new GameObject("prefabs");
        prefabs.SetActive(false);
        var handler = part<NewsHandler>(screen);
        handler.newscontainer = part<Transform>(screen);
        var ui = handler.newsmanagerUI = part<NewsManagerUI>(prefabs);
        (ui.EmptyItem, ui.EmptyTxt, ui.currencyItem) = (new GameObject("empty"), part<Text>(prefabs), new GameObject("gems"));
        handler.newsItemPrefab = newsItemPrefab(prefabs);
        screen.SetActive(true);
        // One frame lets the handler build its rows.
        EngineLoop.RunFrame();

        var items = handler.newscontainer.GetComponentsInChildren<NewsItem>();
        Assert.Equal(3, items.Length);
        // A gift is one of the server's own items; its code is WELCOME, as the final assert
        // requires.
        var pressed = items.Single(x => x.Title.text == "A gift");
        pressed.button.onClick.Invoke();
        // The collected mark appears once the code has been accepted.
        Assert.True(EngineLoop.RunUntil(() => pressed.CollectedObj.activeSelf, 20));
        // The server answers one player's requests in order: by this answer, any code sent with the press is in.
        call<GetNewsResponse>(cb => api.getAllNews(cb));
        // Only WELCOME was sent; item 3's HELLO did not go out with it.
        Assert.Equal(new[] { "WELCOME" }, sent);
    }

    /// <summary>A news item prefab as the news tab's: texts, icon, collected mark, and the button in its container.</summary>
    static NewsItem newsItemPrefab(GameObject prefabs)
    {
        var prefab = part<NewsItem>(prefabs);
        (prefab.timeTxt, prefab.DateTxt, prefab.Title, prefab.description) = (part<Text>(prefab.gameObject), part<Text>(prefab.gameObject), part<Text>(prefab.gameObject), part<Text>(prefab.gameObject));
        (prefab.IconBox, prefab.CollectedObj) = (part<Image>(prefab.gameObject), new GameObject("collected"));
        // The collected mark sits under the prefab, so each copy gets a mark of its own.
        prefab.CollectedObj.transform.SetParent(prefab.transform);
        prefab.buttonContainer = part<Transform>(prefab.gameObject).gameObject;
        prefab.button = part<Button>(prefab.buttonContainer);
        prefab.buttonTxt = part<Text>(prefab.button.gameObject);
        return prefab;
    }

    /// <summary>The errors and exceptions logged while the action runs.</summary>
    static List<string> errorsWhile(Action action)
    {
        var logged = new List<string>();
        // Only Error and Exception entries are kept; warnings and plain logs are ignored.
        Application.LogCallback log = (text, trace, type) => { if (type == LogType.Error || type == LogType.Exception) logged.Add(text); };
        Application.logMessageReceived += log;
        // The listener is removed even if the action throws, so no test leaves it attached.
        try { action(); }
        finally { Application.logMessageReceived -= log; }
        return logged;
    }

    /// <summary>The menu's news panel, opened: its three tabs, the news tab's NewsHandler and the inbox tab's InboxHandler.</summary>
    static NewsManagerUI newsPanel()
    {
        var prefabs = new GameObject("prefabs");
        prefabs.SetActive(false);
        var panel = ui<NewsManagerUI>();
        // Three tabs with ids 0 to 2. The tests select tab 1 to reach the inbox rows.
        panel.newsTabs = Enumerable.Range(0, 3).Select(i => { var t = part<NewsTab>(prefabs); (t.id, t.offTab, t.onTab) = (i, new GameObject(), new GameObject()); return t; }).ToArray();
        (panel.About, panel.EmptyItem, panel.currencyItem, panel.EmptyTxt) = (new GameObject("about"), new GameObject("empty"), new GameObject("gems"), part<Text>(prefabs));
        var news = panel.newsHandler = part<NewsHandler>(panel.gameObject);
        (news.newscontainer, news.newsmanagerUI, news.newsItemPrefab) = (part<Transform>(news.gameObject), panel, newsItemPrefab(prefabs));
        var inbox = panel.inboxHandler = part<InboxHandler>(panel.gameObject);
        (inbox.Inboxcontainer, inbox.newsmanagerUI) = (part<Transform>(inbox.gameObject), panel);
        var row = inbox.inboxItemPrefab = part<InboxItem>(prefabs);
        (row.timeTxt, row.DateTxt, row.Title, row.description, row.buttonTxt) = (part<Text>(prefabs), part<Text>(prefabs), part<Text>(row.gameObject), part<Text>(prefabs), part<Text>(prefabs));
        (row.IconBox, row.CollectedObj, row.buttonContainer) = (part<Image>(row.gameObject), part<Transform>(row.gameObject).gameObject, part<Transform>(row.gameObject).gameObject);
        row.button = part<Button>(row.buttonContainer);
        panel.gameObject.SetActive(true);
        // One frame lets the handlers build their first rows.
        EngineLoop.RunFrame();
        return panel;
    }

    /// <summary>
    /// A first run opens the news panel before any news came; then a news item's gift code the server does not know
    /// and a claim the server refuses are neither recorded nor shown as collected.
    /// </summary>
    [Fact]
    public void TheNewsPanelOpensOnAFirstRunAndTakesNoRefusedCodeOrClaim()
    {
        addGiftNews(8, "No such code", "NOPE");
        signIn();
        var api = EmailNewsApi.Instance;
        api.loadAll();
        api.loadAllEmail();
        NewsManagerUI panel = null;
        // The panel is built right after loading, before any fetch has answered, and must log no
        // error.
        Assert.Empty(errorsWhile(() => panel = newsPanel()));

        call<GetNewsResponse>(cb => api.getAllNews(cb));
        var list = call<EmailListResponse>(cb => api.getEmails(cb)).result;
        // Waits until news 8 and claim 2 have arrived.
        Assert.True(EngineLoop.RunUntil(() => api.getNewsList().get(8) != null && api.getCailmList().get(2)?.lastUpdate == list.claims[2], 20));
        var code = panel.newsHandler.newscontainer.GetComponentsInChildren<NewsItem>().Single(x => x.Title.text == "No such code");
        code.button.onClick.Invoke();
        panel.SelectTab(1);
        EngineLoop.RunFrame();
        var claim = panel.inboxHandler.Inboxcontainer.GetComponentsInChildren<InboxItem>().Single(x => x.Title.text == "A present");
        // The server is made to count claim 2 as already collected, so it refuses the press below.
        server.game.GetPlayer(UserDataManager.getMyUserData().id).collectedClaims.Add(2);
        claim.button.onClick.Invoke();
        // The server answers one player's requests in order: by this answer, both presses are answered.
        call<GetNewsResponse>(cb => api.getAllNews(cb));
        // NOPE is unknown to the server, so it is not recorded as used and its row shows no mark.
        // The refused claim also stays uncollected, both on its row and in the list.
        Assert.False(api.getCodeUsed("NOPE"));
        Assert.False(code.CollectedObj.activeSelf);
        Assert.False(claim.CollectedObj.activeSelf);
        Assert.False(api.getCailmList().get(2).collected);
    }

    /// <summary>News and claims that come after the news panel is gone make no rows for it.</summary>
    [Fact]
    public void AGoneNewsPanelMakesNoRowsForLaterNews()
    {
        signIn();
        var api = EmailNewsApi.Instance;
        api.loadAll();
        api.loadAllEmail();
        var panel = newsPanel();
        panel.SelectTab(1);
        EngineLoop.RunFrame();
        // The panel is destroyed after its inbox tab was opened; the next frame lets the
        // destruction take effect.
        UnityEngine.Object.Destroy(panel.gameObject);
        EngineLoop.RunFrame();

        var at = DateTime.UtcNow.AddMinutes(-5);
        // A news item and a claim, both with id 9, are added only after the panel is gone.
        server.game.news.news.Add(new News { id = 9, title = "Later", body = "", publishDate = at, lastUpdate = at });
        server.game.news.claims.Add(new UserEmailData.ForClaim { id = 9, title = "Later", body = "", gem = 5, ctime = at, lastUpdate = at });
        Assert.Empty(errorsWhile(() =>
        {
            call<GetNewsResponse>(cb => api.getAllNews(cb));
            call<EmailListResponse>(cb => api.getEmails(cb));
            Assert.True(EngineLoop.RunUntil(() => api.getNewsList().get(9) != null && api.getUserInboxItem().get(9) != null, 20));
        }));
        // No row for either item may exist anywhere in the scene.
        Assert.DoesNotContain(UnityEngine.Object.FindObjectsOfType<NewsItem>(), x => x.Title.text == "Later");
        Assert.DoesNotContain(UnityEngine.Object.FindObjectsOfType<InboxItem>(), x => x.Title.text == "Later");
    }
}
