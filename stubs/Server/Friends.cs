// Stand-in for the game server's friends and play-with-friends side (PwfApi's requests): friends are mutual and
// blocks one way, both kept per player; a friendly-match lobby is one PwfState shared by its members, with each
// member's answer in usersState, pushed to them as it changes and gone at its finish_time.
using System;
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json;
using Norvenex.Entity;
using Norvenex.MetaMessage;
using Norvenex.PWF.Messages;
using RALVORIAStandalone.Core.ClientMessage;
using static Norvenex.PWF.Messages.PwfState.UserState.InvitationStatus;

namespace StandInServer
{
    public partial class Player
    {
        public readonly HashSet<string> friends = new HashSet<string>();
        public readonly HashSet<string> blocks = new HashSet<string>();
        /// <summary>The friendly-match lobbies the player owns or is invited to and has not turned down.</summary>
        public readonly List<PwfState> friendlyMatches = new List<PwfState>();
    }

    public static partial class Handlers
    {
        static readonly TimeSpan pwfLifetime = TimeSpan.FromMinutes(2);
        static readonly object friendsLock = new object();

        static UserDataEsencial essential(Player p)
        {
            var e = new UserDataEsencial { xp = p.profile.xp, level = p.profile.level };
            UserDataEsencial.clone(e, p.profile);
            return e;
        }

        // A lobby is sent as a copy: it may change under the lock while its frame is being written.
        static PwfState copy(PwfState lobby) => JsonConvert.DeserializeObject<PwfState>(JsonConvert.SerializeObject(lobby));

        static BooleanRPCResult answer(bool res, string msg = "") => new BooleanRPCResult { res = res, msg = msg };

        static bool live(PwfState lobby) => lobby.exist && lobby.finish_time > DateTime.UtcNow;

        static void RegisterFriends(GameServer server)
        {
            var pwfRoom = server.data.catalog.pwfRoom;
            Player known(string userId)
            {
                lock (server.players) return server.players.GetValueOrDefault(userId);
            }
            PwfState lobbyOf(Session s, string id) => s.player.friendlyMatches.Find(x => x.id == id && live(x));

            // Every member who has not turned the lobby down sees each change.
            void pushLobby(PwfState lobby)
            {
                foreach (var m in lobby.usersState.Where(x => x.Value.state != Reject))
                    server.Push(m.Key, new PwfUpdateEvent(copy(lobby)));
            }

            void closeLobby(PwfState lobby, PwfCloseServerEvent.CloseType type, string quiet)
            {
                lobby.exist = false;
                foreach (var id in lobby.usersState.Keys)
                {
                    server.GetPlayer(id).friendlyMatches.Remove(lobby);
                    if (id != quiet)
                        server.Push(id, new PwfCloseServerEvent(lobby.id) { closeType = type });
                }
            }

            rpc<GetFriendsListRequst>(server, (s, req) => { lock (friendsLock) return new GetFriendsListResult { users = s.player.friends.ToList() }; });
            rpc<GetBlocksListRequst>(server, (s, req) => { lock (friendsLock) return new GetFriendsListResult { users = s.player.blocks.ToList() }; });

            rpc<UserProfileListRequest>(server, (s, req) => new UserProfileListResult
            {
                msg = "",
                data = req.targetUserIds.Select(known).Where(x => x != null).Select(essential).ToList(),
            });

            rpc<SearchUserListByNameRequst>(server, (s, req) =>
            {
                lock (server.players)
                    return new SearchUserListByNameResult
                    {
                        users = server.players.Values
                            .Where(x => x != s.player && x.profile.displayName.Contains(req.name, StringComparison.OrdinalIgnoreCase))
                            .Select(essential).ToList(),
                    };
            });

            // No accept step: the other player has the asker as a friend at once and is told so.
            rpc<AddFriendRequest>(server, (s, req) =>
            {
                var other = known(req.targetUserId);
                if (other == null)
                    return answer(false, "User not found");
                lock (friendsLock)
                {
                    if (req.isAdd)
                    {
                        s.player.friends.Add(other.userId);
                        other.friends.Add(s.userId);
                    }
                    else
                    {
                        s.player.friends.Remove(other.userId);
                        other.friends.Remove(s.userId);
                    }
                }
                if (req.isAdd)
                    server.Push(other.userId, new AddFriendsListResult { user_id = s.userId });
                return answer(true);
            });

            rpc<BlockRequest>(server, (s, req) =>
            {
                if (known(req.targetUserId) == null)
                    return answer(false, "User not found");
                lock (friendsLock)
                {
                    if (req.isAdd)
                        s.player.blocks.Add(req.targetUserId);
                    else
                        s.player.blocks.Remove(req.targetUserId);
                }
                return answer(true);
            });

            rpc<GetInvitesListRequst>(server, (s, req) =>
            {
                lock (friendsLock)
                {
                    s.player.friendlyMatches.RemoveAll(x => !live(x));
                    return new GetInvitesListResult { rooms = s.player.friendlyMatches.Select(copy).ToList() };
                }
            });

            // The asker owns the lobby (accepted, role 0); the invited get the next roles, pending, and the invitation.
            rpc<PwfCreateMatchRequest>(server, (s, req) =>
            {
                if (s.player.profile.gem < pwfRoom.match.enterFee)
                    return new RPCError { code = 402, detail = "not-enough-gem", message = "Not enough gems" };
                var invited = req.invitedUsers.Select(known).ToList();
                lock (friendsLock)
                {
                    if (invited.Any(x => x == null || x.blocks.Contains(s.userId)))
                        return new RPCError { code = 403, detail = "not-invitable", message = "This player can not be invited" };
                    var lobby = new PwfState
                    {
                        id = Guid.NewGuid().ToString("N"),
                        ownerId = s.userId,
                        create_time = DateTime.UtcNow,
                        finish_time = DateTime.UtcNow + pwfLifetime,
                        usersState = new Dictionary<string, PwfState.UserState> { [s.userId] = new PwfState.UserState { role = 0, state = Accept } },
                    };
                    foreach (var p in invited)
                        lobby.usersState[p.userId] = new PwfState.UserState { role = lobby.usersState.Count, state = Pending };
                    foreach (var p in invited.Append(s.player))
                        p.friendlyMatches.Add(lobby);
                    pushLobby(lobby);
                    return new PwfCreateMatchResponse(lobby.id) { res = true, data = copy(lobby) };
                }
            });

            rpc<PwfClientAnswer>(server, (s, req) =>
            {
                var accept = req.type == PwfClientAnswer.Type.accept;
                if (accept && s.player.profile.gem < pwfRoom.match.enterFee)
                    return new RPCError { code = 402, detail = "not-enough-gem", message = "Not enough gems" };
                lock (friendsLock)
                {
                    var lobby = lobbyOf(s, req.matchingProccessId);
                    if (lobby == null)
                        return new PwfClientAnswerResponse(req.matchingProccessId)
                        {
                            msg = PwfClientAnswerResponse.JoinResponseType.NotExist,
                            data = new PwfState { id = req.matchingProccessId, exist = false },
                        };
                    lobby.usersState[s.userId].state = accept ? Accept : Reject;
                    if (!accept)
                        s.player.friendlyMatches.Remove(lobby);
                    pushLobby(lobby);
                    return new PwfClientAnswerResponse(lobby.id) { res = true, msg = PwfClientAnswerResponse.JoinResponseType.Success, data = copy(lobby) };
                }
            });

            // The owner's cancel: the others are told; the owner drops it on the answer.
            rpc<PwfCancelRequest>(server, (s, req) =>
            {
                lock (friendsLock)
                {
                    var lobby = lobbyOf(s, req.matchingProccessId);
                    if (lobby == null || lobby.ownerId != s.userId)
                        return answer(false, "Friendly match not found");
                    closeLobby(lobby, PwfCloseServerEvent.CloseType.AdminCancel, s.userId);
                    return answer(true);
                }
            });

            // The owner starts the lobby once enough members accepted: every member is told, and the accepted ones go
            // into the online match in the seats of their lobby roles.
            rpc<PwfFinalizeRequest>(server, (s, req) =>
            {
                lock (friendsLock)
                {
                    var lobby = lobbyOf(s, req.matchingProccessId);
                    if (lobby == null || lobby.ownerId != s.userId)
                        return answer(false, "Friendly match not found");
                    var seats = lobby.usersState.Where(x => x.Value.state == Accept).ToDictionary(x => x.Value.role, x => x.Key);
                    if (seats.Count < pwfRoom.match.minUser)
                        return answer(false, "Not enough players");
                    closeLobby(lobby, PwfCloseServerEvent.CloseType.GameStarted, null);
                    startFriendlyMatch(server, seats);
                    return answer(true);
                }
            });
        }

        /// <summary>A started lobby becomes an online match at catalog.pwfRoom, its accepted players seated in lobby order.</summary>
        static void startFriendlyMatch(GameServer server, Dictionary<int, string> seats)
        {
            var lobby = new Lobby { table = server.data.catalog.pwfRoom, seats = seats.OrderBy(x => x.Key).Select(x => server.GetPlayer(x.Value)).ToArray() };
            new Room("friendly-" + Guid.NewGuid().ToString("N"), lobby, server.settings.turnTime).open();
        }
    }
}
