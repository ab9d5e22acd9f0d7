namespace RALVORIAStandalone.Core.ClientMessage
{
    /// <summary>
    /// Root of every message on the wire. ackRequire tells the client to keep the frame until the
    /// server acknowledges it.
    /// </summary>
    public class BaseMsg
    {
        public bool ackRequire = true;
    }

    /// <summary>
    /// Request or response; reqId pairs them. A message from the server with a null reqId is a push.
    /// </summary>
    public class RPCMsg : BaseMsg
    {
        public string reqId;
    }

    /// <summary>
    /// Message addressed to a room; the server fills senderId.
    /// </summary>
    public class RoomMsg : BaseMsg
    {
        public string roomId;
        public string senderId;
    }

    /// <summary>
    /// Error reply to the RPC named by reqId.
    /// </summary>
    public class RPCError : RPCMsg
    {
        public int code;
        public string detail;
        public string message;
    }

    /// <summary>
    /// Base for plain data objects that travel inside messages.
    /// </summary>
    public class SerilizableObject
    {
    }
}
