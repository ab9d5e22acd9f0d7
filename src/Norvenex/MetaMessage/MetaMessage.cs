/*
 * Declares the message payloads that client and server exchange, each a subclass of RPCMsg holding
 * public fields and no behavior of its own. They are grouped into regions for matchmaking,
 * leaderboards, ad videos, daily rewards and general meta traffic such as time sync,
 * initialization, profiles, purchases and referrals. Most come as request and result pairs, and
 * several results derive from BooleanRPCResult and add the amounts granted. A few fields carry
 * defaults (done, maxTurnTime, game_state, targetId), which take effect whenever the sender leaves
 * them unassigned.
 */
using System.Collections.Generic;
using UnityEngine;
using RALVORIAStandalone.Core.ClientMessage;
using Norvenex;
using Norvenex.Entity;
using Norvenex.GameLogic;
using Norvenex.MetaMessage;

namespace Norvenex.MetaMessage
{
    #region Match

    /// <summary>
    /// The users dictionary is keyed by the int company number, while profiles is a separate list
    /// with no shown link to those keys. Because done starts as true, a result built without
    /// touching it reports completion.
    /// </summary>
    public class MatchResult :
        RPCMsg // sever to client : company에 room을 만들라는 명령
    {
        public int matchId;
        public string roomId;
        public long start_time; // 게임이 시작되는 시간
        public Dictionary<int, string> users; // company 번호와 userId
        public List<UserDataEsencial> profiles;
        public GameLogic.GameLogic.RoomSectionState game_state = null; // null이면  new로 본다.
        public Match match; //처음에만 유효함.
        public bool done = true;

        /// <summary>
        /// The value is in milliseconds, since 15000 is given as fifteen seconds.
        /// </summary>
        public int maxTurnTime = 15000; // 15초

    }

    /// <summary>
    /// Carries nothing but requestId, the same single field that MatchConfrim has, so the two are
    /// told apart only by their type.
    /// </summary>
    public class MatchConfirmEvent : RPCMsg
    {
        public string requestId;
    }

    public class MatchConfrim : RPCMsg
    {
        public string requestId;
    }

    #endregion

    #region LeaderBoard

    /// <summary>
    /// The request carries only the header part of LeaderBoardData, while LeaderBoardResult returns
    /// the whole LeaderBoardData.
    /// </summary>
    public class LeaderBoardRequest :
        RPCMsg
    {
        public LeaderBoardData.HeaderData data;
    }

    public class LeaderBoardResult :
        RPCMsg
    {
        public LeaderBoardData data;
    }

    #endregion

    #region AdVideo
    public class AddVideoRequest : RPCMsg
    {

    }

    /// <summary>
    /// The window is held as two long values, and the count of available videos is held next to it.
    /// </summary>
    public class AddVideoResult : RPCMsg
    {
        public  long startAfterTime;
        public  long untilToTime;
        public  int numberOfAvailbe;
    }

    public class AddVideoSeenRequeset : RPCMsg
    {
        public Catalog.VideoAdProvider chanel;
    }

    /// <summary>
    /// Extends the boolean result with the number of gems granted for the watched video.
    /// </summary>
    public class AddVideoWatchedResult : BooleanRPCResult
    {
        public int addedGem;
    }
    #endregion

    #region DailyReward 
    public class DailyRewardRequst : RPCMsg
    {

    }

    public class DailyRewardResponse : RPCMsg
    {
        public MyClientUserData.DailyClaclResult res;
    }

    public class VasSubscribeCheckRequst : RPCMsg
    {
        public string phone;
    }

    public class VasSubscribeCheckResponse : RPCMsg
    {
        public int addedGem;
    }
    #endregion


    #region meta
    public class TimeSyncRequestMeta :
        RPCMsg
    {
        public long client_time;
    }

    /// <summary>
    /// Returns client_time together with server_time, so a receiver can compare its own sent time
    /// and the server time from one reply.
    /// </summary>
    public class TimeSyncResultMeta :
        RPCMsg
    {
        public long client_time;
        public long server_time; //클라이언트 에게 보내줄 서버의 현재 시간
    }

    /// <summary>
    /// Every field is a string, including the version and branch values, so no numeric comparison
    /// happens at this level.
    /// </summary>
    public class InitMessageRequest : RPCMsg
    {
        public string catalogId;
        public string globalDataVersion;
        public string catalogVersion;
        public string platform;
        public string version;
        public string prvClientVersion;
        public string branch;
        public string fireBaseSegmentSuggestion;
    }

    public class InitMessageResult : RPCMsg
    {
        public Catalog catalog;
        public List<Notice> notices;
        public List<BuyableItem> buyableItems;
        public string globalDataVersion;
        public MyClientUserData profile;
    }

    public class ChangeNameRequest : RPCMsg
    {
        public string displayName;
    }

    public class ChangeNameResult : RPCMsg
    {
        public bool done;
        public string userId;
        public string displayName;
        public string msg;
    }

    /// <summary>
    /// Being internal, this type can be used only by code in the same assembly.
    /// </summary>
    internal class UserProfileListRequest : RPCMsg
    {
        public List<string> targetUserIds;
    }

    internal class UserProfileListResult : RPCMsg
    {
        public string msg;
        public List<UserDataEsencial> data;
    }

    public class UserProfileResult : RPCMsg
    {
        public UserDataEsencial data;
    }

    internal class MyUserProfileResult : RPCMsg
    {
        public MyClientUserData data;
    }

    internal class TutorialPassdMessage : RPCMsg
    {
        public int tuturialStep;
    }

    public class TutorialPassdMessageResult : RPCMsg
    {
    }


    internal class PingForBenchMark : RPCMsg
    {
        public int a;
        public string b;
    }

    /// <summary>
    /// metaData is a JToken, so any JSON shape can ride along with the purchase without a fixed
    /// schema.
    /// </summary>
    public class IAPVerifyRequest : RPCMsg
    {
        public string sku;
        public string Token;
        public string market;
        public Newtonsoft.Json.Linq.JToken metaData;
    }

    internal class IAPVerifyResponse : RPCMsg
    {
        public string sku;
        public string Token;
        public bool verified;
        public bool allreadyConsumed;
        public string message;
        public long addedCoin;
        public long addedWeelOfFortune;
    }

    public class MigrateOldNorvenexRequest : RPCMsg
    {
        public string userId;
    }

    public class MigrateOldNorvenexResult : RPCMsg
    {
        public bool done;
        public string msg;
        public string userId;
    }

    public class ChangeFcmTokenRequest : RPCMsg
    {
        public string token;
    }


    public class SetReferalCode : RPCMsg
    {
        public string referalCode;
    }
    public class SetReferalResponse : BooleanRPCResult
    {
        public string referalCode;
        public int gem;
    }

    public class FreeGemPackUseRequest : RPCMsg
    {
        public Catalog.FreeGemPackage option;
    }
    public class FreeGemPackUseResponse : BooleanRPCResult
    {
        public Catalog.FreeGemPackage option;
        public int gem;
    }

    public class BuyItemRequest : RPCMsg
    {
        public int targetId;
    }

    public class UseItemRequest : RPCMsg
    {
        public int targetId;
    }
    
    /// <summary>
    /// targetId starts at -1, so a response that never sets it carries -1 rather than 0.
    /// </summary>
    public class UseItemResponse : BooleanRPCResult
    {
        public int targetId = -1;
    }

    public class ShowMsgFromServer : RPCMsg
    {

        /// <summary>
        /// The only named member is Defult = 1, so a new ShowMsgFromServer whose mtype is never
        /// assigned holds 0, which matches no named value.
        /// </summary>
        public enum MType
        {
            Defult = 1
        }
        public MType mtype;
        public int eventId;
        public string msg;
    }
    #endregion
}
