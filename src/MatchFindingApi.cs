/*
 * Connects the shared MainApi network layer to a single game terminal. setup registers this
 * singleton's handlers with MainApi. Incoming direct match messages then flow through route and
 * the directs table, and room messages and room errors flow through routeRoom and routeError. Room
 * traffic is passed to the terminal only when its roomId matches the terminal's room. The send
 * methods build match, room and time-sync messages for MainApi, and room sends record their send
 * time and message id in sendPackets. Incoming traffic is dropped until game_terminal is assigned.
 */
using RALVORIAStandalone.Core.ClientMessage;
using System;
using System.Collections.Generic;
using RALVORIA.Client;
using Norvenex.MetaMessage;
using UnityEngine;
using Norvenex.GameMessage;
public class MatchFindingApi
{
    /// <summary>
    /// Subscribed to MainApi.OnConnectionStatusChanged in setup. Only a SessionStarted status makes
    /// the terminal reconnect, and nothing happens while no terminal is set.
    /// </summary>
    public void reconnect(RALVORIA.Client.Client.ClientEventType status)
    {
        if (game_terminal != null) {
            if (status==RALVORIA.Client.Client.ClientEventType.SessionStarted) {
                game_terminal.reconnect();
            }
        }
    }
    public void reconnect0(RALVORIA.Client.Client.ClientEventType status)
    {
        if (game_terminal != null) {
            if (status==RALVORIA.Client.Client.ClientEventType.SessionStarted) {
                game_terminal.reconnect();
            }
        }
    }
    /// <summary>
    /// Created on the first read of Instance, so every caller shares the same handler tables and
    /// terminal.
    /// </summary>
    static private MatchFindingApi _Instance;
    /// <summary>
    /// Receives every routed message. While it is null, route, routeRoom and routeError return
    /// without doing anything.
    /// </summary>
    public AbstractGameTerminal game_terminal;
    public static MatchFindingApi Instance
    {
        get
        {
            if (_Instance == null)
            {
                _Instance = new MatchFindingApi();
            }
            return _Instance;
        }
    }

    /// <summary>
    /// Maps the exact runtime type of a direct message to its handler, so a subclass of a
    /// registered type finds no entry.
    /// </summary>
    private Dictionary<System.Type, Action<BaseMsg>> directs = new Dictionary<System.Type, Action<BaseMsg>>();
    /// <summary>
    /// Extra room handlers keyed by exact type. routeRoom runs them after its fixed per-type calls.
    /// </summary>
    private Dictionary<System.Type, Action<RoomMsg>> rooms = new Dictionary<System.Type, Action<RoomMsg>>();

    /// <summary>
    /// Intended to run once. A second call adds reconnect to the event again, so each status change
    /// would trigger it twice.
    /// </summary>
    public void setup() {
               
        MainApi.Instance.addToDirectHandler(typeof(MatchRequestResponse), route);
        MainApi.Instance.addToDirectHandler(typeof(MatchResult), route);

        MainApi.Instance.OnConnectionStatusChanged += reconnect;
        // The handler uses game_terminal without a null check because route has already returned
        // when it is null.
        directs[typeof(MatchRequestResponse)] = (BaseMsg da) => {
            MatchRequestResponse e = da as MatchRequestResponse;
            game_terminal.updateState(e);
        };                   
        
        directs[typeof(MatchResult)] = (BaseMsg da) => {
            MatchResult e = da as MatchResult;
            Debug.Log("get MatchResult");
            game_terminal.createMatch(e);
        };
        MainApi.Instance.addToRoomHandler(typeof(GameDiceResult), routeRoom);
        MainApi.Instance.addToRoomHandler(typeof(GameMoveResult), routeRoom);
        MainApi.Instance.addToRoomHandler(typeof(GameConfigResult), routeRoom);
        MainApi.Instance.addToRoomHandler(typeof(GameEndResult), routeRoom);
        MainApi.Instance.addToRoomHandler(typeof(TimeSyncResult ), routeRoom);
        MainApi.Instance.addToRoomHandler(typeof(ReserveChatMsg ), routeRoom);        
        MainApi.Instance.addToRoomError(Client.RoomErrorType.NotFound, routeError);
        MainApi.Instance.addToRoomError(Client.RoomErrorType.NotMember, routeError);
    }
    
    private bool disconnected;
    /// <summary>
    /// route sets disconnected back to false on any direct message, even one it then ignores.
    /// </summary>
    void route(BaseMsg da) {
        disconnected = false;
        if (game_terminal == null) {
            
            return;
        }
        
        // Types without a directs entry are ignored silently.
        if (!directs.ContainsKey(da.GetType())) return;
        directs[da.GetType()](da);
    }
    void routeRoom(RoomMsg roomArgs) {
        if (game_terminal == null) {
            return;
        }
       
        var type = roomArgs.GetType();
        // Drops messages addressed to another room. For example, a terminal in room "A" never sees
        // a GameMoveResult for room "B".
        if (game_terminal.roomId != roomArgs.roomId) {
            return;
        }
        // These are separate ifs rather than else-ifs. Because each compares the exact type, at
        // most one of them matches.
        if (type == typeof(GameDiceResult)) {
            game_terminal.onAriveDiceResult((roomArgs as GameDiceResult).data);
        }
        if (type == typeof(ReserveChatMsg)) {
            game_terminal.getReserveMsg(roomArgs as ReserveChatMsg);
        }
        if (type == typeof(GameMoveResult)) {
            game_terminal.onAriveGameAction(roomArgs as GameMoveResult);
        }

        if (type == typeof(GameConfigResult )) {
            game_terminal.onAriveGameConfig(roomArgs as GameConfigResult);
        }
        if (type == typeof(TimeSyncResult)) {
            game_terminal.onAriveTimeSync(roomArgs as TimeSyncResult);
        }
        
        if (type == typeof(GameEndResult )) {
            game_terminal.onAriveEndGame(roomArgs as GameEndResult );
        }
        if (rooms.ContainsKey(type)) rooms[type](roomArgs);
    }


    /// <summary>
    /// Applies the same terminal and room filter as routeRoom before passing the error code on.
    /// </summary>
    void routeError(Client.RoomErrorEventArgs  roomArgs) {
        if (game_terminal == null) {
            return;
        }
       
        if (game_terminal.roomId != roomArgs.roomId) {
            return;
        }
        game_terminal.roomError(roomArgs.error);
    }

    /// <summary>
    /// A non-null eventName takes precedence and matchId is left unset. Otherwise matchId comes
    /// from lig_id, with null giving 0. For example, (5, null) sends matchId 5, (null, null) sends
    /// 0, and (5, "x") sends only eventName "x".
    /// </summary>
    public void sendMatchRequest(int?  lig_id, string eventName,Action<RALVORIAStandalone.Core.ClientMessage.RPCError,Norvenex.MetaMessage.MatchRequestResponse > onResult ) {
        MatchRequest msg = new MatchRequest();
        if (eventName != null) {
            msg.eventName = eventName;
        } else {
            msg.matchId = lig_id == null ? 0 : lig_id.Value;
        }
        Debug.Log("sendMatchRequest");
        
        // The wrapper passes the error and the response to onResult unchanged.
        MainApi.Instance.SendRPC<MatchRequestResponse>(msg, 4, (RALVORIAStandalone.Core.ClientMessage.RPCError err, Norvenex.MetaMessage.MatchRequestResponse res) => {
            onResult( err,  res);
        });
    }
    public void sendMatchCancel(Action<RALVORIAStandalone.Core.ClientMessage.RPCError, Norvenex.MetaMessage.MatchCancelResult> onResult) {
        Norvenex.MetaMessage.MatchCancel msg = new Norvenex.MetaMessage.MatchCancel();
        Debug.Log("MatchCancel");

        MainApi.Instance.SendRPC<Norvenex.MetaMessage.MatchCancelResult>(msg, onResult);

    }

    public void sendImReady(Action<RALVORIAStandalone.Core.ClientMessage.RPCError, Norvenex.MetaMessage.MatchRequestResponse>onResult) {
        Norvenex.MetaMessage.ImReadyToMatch msg = new Norvenex.MetaMessage.ImReadyToMatch();
        Debug.Log("ImReadyToMatch");

        // The ready message is answered with the same MatchRequestResponse type as a match
        // request.
        MainApi.Instance.SendRPC<Norvenex.MetaMessage.MatchRequestResponse>(msg, onResult);
    }

    public void sendJoinToRoom(string roomId, Action<RALVORIAStandalone.Core.ClientMessage.RPCError, Norvenex.MetaMessage.JoinToRoomResult> onResult) {
        Norvenex.MetaMessage.JoinToRoom msg = new Norvenex.MetaMessage.JoinToRoom();
        msg.roomId = roomId;
        Debug.Log("sendJoinToRoom");

        MainApi.Instance.SendRPC<Norvenex.MetaMessage.JoinToRoomResult>(msg, onResult);

    }

    public void update() {
        
        // Milliseconds since the Unix epoch in UTC, the same clock used when packets are recorded.
        long timestampms = (long)(DateTime.UtcNow - new DateTime(1970, 1, 1)).TotalMilliseconds;
        while (sendPackets.Count > 0) {
            sendPackets.RemoveAt(0);
        }
        sendPackets.Clear();
        if (sendPackets.Count > 0) {
            var pack = sendPackets[0];
            if (pack.time + 4000 < timestampms) {
                MainApi.Instance.ForceClose();
                Debug.Log("---------------------------------- MainApi.Instance.ForceClose()---------------------------------");
                Debug.Log("--------------- "+ pack.time +" - "+ timestampms + " = "+(timestampms-pack.time));
                Debug.Log("--------------- " + sendPackets.Count);
                sendPackets.Clear();

            }
        }
    }

    public void sendTimeSyncRequest(string roomId,long time) {
        var msgContainer = MainApi.Instance.SendRoomMessage(roomId, new TimeSyncRequest {
            client_time = time
        });
        // Stores when this time-sync message left and its msgId from the returned container.
        sendPackets.Add(new SendPackData {
            time = (long)(DateTime.UtcNow - new DateTime(1970, 1, 1)).TotalMilliseconds,
            msgId = msgContainer.msgId
        });
    }

    public void sendGameAction(string roomId, RoomMsg action) {
        var msgContainer = MainApi.Instance.SendRoomMessage(roomId, action);
        sendPackets.Add(new SendPackData {
            time =(long)(DateTime.UtcNow - new DateTime(1970, 1, 1)).TotalMilliseconds,
            msgId = msgContainer.msgId
        });
    }
    /// <summary>
    /// The returned container is discarded, so leave requests are never added to sendPackets.
    /// </summary>
    internal void sendLeaveRequest(string roomId) {
        var msg = new GameLeaveRequest();
        MainApi.Instance.SendRoomMessage(roomId, msg);        
    }
    /// <summary>
    /// Only sets the flag. The next direct message handled by route clears it again.
    /// </summary>
    public void disconnect() {
        disconnected = true;
    }
    List<SendPackData> sendPackets = new List<SendPackData>();
    /// <summary>
    /// A record of one room send: time is epoch milliseconds and msgId comes from MainApi's message
    /// container.
    /// </summary>
    private class SendPackData {
        public long time;
        public int msgId;
    }
}
