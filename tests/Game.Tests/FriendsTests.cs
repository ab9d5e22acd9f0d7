using System;
using System.Collections.Generic;
using System.Linq;
using Norvenex.Entity;
using Norvenex.MetaMessage;
using Norvenex.PWF.Messages;
using RALVORIA.Client;
using RALVORIA.Common;
using RALVORIAStandalone.Core.ClientMessage;
using UnityEngine;
using UnityEngine.UI;
using Xunit;
using static Norvenex.PWF.Messages.PwfState.UserState.InvitationStatus;

/// <summary>
/// Friends and play-with-friends through PwfApi and the real client, against the stand-in server with a second
/// player connected on its own Client.
/// </summary>
public class FriendsTests : ServerTest
{
    /// <summary>The second player: signed up through the account service, its pushes kept in order.</summary>
    class Other
    {
        public string id;
        public Client client;
        public readonly List<BaseMsg> pushes = new List<BaseMsg>();
    }

    Other other;

    public override void Dispose()
    {
        other?.client.Dispose();
        base.Dispose();
    }

    Other connectOther()
    {
        var account = server.accounts.SignUp();
        other = new Other { id = account.userId, client = new Client(account.userId, account.loginToken) };
        other.client.AddListener(Client.ClientEventType.DirectMessage, e => other.pushes.Add(((Client.DirectMessageEventArgs)e).body));
        other.client.Connect(Config.wsUrl);
        Assert.True(EngineLoop.RunUntil(() => other.client.SessionState == Client.ClientEventType.SessionStarted));
        return other;
    }

    T otherCall<T>(RPCMsg req) where T : RPCMsg => call<T>(cb => other.client.SendRPC(req, cb)).result;

    [Fact]
    public void AddFindBlockAndUnblockAFriend()
    {
        signIn();
        var b = connectOther();
        var me = UserDataManager.getMyUserData();
        // A listener that takes itself off on its first push leaves the client running.
        var once = 0;
        Action<Client.ClientEventArgs> onceListener = null;
        onceListener = e => { once++; b.client.RemoveListener(Client.ClientEventType.DirectMessage, onceListener); };
        b.client.AddListener(Client.ClientEventType.DirectMessage, onceListener);

        Assert.True(call<BooleanRPCResult>(cb => PwfApi.Instance.sendAddFreindRequest(b.id, true, cb)).result.res);
        var friends = FriendsManager.getFreinds(me);
        Assert.True(EngineLoop.RunUntil(() => friends.data.Any(u => u.id == b.id)));
        // A friend both ways: the other player is told and has me in its list.
        Assert.True(EngineLoop.RunUntil(() => b.pushes.OfType<AddFriendsListResult>().Any(x => x.user_id == me.id)));
        Assert.Contains(me.id, otherCall<GetFriendsListResult>(new GetFriendsListRequst()).users);
        Assert.Equal(1, once);

        var profile = RalbeZa.RalbeZa.Instance.getUserProfile2(b.id, TimeSpan.Zero);
        Assert.True(EngineLoop.RunUntil(() => profile.displayName != ""));
        var found = call<SearchUserListByNameResult>(cb => PwfApi.Instance.searchUserListByNameRequst(profile.displayName, cb)).result;
        Assert.Contains(found.users, u => u.id == b.id);

        Assert.True(call<BooleanRPCResult>(cb => PwfApi.Instance.sendBlockRequest(b.id, true, cb)).result.res);
        var blocks = FriendsManager.getBlocks(me);
        Assert.True(EngineLoop.RunUntil(() => blocks.data.Any(u => u.id == b.id)));
        Assert.True(call<BooleanRPCResult>(cb => PwfApi.Instance.sendBlockRequest(b.id, false, cb)).result.res);
        Assert.DoesNotContain(blocks.data, u => u.id == b.id);
    }

    [Fact]
    public void InviteAFriendWhoAcceptsAndStartTheMatch()
    {
        signIn();
        var b = connectOther();
        var me = UserDataManager.getMyUserData();

        PwfProccess lobby = null;
        PwfApi.Instance.sendPwfCreateMatchRequest("", new List<string> { b.id }, (e, p) => lobby = p);
        Assert.True(EngineLoop.RunUntil(() => lobby != null));
        Assert.Equal(Pending, lobby.usersState[b.id].state);
        Assert.Equal(1, lobby.joinedUsers);

        // The invited player is told, finds the invitation in its list and accepts it.
        Assert.True(EngineLoop.RunUntil(() => b.pushes.OfType<PwfUpdateEvent>().Any(x => x.matchingProccessId == lobby.id)));
        Assert.Equal(Pending, otherCall<GetInvitesListResult>(new GetInvitesListRequst()).rooms.Single(r => r.id == lobby.id).usersState[b.id].state);
        Assert.True(otherCall<PwfClientAnswerResponse>(new PwfClientAnswer(lobby.id) { type = PwfClientAnswer.Type.accept }).res);

        // The host's lobby changes with the answer.
        Assert.True(EngineLoop.RunUntil(() => lobby.joinedUsers == 2));
        Assert.Equal(Accept, lobby.usersState[b.id].state);

        // The host starts it: the lobby closes for both as a started game, and both get the match's room.
        var terminal = new GameTerminalFinal();
        AbstractGameTerminal.terminal = MatchFindingApi.Instance.game_terminal = terminal;
        Assert.True(call<BooleanRPCResult>(cb => PwfApi.Instance.sendPwfCreateFinalizeRequest(lobby.id, cb)).result.res);
        Assert.True(EngineLoop.RunUntil(() => terminal.roomId != null && !PwfApi.Instance.getProccessList().ContainsKey(lobby.id)));
        AbstractGameTerminal.terminal = MatchFindingApi.Instance.game_terminal = null;
        Assert.Equal(new[] { me.id, b.id }, terminal.start_msg.users.OrderBy(x => x.Key).Select(x => x.Value));
        Assert.True(EngineLoop.RunUntil(() => b.pushes.OfType<MatchResult>().Any(x => x.roomId == terminal.roomId)));
        Assert.Contains(b.pushes.OfType<PwfCloseServerEvent>(), x => x.matchingProccessId == lobby.id && x.closeType == PwfCloseServerEvent.CloseType.GameStarted);
    }

    [Fact]
    public void AnInviteToAPlayerWhoBlockedYouIsRefused()
    {
        signIn();
        var b = connectOther();
        var me = UserDataManager.getMyUserData();
        Assert.True(otherCall<BooleanRPCResult>(new BlockRequest { targetUserId = me.id, isAdd = true }).res);

        PwfProccess lobby = null;
        PwfApi.Instance.sendPwfCreateMatchRequest("", new List<string> { b.id }, (e, p) => lobby = p);
        // The client's calls are answered in turn: when the list comes, the invitation was answered.
        Assert.Empty(call<GetInvitesListResult>(cb => PwfApi.Instance.getInvitesListRequst2((e, r, active) => cb(e, r))).result.rooms);
        Assert.Null(lobby);
        Assert.Equal(0, PwfApi.Instance.getProccessList().Count);
        Assert.Empty(otherCall<GetInvitesListResult>(new GetInvitesListRequst()).rooms);
        Assert.DoesNotContain(b.pushes, x => x is PwfUpdateEvent);
    }

    [Fact]
    public void AnAnswerToAnExpiredInvitationFindsNoLobby()
    {
        signIn();
        var b = connectOther();
        var me = UserDataManager.getMyUserData();
        var id = otherCall<PwfCreateMatchResponse>(new PwfCreateMatchRequest { invitedUsers = new List<string> { me.id } }).matchingProccessId;
        Assert.True(EngineLoop.RunUntil(() => PwfApi.Instance.getProccessList().ContainsKey(id)));

        server.game.GetPlayer(me.id).friendlyMatches.Single(x => x.id == id).finish_time = DateTime.UtcNow;
        var answer = call<PwfClientAnswerResponse>(cb => PwfApi.Instance.sendPwfClientInviteClientAnswer(id, PwfClientAnswer.Type.accept, cb)).result;
        Assert.False(answer.res);
        Assert.Equal(PwfClientAnswerResponse.JoinResponseType.NotExist, answer.msg);
        Assert.False(PwfApi.Instance.getProccessList().ContainsKey(id));
    }

    [Fact]
    public void AFourthFriendIsNotSelected()
    {
        signIn();
        var pwf = ui<PWFManager>();
        (pwf.inviteBtn, pwf.btnGrayOut, pwf.tipTxt, pwf.infoMatch) = (ui<Button>(), ui<GrayoutEffect>(), ui<Text>(), ui<Text>());
        pwf.entryTxt = ui<Text>(ui<Transform>());
        PWFManager.Instance = pwf;
        var rows = Enumerable.Range(1, 4).Select(i =>
        {
            var row = ui<FriendItem>();
            row.friendItemData = new FriendItem.FriendItemData
            {
                displayName = ui<Text>(), Frame = ui<Image>(), avatarBack = ui<Image>(), inviteBtn = ui<Button>(),
                statusObjs = Enumerable.Range(0, 4).Select(_ => new GameObject()).ToArray(),
            };
            (row.userData, row.pWFManager) = (UserDataManager.getUserData("friend" + i), pwf);
            return row;
        }).ToList();

        rows.ForEach(x => x.SelectFriend());
        Assert.Equal(rows.Take(3).Select(x => x.userData), pwf.selectedFriends);
        Assert.Equal(FriendItem.FriendStatus.ReadyToRefuse, rows[2].friendItemData.friendStatus);
        Assert.NotEqual(FriendItem.FriendStatus.ReadyToRefuse, rows[3].friendItemData.friendStatus);
    }
}
