/*
 * Tests the friends and play-with-friends flows, each signing in the local player through
 * ServerTest and, where a second player is needed, signing up another through the server's account
 * service and connecting it on a Client of its own. The local player's requests go through PwfApi
 * and FriendsManager and are awaited with call or EngineLoop.RunUntil, while the second player's
 * requests go straight out as RPCs through otherCall. The second player's direct-message pushes
 * are kept in arrival order so tests can look for a push of a given type. Some tests change server
 * state directly (pushing a state list, expiring a match, swapping an RPC handler) to reach cases
 * a client cannot cause. The UI tests build PWFManager and FriendItem on inactive objects, filling
 * only the fields they assign.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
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
        /// <summary>
        /// Filled by the DirectMessage listener added in connectOther; tests search it with OfType.
        /// </summary>
        public readonly List<BaseMsg> pushes = new List<BaseMsg>();
    }

    /// <summary>
    /// Set by connectOther and still null in tests that never connect a second player, which is why
    /// Dispose uses the null-conditional.
    /// </summary>
    Other other;

    public override void Dispose()
    {
        // The second client is disposed before base.Dispose stops the server.
        other?.client.Dispose();
        base.Dispose();
    }

    /// <summary>
    /// Signs up a fresh account, connects it and runs frames until its session starts, failing the
    /// test if it does not; the listener is added before Connect so pushes that arrive right after
    /// connecting are recorded.
    /// </summary>
    Other connectOther()
    {
        var account = server.accounts.SignUp();
        other = new Other { id = account.userId, client = new Client(account.userId, account.loginToken) };
        other.client.AddListener(Client.ClientEventType.DirectMessage, e => other.pushes.Add(((Client.DirectMessageEventArgs)e).body));
        other.client.Connect(Config.wsUrl);
        Assert.True(EngineLoop.RunUntil(() => other.client.SessionState == Client.ClientEventType.SessionStarted));
        return other;
    }

    /// <summary>
    /// Sends the request on the second player's client and runs frames until its callback answers;
    /// the error part of the answer is dropped and only the result is returned.
    /// </summary>
    T otherCall<T>(RPCMsg req) where T : RPCMsg => call<T>(cb => other.client.SendRPC(req, cb)).result;

    [Fact]
    public void AddFindBlockAndUnblockAFriend()
    {
        signIn();
        var b = connectOther();
        var me = UserDataManager.getMyUserData();
        // A listener that takes itself off on its first push leaves the client running.
        var once = 0;
        // Declared as null first so the lambda can refer to itself when it removes itself.
        Action<Client.ClientEventArgs> onceListener = null;
        onceListener = e => { once++; b.client.RemoveListener(Client.ClientEventType.DirectMessage, onceListener); };
        b.client.AddListener(Client.ClientEventType.DirectMessage, onceListener);

        Assert.True(call<BooleanRPCResult>(cb => PwfApi.Instance.sendAddFreindRequest(b.id, true, cb)).result.res);
        var friends = FriendsManager.getFreinds(me);
        // The list object fills in asynchronously, so frames run until the new friend shows up in
        // it.
        Assert.True(EngineLoop.RunUntil(() => friends.data.Any(u => u.id == b.id)));
        // A friend both ways: the other player is told and has me in its list.
        Assert.True(EngineLoop.RunUntil(() => b.pushes.OfType<AddFriendsListResult>().Any(x => x.user_id == me.id)));
        Assert.Contains(me.id, otherCall<GetFriendsListResult>(new GetFriendsListRequst()).users);
        // The self-removing listener counted only the first push it saw.
        Assert.Equal(1, once);
        // The server tells of the friend's state.
        var row = new UserStateListResult.Row { userId = b.id, type = UserDataEsencial.ActivityState.inGame };
        // The state list is pushed by the server to the local player, not sent by the other
        // client; the client is expected to copy the row's activity state onto its cached user
        // data for that id.
        server.game.Push(me.id, new UserStateListResult { data = new List<UserStateListResult.Row> { row } });
        Assert.True(EngineLoop.RunUntil(() => UserDataManager.getUserData(b.id).activityState == row.type));

        var profile = RalbeZa.RalbeZa.Instance.getUserProfile2(b.id, TimeSpan.Zero);
        // An empty displayName is treated as not loaded yet; the search below needs the real name.
        Assert.True(EngineLoop.RunUntil(() => profile.displayName != ""));
        var found = call<SearchUserListByNameResult>(cb => PwfApi.Instance.searchUserListByNameRequst(profile.displayName, cb)).result;
        Assert.Contains(found.users, u => u.id == b.id);

        Assert.True(call<BooleanRPCResult>(cb => PwfApi.Instance.sendBlockRequest(b.id, true, cb)).result.res);
        var blocks = FriendsManager.getBlocks(me);
        Assert.True(EngineLoop.RunUntil(() => blocks.data.Any(u => u.id == b.id)));
        Assert.True(call<BooleanRPCResult>(cb => PwfApi.Instance.sendBlockRequest(b.id, false, cb)).result.res);
        // The unblock is checked without running more frames, so the blocks list must have dropped
        // the user by the time the callback answers.
        Assert.DoesNotContain(blocks.data, u => u.id == b.id);
    }

    [Fact]
    public void InviteAFriendWhoAcceptsAndStartTheMatch()
    {
        signIn();
        var b = connectOther();
        var me = UserDataManager.getMyUserData();

        PwfProccess lobby = null;
        // The callback sets lobby, which stays null until the create request is answered.
        PwfApi.Instance.sendPwfCreateMatchRequest("", new List<string> { b.id }, (e, p) => lobby = p);
        Assert.True(EngineLoop.RunUntil(() => lobby != null));
        Assert.Equal(Pending, lobby.usersState[b.id].state);
        // Right after creation the invited player is Pending and only the host counts as joined.
        Assert.Equal(1, lobby.joinedUsers);

        // The invited player is told, finds the invitation in its list and accepts it.
        Assert.True(EngineLoop.RunUntil(() => b.pushes.OfType<PwfUpdateEvent>().Any(x => x.matchingProccessId == lobby.id)));
        // The second player sees the same Pending state in its own invitations list before it
        // accepts.
        Assert.Equal(Pending, otherCall<GetInvitesListResult>(new GetInvitesListRequst()).rooms.Single(r => r.id == lobby.id).usersState[b.id].state);
        Assert.True(otherCall<PwfClientAnswerResponse>(new PwfClientAnswer(lobby.id) { type = PwfClientAnswer.Type.accept }).res);

        // The host's lobby changes with the answer.
        Assert.True(EngineLoop.RunUntil(() => lobby.joinedUsers == 2));
        Assert.Equal(Accept, lobby.usersState[b.id].state);

        // The host starts it: the lobby closes for both as a started game, and both get the match's room.
        var terminal = new GameTerminalFinal();
        // The terminal is set in both static places the client reads, so the match start reaches
        // it; both are cleared once the room has arrived.
        AbstractGameTerminal.terminal = MatchFindingApi.Instance.game_terminal = terminal;
        Assert.True(call<BooleanRPCResult>(cb => PwfApi.Instance.sendPwfCreateFinalizeRequest(lobby.id, cb)).result.res);
        Assert.True(EngineLoop.RunUntil(() => terminal.roomId != null && !PwfApi.Instance.getProccessList().ContainsKey(lobby.id)));
        AbstractGameTerminal.terminal = MatchFindingApi.Instance.game_terminal = null;
        // Keys of users are roles and values are user ids, so ordering by role expects the host in
        // the lower role and the invited friend in the next.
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
        // The second player blocks the local player through a direct RPC before any invitation is
        // made.
        Assert.True(otherCall<BooleanRPCResult>(new BlockRequest { targetUserId = me.id, isAdd = true }).res);

        PwfProccess lobby = null;
        PwfApi.Instance.sendPwfCreateMatchRequest("", new List<string> { b.id }, (e, p) => lobby = p);
        // The client's calls are answered in turn: when the list comes, the invitation was answered.
        Assert.Empty(call<GetInvitesListResult>(cb => PwfApi.Instance.getInvitesListRequst2((e, r, active) => cb(e, r))).result.rooms);
        // No lobby was handed back, the client tracks no process, and the blocking player neither
        // holds an invitation nor got an update push.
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
        // Here the second player hosts and invites the local player; the returned process id is
        // then awaited in the local client's process list.
        var id = otherCall<PwfCreateMatchResponse>(new PwfCreateMatchRequest { invitedUsers = new List<string> { me.id } }).matchingProccessId;
        Assert.True(EngineLoop.RunUntil(() => PwfApi.Instance.getProccessList().ContainsKey(id)));

        // The invitation is expired on the server by setting the stored match's finish_time to
        // now, so the accept that follows finds no lobby.
        server.game.GetPlayer(me.id).friendlyMatches.Single(x => x.id == id).finish_time = DateTime.UtcNow;
        var answer = call<PwfClientAnswerResponse>(cb => PwfApi.Instance.sendPwfClientInviteClientAnswer(id, PwfClientAnswer.Type.accept, cb)).result;
        Assert.False(answer.res);
        Assert.Equal(PwfClientAnswerResponse.JoinResponseType.NotExist, answer.msg);
        // The client drops the process once the answer says it does not exist.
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
        // Rows for four user ids got through getUserData; these ids are not signed-up players.
        var rows = Enumerable.Range(1, 4).Select(i =>
        {
            var row = friendRow();
            (row.userData, row.pWFManager) = (UserDataManager.getUserData("friend" + i), pwf);
            return row;
        }).ToList();

        rows.ForEach(x => x.SelectFriend());
        // Only the first three selections are kept, so the fourth is turned away.
        Assert.Equal(rows.Take(3).Select(x => x.userData), pwf.selectedFriends);
        Assert.Equal(FriendItem.FriendStatus.ReadyToRefuse, rows[2].friendItemData.friendStatus);
        Assert.NotEqual(FriendItem.FriendStatus.ReadyToRefuse, rows[3].friendItemData.friendStatus);
    }

    /// <summary>A friend row as the friends screen's, with its texts, images and its four status objects.</summary>
    static FriendItem friendRow()
    {
        // The row's object is inactive; displayName is a child Text under it, while the images and
        // button sit on separate objects.
        var row = ui<FriendItem>();
        row.friendItemData = new FriendItem.FriendItemData
        {
            displayName = part<Text>(row.gameObject), Frame = ui<Image>(), avatarBack = ui<Image>(), inviteBtn = ui<Button>(),
            avatar = ui<Image>(), onlineStatus = ui<Image>(), statusObjs = Enumerable.Range(0, 4).Select(_ => new GameObject()).ToArray(),
        };
        return row;
    }

    /// <summary>A friends list that failed once is asked for again on the next look; a look-up by name keeps the friends it starts.</summary>
    [Fact]
    public void AFailedFriendsListIsAskedAgainAndLookedUpByName()
    {
        signIn();
        var b = connectOther();
        var me = UserDataManager.getMyUserData();
        Assert.True(call<BooleanRPCResult>(cb => PwfApi.Instance.sendAddFreindRequest(b.id, true, cb)).result.res);
        var profile = RalbeZa.RalbeZa.Instance.getUserProfile2(b.id, TimeSpan.Zero);
        Assert.True(EngineLoop.RunUntil(() => profile.displayName != ""));

        // As after a start: the list is not asked for yet, and the first ask fails.
        typeof(FriendsManager).GetField("friends", BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, null);
        var list = server.game.rpcHandlers[typeof(GetFriendsListRequst)];
        int asked = 0;
        // The first ask throws on the server and every later one goes to the original handler kept
        // in list.
        server.game.rpcHandlers[typeof(GetFriendsListRequst)] = (s, r) => ++asked == 1 ? throw new InvalidOperationException("down") : list(s, r);
        var friends = FriendsManager.getFreinds(me);
        // The client's calls are answered in turn: when the invitations come, the failed list has come.
        call<GetInvitesListResult>(cb => PwfApi.Instance.getInvitesListRequst2((e, r, active) => cb(e, r)));
        Assert.Equal(1, asked);
        // A second getFreinds after the failure returns the same list object, and that object is
        // then filled by the new ask.
        Assert.Same(friends, FriendsManager.getFreinds(me));
        Assert.True(EngineLoop.RunUntil(() => friends.data.Contains(profile)));

        // The first three letters in upper case still find the friend, so the filter ignores case;
        // the name must have at least three characters or Substring throws.
        Assert.Equal(new[] { profile }, FriendsManager.getFreindsByFilter(me, profile.displayName.Substring(0, 3).ToUpper()).data);
        Assert.Empty(FriendsManager.getFreindsByFilter(me, "#" + profile.displayName).data);
    }

    /// <summary>
    /// The friends screen opened with a friend who is also blocked: the block list shows the block loaded before, and
    /// the friends tab, chosen while the search field holds the start of the friend's name, lists the friend found.
    /// </summary>
    [Fact]
    public void TheFriendsScreenShowsLoadedBlocksAndSearchesFriends()
    {
        signIn();
        var b = connectOther();
        var me = UserDataManager.getMyUserData();
        var profile = RalbeZa.RalbeZa.Instance.getUserProfile2(b.id, TimeSpan.Zero);
        Assert.True(EngineLoop.RunUntil(() => profile.displayName != ""));
        Assert.True(call<BooleanRPCResult>(cb => PwfApi.Instance.sendAddFreindRequest(b.id, true, cb)).result.res);
        Assert.True(call<BooleanRPCResult>(cb => PwfApi.Instance.sendBlockRequest(b.id, true, cb)).result.res);
        // Both lists must hold the profile before the screen is built, since the block list is
        // drawn from what was loaded.
        Assert.True(EngineLoop.RunUntil(() => FriendsManager.getFreinds(me).data.Contains(profile) && FriendsManager.getBlocks(me).data.Contains(profile)));

        var pwf = ui<PWFManager>();
        // Two tabs, with ids 0 and 1, each with its own on, off and board objects.
        pwf.pwfTabs = Enumerable.Range(0, 2).Select(i => new PWFManager.PWFTab { tabId = i, offTab = new GameObject(), onTab = new GameObject(), boardContainer = new GameObject() }).ToArray();
        (pwf.inviteBtn, pwf.btnGrayOut, pwf.editButton, pwf.inputField) = (ui<Button>(), ui<GrayoutEffect>(), ui<Button>(), ui<InputField>());
        pwf.editButton.gameObject.AddComponent<Image>();
        (pwf.tipTxt, pwf.infoMatch, pwf.entryInviteTxt, pwf.prizeTxt, pwf.inviteInfoTxt, pwf.returnTxt) = (ui<Text>(), ui<Text>(), ui<Text>(), ui<Text>(), ui<Text>(), ui<Text>());
        (pwf.entryTxt, pwf.editIconOn, pwf.editIconOff) = (ui<Text>(ui<Transform>()), ui<Image>(), ui<Image>());
        (pwf.bottomBlock, pwf.bottomInv) = (new GameObject(), new GameObject());
        (pwf.friendListContainer, pwf.searchFriendsContainer, pwf.blockListContainer) = (ui<Transform>(), ui<Transform>(), ui<Transform>());
        pwf.friendItemPrefab = friendRow();
        var blocked = pwf.blockItemPrefab = ui<BlockUserItem>();
        (blocked.avatar, blocked.displayName) = (ui<Image>(), part<Text>(blocked.gameObject));
        // Activating the panel lets Unity run its Awake and OnEnable, and the frame that follows
        // runs its Start.
        pwf.gameObject.SetActive(true);
        EngineLoop.RunFrame();
        Assert.Contains(pwf.blockListContainer.GetComponentsInChildren<BlockUserItem>(true), x => x.displayName.text == profile.displayName);

        pwf.inputField.text = profile.displayName.Substring(0, 3);
        // Switching away and back to the friends tab while the search field holds text makes that
        // tab list the search results.
        pwf.SelectTab(1);
        pwf.SelectTab(0);
        Assert.Contains(pwf.searchFriendsContainer.GetComponentsInChildren<FriendItem>(true), x => x.userData == profile);
    }
}
