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
        bool current() => api.getNewsList().Count == store.news.Count && store.news.All(n => api.getNewsList().get(n.id)?.lastUpdate == n.lastUpdate);
        api.loadAll();
        Assert.Equal(2, call<GetNewsResponse>(cb => api.getAllNews(cb)).result.news.Count);
        Assert.True(EngineLoop.RunUntil(current, 20));

        var restarted = new EmailNewsApi();
        restarted.loadAll();
        Assert.Equal(new[] { 1, 2 }, restarted.getNewsList().data.Select(n => n.id).OrderBy(id => id));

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
        Assert.True(EngineLoop.RunUntil(() => api.getEmailsList().get(1)?.lastUpdate == list.emails[1] && api.getCailmList().get(2)?.lastUpdate == list.claims[2], 20));
        Assert.Equal(new[] { 1, 2 }, api.getUserInboxItem().data.Select(x => x.id).OrderBy(id => id));

        var gem = UserDataManager.getMyUserData().gem;
        var first = call<UseClaimResponse>(cb => api.claimClaimItem(2, cb)).result;
        Assert.True(first.res);
        Assert.Equal(50, first.addedGem);
        Assert.True(api.getCailmList().get(2).collected);
        Assert.True(EngineLoop.RunUntil(() => UserDataManager.getMyUserData().gem == gem + 50, 20));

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
        api.setCodeUsed("WELCOME");
        var again = call<UseGitCardResponse>(cb => api.useGiftCode("WELCOME", cb)).result;
        Assert.Equal(UseGitCardResponse.ErrorType.UseBefor, again.errorType);

        var restarted = new EmailNewsApi();
        restarted.loadAll();
        Assert.True(restarted.getCodeUsed("WELCOME"));

        Assert.Equal(UseGitCardResponse.ErrorType.NotStarted, call<UseGitCardResponse>(cb => api.useGiftShortCode("S50", cb)).result.errorType);
        server.game.news.giftCodes.Find(c => c.code == "SOON").start = DateTime.UtcNow;
        Assert.True(call<UseGitCardResponse>(cb => api.useGiftShortCode("S50", cb)).result.res);
    }

    /// <summary>
    /// The news tab as the menu fills it: NewsHandler lists each news item as a copy of one item prefab; a press on
    /// one item's gift button sends that item's code alone.
    /// </summary>
    [Fact]
    public void ANewsItemsButtonSendsItsOwnGiftCodeOnly()
    {
        var at = DateTime.UtcNow.AddMinutes(-5);
        server.game.news.news.Add(new News { id = 3, title = "Another gift", body = "", publishDate = at, lastUpdate = at,
            buttons = { new News.Button { behaviour = News.Behaviour.openGiftCard, text = "Get", data = "HELLO" } } });
        signIn();
        var sent = new List<string>();
        var use = server.game.rpcHandlers[typeof(UseGitCardRequest)];
        server.game.rpcHandlers[typeof(UseGitCardRequest)] = (s, r) => { sent.Add(((UseGitCardRequest)r).giftCode); return use(s, r); };
        var api = EmailNewsApi.Instance;
        api.loadAll();
        call<GetNewsResponse>(cb => api.getAllNews(cb));
        Assert.True(EngineLoop.RunUntil(() => api.getNewsList().Count == 3, 20));

        var screen = new GameObject("NewsScreen");
        screen.SetActive(false);
        var prefabs = new GameObject("prefabs");
        prefabs.SetActive(false);
        var handler = part<NewsHandler>(screen);
        handler.newscontainer = part<Transform>(screen);
        var ui = handler.newsmanagerUI = part<NewsManagerUI>(prefabs);
        (ui.EmptyItem, ui.EmptyTxt, ui.currencyItem) = (new GameObject("empty"), part<Text>(prefabs), new GameObject("gems"));
        var prefab = handler.newsItemPrefab = part<NewsItem>(prefabs);
        (prefab.timeTxt, prefab.DateTxt, prefab.Title, prefab.description) = (part<Text>(prefab.gameObject), part<Text>(prefab.gameObject), part<Text>(prefab.gameObject), part<Text>(prefab.gameObject));
        (prefab.IconBox, prefab.CollectedObj) = (part<Image>(prefab.gameObject), new GameObject("collected"));
        prefab.CollectedObj.transform.SetParent(prefab.transform);
        prefab.buttonContainer = part<Transform>(prefab.gameObject).gameObject;
        prefab.button = part<Button>(prefab.buttonContainer);
        prefab.buttonTxt = part<Text>(prefab.button.gameObject);
        screen.SetActive(true);
        EngineLoop.RunFrame();

        var items = handler.newscontainer.GetComponentsInChildren<NewsItem>();
        Assert.Equal(3, items.Length);
        var pressed = items.Single(x => x.Title.text == "A gift");
        pressed.button.onClick.Invoke();
        Assert.True(EngineLoop.RunUntil(() => pressed.CollectedObj.activeSelf, 20));
        // The server answers one player's requests in order: by this answer, any code sent with the press is in.
        call<GetNewsResponse>(cb => api.getAllNews(cb));
        Assert.Equal(new[] { "WELCOME" }, sent);
    }
}
