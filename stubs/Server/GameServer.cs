// Stand-in for the game server's WebSocket side, speaking as RALVORIA.Client/WebSocketWrapper expect: client
// frames are DataContainer JSON text, server frames are LZ4-wrapped UTF-8 JSON numbered 1,2,3… per session.
// StartMsg (checked against the account service) opens or resumes a session; RPCs go to the handler registered
// for their type, room messages to the room handler for theirs.
using System;
using System.Collections.Generic;
using System.IO;
using System.Net.WebSockets;
using System.Security.Cryptography;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using RALVORIAStandalone.Core.ClientMessage;

namespace StandInServer
{
    /// <summary>One socket; sends on it are serialized.</summary>
    public class Connection
    {
        public WebSocket socket;
        public readonly SemaphoreSlim gate = new SemaphoreSlim(1, 1);
    }

    /// <summary>
    /// A client session: it outlives a socket, so the frame numbers go on across reconnects with the same
    /// sessionId and token.
    /// </summary>
    public class Session
    {
        public string id;
        public ulong token;
        public string userId;
        public Player player;
        public Connection connection;
        public int sendSeq;
        public int recSeq;

        public async Task Send(BaseMsg msg)
        {
            var conn = connection;
            if (conn == null)
                return;
            await conn.gate.WaitAsync();
            try
            {
                var frame = new DataContainer(msg) { msgId = ++sendSeq, ackId = recSeq, _sessionId = id };
                var bytes = LZ4.LZ4Codec.Wrap(Encoding.UTF8.GetBytes(frame.Serialize()));
                await conn.socket.SendAsync(bytes, WebSocketMessageType.Binary, true, CancellationToken.None);
            }
            catch (Exception e)
            {
                Console.WriteLine("[server] send to " + userId + " failed: " + e.Message);
            }
            finally
            {
                conn.gate.Release();
            }
        }
    }

    public partial class GameServer
    {
        public readonly Accounts accounts;
        public readonly GameData data;
        public readonly Settings settings;

        /// <summary>RPC handlers by request type; the answer goes back with the request's reqId.</summary>
        public readonly Dictionary<Type, Func<Session, RPCMsg, RPCMsg>> rpcHandlers = new Dictionary<Type, Func<Session, RPCMsg, RPCMsg>>();
        /// <summary>Room message handlers by message type.</summary>
        public readonly Dictionary<Type, Action<Session, RoomMsg>> roomHandlers = new Dictionary<Type, Action<Session, RoomMsg>>();

        readonly Dictionary<string, Session> sessions = new Dictionary<string, Session>();
        public readonly Dictionary<string, Player> players = new Dictionary<string, Player>();

        public GameServer(Accounts accounts, GameData data, Settings settings)
        {
            this.accounts = accounts;
            this.data = data;
            this.settings = settings;
            Handlers.Register(this);
        }

        public Player GetPlayer(string userId)
        {
            lock (players)
            {
                if (!players.TryGetValue(userId, out var p))
                    players[userId] = p = Player.Create(userId, players.Count + 1, data, settings);
                return p;
            }
        }

        /// <summary>Sends a push (reqId null) to the player's latest session; one without a socket drops it.</summary>
        public void Push(string userId, BaseMsg msg) => _ = GetPlayer(userId).session?.Send(msg);

        public async Task Serve(WebSocket socket)
        {
            var conn = new Connection { socket = socket };
            Session session = null;
            var buffer = new byte[64 * 1024];
            try
            {
                while (socket.State == WebSocketState.Open)
                {
                    var text = await receive(socket, buffer);
                    if (text == null)
                        break;
                    var frame = DataContainer.Deserialize(text);
                    var msg = ClientSerilizer.deserilizerAll(frame.body, typeof(BaseMsg)) as BaseMsg;
                    if (msg is StartMsg start)
                    {
                        // A refused login's socket stays open until the client, told to log out, closes it: a close
                        // right after the ForceLogoutMsg can overtake it.
                        session = await startSession(conn, start, frame.msgId);
                        continue;
                    }
                    if (session == null)
                        continue;
                    // Frames already seen are duplicates.
                    if (frame.msgId > 0 && frame.msgId <= session.recSeq)
                        continue;
                    session.recSeq = frame.msgId;
                    if (msg is LogoutMsg)
                    {
                        lock (sessions) sessions.Remove(session.id);
                        break;
                    }
                    await dispatch(session, msg);
                }
            }
            catch (Exception e) when (e is WebSocketException || e is IOException || e is OperationCanceledException)
            {
            }
            finally
            {
                if (session != null && session.connection == conn)
                    session.connection = null;
                if (socket.State == WebSocketState.Open)
                    await socket.CloseAsync(WebSocketCloseStatus.NormalClosure, null, CancellationToken.None);
            }
        }

        static async Task<string> receive(WebSocket socket, byte[] buffer)
        {
            using (var ms = new MemoryStream())
            {
                WebSocketReceiveResult r;
                do
                {
                    r = await socket.ReceiveAsync(new ArraySegment<byte>(buffer), CancellationToken.None);
                    if (r.MessageType == WebSocketMessageType.Close)
                        return null;
                    ms.Write(buffer, 0, r.Count);
                } while (!r.EndOfMessage);
                return Encoding.UTF8.GetString(ms.ToArray());
            }
        }

        /// <summary>
        /// A known session (same id, user and token) is resumed with its frame numbers. A fresh client (token 0) gets
        /// a new session under its own id; a client resuming a session this server does not know gets a new id, so it
        /// resets its numbering.
        /// </summary>
        async Task<Session> startSession(Connection conn, StartMsg start, int msgId)
        {
            if (!accounts.CheckToken(start.userId, start.loginToken))
            {
                Console.WriteLine("[server] rejected login of " + start.userId);
                await new Session { connection = conn, id = start.sessionId }.Send(new ForceLogoutMsg());
                return null;
            }
            Session s;
            lock (sessions)
            {
                if (start.sessionId == null || !sessions.TryGetValue(start.sessionId, out s) || s.userId != start.userId || s.token != start.token)
                {
                    var id = start.token == 0 && start.sessionId != null && !sessions.ContainsKey(start.sessionId)
                        ? start.sessionId
                        : RandomNumberGenerator.GetInt32(1000000, 9999999).ToString();
                    s = new Session { id = id, userId = start.userId, token = BitConverter.ToUInt64(RandomNumberGenerator.GetBytes(8), 0) };
                    sessions[id] = s;
                }
            }
            s.player = GetPlayer(start.userId);
            s.player.session = s;
            s.connection = conn;
            s.recSeq = msgId;
            Console.WriteLine("[server] session " + s.id + " of " + s.userId);
            await s.Send(new ConnectionSettingsMsg { sessionId = s.id, token = s.token });
            return s;
        }

        async Task dispatch(Session s, BaseMsg msg)
        {
            if (msg is PingMsg)
            {
                await s.Send(new PingMsg());
                return;
            }
            if (msg is RoomMsg room)
            {
                room.senderId = s.userId;
                if (roomHandlers.TryGetValue(room.GetType(), out var rh))
                    try
                    {
                        rh(s, room);
                    }
                    catch (Exception e)
                    {
                        Console.WriteLine("[server] " + room.GetType().Name + " failed: " + e);
                    }
                else
                    await s.Send(new RoomNotFoundMsg { roomId = room.roomId });
                return;
            }
            if (msg is RPCMsg req)
            {
                RPCMsg res;
                if (!rpcHandlers.TryGetValue(req.GetType(), out var h))
                {
                    res = new RPCError { code = 404, detail = "unknown-rpc", message = "Unknown request " + req.GetType().Name };
                }
                else
                {
                    try
                    {
                        res = h(s, req);
                    }
                    catch (Exception e)
                    {
                        Console.WriteLine("[server] " + req.GetType().Name + " failed: " + e);
                        res = new RPCError { code = 500, detail = "server-error", message = e.Message };
                    }
                }
                res.reqId = req.reqId;
                await s.Send(res);
                return;
            }
            Console.WriteLine("[server] ignored " + (msg == null ? "unreadable message" : msg.GetType().Name));
        }
    }
}
