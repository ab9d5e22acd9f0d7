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

    static MatchRequestResponse askForTable()
    {
        var (error, result) = call<MatchRequestResponse>(cb => MatchFindingApi.Instance.sendMatchRequest(1, null, cb));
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
        logic.timeProvider = terminal.time_provider = new ServerTimeProvider();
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
    Client otherPlayer(List<RoomMsg> received)
    {
        var account = server.accounts.SignUp();
        var client = new Client(account.userId, account.loginToken);
        client.AddListener(Client.ClientEventType.RoomMessage, e => received.Add(((Client.RoomMessageEventArgs)e).message));
        client.Connect(server.Url.Replace("http://", "ws://"));
        var (error, result) = call<MatchRequestResponse>(cb => client.SendRPC(new MatchRequest { matchId = 1 }, cb));
        Assert.True(result.res);
        return client;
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
