// Stand-in for the game server's matchmaking and match rooms. A table's MatchRequest (an event's by eventName) seats
// the player in the table's lobby; when the lobby's wait is over the server's own SimpleBots take the empty seats and
// a room starts whose master GameLogic is built as the client's create_logic builds its own. The room applies its
// players' room messages to the master, ticks it, pushes the state at each turn change and, at the end, pays the
// prize and pushes each player's profile.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using GameData;
using Norvenex.Entity;
using Norvenex.GameLogic;
using Norvenex.GameMessage;
using Norvenex.MetaMessage;
using RALVORIAStandalone.Core.ClientMessage;
using static Norvenex.Entity.Catalog;

namespace StandInServer
{
    public partial class Player
    {
        /// <summary>The player's latest session: pushes go there.</summary>
        public Session session;
        public Lobby lobby;
        public Room room;
    }

    /// <summary>A table's players waiting for a match, each on the seat that becomes its role.</summary>
    public class Lobby
    {
        public RoomData table;
        public string eventId;
        public Player[] seats;
        public DateTime end;
        public Timer timer;

        public static int team(Match m, int role) => m.teamMode == Match.TeamMode.Coop ? role % 2 : -1;

        public int[] taken() => Enumerable.Range(0, seats.Length).Where(r => seats[r] != null).ToArray();

        /// <summary>The lobby as the client shows it; an empty seat is a JoinData without a userId.</summary>
        public MatchRequestResponse response(params int[] roles) => new MatchRequestResponse
        {
            res = true,
            matchId = table.matchId,
            match = table.match,
            endStimate = end,
            users = roles.Select(r => new MatchRequestResponse.JoinData { time = DateTime.UtcNow, role = r, team = team(table.match, r), userId = seats[r]?.userId }).ToList(),
        };

        /// <summary>Tells the others that a seat was taken or freed.</summary>
        public void push(int role)
        {
            foreach (var p in seats)
                if (p != null && p != seats[role])
                    p.session.Send(response(role)).Wait();
        }

        public void leave(Player p)
        {
            var role = Array.IndexOf(seats, p);
            seats[role] = null;
            p.lobby = null;
            push(role);
        }
    }

    /// <summary>
    /// A running match. Its members are used under lock (room): the room handlers, the tick and the bots' tasks.
    /// </summary>
    public class Room : AbstractTaskScheduler
    {
        public string id;
        public RoomData table;
        public string eventId;
        public Player[] seats;
        public Dictionary<int, string> users = new Dictionary<int, string>();
        public GameLogic logic;
        public ParmCounter counts = new ParmCounter();
        public long startTime;
        public bool ended;
        readonly Queue<AbstractTask> tasks = new Queue<AbstractTask>();
        Timer timer;
        int turn;

        public Room(string id, Lobby lobby, int turnTime)
        {
            var m = lobby.table.match;
            this.id = id;
            table = lobby.table;
            eventId = lobby.eventId;
            seats = lobby.seats;
            startTime = DateTimeOffset.UtcNow.ToUnixTimeMilliseconds();
            logic = new GameLogic(m.boardMap ?? BoardMap.LoadFromString(BoardMap.LoadString(m.mapId)), turnTime, 2)
            {
                isMaster = true,
                timeProvider = new UnityTimeProvider(),
                room_start_time = startTime,
            };
            var view = new GameViewHandlerMultipeler();
            view.Add(new RoomView { room = this });
            view.Add(counts);
            logic.handler = view;
            for (int role = 0; role < seats.Length; role++)
            {
                var p = logic.addPlayerToRole(role, Lobby.team(m, role));
                p.userId = users[role] = seats[role] != null ? seats[role].userId : "bot-" + id + "-" + role;
                if (seats[role] != null)
                {
                    seats[role].room = this;
                    seats[role].profile.gem -= m.enterFee;
                    continue;
                }
                var bot = new SimpleBot { gameLogic = logic, myRole = role };
                var connector = new RoomBot { room = this, bot = bot, gameLogic = logic, myRole = role, taskScheduler = this };
                bot.inpuHandler = connector;
                view.Add(connector);
            }
            logic.SetFirstTurn();
            if (m.gameMode == Match.GameMode.SingleDie)
                logic.setAllPlayerDieNumbers(1);
            if (m.dieRandomRange != null && m.dieRandomRange.Count >= 6)
                logic.randomProvider = new SimpleInRangeRandomProvider { rr = m.dieRandomRange.ToArray() };
            var cells = new Random();
            for (int i = 0; i < m.tokens; i++)
                logic.addToken(logic.generateToken(cells.Next(1, 100)));
            // The first turn comes with no turn change, so its player (a bot) is told here.
            view.changeTurn(new GameLogic.ChangeTurnEvent { currentRole = logic.currentRole });
            turn = logic.turn_id;
        }

        public static TimerCallback guarded(Action a) => _ =>
        {
            try
            {
                a();
            }
            catch (Exception e)
            {
                Console.WriteLine("[server] " + e);
            }
        };

        /// <summary>Sends each player its MatchResult and starts the clock.</summary>
        public void open()
        {
            lock (this)
            {
                foreach (var p in seats)
                    if (p != null)
                        p.session.Send(result()).Wait();
                timer = new Timer(guarded(tick), null, 50, 50);
            }
        }

        public MatchResult result() => new MatchResult
        {
            matchId = table.matchId,
            roomId = id,
            start_time = startTime,
            users = users,
            match = table.match,
            maxTurnTime = logic.maxTurnTime,
            game_state = logic.getState(true),
        };

        /// <summary>The master's timeouts and turn changes, and one bot task when it is due.</summary>
        void tick()
        {
            lock (this)
            {
                if (ended)
                    return;
                logic.update();
                if (tasks.Count > 0 && tasks.Peek().onRoomTime < logic.GetTime())
                    tasks.Dequeue().run();
                after();
            }
        }

        void AbstractTaskScheduler.schedule(AbstractTask task) => tasks.Enqueue(task);

        /// <summary>After each change: a new turn's state to the players, or the end.</summary>
        public void after()
        {
            if (logic.state == GameLogic.State.EndGame)
            {
                if (!ended)
                    finish();
                return;
            }
            if (logic.turn_id == turn)
                return;
            turn = logic.turn_id;
            send(new GameConfigResult { data = logic.getState(true) });
        }

        /// <summary>To every player of the room but one.</summary>
        public void send(RoomMsg msg, Player except = null)
        {
            msg.roomId = id;
            foreach (var p in seats)
                if (p != null && p != except)
                    p.session.Send(msg).Wait();
        }

        public void roll(long time)
        {
            var r = logic.RollTheDie(time);
            if (r == null)
                return;
            logic.useRoleOfTheDie(r);
            send(new GameDiceResult { data = r });
        }

        /// <summary>Both dice, the chosen one first, as the client applies them.</summary>
        public void move(int role, int die)
        {
            var section = logic.section_id;
            logic.MovePiece(role, die);
            logic.MovePiece(role, 1 - die);
            moved(section, role, die);
        }

        public void moved(int section, int role, int die)
        {
            if (logic.section_id != section)
                send(new GameMoveResult { turnId = logic.turn_id, role_id = role, die_indx = die, after_action_state = logic.getState(true) });
        }

        void finish()
        {
            ended = true;
            timer.Dispose();
            var state = logic.getState(true);
            send(new GameConfigResult { data = state });
            send(new GameEndResult { state = state });
            for (int role = 0; role < seats.Length; role++)
            {
                var p = seats[role];
                if (p == null)
                    continue;
                var won = state.endGameData.winnerRols.Contains(role);
                p.profile.gem += state.endGameData.prizes[role];
                if (won)
                    p.profile.win++;
                else
                    p.profile.lose++;
                Handlers.onMatchEnd(p, eventId, counts.data[role], state.endGameData.tokens[role], won);
                p.session.Send(new MyUserProfileResult { data = p.profile }).Wait();
            }
        }
    }

    /// <summary>Fills the end of the game as the server owns it: the match's prize for each winner.</summary>
    class RoomView : GameViewHandlerSimple
    {
        public Room room;

        public override void onEndGame(GameLogic.EndGameData data)
        {
            data.prizes = new long[4];
            foreach (var role in data.winnerRols)
                data.prizes[role] = room.table.match.prize;
            data.winerUserId = room.users[data.winerRole];
        }
    }

    /// <summary>A server bot: plays on the master as BotConnector does, and the room tells the players.</summary>
    class RoomBot : BotConnector
    {
        public Room room;

        public override void role()
        {
            if (myRole == gameLogic.currentRole)
                room.roll(gameLogic.GetTime());
        }

        public override void move(int idx)
        {
            var section = gameLogic.section_id;
            base.move(idx);
            room.moved(section, myRole, idx);
        }
    }

    public static partial class Handlers
    {
        /// <summary>A room message from a player of the room, with the player's role; others get RoomNotFoundMsg.</summary>
        static void room<T>(GameServer server, Action<Room, int, Session, T> handler) where T : RoomMsg
        {
            server.roomHandlers[typeof(T)] = (s, msg) =>
            {
                var r = s.player.room;
                if (r == null || r.id != msg.roomId)
                {
                    s.Send(new RoomNotFoundMsg { roomId = msg.roomId }).Wait();
                    return;
                }
                lock (r)
                {
                    handler(r, Array.IndexOf(r.seats, s.player), s, (T)msg);
                    r.after();
                }
            };
        }

        static void RegisterMatch(GameServer server)
        {
            var data = server.data;
            var settings = server.settings;
            var lobbies = new Dictionary<RoomData, Lobby>();
            int rooms = 0;

            void start(Lobby lobby)
            {
                lock (lobbies)
                {
                    lobby.timer.Dispose();
                    if (lobbies.GetValueOrDefault(lobby.table) == lobby)
                        lobbies.Remove(lobby.table);
                    if (lobby.taken().Length == 0)
                        return;
                    foreach (var p in lobby.seats)
                        if (p != null)
                            p.lobby = null;
                }
                new Room("room" + Interlocked.Increment(ref rooms), lobby, settings.turnTime).open();
            }

            // The player takes the first free seat of the table's lobby, a new lobby when there is none or it is full.
            rpc<MatchRequest>(server, (s, req) =>
            {
                var p = s.player;
                var table = req.eventName != null ? data.events.Find(e => e.id == req.eventName)?.roomData : data.catalog.rooms.Find(r => r.match.id == req.matchId);
                if (table == null)
                    return new MatchRequestResponse { msg = "No such table" };
                if (p.profile.gem < table.match.enterFee)
                    return new MatchRequestResponse { msg = "Not enough gems" };
                lock (lobbies)
                {
                    p.lobby?.leave(p);
                    if (!lobbies.TryGetValue(table, out var lobby) || lobby.taken().Length == lobby.seats.Length)
                    {
                        lobbies[table] = lobby = new Lobby { table = table, eventId = req.eventName, seats = new Player[table.match.maxUser], end = DateTime.UtcNow.AddMilliseconds(settings.botWait) };
                        lobby.timer = new Timer(Room.guarded(() => start(lobby)), null, settings.botWait, Timeout.Infinite);
                    }
                    var role = Array.IndexOf(lobby.seats, null);
                    lobby.seats[role] = p;
                    p.lobby = lobby;
                    lobby.push(role);
                    return lobby.response(lobby.taken());
                }
            });

            rpc<MatchCancel>(server, (s, req) =>
            {
                lock (lobbies)
                {
                    if (s.player.lobby == null)
                        return new MatchCancelResult { msg = "Not waiting for a match" };
                    s.player.lobby.leave(s.player);
                    return new MatchCancelResult { res = true };
                }
            });

            // A player still waiting gets its lobby; a player whose match runs gets the match pushed again.
            rpc<ImReadyToMatch>(server, (s, req) =>
            {
                var p = s.player;
                lock (lobbies)
                    if (p.lobby != null)
                        return p.lobby.response(p.lobby.taken());
                var r = p.room;
                if (r != null && !r.ended)
                    lock (r)
                        s.Send(r.result()).Wait();
                return new MatchRequestResponse();
            });

            room<TimeSyncRequest>(server, (r, role, s, msg) => s.Send(new TimeSyncResult { roomId = r.id, client_time = msg.client_time, server_time = now() }).Wait());
            room<GameDiceRequest>(server, (r, role, s, msg) =>
            {
                if (role == r.logic.currentRole)
                    r.roll(msg.time);
            });
            room<GameMoveRequest>(server, (r, role, s, msg) => r.move(role, msg.die_indx));
            room<GamePassTurn>(server, (r, role, s, msg) =>
            {
                if (role == r.logic.currentRole && msg.turn_id == r.logic.turn_id)
                    r.logic.passTurn(msg.turn_id);
            });
            room<GameConfigRequest>(server, (r, role, s, msg) => s.Send(new GameConfigResult { roomId = r.id, data = r.logic.getState(true) }).Wait());
            room<ReserveChatMsg>(server, (r, role, s, msg) =>
            {
                msg.role = role;
                msg.userId = s.userId;
                r.send(msg, s.player);
            });
            // The kick gets a new section so that the players take the state; the player who left is out of the room.
            room<GameLeaveRequest>(server, (r, role, s, msg) =>
            {
                s.player.room = null;
                r.logic.kickPlayer(role);
                r.logic.section_id++;
                r.send(new GameConfigResult { data = r.logic.getState(true) });
            });
        }
    }
}
