/*
 * Keeps a reconnecting WebSocket session to a backend for a Unity client, driven by two coroutines
 * on a MonoHost that Connect starts. runStateMachine opens sockets, sends the StartMsg handshake,
 * pings quiet links and drops dead ones. sendLoop flushes queued messages only once the session
 * has started, so anything sent earlier waits in the outbox. Incoming frames acknowledge entries
 * in sendQ and are dropped if already seen. The rest go either to pending RPC callbacks by request
 * id or to listeners registered per ClientEventType, and every SessionState change raises an event
 * of the same type.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using BaseDataStructure;
using WebSocketSharp;
using WebSocketSharp.Net;
using RALVORIA.Common;
using RALVORIAStandalone.Core.ClientMessage;
using Newtonsoft.Json;
using System.Security.Cryptography;
using UnityEngine;
using Cookie = WebSocketSharp.Net.Cookie;
using Random = System.Random;

namespace RALVORIA.Client {
	public class Client {
		public bool IsConnected { get { return connected; } }
		public int LatencyMs { get { return latencyMs; } }
		public string UserId;
		
		/// <summary>
		/// SessionState only ever takes the first five values, Disconnected through SessionStarted;
		/// the rest are raised purely as events. Disconnected is the default, so a new client
		/// starts disconnected without raising an event.
		/// </summary>
		public enum ClientEventType {
			Disconnected,
			Connecting,
			Connected,
			StartingSession,
			SessionStarted,
			SessionReset,
			ForceLogout,
			RoomMessage,
			DirectMessage,
			RoomError,
		}

		public enum RoomErrorType {
			NotFound,
			NotMember
		}

		
		public class ClientEventArgs {}

		public class DirectMessageEventArgs : ClientEventArgs {
			public BaseMsg body;
		}

		public class RoomMessageEventArgs : ClientEventArgs {
			public string roomId;
			public string senderId;
			public RoomMsg message;
		}

		public class RoomErrorEventArgs : ClientEventArgs {
			public string roomId;
			public RoomErrorType error;
		}

		public class RPCResponse<T> {
			public T result;
			public Error error;
		}

		private class RPCCall {
			public RPCMsg msg;
			public bool sent;
			public Action<RPCMsg, RPCError> action;
		}
		/// <summary>
		/// The field initializer is always overwritten by the body's own ackRequire flag in the
		/// constructor.
		/// </summary>
		private class OutgoingContainer:DataContainer {
			public bool ackRequire = true;
			public OutgoingContainer(BaseMsg body):base(body){
				ackRequire = body.ackRequire;
			}
		}
		
		//configs
		public float pingInterval = 10f;
		public float pingTimeout = 3f;
		public bool allowParallelRPC = true;
		/// <summary>
		/// With the defaults this is 10 + 3 = 13 seconds without any incoming event before the link
		/// is treated as dead; ConnectionSettingsMsg replaces both parts.
		/// </summary>
		private float idleTimeout { get { return pingInterval + pingTimeout;}}

		private Dictionary<ClientEventType, List<Action<ClientEventArgs>>> listeners = new Dictionary<ClientEventType, List<Action<ClientEventArgs>>>();
		/// <summary>
		/// RPCs waiting for a reply, keyed by the hex reqId assigned in SendRPC; the sent flag
		/// marks whether the request has gone out yet.
		/// </summary>
		private FastList<string, RPCCall> rpcCallbacks = new FastList<string, RPCCall>();
		private Dictionary<string, Coroutine> rpcTimeoutRoutines = new Dictionary<string, Coroutine>();
		/// <summary>
		/// sendQ holds sent messages that need an ack until handleAck drops them; outBox holds
		/// messages queued by send until sendLoop sees SessionStarted.
		/// </summary>
		private Queue<OutgoingContainer> sendQ = new Queue<OutgoingContainer>();
		private Queue<OutgoingContainer> outBox = new Queue<OutgoingContainer>();
		
		private bool connected;
		private bool connecting;
		private bool pingSent = false;
		/// <summary>
		/// Captured from the socket on open and sent back on every reconnect, so a later socket
		/// carries the same cookie.
		/// </summary>
		private WebSocketSharp.Net.Cookie stickyCookie = null;
		private int consecutiveFails = 0;
		private int latencyMs = 0;
		
		private MonoHost monoHost;
		private WebSocketWrapper socket;

		private ClientEventType _sessionState;
		public ClientEventType SessionState {
			get {
				return _sessionState;
			}
			// The event fires only on a real change, so assigning the current state again notifies
			// no listener.
			private set {
				if (_sessionState != value) {
					Debug.LogFormat("Changing SessionState from {0} to {1}", _sessionState, value);
					_sessionState = value;
					callEvent(value, new ClientEventArgs());
				}
			}
		}
		private int sendSeq;
		private int recSeq;
		private string url;
		private string reconnectionServer;
		private int rpcSeq;
		private string loginToken;
		private ulong token;
		private string sessionId;
		private string uniqId;
		private bool alive = true;
		private float lastSent;
		
		public Client(string userId, string loginToken) {
			UserId = userId;
			this.loginToken = loginToken;
			monoHost = MonoHost.GetNew("RALVORIAClientDispatcher");
			Random rnd = new Random();
			// Random.Next excludes its upper bound, so this id is 1000000 to 9999998; it appears
			// only in log output.
			uniqId = rnd.Next(1000000, 9999999) + "";
		}
		// Start backend conneciton
		public void Connect(string url) {
			if (!url.StartsWith("ws://", StringComparison.Ordinal) && !url.StartsWith("wss://", StringComparison.Ordinal)) {
				url = "wss://" + url;
			}
			this.url = url;
			this.reconnectionServer = url;
			
			monoHost.StartCoroutine(runStateMachine());
			monoHost.StartCoroutine(sendLoop());
		}
		private IEnumerator RpcTimeOutCheck(){
			while(true) {
				
				yield return null;
			}
		}
		private static string newSessionId() {
			using (var rng = RandomNumberGenerator.Create()) {
				byte[] buf = new byte[4];
				// Rejection sampling: values at or above limit, the largest multiple of range, are
				// redrawn, so v % range is uniform. The result lies in 1000000 to 9999998.
				const uint range = 9999999 - 1000000;
				uint limit = uint.MaxValue - (uint.MaxValue % range);
				uint v;
				do {
					rng.GetBytes(buf);
					v = BitConverter.ToUInt32(buf, 0);
				} while (v >= limit);
				return (1000000 + v % range) + "";
			}
		}
		private IEnumerator runStateMachine() {
			sessionId = newSessionId();
			Debug.Log("sessionId " + sessionId);
			float lastReceived = Time.unscaledTime;
			lastSent = Time.unscaledTime;
			while(true) {
				// The post-increment sets the wait before counting the failure, so successive
				// retries wait 0, 1, 2, 3, 4, then 5 seconds each. ConnectionSettingsMsg resets
				// the count.
				if(SessionState == ClientEventType.Disconnected) {
					yield return new WaitForSecondsRealtime(Mathf.Clamp(consecutiveFails++, 0, 5));
					
					if(socket != null) {
						try{socket.Dispose();} catch{}
					}
					// After five failed attempts the server given by the backend is abandoned, and
					// the URL from Connect is used instead.
					if(this.consecutiveFails >= 5) {
						reconnectionServer = null;
					}
					string url = reconnectionServer ?? this.url;
					Debug.Log("Connecting to " + url);
					List<Cookie> cookies = new List<Cookie>() {new Cookie("lang", Localize.CurrentLanguage.ToString())};
					if (stickyCookie != null)
						cookies.Add(stickyCookie);
					socket = new WebSocketWrapper(url, cookies);
					
					lastReceived = Time.unscaledTime;
					lastSent = Time.unscaledTime;
					SessionState = ClientEventType.Connecting;
				}
				if(SessionState == ClientEventType.Connected) {
					// The handshake goes through sendRaw, not send, because sendLoop holds the
					// outbox back until SessionStarted, which only arrives after this message.
					sendRaw(new DataContainer(new StartMsg() {
						userId = UserId,
						loginToken = loginToken,
						token = token,
						sessionId = sessionId,
						jwt=RALVORIA.PrivelixGameCenter.DravoliaAuthentication.JwtToken
					}));
					SessionState = ClientEventType.StartingSession;
				}

				// check For backend msg
				WebSocketWrapper.WebSocketEvent ev = socket.DequeueEvent();
				if(ev != null) {
					lastReceived = Time.unscaledTime;
					// Any received event counts as proof of life and allows a new ping.
					pingSent = false;
					if(ev is WebSocketWrapper.OpenEvent) {
						Debug.Log("onOpen");
						SessionState = ClientEventType.Connected;
						if (this.socket != null)
							this.stickyCookie = this.socket.GetCookie("STICKYCOOKIE") ?? this.stickyCookie;
					} else if(ev is WebSocketWrapper.CloseEvent) {
						Debug.Log("onClose: " + ((WebSocketWrapper.CloseEvent)ev).code);
						SessionState = ClientEventType.Disconnected;
					} else if(ev is WebSocketWrapper.MessageEvent) {
						onMessage((WebSocketWrapper.MessageEvent) ev);
					}
				}
				float sinceReceived = Time.unscaledTime - lastReceived;
				float sinceSent = Time.unscaledTime - lastSent;
				// Idling in either direction for longer than pingInterval sends at most one ping,
				// and only in an established session.
				if(sinceReceived > pingInterval || sinceSent > pingInterval) {
					if(SessionState == ClientEventType.SessionStarted && !pingSent) {
						pingSent = true;
						sendRaw(new DataContainer(new PingMsg()));
					}
				}
				if(sinceReceived > idleTimeout) {
					SessionState = ClientEventType.Disconnected;
				}
				
				yield return null;
			}
		}
		
		public void AddListener(ClientEventType type, Action<ClientEventArgs> action) {
			List<Action<ClientEventArgs>> list;
			if(listeners.ContainsKey(type)) {
				list = listeners[type];
			} else {
				list = new List<Action<ClientEventArgs>>();
				listeners.Add(type, list);
			}
			list.Add(action);
		}
		
		public void RemoveListener(ClientEventType type, Action<ClientEventArgs> action) {
			if(listeners.ContainsKey(type)) {
				var list = listeners[type];
				// Once the last action of a type is removed, the key is dropped as well.
				if(list.Contains(action))
					list.Remove(action);
				if(list.Count == 0)
					listeners.Remove(type);
			}
		}
		
		public void RemoveListeners(ClientEventType type) {
			if(listeners.ContainsKey(type))
				listeners.Remove(type);
		}
		
		public void RemoveAllListeners() {
			listeners.Clear();
		}

		private void callEvent(ClientEventType type, ClientEventArgs args) {
			if(listeners.ContainsKey(type)) {
				// The listener list is copied first, so a listener may add or remove listeners
				// while being called. An exception is logged and does not stop the listeners after
				// it.
				foreach(var action in listeners[type].ToArray()) {
					try {
						action.Invoke(args);
					} catch(Exception e) {
						Debug.LogError("Exception in listener with type " + type + " -> " + e);
					}
				}
			}
		}

		
		/// <summary>
		/// Each call sends at most one not-yet-sent RPC. SendRPC, invokeRpc and session start each
		/// call it, so queued RPCs go out one per trigger.
		/// </summary>
		private void refreshRpcCallbacks() {
			if(SessionState == ClientEventType.SessionStarted) {
				foreach(var call in rpcCallbacks) {
					if(!call.sent){
						Debug.Log("------------ send out box rpc now --------------");

						call.sent = true;
						send(call.msg);
						return;
					}
				}
			}
		}
		

		/// <summary>
		/// After the callback runs, the call is removed and its timeout coroutine stopped, if one
		/// is still recorded. Then the next unsent RPC gets its chance.
		/// </summary>
		private void invokeRpc(RPCCall data, RPCMsg result, RPCError er) {
			try {
				data.action.Invoke(result, er);
				rpcCallbacks.remove(data.msg.reqId);
				if(rpcTimeoutRoutines.ContainsKey(data.msg.reqId)) {
					var routine = rpcTimeoutRoutines[data.msg.reqId];
					if(routine != null)
						monoHost.StopCoroutine(routine);
					rpcTimeoutRoutines.Remove(data.msg.reqId);
				}
			} catch(Exception e) {
				Debug.LogError(e);
				Debug.LogError(e.StackTrace);
			}
			
			this.refreshRpcCallbacks();
		}
		
		private void callRPCAction<T>(Action<RPCError, T> action, T res, RPCError err = null) {
			try {
				action.Invoke(err, res);
			} catch(Exception e) {
				Debug.LogError("Exception in RPC action: " + e);
				Debug.LogError("Exception in RPC action err: " + err);
				Debug.LogError("Exception in RPC action res: " + res);
			}
		}

		private void resendPacket(DataContainer packet) {
			packet.ackId = recSeq;
			sendRaw(packet);
		}

		private void onMessage(WebSocketWrapper.MessageEvent ev) {
			// this is from server
			DataContainer resp = ev.msg;

			// Acks are handled before the duplicate check, so even a repeated frame still releases
			// entries from sendQ.
			var msg = ClientSerilizer.deserilizerAll(resp.body, typeof(BaseMsg)) as BaseMsg;
			Debug.Log(" onMessage: [" + msg + "] [" + resp.msgId + "]");
			// ----- get ack -----
			handleAck(resp.ackId);
			Debug.Log("getack " + resp.ackId);
			
			Debug.Log(ev.socketId + " : "+uniqId+" handleAck " +resp._sessionId + ":" + resp.msgId + " > " + recSeq);

			// Example with recSeq at 5: msgId 5 is dropped, msgId 6 is handled and sets recSeq to
			// 6. A negative msgId skips sequencing and is always handled.
			if (resp.msgId <= recSeq && resp.msgId >= 0) {
				Debug.LogWarning("Old msg_id received: " + resp.msgId + " < " + recSeq);
				return; // return because we are receive an old message
			}
			if (resp.msgId >= 0) {
				recSeq = resp.msgId;
			}
			
			// check if the msg is roomMsg
			Debug.Log("check room msg is or not " +resp.msgId);
			if (msg is RoomMsg) {
				Debug.Log("msg is RoomMsg");
				var m = (msg as RoomMsg);
				callEvent(ClientEventType.RoomMessage, new RoomMessageEventArgs {
					roomId = m.roomId,
					message = m,
					senderId = m.senderId
				});
			} else if(msg is RoomNotFoundMsg) {
				var m = (msg as RoomNotFoundMsg);
				callEvent(ClientEventType.RoomError, new RoomErrorEventArgs {
					roomId = m.roomId,
					error = RoomErrorType.NotFound
				});
			} else if(msg is NotMemberOfRoomMsg) {
				var m = (msg as NotMemberOfRoomMsg);
				callEvent(ClientEventType.RoomError, new RoomErrorEventArgs {
					roomId = m.roomId,
					error = RoomErrorType.NotMember
				});
			}
			else if(msg is ConnectionSettingsMsg) {
				// session is open
				consecutiveFails = 0;
				var m = msg as ConnectionSettingsMsg;
				this.pingInterval = m.pingInterval;
				this.pingTimeout = m.pingTimeout;
				// A session id from the server that differs from ours means the old session is
				// gone, so its sequence state and pending RPCs are discarded. The server's id then
				// replaces the fresh one that resetSession generated.
				if(m.sessionId != this.sessionId) {
					this.resetSession(m);
				}
				sessionId = m.sessionId;
				token = m.token;
				reconnectionServer = m.server;
				RALVORIA.PrivelixGameCenter.DravoliaAuthentication.JwtToken = m.jwt;
				SessionState = ClientEventType.SessionStarted;

				// RPCs queued before the session started can go out now.
				this.refreshRpcCallbacks();
			}
			else if(msg is RPCError && (msg as RPCError).reqId != null) {
				var m = msg as RPCError;
				RPCCall req = rpcCallbacks.get(m.reqId);
				invokeRpc(req, null, m);
			}
			else if(msg is RPCMsg && (msg as RPCMsg).reqId != null) {
				var m = msg as RPCMsg;
				RPCCall req = rpcCallbacks.get(m.reqId);
				invokeRpc(req, m, null);
			} else if(msg is LogoutMsg) {
				resetSession(null);
				// ForceClose moves the client to Disconnected, so the state machine reconnects
				// with the fresh session id from resetSession.
				this.ForceClose();
			}
			else if(msg is PingMsg) {
				pingSent = false;
			} else if(msg is ForceLogoutMsg) {
				callEvent(ClientEventType.ForceLogout, new ClientEventArgs());
			} 
			else {
				 callEvent(ClientEventType.DirectMessage, new DirectMessageEventArgs {
					body = msg
				});
				
			}
			
		}

		
		/// <summary>
		/// Pending RPCs are failed with the timeout error; the loop runs over a copy, since each
		/// completion removes itself from rpcCallbacks.
		/// </summary>
		private void resetSession(ConnectionSettingsMsg msg) {
			// The reset is skipped while no session id exists, but a new id is generated either
			// way.
			if(!String.IsNullOrEmpty(this.sessionId)) {
					recSeq = 0;
					sendSeq = 0;
					token = 0;
					reconnectionServer = null;
					sendQ.Clear();
					foreach(var call in new List<RPCCall>(rpcCallbacks)) {
						invokeRpcTimeout(call);
					}
					callEvent(ClientEventType.SessionReset, new ClientEventArgs());
			}
			sessionId = newSessionId();

		}

		private void invokeRpcTimeout(RPCCall req) {
			
			invokeRpc(req, null, new RPCError {
						message = Localize.Get("No response from server"),
						detail = Localize.Get("No response from server")
					});
			
		}

		/// <summary>
		/// Nothing goes on the wire here; sequence numbers are assigned later, when sendLoop passes
		/// the message to sendRaw.
		/// </summary>
		private DataContainer send(BaseMsg msg) {
			var c = new OutgoingContainer(msg);
			outBox.Enqueue(c);
			Debug.Log(" ------- add to out box msg --------- "+ msg);
			return c;
		}
		
		// send msg loop
		private IEnumerator sendLoop() {
			while(alive) {
				yield return null;
				
				if(SessionState == ClientEventType.SessionStarted) {
					foreach(var msg in outBox) {
						sendRaw(msg);
						// Only messages that need an ack are kept in sendQ, and they stay there
						// until an ack of at least their msgId arrives.
						if(msg.ackRequire) sendQ.Enqueue(msg);
					}
					outBox.Clear();
				}
			}
		}
		
		private IEnumerator handleRpcTimeout(RPCCall req, int timeout) {
			yield return new WaitForSecondsRealtime(timeout);
			// The entry is removed first, so invokeRpc does not try to stop this coroutine, which
			// is still running.
			if(rpcTimeoutRoutines.ContainsKey(req.msg.reqId))
				rpcTimeoutRoutines.Remove(req.msg.reqId);
			invokeRpcTimeout(req);
		}

		 // send some request
		public void SendRPC<T>(RPCMsg body, int timeoutSeconds, Action<RPCError, T> onResult, bool bypassParallelCheck = false) where T:RPCMsg {
			this.rpcSeq++;
			// The request id is the call counter in hex, so the 26th RPC is sent as 1A.
			var reqId = this.rpcSeq.ToString("X");
			body.reqId = reqId;
			
			if (!rpcCallbacks.ContainsKey(reqId)) {
				var call = new RPCCall {
					msg = body,
					sent = false,
					action = (resp, er) => {
						try {
							try {
								callRPCAction(onResult, resp as T, er);
							} catch(Exception e) {
								Debug.LogWarning("Action invoke error: " + e);
								callRPCAction(onResult, (T)null, new RALVORIAStandalone.Core.ClientMessage.RPCError {
										code = -1,
										detail = "action-invoke-error",
										message = Localize.Get("111s")
									});
							}
						} catch(Exception e) {
							Debug.LogWarning("Response parse error: " + e);
							callRPCAction(onResult, (T)null,new RALVORIAStandalone.Core.ClientMessage.RPCError {
								code = -1,
								detail = "response-parse-error",
								message = Localize.Get("222")
							});
						}
					}
				};
				rpcCallbacks.Add(call.msg.reqId, call);

			
	            rpcTimeoutRoutines[call.msg.reqId] = monoHost.StartCoroutine(handleRpcTimeout(call, timeoutSeconds));
			}

			this.refreshRpcCallbacks();
		}

		public void SendRPC<T>(RPCMsg body, Action<RPCError, T> onResult, bool bypassParallelCheck = false) where T : RPCMsg {
			// Overload with a default timeout of 20 seconds.
			SendRPC(body, 20, onResult, bypassParallelCheck);
		}
		
		public DataContainer SendRoomMessage(string roomId, RoomMsg msg, bool immediate = false) {
			msg.roomId = roomId;
			return this.send(msg);
		}

		public void SendRoomCheckMessage(string roomId) {
			this.send(new RoomCheckMsg {
				roomId = roomId
			});
		}
		

		public void SwitchServer(string serverAddress) {
			// Switching to the current server, or to null, does nothing. Otherwise the socket is
			// closed, and the state machine reconnects to the new address.
			if(serverAddress != null && reconnectionServer != serverAddress) {
				reconnectionServer = serverAddress;
				this.ForceClose();
			}
		}
		

		private void handleAck(int seq) {
			
			while(sendQ.Count > 0) {
				// Acks are cumulative: an ack of 7 dequeues every leading message with msgId up to
				// 7 and stops at the first higher one.
				if(seq >= sendQ.Peek().msgId)
					sendQ.Dequeue();
				else
					break;
			}
		}

		// send msg to backend
		private bool sendRaw(DataContainer msg) {
			Debug.Log("Sending [" + msg + "]");
			lastSent = Time.unscaledTime;
			if (socket != null) {
				// Every frame carries the last received sequence as its ack and takes the next
				// outgoing sequence number. Example: with sendSeq at 3, this frame gets msgId 4.
				msg.ackId = recSeq;
				msg.msgId = ++sendSeq;
				return socket.Send(msg);
			}
			else {
				Debug.LogWarning("socket is null");
				return false;
			}
			
		}
		

		public void ForceClose() {
			if(socket != null) {
				this.socket.Dispose();
			}
			SessionState = ClientEventType.Disconnected;
		}
		
		public void Dispose() {
			Debug.Log("Disposing client");
			if(socket != null) {
				this.send(new LogoutMsg());
				this.socket.Dispose();
			}
			if(monoHost != null) {
				// Stopping all coroutines also stops the state machine and send loop, so the
				// client does not reconnect after this.
				monoHost.StopAllCoroutines();
				monoHost.Destroy();
			}
		}
	}

}
