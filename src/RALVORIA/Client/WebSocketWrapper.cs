/*
 * Wraps a websocket-sharp connection so a Unity consumer can poll it from its own thread. Socket
 * callbacks run on the library's threads and only turn each open, close or incoming message into a
 * WebSocketEvent on a concurrent queue. The owner drains that queue with DequeueEvent and sends
 * outgoing DataContainer messages with Send. The constructor starts connecting in the background,
 * so Send returns false until the socket reports open. Dispose closes the socket, detaches the
 * handlers and queues a final CloseEvent.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Net.Security;
using RALVORIAStandalone.Core.ClientMessage;
using WebSocketSharp;

namespace RALVORIA.Client
{
	public class WebSocketWrapper
	{

        public WebSocketWrapper(string url, List<WebSocketSharp.Net.Cookie> cookies)
        {

            Random rd = new Random();

            // Next(1000000, 9999999) excludes the upper bound, so the id is a seven-digit number
            // from 1000000 to 9999998; it is stamped on every MessageEvent from this instance.
            uniqId = "" + rd.Next(1000000, 9999999);
            
            socket = new WebSocket(url);

            if(url.StartsWith("wss", StringComparison.OrdinalIgnoreCase))
            {
                socket.SslConfiguration.EnabledSslProtocols = System.Security.Authentication.SslProtocols.Tls12;
                socket.SslConfiguration.CheckCertificateRevocation = false;

                // The server certificate is accepted only when the platform reports no policy
                // errors.
                socket.SslConfiguration.ServerCertificateValidationCallback = (sender, certificate, chain, errors) => errors == SslPolicyErrors.None;
            }
            
            foreach (var c in cookies)
            {
                // Null entries in the cookie list are skipped; cookies must be set before Connect
                // runs.
                if (c != null)
                {
                    socket.SetCookie(c);
                    
                    UnityEngine.Debug.LogFormat("Setting cookie: {0}", c.Name);
                }
            }

            socket.OnOpen += Socket_OnOpen;
            socket.OnClose += Socket_OnClose;

            socket.OnMessage += Socket_OnMessage;
            
            // websocket-sharp's Async calls use delegate BeginInvoke, which .NET does not support.
            System.Threading.Tasks.Task.Run(() => socket.Connect());
        }

        /// <summary>
        /// Returns the first cookie whose name matches exactly, or null when none matches or
        /// reading the cookies throws.
        /// </summary>
        public WebSocketSharp.Net.Cookie GetCookie(string cookieName)
        {
            try
            {
                return socket.Cookies.FirstOrDefault(x => x.Name == cookieName);
            }
            catch (Exception e)
            {
                UnityEngine.Debug.LogError(e);
            }

            return null;
        }

        /// <summary>
        /// Base type for queued events; consumers tell the kinds apart by their runtime type.
        /// </summary>
        public class WebSocketEvent
        {
			public WebSocketEvent() { }
        }
        
        public class OpenEvent : WebSocketEvent
        {
            public OpenEvent() {
                
            }
        }

        
        public class MessageEvent : WebSocketEvent
        {
            public string socketId;
            public DataContainer msg;

            public MessageEvent() {
                
            }
        }

        public class CloseEvent : WebSocketEvent
        {
            public int code;
            public string reason;

            public CloseEvent() {
                
            }
        }

        private WebSocketSharp.WebSocket socket;
        private string uniqId;

        /// <summary>
        /// Filled from socket threads and drained by DequeueEvent on the consumer's thread, which
        /// ConcurrentQueue allows without extra locking.
        /// </summary>
        public ConcurrentQueue<WebSocketEvent> eventQ = new ConcurrentQueue<WebSocketEvent>();

        #region WebSocket event

        private void Socket_OnOpen(object sender, EventArgs e)
        {
            eventQ.Enqueue(new OpenEvent());
        }

        private void Socket_OnClose(object sender, CloseEventArgs e)
        {
            eventQ.Enqueue(new CloseEvent() {code = e.Code, reason = e.Reason});
        }

        private void Socket_OnMessage(object sender, MessageEventArgs e)
        {
            try
            {
                // Incoming frames are LZ4-wrapped from offset 0, decoded as UTF-8, then
                // deserialized. If any of these steps throws, the warning is logged and no event
                // is queued, so that frame is lost.
                var unwrapResult = LZ4.LZ4Codec.Unwrap(e.RawData, 0);
                UnityEngine.Debug.Log("recive txt :" + System.Text.Encoding.UTF8.GetString(unwrapResult));
                var msg = DataContainer.Deserialize(System.Text.Encoding.UTF8.GetString(unwrapResult));
                
                eventQ.Enqueue(new MessageEvent() {socketId = this.uniqId, msg = msg});
            }
            catch (Exception ex)
            {
                UnityEngine.Debug.LogWarning(ex);
            }
        }

        #endregion

        /// <summary>
        /// Non-blocking: returns null when the queue is empty, so callers poll until they get null.
        /// </summary>
        public WebSocketEvent DequeueEvent()
        {
            WebSocketEvent evt;
            if (eventQ.TryDequeue(out evt))
            {
                return evt;
            }

            return null;
        }

        public bool Send(DataContainer msg)
        {
            try
            {
                // A connection that is still opening, closing or closed yields false without
                // throwing.
                if(socket.ReadyState == WebSocketState.Open)
                {
                    UnityEngine.Debug.Log("socket .senidng");
                    var text = msg.Serialize();
                    UnityEngine.Debug.Log("SendingString [" + msg + "] " + text);

                    // A true result means the message was handed to the socket while it was open,
                    // not that it was delivered.
                    socket.Send(text);
                    
                    return true;

                }
                else
                {
                    UnityEngine.Debug.Log("socket not open");
                }
                return false;
            }
            catch (Exception e)
            {
                UnityEngine.Debug.LogWarning(e);
                return false;
            }
        }

        /// <summary>
        /// Close runs on a background task, so the handlers may be detached before the socket's own
        /// close event fires. The synthetic CloseEvent with code -1 is then the one the consumer
        /// can rely on. Nothing is queued if the socket is null.
        /// </summary>
        public void Dispose()
        {
            if (socket != null)
            {
                try
                {
                    System.Threading.Tasks.Task.Run(() => socket.Close());
                }
                catch
                {
                }

                try
                {
                    socket.OnOpen -= Socket_OnOpen;
                    socket.OnClose -= Socket_OnClose;

                    socket.OnMessage -= Socket_OnMessage;
                }
                catch
                {
                }

                eventQ.Enqueue(new CloseEvent() {code = -1, reason = "force-close"});
            }
        }
    }
}
