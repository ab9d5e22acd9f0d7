/*
 * Declares RPC messages for friend and block lists. Add requests are keyed by target user id, and
 * list requests have no fields. A name search returns essential user data, and a batch query
 * returns each user's activity state. Some request and result pairs exist twice under differently
 * spelled names.
 */
using System.Collections.Generic;
using RALVORIAStandalone.Core.ClientMessage;
using Norvenex.Entity;

namespace Norvenex.PWF.Messages
{
    public class AddFriendRequest: RPCMsg
    {
        public string targetUserId;
        public bool isAdd;
    }

    public class BlockRequest: RPCMsg
    {
        public string targetUserId;
        public bool isAdd;
    }

    public class GetFriendsListRequst: RPCMsg
    {
    }
    
    public class GetFrindsListRequst: RPCMsg
    {
    }
    public class GetBlocksListRequst: RPCMsg
    {
    }
    public class SearchUserListByNameRequst: RPCMsg
    {
        public string name;
    }

    public class SearchUserListByNameResult: RPCMsg
    {
        public List<UserDataEsencial> users;
    }

    public class GetFriendsListResult: RPCMsg
    {
        public List<string> users;
    }
    public class GetFrindsListResult: RPCMsg
    {
    }
    
    
    public class AddFriendsListResult: RPCMsg
    {
        public string user_id;
    }

    public class UserStateListRequest : RPCMsg
    {
        public List<string> targetUserIds;
    }

    public class UserStateListResult : RPCMsg
    {
        public string msg;
        public List<Row> data;
        
        /// <summary>
        /// Pairs one user id with that user's activity state.
        /// </summary>
        public class Row
        {
            public UserDataEsencial.ActivityState type;
            public string userId;
        }
        
    }
}
