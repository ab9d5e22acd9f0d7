/*
 * Exercises menu features backed by the in-process server: the daily reward, quests, the league
 * and leaderboards, the event list, and the panels that show them. Most tests sign in first and
 * drive progress straight through Handlers.onMatchEnd instead of playing matches. Results are then
 * read back through the client API calls and through UI components assembled from bare
 * GameObjects. UI tests wire only the fields a component reads, activate it, and wait on
 * EngineLoop for rows or states to change. The gem totals asserted start from 500.
 */
using System;
using System.Linq;
using Norvenex.Entity;
using Norvenex.GameLogic;
using Norvenex.MetaMessage;
using Norvenex.NewsModule.Messages;
using StandInServer;
using UnityEngine;
using UnityEngine.UI;
using Xunit;
using static Norvenex.Entity.LeaderBoardData.HeaderData;
using ClaimType = Norvenex.Entity.MyClientUserData.DailyClaclResult.Type;

/// <summary>Daily reward, quests, league, leaderboards and events against the in-process stand-in server.</summary>
public class MetaTests : ServerTest
{
    /// <summary>
    /// Every request in these tests goes through this single shared instance.
    /// </summary>
    static RalbeZa.RalbeZa api => RalbeZa.RalbeZa.Instance;

    /// <summary>
    /// Looks up the server's record for the signed-in user, so it needs signIn first.
    /// </summary>
    Player me() => server.game.GetPlayer(UserDataManager.getMyUserData().id);

    [Fact]
    public void DailyRewardIsClaimedOnceADay()
    {
        signIn();
        // The first claim of the day adds 20 gems to 500, sets nextRewardDay to 1 and pushes
        // nextDailytime past now.
        var first = call<DailyRewardResponse>(cb => api.sendDailyRewardRequset(cb)).result;
        Assert.Equal(ClaimType.Ok, first.res.type);
        Assert.Equal(20, first.res.addedGem);
        var profile = UserDataManager.getMyUserData();
        Assert.Equal(520, profile.gem);
        Assert.Equal(1, profile.nextRewardDay);
        Assert.True(profile.nextDailytime > MainApi.CurrentUtc);

        // A second claim on the same day is refused with NotNow, adds nothing and leaves the total
        // at 520.
        var second = call<DailyRewardResponse>(cb => api.sendDailyRewardRequset(cb)).result;
        Assert.Equal(ClaimType.NotNow, second.res.type);
        Assert.Equal(0, second.res.addedGem);
        Assert.Equal(520, UserDataManager.getMyUserData().gem);
    }

    [Fact]
    public void QuestIsClaimedOnceWhenMatchesFinishIt()
    {
        signIn();
        var quests = call<QuestsResponse>(cb => EmailNewsApi.Instance.getQuests(cb)).result.data;
        Assert.Equal(3, quests.Count);
        var quest = (NumberQuest)quests[0];
        // The quest is not finished yet, so a claim before any match fails.
        Assert.False(call<QuestClaimResponse>(cb => EmailNewsApi.Instance.claimQuest(quest, cb)).result.res);

        // Five of each count per match. Kills stay 0 when the first quest is the no-kill-win kind,
        // so that quest can still advance.
        var counts = new ExtraParm { lader = 5, snake = 5, takeHit = 5, kill = quest.type == NumberQuest.Type.winWithotKill ? 0 : 5 };
        // Ten winning matches with these counts must finish the first quest, whatever kind it is.
        for (int i = 0; i < 10; i++)
            Handlers.onMatchEnd(me(), null, counts, 5, true);
        // Back in the menu the quests are asked for again.
        quest = (NumberQuest)call<QuestsResponse>(cb => EmailNewsApi.Instance.getQuests(cb)).result.data[0];
        Assert.Equal(Quest.State.Done, quest.state);
        // A finished quest's collected count equals its target exactly.
        Assert.Equal(quest.richToNumber, quest.colloctedNumber);

        var claim = call<QuestClaimResponse>(cb => EmailNewsApi.Instance.claimQuest(quest, cb)).result;
        Assert.True(claim.res);
        // The claim pays 50 gems, so the profile goes from 500 to 550.
        Assert.Equal(50, claim.addedGem);
        Assert.Equal(Quest.State.Collected, quest.state);
        Assert.Equal(550, UserDataManager.getMyUserData().gem);
        // Claiming a quest already collected fails.
        Assert.False(call<QuestClaimResponse>(cb => EmailNewsApi.Instance.claimQuest(quest, cb)).result.res);
    }

    [Fact]
    public void QuestPanelFollowsEachRefreshOfTheList()
    {
        signIn();
        call<QuestsResponse>(cb => EmailNewsApi.Instance.getQuests(cb));
        // A MenuManager exists in the scene but is disabled, so it runs no updates of its own.
        new GameObject("MenuManager").AddComponent<MenuManager>().enabled = false;
        var panel = ui<QuestManager>();
        (panel.timeTxt, panel.questsContainer, panel.backPanel) = (part<Text>(panel.gameObject), ui<Transform>(panel.transform), part<Image>(panel.gameObject));
        var row = panel.questItemPrefab = ui<QuestItem>();
        row.states = new[] { part<Transform>(row.gameObject).gameObject, part<Transform>(row.gameObject).gameObject, part<Transform>(row.gameObject).gameObject };
        (row.stateIcons, row.rewardTxt) = (new Sprite[2], new[] { part<Text>(row.gameObject) });
        (row.sIconImage, row.titleTxt, row.doneNumsTxt, row.barImage, row.barTopImage) = (part<Image>(row.gameObject), part<Text>(row.gameObject), part<Text>(row.gameObject), part<Image>(row.gameObject), part<Image>(row.gameObject));
        row.claimBtn = part<Button>(row.gameObject);
        panel.OpenPanel();
        // Opening the panel fills one row per quest: three, from the fetch above.
        Assert.True(EngineLoop.RunUntil(() => panel.questsContainer.childCount == 3, 5));

        // A later refresh that holds no quest empties the panel.
        EmailNewsApi.Instance.getQuestList().setData(new System.Collections.Generic.List<Quest>());
        // The panel must follow setData by itself, without another OpenPanel.
        Assert.True(EngineLoop.RunUntil(() => panel.questsContainer.childCount == 0, 5));
    }

    [Fact]
    public void LeagueAndLeaderboardsListThePlayerAtItsRank()
    {
        signIn();
        var id = UserDataManager.getMyUserData().id;
        // rival and idle are fetched so both have server records. idle plays no match and so ranks
        // last with 0.
        var rival = server.game.GetPlayer("rival");
        server.game.GetPlayer("idle");
        // The fourth argument feeds the token board below: rival gets 3×1=3 tokens, the player
        // 2×4=8, and idle 0.
        for (int i = 0; i < 3; i++)
            Handlers.onMatchEnd(rival, "1", new ExtraParm(), 1, true);
        // The player plays twice but wins only the first match (i == 0), so it has 1 win against
        // rival's 3.
        for (int i = 0; i < 2; i++)
            Handlers.onMatchEnd(me(), "1", new ExtraParm(), 4, i == 0);

        var league = call<LeagueEventResponse>(cb => api.getInLeague(cb)).result;
        // League rank 2 with score 1, behind rival's three wins.
        Assert.Equal(("1", 2, 1), (league.id, league.rank, league.score));
        Assert.True(league.endTime > MainApi.CurrentUtc);
        var detail = call<LeagueEventDetailResponse>(cb => api.getLeagueDetail(cb)).result.data;
        Assert.Equal(2, detail.yourRank);
        Assert.Equal(new[] { "rival", id, "idle" }, detail.bests.Select(r => r.userId));
        // Wins in rank order: 3, 1 and 0.
        Assert.Equal(new long[] { 3, 1, 0 }, detail.bests.Select(r => r.win));

        var weekly = call<LeaderBoardResult>(cb => api.getLeaderBoard(BoardType.Weekly, null, cb)).result.data;
        Assert.Equal(2, weekly.yourRank);
        // prizeEndTime is compared as Unix seconds, unlike the DateTime fields checked against
        // MainApi.CurrentUtc.
        Assert.True(weekly.prizeEndTime > DateTimeOffset.UtcNow.ToUnixTimeSeconds());
        // The token event ranks the tokens taken in its matches.
        var tokens = call<LeaderBoardResult>(cb => api.getLeaderBoard(BoardType.Event, "1", cb)).result.data;
        Assert.Equal(1, tokens.yourRank);
        // Tokens are 8 for the player, 3 for rival and 0 for idle, so the player ranks first here
        // though second by wins.
        Assert.Equal(new long[] { 8, 3, 0 }, tokens.bests.Select(r => r.win));
        Assert.Equal(PropertyType.Token, tokens.headerData.propertyType);
    }

    [Fact]
    public void EventBoardShowsThePlayersOwnRowJustBelowTheBest()
    {
        signIn();
        // Ten other players, rival0 to rival9, each win once in event 1. They fill the ten best
        // rows, which puts the player at rank 11.
        for (int i = 0; i < 10; i++)
            Handlers.onMatchEnd(server.game.GetPlayer("rival" + i), "1", new ExtraParm(), 1, true);
        // The board reads its event from api.eventGames, so the list is fetched and stored before
        // the board is built.
        api.eventGames = call<EventRoomResult>(cb => api.getEventList(cb)).result.events;
        var board = ui<LeaderBoardEvent>();
        var tab = part<LeaderBoardTab>(board.gameObject);
        (tab.offTab, tab.onTab, board.lbTAbs) = (new GameObject(), new GameObject(), new[] { tab });
        board.eventsManager = ui<EventsManager>();
        board.eventsManager.eventData = new EventsManager.EventData { evGame = api.eventGames[0] };
        (board.info, board.timerContainer, board.infoTime, board.tittle) = (new GameObject(), new GameObject(), part<Text>(board.gameObject), part<Text>(board.gameObject));
        (board.bestPlayerContainer, board.nearContainer, board.scrollviewRTransform) = (ui<Transform>(), new GameObject(), part<RectTransform>(board.gameObject));
        board.nearPlayerContainer = ui<Transform>(board.nearContainer.transform);
        var row = board.leaderboardItemPrefab = ui<LeaderboardItem>();
        Text text() => part<Text>(row.gameObject);
        Image image() => part<Image>(row.gameObject);
        row.lbData = new LeaderboardItem.LeaderBoardData
        {
            username = text(), score = text(), rank = text(), prizeTxt = text(), winTxt = text(), avatar = image(), rankImage = image(), avatarBorder = image(), prizeIm = image(), tokenIcon = image(),
            border = part<Transform>(row.gameObject).gameObject, prizeContainer = part<Transform>(row.gameObject).gameObject, rankSprite = new Sprite[4], avatarBorderSpr = new Sprite[5], PrizeSprs = new Sprite[4],
        };
        board.gameObject.SetActive(true);
        // Waits until the near-player section has rows.
        Assert.True(EngineLoop.RunUntil(() => board.nearPlayerContainer.childCount > 0, 5));
        // Exactly ten rows in the best section.
        Assert.Equal(10, board.bestPlayerContainer.childCount);
        Assert.True(board.nearContainer.activeSelf);
        // The player's own row shows rank 11 with its border shown.
        Assert.Contains(board.nearPlayerContainer.GetComponentsInChildren<LeaderboardItem>(true), r => r.lbData.rank.text == "11" && r.lbData.border.activeSelf);
    }

    [Fact]
    public void EventsAreListedRunningComingAndFinished()
    {
        signIn();
        var events = call<EventRoomResult>(cb => api.getEventList(cb)).result.events;
        var now = MainApi.CurrentUtc;
        // Events come back in id order: 1 is running, 2 is shown but not started, and 3 has
        // finished but not expired.
        Assert.Equal(new[] { "1", "2", "3" }, events.Select(e => e.id));
        Assert.True(events[0].startDate < now && now < events[0].finishDate);
        Assert.True(events[1].showDate < now && now < events[1].startDate);
        Assert.True(events[2].finishDate < now && now < events[2].expiryDate);
        Assert.Equal(100, events[0].roomData.match.enterFee);
    }

    [Fact]
    public void EventCardKeepsTheBoardLinkOfAFinishedEvent()
    {
        // Only the finished event 3 is left on the server before sign-in, so no running event
        // reaches the card.
        server.game.data.events.RemoveAll(e => e.id != "3");
        signIn();
        api.eventGames = call<EventRoomResult>(cb => api.getEventList(cb)).result.events;
        var card = ui<EventsManager>();
        GameObject go() => part<Transform>(card.gameObject).gameObject;
        var d = card.eventData = new EventsManager.EventData { grayoutEffects = new GrayoutEffect[0] };
        (card.frames, card.buttons, card.lbTittle, d.frame, d.tittleBtn) = (new Sprite[2], new Sprite[2], part<Text>(card.gameObject), part<Image>(card.gameObject), part<Image>(card.gameObject));
        (d.title, d.descriptionTime, d.endTime, d.entryFee, d.prize) = (part<Text>(card.gameObject), part<Text>(card.gameObject), part<Text>(card.gameObject), part<Text>(card.gameObject), part<Text>(card.gameObject));
        (d.prizeFrame, d.timerFrame, d.snakeOn, d.noEvent, d.snakeOff, d.updateNotif, d.lockIcon) = (go(), go(), go(), go(), go(), go(), go());
        (d.eventButton, d.leaderboardButton, d.LockBtn) = (part<Button>(card.gameObject), part<Button>(card.gameObject), part<Button>(card.gameObject));
        card.gameObject.SetActive(true);
        // noEvent is shown because nothing is running, yet the leaderboard button stays active for
        // event 3.
        Assert.True(d.noEvent.activeSelf);
        Assert.True(d.leaderboardButton.gameObject.activeSelf);
        Assert.Equal("3", d.evGame.id);
    }

    [Fact]
    public void DailyRewardTilesFollowTheProfile()
    {
        signIn();
        var drManager = new GameObject("DRManager").AddComponent<DRManager>();
        var root = drManager.gameObject;
        drManager.timeTxt = part<Text>(root);
        drManager.timerMenuTxt = part<Text>(root);
        drManager.info = new GameObject();
        // Seven tiles, one per day id from 0 to 6, each with three status objects. status(i) is
        // the index of the first active one, compared with the values of DRManager.Status.
        drManager.drItems = Enumerable.Range(0, 7).Select(i =>
        {
            var item = part<DRItem>(root);
            item.dayId = i;
            (item.gemPrizeNum, item.dayTittle, item.dayTxt, item.border) = (part<Text>(root), part<Text>(root), part<Text>(root), new GameObject());
            item.statusObjs = new[] { new GameObject(), new GameObject(), new GameObject() };
            item.chests = new[] { new GameObject(), new GameObject(), new GameObject() };
            return item;
        }).ToArray();
        int status(int i) => Array.FindIndex(drManager.drItems[i].statusObjs, o => o.activeSelf);

        drManager.Init();
        // Before any claim, day 0 is Ready and day 1 NOTReady, and the first tile shows +20.
        Assert.Equal((int)DRManager.Status.Ready, status(0));
        Assert.Equal((int)DRManager.Status.NOTReady, status(1));
        Assert.Equal("+20", drManager.drItems[0].gemPrizeNum.text);

        call<DailyRewardResponse>(cb => api.sendDailyRewardRequset(cb));
        // Init is called again to redraw from the updated profile, which now shows day 0 as
        // Opened.
        drManager.Init();
        Assert.Equal((int)DRManager.Status.Opened, status(0));
        Assert.Equal((int)DRManager.Status.NOTReady, status(1));

        // Moving nextDailytime one second into the past makes the next day claimable without
        // waiting, so day 1 turns Ready.
        UserDataManager.getMyUserData().nextDailytime = MainApi.CurrentUtc.AddSeconds(-1);
        drManager.Init();
        Assert.Equal((int)DRManager.Status.Ready, status(1));
        Assert.Equal((int)DRManager.Status.NOTReady, status(2));
    }

    [Fact]
    public void QuestKindsAdvanceByTheirCounts()
    {
        // No sign-in is needed because the test works directly on a server record.
        var player = server.game.GetPlayer("player");
        // finishTime is two minutes ahead, so none of the quests has ended when the match is
        // counted.
        NumberQuest quest(NumberQuest.Type type, NumberQuest.SumType sum, int reach, int inOnePlay = 0) => new NumberQuest
        {
            type = type, sumType = sum, richToNumber = reach, richToNumberInOnePlay = inOnePlay, finishTime = DateTime.UtcNow.AddMinutes(2),
        };
        var quests = new[]
        {
            quest(NumberQuest.Type.lader, NumberQuest.SumType.AtAll, 7),
            quest(NumberQuest.Type.lader, NumberQuest.SumType.AtAll, 2),
            quest(NumberQuest.Type.snake, NumberQuest.SumType.InOnePlay, 2, 3),
            quest(NumberQuest.Type.hited, NumberQuest.SumType.InOnePlay, 2, 4),
            quest(NumberQuest.Type.hit, NumberQuest.SumType.AtAll, 1),
            quest(NumberQuest.Type.win, NumberQuest.SumType.AtAll, 1),
            quest(NumberQuest.Type.winWithotKill, NumberQuest.SumType.AtAll, 1),
            quest(NumberQuest.Type.token, NumberQuest.SumType.InOnePlay, 2, 2),
        };
        player.questData.quests.AddRange(quests);

        // One winning match with 3 ladders, 3 snakes, 3 hits taken, 1 kill and 2 tokens.
        Handlers.onMatchEnd(player, null, new ExtraParm { lader = 3, snake = 3, takeHit = 3, kill = 1 }, 2, true);
        // Ladder AtAll 7 counts 3 and is not done; ladder AtAll 2 stops at 2 and is done. Snake
        // needs 3 in one play and 3 meets it, giving 1 of 2. Hited needs 4 in one play and 3 falls
        // short, giving 0. Hit counts the kill: 1, done. Win: 1, done. winWithotKill gets 0
        // because there was a kill. Token needs 2 in one play and 2 meets it, giving 1 of 2.
        Assert.Equal(new[] { 3, 2, 1, 0, 1, 1, 0, 1 }, quests.Select(q => q.colloctedNumber));
        Assert.Equal(new[] { false, true, false, false, true, true, false, false }, quests.Select(q => q.state == Quest.State.Done));
    }
}
