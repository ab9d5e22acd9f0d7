using System.Collections.Generic;
using System.Linq;
using GameData;
using Norvenex.GameLogic;
using Norvenex.GameMessage;
using Norvenex.MetaMessage;
using RALVORIA.Client;
using RALVORIA.PrivelixGameCenter;
using RALVORIAStandalone.Core.ClientMessage;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

/// <summary>
/// Online matches against the stand-in server: a table asked for as TableItem asks, and the room played through the
/// messages the menu's terminal (GameTerminalFinal) sends, driven as GameController drives it, on the client's logic
/// built from the MatchResult as create_logic builds it, less the view.
/// </summary>
public class OnlineMatchTests : ServerTest
{
    GameTerminalFinal terminal;

    readonly Views views = new Views();

    void menu()
    {
        server.game.settings.botWait = 500;
        signIn();
        menuStart();
    }

    // The menu's start as MenuManager.Start makes it: a new terminal, then ImReadyToMatch.
    void menuStart()
    {
        terminal = new GameTerminalFinal();
        AbstractGameTerminal.terminal = terminal;
        MatchFindingApi.Instance.game_terminal = terminal;
        Assert.Null(call<MatchRequestResponse>(cb => MatchFindingApi.Instance.sendImReady(cb)).error);
    }

    static MatchRequestResponse askForTable(int table = 1)
    {
        var (error, result) = call<MatchRequestResponse>(cb => MatchFindingApi.Instance.sendMatchRequest(table, null, cb));
        Assert.Null(error);
        return result;
    }

    /// <summary>Waits for the pushed MatchResult, then builds the logic as create_logic does, less the view.</summary>
    GameLogic enterRoom()
    {
        Assert.True(EngineLoop.RunUntil(() => terminal.start_msg != null, 10));
        var m = terminal.start_msg;
        var logic = terminal.gameLogic = new GameLogic(m.match.boardMap ?? BoardMap.LoadFromString(BoardMap.LoadString(m.match.mapId)), m.maxTurnTime, 2);
        foreach (var user in m.users)
        {
            var p = logic.addPlayerToRole(user.Key, -1);
            p.setState(m.game_state.current_state.players.FindLast(x => x.role == user.Key));
            p.userId = user.Value;
            if (user.Value == DravoliaAuthentication.cachedUserId)
                logic.myPlayer = p;
        }
        logic.room_start_time = m.start_time;
        logic.handler = views;
        logic.fetcher = terminal;
        logic.timeProvider = terminal.time_provider;
        logic.loadFromState(m.game_state);
        return logic;
    }

    /// <summary>One frame of GameController: the terminal's update, and on my turn RollDie, then OnDieSelect.</summary>
    void play(GameLogic logic)
    {
        terminal.update();
        if (logic.currentRole != logic.myPlayer.role)
            return;
        if (logic.state == GameLogic.State.WToRoll && logic.roledTurn != logic.turn_id)
        {
            logic.roledTurn = logic.turn_id;
            terminal.RollTheDie();
        }
        for (int i = 0; i < 2; i++)
            if (logic.state == GameLogic.State.WToMove && logic.dices[i].state == GameLogic.Dice.State.WToPlay)
                terminal.MovePiece(i);
    }

    /// <summary>Another player on its own connection, seated at the same table first.</summary>
    Client otherPlayer(List<RoomMsg> received, int table = 1)
    {
        var account = server.accounts.SignUp();
        var client = new Client(account.userId, account.loginToken);
        client.AddListener(Client.ClientEventType.RoomMessage, e => received.Add(((Client.RoomMessageEventArgs)e).message));
        client.Connect(server.Url.Replace("http://", "ws://"));
        seat(client, table);
        return client;
    }

    static void seat(Client client, int table = 1) => Assert.True(call<MatchRequestResponse>(cb => client.SendRPC(new MatchRequest { matchId = table }, cb)).result.res);

    static void leave(Client client) => Assert.True(call<MatchCancelResult>(cb => client.SendRPC(new MatchCancel(), cb)).result.res);

    /// <summary>A waiting panel's player card, inactive (a free slot) until a player fills it.</summary>
    static PlayerInfoMM card(Transform container = null)
    {
        var c = ui<PlayerInfoMM>(container);
        (c.borderImage, c.avatarBack, c.avatar, c.ringMyAvater, c.card, c.timerIndicator, c.coopContainer, c.coopIconIm) =
            (ui<Image>(), ui<Image>(), ui<Image>(), ui<Image>(), ui<Image>(), ui<Image>(), ui<Image>(), ui<Image>());
        c.username = ui<Text>();
        (c.borderColors, c.timerSprites, c.coopIcons) = (new Sprite[4], new Sprite[4], new Sprite[2]);
        return c;
    }

    /// <summary>
    /// The waiting panel as MenuScene holds it (the player's card and one container per opponent card), handed the
    /// table's reply as TableItem hands it.
    /// </summary>
    T waitingPanel<T>(int opponents, int table) where T : SearchMMManager
    {
        var panel = new GameObject("MMWaiting").AddComponent<T>();
        (panel.timer, panel.tableTittle, panel.colorText, panel.tableIcon) = (ui<Text>(), ui<Text>(), ui<Text>(), ui<Image>());
        panel.spritesBagde = new Sprite[7];
        panel.oppPlayerContainer = Enumerable.Range(0, opponents).Select(_ => part<Transform>(panel.gameObject)).ToArray();
        panel.oppPlayers = panel.oppPlayerContainer.Select(t => card(t)).ToArray();
        panel.currentPlayerInfo = card();
        if (panel is CoopManager coop)
        {
            (coop.teamPlayerInfo, coop.prizeTxt, coop.teamColorTxt, coop.spriteBagde) = (card(), ui<Text>(), ui<Text>(), new Sprite[7]);
            (coop.teamBadges, coop.badgeSprites) = (new[] { ui<Image>(), ui<Image>(), ui<Image>(), ui<Image>() }, new Sprite[2]);
            coop.coopHands = new[] { new GameObject(), new GameObject() };
            coop.findingTxt = new[] { new GameObject(), new GameObject() };
        }
        var reply = askForTable(table);
        terminal.searchMMManager = panel;
        if (panel is CoopManager)
            panel.InitCoop(reply, reply.match);
        else
            panel.Init(reply, reply.match);
        terminal.updateState(reply);
        return panel;
    }

    static string[] shown(SearchMMManager panel) =>
        panel.oppPlayers.Where(c => c.gameObject.activeSelf).Select(c => c.data.userData.id).OrderBy(id => id).ToArray();

    [Fact]
    public void TheWaitingPanelsShowEachPlayerOnceAndTheTeammateOnTheTeamCard()
    {
        server.game.settings.botWait = 60000;
        signIn();
        menuStart();
        var ids = new Dictionary<Client, string>();
        Client other(int table) { var c = otherPlayer(new List<RoomMsg>(), table); ids[c] = c.UserId; return c; }

        // A player who left the lobby and comes back while another took the card they had keeps a card of their own.
        var (a, b, c) = (other(1), other(1), other(1));
        leave(a);
        leave(b);
        var panel = waitingPanel<SearchMMManager>(3, 1);
        Assert.Equal(new[] { ids[c] }, shown(panel));
        leave(c);
        Assert.True(EngineLoop.RunUntil(() => shown(panel).Length == 0, 10));
        var d = other(1);
        Assert.True(EngineLoop.RunUntil(() => shown(panel).Length == 1, 10));
        seat(c);
        Assert.True(EngineLoop.RunUntil(() => shown(panel).Length == 2, 10));
        Assert.Equal(new[] { ids[c], ids[d] }.OrderBy(id => id), shown(panel));
        leave(c);
        leave(d);
        call<MatchCancelResult>(cb => MatchFindingApi.Instance.sendMatchCancel(cb));

        // At the teams' table a teammate seated before the player is on the team card, and a teammate who leaves does
        // not count as an opponent gone: the opponents' hand shows when the second opponent comes.
        var (mate, opponent) = (other(3), other(3));
        var coop = waitingPanel<CoopManager>(2, 3);
        Assert.True(coop.teamPlayerInfo.gameObject.activeSelf);
        Assert.Equal(ids[mate], coop.teamPlayerInfo.data.userData.id);
        Assert.Equal(new[] { ids[opponent] }, shown(coop));
        leave(mate);
        Assert.True(EngineLoop.RunUntil(() => !coop.teamPlayerInfo.gameObject.activeSelf, 10));
        var newMate = other(3);
        Assert.True(EngineLoop.RunUntil(() => coop.teamPlayerInfo.gameObject.activeSelf, 10));
        var second = other(3);
        Assert.True(EngineLoop.RunUntil(() => shown(coop).Length == 2, 10));
        Assert.Equal(ids[newMate], coop.teamPlayerInfo.data.userData.id);
        Assert.True(coop.coopHands[1].activeSelf);
        foreach (var client in ids.Keys)
            client.Dispose();
    }

    [Fact]
    public void ATimeSyncReplyWhileGameSceneLoadsSyncsTheMatchClock()
    {
        menu();
        askForTable();
        Assert.True(EngineLoop.RunUntil(() => terminal.start_msg != null, 10));
        // The reply comes before GameScene's controller has the logic built.
        EngineLoop.RunFor(1);
        var logic = enterRoom();
        terminal.passTurn(logic.turn_id);
        Assert.Equal(logic.turn_id, logic.passdTurn);
    }

    [Fact]
    public void TableMatchAgainstTheServersBotsPlaysToItsEndAndPaysThePrize()
    {
        server.game.settings.turnTime = 500;
        menu();
        var me = UserDataManager.getMyUserData();
        var lobby = askForTable();
        Assert.True(lobby.res);
        Assert.Equal(me.id, Assert.Single(lobby.users).userId);

        var logic = enterRoom();
        Assert.Equal(4, terminal.start_msg.users.Count);
        Assert.True(EngineLoop.RunUntil(() =>
        {
            play(logic);
            return me.win + me.lose > 0;
        }, 90));

        // The bots' moves come later than this turn time, so they are kicked on their third timeout.
        Assert.Equal(GameLogic.State.EndGame, logic.state);
        Assert.NotEqual(0, logic.myPlayer.pieces[0].currentCell.index);
        var end = views.seen.OfType<GameLogic.EndGameData>().Last();
        Assert.Equal(me.id, end.winerUserId);
        Assert.Equal(90, end.prizes[logic.myPlayer.role]);
        Assert.Equal(1, me.win);
        Assert.Equal(500 - 50 + 90, me.gem);
    }

    [Fact]
    public void ATableShortOfItsFeeIsRefusedAndACancelledRequestStartsNoMatch()
    {
        menu();
        var me = server.game.GetPlayer(DravoliaAuthentication.cachedUserId);
        me.profile.gem = 40;
        Assert.False(askForTable().res);
        Assert.Null(me.lobby);

        me.profile.gem = 500;
        server.game.settings.botWait = 5000;
        Assert.True(askForTable().res);
        Assert.True(call<MatchCancelResult>(cb => MatchFindingApi.Instance.sendMatchCancel(cb)).result.res);
        EngineLoop.RunFor(1.5);
        Assert.Null(terminal.start_msg);
        Assert.Null(me.room);
        Assert.Equal(500, me.profile.gem);
        Assert.False(call<MatchCancelResult>(cb => MatchFindingApi.Instance.sendMatchCancel(cb)).result.res);
    }

    [Fact]
    public void ARollAndAMoveOutOfTurnAreRefusedAndAPlayerWhoLeftStaysOut()
    {
        var received = new List<RoomMsg>();
        menu();
        var other = otherPlayer(received);
        askForTable();
        var logic = enterRoom();
        Assert.NotEqual(logic.myPlayer.role, logic.currentRole);

        terminal.RollTheDie();
        terminal.MovePiece(0);
        // Handled after the two, so the other player has by then all they caused.
        terminal.sendReserveMsg(ReserveChatMsg.Type.Emoji, "1");
        Assert.True(EngineLoop.RunUntil(() => received.OfType<ReserveChatMsg>().Any(), 10));
        Assert.DoesNotContain(received, m => m is GameDiceResult || m is GameMoveResult);
        var master = server.game.GetPlayer(DravoliaAuthentication.cachedUserId).room.logic;
        Assert.Equal(GameLogic.State.WToRoll, master.state);
        Assert.Equal(0, master.section_id);

        // Left through the game scene's leave button; back on the menu the room is not pushed again.
        GameController.Instance = ui<GameController>();
        GameController.Instance.gameLogic = logic;
        ui<GameSceneManager>().LeavingTheRoom();
        menuStart();
        EngineLoop.RunFor(0.5);
        Assert.Null(terminal.start_msg);
        Assert.Null(server.game.GetPlayer(DravoliaAuthentication.cachedUserId).room);
        other.Dispose();
    }

    [Fact]
    public void AChatMessageInARoomReachesTheOtherPlayerWithRoleAndUser()
    {
        var received = new List<RoomMsg>();
        menu();
        var other = otherPlayer(received);
        Assert.Equal(2, askForTable().users.Count);
        Assert.True(EngineLoop.RunUntil(() => terminal.start_msg != null, 10));

        terminal.sendReserveMsg(ReserveChatMsg.Type.Emoji, "5");
        Assert.True(EngineLoop.RunUntil(() => received.OfType<ReserveChatMsg>().Any(), 10));
        var chat = received.OfType<ReserveChatMsg>().Single();
        Assert.Equal(terminal.roomId, chat.roomId);
        Assert.Equal(DravoliaAuthentication.cachedUserId, chat.userId);
        Assert.Equal(terminal.start_msg.users.Single(u => u.Value == chat.userId).Key, chat.role);
        Assert.Equal("5", chat.msgCodeOrText);
        other.Dispose();
    }
}
