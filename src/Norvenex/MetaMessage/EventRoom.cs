/*
 * Declares RPC message types for event rooms and league events. Empty request classes are
 * identified by their type alone. They pair with responses that carry event lists, score and rank,
 * end and expiry times, or leaderboard data. BooleanRPCResult carries a result flag and message
 * and serves as the base of other responses.
 */
using System;
using System.Collections.Generic;
using RALVORIAStandalone.Core.ClientMessage;
using Norvenex.Entity;

namespace Norvenex.MetaMessage
{
    public class EventRoomRequest:RPCMsg
    {
    }

    public class EventRoomResult:RPCMsg
    {
        public List<EventGame> events;
    }

    public class LeagueEventRequest:RPCMsg
    {
    }
    public class LeagueEventResponse: RPCMsg
    {
        public string id;
        public int score;
        public int rank;
        public DateTime endTime;
        public DateTime expiryTime;
        /// <summary>
        /// A newly constructed response starts with 3 winner stars and 1 loser star.
        /// </summary>
        public int leagueWinerStar = 3;
        public int leagueLoserStar = 1;
    }

    public class LeagueEventDetailRequest : RPCMsg
    {
    }
    
    public class LeagueEventDetailResponse: RPCMsg
    {
        public string title, des;
        public LeaderBoardData data;
    }
    
    public class LigEventRequest : RPCMsg
    {
    }
    
    public class LigEventResponse: RPCMsg
    {
        public string id;
        public int rank;
        public int score;
    }

    public class BooleanRPCResult : RPCMsg
    {
        public bool res;
        public string msg;
    }
    
}
