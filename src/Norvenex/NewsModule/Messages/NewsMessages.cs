/*
 * Declares RPC messages for news, email, claims, gift cards and quests. News and email follow a
 * two-step pattern. A request sends the last fetch time, and the response returns a new fetch time
 * with dictionaries from int id to a time. A list request then names the ids whose full contents
 * are wanted. Claim, gift card and quest-claim responses extend BooleanRPCResult with the gems
 * added.
 */
using System;
using System.Collections.Generic;
using RALVORIAStandalone.Core.ClientMessage;
using Norvenex.Entity;
using Norvenex.MetaMessage;

namespace Norvenex.NewsModule.Messages
{
    public class GetNewsRequest: RPCMsg
    {
        public DateTime lastFetch;
    }

    public class GetNewsResponse: RPCMsg
    {
        public DateTime lastFetch;
        /// <summary>
        /// Keyed by int id, the same type that GetNewsListRequest.ids carries.
        /// </summary>
        public Dictionary<int,DateTime> news; 
    }

    public class GetNewsListRequest : RPCMsg
    {
        public List<int> ids;
    }
    
    public class GetNewsListResponse: RPCMsg
    {
        public List<News> news; 
    }

    public class GetEmailRequest : RPCMsg
    {
        public DateTime lastFetch;
    }
    public class EmailListResponse: RPCMsg
    {
        public DateTime lastFetch;
        public Dictionary<int,DateTime> emails; 
        public Dictionary<int,DateTime> claims; 

        /// <summary>
        /// Kept apart from emails and claims above; all four map an int id to a time.
        /// </summary>
        public Dictionary<int, DateTime> addedEmails;
        public Dictionary<int, DateTime> addedClaims;
    }

    public class GetEmailListRequest : RPCMsg
    {
        public List<int> emailIds;
        /// <summary>
        /// Email and claim ids travel in separate lists, matching the separate emails and claims in
        /// the response.
        /// </summary>
        public List<int> claimIds;
    }
    
    public class GetEmailListResponse: RPCMsg
    {
        public List<UserEmailData.Email> emails;
        public List<UserEmailData.ForClaim> claims;
    }

    public class UseClaimRequest : RPCMsg
    {
        public int claimId;
    }
    
    public class UseClaimResponse : BooleanRPCResult
    {
        public int claimId;
        public int addedGem;
    }
    
    public class UseGitCardRequest : RPCMsg
    {
        public string giftCode;
        public string giftShortCode;
    }
    
    public class UseGitCardResponse : BooleanRPCResult
    {
        /// <summary>
        /// Explicit values start at 1, so an unset errorType of 0 matches none of the named
        /// members.
        /// </summary>
        public enum ErrorType
        {
            NotExist = 1,
            ExpiredForTime = 2,
            ExpiredForUse = 3,
            NotStarted = 4,
            UseBefor = 5,
            CustomError = 6,
        }

        public string giftCode;
        public int addedGem;
        public ErrorType errorType;
    }

    /// <summary>
    /// Separate from RequestQuests in Norvenex.Quest.Messages. QuestsResponse below names its list
    /// data, where QuestListResponse uses quests.
    /// </summary>
    public class GetQuestsRequest : RPCMsg
    {
    }

    public class QuestsResponse : RPCMsg
    {
        public MyList<Entity.Quest> data;
    }

    public class QuestClaim : RPCMsg
    {
        public int questId;
    }

    public class QuestClaimResponse: BooleanRPCResult
    {
        public int addedGem;
        public Entity.Quest quest;
    }
}
