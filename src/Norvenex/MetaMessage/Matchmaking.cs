/*
 * Declares matchmaking RPC messages: a match request naming a match and optionally an event, and a
 * join result with process id, match, estimated end and joined users. It also covers cancel,
 * readiness and room-join messages and a gem purchase result. Several responses inherit res and
 * msg from BooleanRPCResult.
 */
using System;
using System.Collections.Generic;
using RALVORIAStandalone.Core.ClientMessage;
using Norvenex.Entity;

namespace Norvenex.MetaMessage
{
    public class MatchRequest : RPCMsg
    {
        public int matchId;
        public string eventName;
        /// <summary>
        /// Nullable, so a request can carry no event id at all.
        /// </summary>
        public int? eventId;
    }
    public class MatchRequestResponse : BooleanRPCResult
    {
        public class JoinData
        {
            public DateTime time;
            public int role;
            /// <summary>
            /// A new JoinData starts with team -1, which is outside any non-negative team number.
            /// </summary>
            public int team = -1;
            public string userId;
        }

        public string proccessId;
        public int matchId;
        public Match match;
        public DateTime endStimate;

        public List<JoinData> users;
    }

    public class MatchCancel : RPCMsg
    {
    }

    public class MatchCancelResult : BooleanRPCResult
    {
    }

    public class ImReadyToMatch : RPCMsg
    {
    }

    public class JoinToRoom : RPCMsg
    {
        public string roomId;
    }

    public class JoinToRoomResult : RPCMsg
    {
        public bool res;
        public string msg;
    }

    public class BuyItemResponse:BooleanRPCResult
    {
        public int addedGem;
        public long currentGem;
        /// <summary>
        /// Starts at -1 when no target is set.
        /// </summary>
        public int targetId= -1;
    }
}
