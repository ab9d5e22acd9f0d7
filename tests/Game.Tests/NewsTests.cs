using System;
using System.Linq;
using Norvenex.NewsModule.Messages;
using UnityEngine;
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
}
