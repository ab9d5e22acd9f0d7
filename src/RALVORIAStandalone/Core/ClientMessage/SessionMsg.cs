namespace RALVORIAStandalone.Core.ClientMessage
{
    /// <summary>
    /// First client frame on every new socket.
    /// </summary>
    public class StartMsg : BaseMsg
    {
        public string userId;
        public string loginToken;
        public ulong token;
        public string sessionId;
        public string jwt;
    }

    /// <summary>
    /// Keep-alive, in both directions.
    /// </summary>
    public class PingMsg : BaseMsg
    {
    }

    /// <summary>
    /// Server reply to StartMsg; it opens the session. Times are in seconds.
    /// </summary>
    public class ConnectionSettingsMsg : BaseMsg
    {
        public float pingInterval = 10f;
        public float pingTimeout = 3f;
        public string sessionId;
        public ulong token;
        public string server;
        public string jwt;
    }

    /// <summary>
    /// From the server: drop the session and reconnect. From the client: the session ends.
    /// </summary>
    public class LogoutMsg : BaseMsg
    {
    }

    /// <summary>
    /// From the server: sign the user out.
    /// </summary>
    public class ForceLogoutMsg : BaseMsg
    {
    }

    public class RoomNotFoundMsg : BaseMsg
    {
        public string roomId;
    }

    public class NotMemberOfRoomMsg : BaseMsg
    {
        public string roomId;
    }

    /// <summary>
    /// Asks the server whether the room is still alive.
    /// </summary>
    public class RoomCheckMsg : BaseMsg
    {
        public string roomId;
    }
}
