/*
 * Keeps a client-side list of PWF matching processes in step with server messages and wraps the
 * RPCs for friends, blocks, invites and the match lifecycle behind one lazily created singleton.
 * After setup runs, pushed messages of five types reach route, which looks up a per-type handler
 * in directs. Update events, answer responses, invite-list replies and create-match replies feed
 * updateOrPush, while close events, rejected answers and invite-list reconciliation remove
 * entries. Friend and block callbacks change FriendsManager only when the server reports success,
 * and they still pass every reply on to the caller.
 */
using RALVORIAStandalone.Core.ClientMessage;
using RALVORIA.Client;
using System;
using Norvenex.PWF.Messages;
using System.Collections.Generic;
using Norvenex.Entity;
using Newtonsoft.Json.Linq;
using Newtonsoft.Json;
using Norvenex.MetaMessage;
using UnityEngine;

public class  PwfApi

{
    /// <summary>
    /// Process list keyed by process id; every lookup is a linear scan over data, so each keyed
    /// call costs time proportional to the list length.
    /// </summary>
    public class PwfProccessModel : ListModel<PwfProccess>
    {

        /// <summary>
        /// True when any entry's id equals key; a null key matches only entries whose id is also
        /// null.
        /// </summary>
        public bool ContainsKey(string key) => data.Find((x) => x.id == key) != null;

       /// <summary>
       /// Creates a new entry from the state when its id is unknown, otherwise updates the existing
       /// object in place, so references returned earlier see the new state.
       /// </summary>
       public PwfProccess updateOrPush ( PwfState value)
        {
            Debug.Log("PwfProccessModel .pushKeyValue "+value.id);
            PwfProccess item = null;
            if (!ContainsKey(value.id))
            {
                item = new PwfProccess();
                item.setState(value);
                add(item);
            }
            else
            {
                item = get(value.id);
                item.setState(value);
            }
            return item;
        }
        /// <summary>
        /// Returns the first entry with that id, or null when none matches.
        /// </summary>
        public PwfProccess get(string key)
        {
            Debug.Log("PwfProccessModel .pushKeyValue " + key);
            return data.Find((x) => x.id == key);
        }

        /// <summary>
        /// Does nothing when the id is absent, so it can be called for processes already removed.
        /// </summary>
        internal void removeWithKey(string key)
        {
            if (ContainsKey(key))
            {
                remove(get(key));
            }
        }

        /// <summary>
        /// Unavailable entries are gathered first and removed in a second loop, so data is not
        /// changed while the foreach is still enumerating it.
        /// </summary>
        public void expiryCheck()
        {
            HashSet<PwfProccess> items = new HashSet<PwfProccess>();
            foreach (var item in data)
            {
                if (!item.isAvailable())
                {
                    items.Add(item);
                }
            }
            foreach (var item in items)
            {
                remove(item);
            }
        }
    }


    /// <summary>
    /// The one shared process list: event handlers and RPC callbacks change it, and getProccessList
    /// exposes it.
    /// </summary>
    private PwfProccessModel pwfProcess = new PwfProccessModel();
    public PwfProccessModel getProccessList()
    {
        return pwfProcess;
    }
    /// <summary>
    /// Built on the first read of Instance and reused after that.
    /// </summary>
    private static PwfApi _Instance;
    public static PwfApi Instance
    {
        get
        {
            if (_Instance == null)
            {
                _Instance = new PwfApi();
            }
            return _Instance;
        }
    }
 
    public void reconnect( Client.ClientEventType status)
    {

    }
    public void reconnect0( Client.ClientEventType status)
    {

    }
    /// <summary>
    /// Maps a message's exact runtime type to its handler; setup fills it and route reads it.
    /// </summary>
    Dictionary<Type, Action<BaseMsg>> directs = new Dictionary<Type, Action<BaseMsg>>();
    public void setup()
    {

        MainApi.Instance.OnConnectionStatusChanged += reconnect;

          // Update events with null data are ignored; otherwise the state is merged into the list.
          directs[typeof(Norvenex.PWF.Messages.PwfUpdateEvent)] = (da) =>
            {
              
                var msg = (PwfUpdateEvent)da;
                Debug.Log("get d PwfClientInviteServerEvent<<<<<<<<<<<<");

                if (msg.data != null)
                {
                    pwfProcess.updateOrPush(msg.data);
                }

                Debug.Log("get d PwfClientInviteServerEvent>>>>>>>>>>>>>>>>>>");
            };
        // Stores the returned state through the same merge path as update events.
        directs[typeof(Norvenex.PWF.Messages.PwfClientAnswerResponse)] = (da) =>
        {

            var msg = (PwfClientAnswerResponse)da;

            pwfProcess.updateOrPush(msg.data);
      

            Debug.Log("get PwfClientInviteClientAnswer");
        };
        // removeText is set on the entry before it is removed, so code still holding that
        // PwfProccess can show why it went: admin cancel gives a localized message, game start
        // clears it, and other close types leave it unchanged. Ids not in the list are ignored.
        directs[typeof(Norvenex.PWF.Messages.PwfCloseServerEvent)] = (da) =>
        {

            var msg = (PwfCloseServerEvent)da;

            if (pwfProcess.ContainsKey(msg.matchingProccessId))
            {

                if (msg.closeType == PwfCloseServerEvent.CloseType.AdminCancel)
                {
                    pwfProcess.get(msg.matchingProccessId).removeText = Localize.Get("friendly match is closed by admin");
                }
                else if (msg.closeType == PwfCloseServerEvent.CloseType.GameStarted)
                {
                    pwfProcess.get(msg.matchingProccessId).removeText = null;

                }

                pwfProcess.removeWithKey(msg.matchingProccessId);
            }
            

            Debug.Log("get PwfClientCancelServerEvent");
        };
        // Adds the user named by user_id to the current user's friends list.
        directs[typeof(AddFriendsListResult)] = (da) =>
        {

            var msg = (AddFriendsListResult)da;
            FriendsManager.getFreinds(UserDataManager.getMyUserData()).add(UserDataManager.getUserData(msg.user_id));
            Debug.Log("get AddFrindsListResult");
        };
        // triggerChange fires only for users whose activity state actually differs, so listeners
        // are not notified of unchanged entries.
        directs[typeof(UserStateListResult)] = (da) =>
        {

            var msg = (UserStateListResult)da;
            if (msg.data != null)
            {
                foreach (var item in msg.data)
                {
                    UserDataEsencial user = UserDataManager.getUserData(item.userId);
                    if (user.activityState != item.type) {
                        user.activityState = item.type;
                        user.triggerChange();
                    }
                }
            }
            Debug.Log("get AddFrindsListResult");
        };
        // The same route delegate is registered for all five types; it picks the handler from the
        // message's runtime type.
        MainApi.Instance.addToDirectHandler(typeof(Norvenex.PWF.Messages.PwfUpdateEvent), route);
        MainApi.Instance.addToDirectHandler(typeof(Norvenex.PWF.Messages.PwfClientAnswerResponse), route);
        MainApi.Instance.addToDirectHandler(typeof(Norvenex.PWF.Messages.PwfCloseServerEvent), route);
        MainApi.Instance.addToDirectHandler(typeof(AddFriendsListResult), route);
        MainApi.Instance.addToDirectHandler(typeof(UserStateListResult), route);
       
    }
    /// <summary>
    /// Lookup uses GetType, so a message whose exact type has no entry is dropped silently, even if
    /// it derives from a registered type.
    /// </summary>
    void route(BaseMsg da) {
        Debug.Log("route direct pwfapi");
        if (!directs.ContainsKey(da.GetType()))
        {
            return;
        }
        directs[da.GetType()](da);
    }
    private void routeError(Client.RoomErrorEventArgs roomArgs)
    {
    }

    public void searchUserListByNameRequst(string name, Action<RPCError, SearchUserListByNameResult> onResult)
    {
        SearchUserListByNameRequst request = new SearchUserListByNameRequst()
        {
            name = name
        };
        MainApi.Instance.SendRPC(request,
           onResult
           );
    }
    /// <summary>
    /// The callback changes FriendsManager only when there is no error, the result is non-null and
    /// res.res is true; isAdd chooses add or remove. onResult always runs, after any local change.
    /// </summary>
    public void sendAddFreindRequest(string targetUserId, bool isAdd, Action<RPCError, BooleanRPCResult> onResult)
    {
        Norvenex.PWF.Messages.AddFriendRequest addFriendRequest = new AddFriendRequest()
        {
            targetUserId = targetUserId,
            isAdd = isAdd,
        };
        MainApi.Instance.SendRPC(addFriendRequest,
           4,
           (RPCError err, BooleanRPCResult res) =>
           {
               if (err == null && res != null)
               {
                   if (res.res)
                   {
                       if (isAdd)
                       {
                           FriendsManager.addFreind(UserDataManager.getMyUserData(), UserDataManager.getUserData(targetUserId));
                       }
                       else
                       {
                           FriendsManager.removeFreind(UserDataManager.getMyUserData(), UserDataManager.getUserData(targetUserId));
                       }
                   }
               }
               onResult(err, res);
           }
           );
    }

    /// <summary>
    /// Same pattern as the friend request, applied to the block list.
    /// </summary>
    public void sendBlockRequest(string targetUserId, bool isAdd, Action<RPCError, BooleanRPCResult> onResult)
    {
        BlockRequest blockRequest = new BlockRequest()
        {
            targetUserId = targetUserId,
            isAdd = isAdd,
        };
        MainApi.Instance.SendRPC(blockRequest,
           4,
           (RPCError err, BooleanRPCResult res) =>
           {
               if (err == null && res != null)
               {
                   if (res.res)
                   {
                       if (isAdd)
                       {
                           FriendsManager.addBlock(UserDataManager.getMyUserData(), UserDataManager.getUserData(targetUserId));
                       }
                       else
                       {
                           FriendsManager.removeBlock(UserDataManager.getMyUserData(), UserDataManager.getUserData(targetUserId));
                       }
                   }
               }
               onResult(err, res);
           }
           );
    }

    /// <summary>
    /// On error the caller gets a null process and the list is untouched. Otherwise every returned
    /// room is merged, then every local entry whose id is not among the rooms is removed (all of
    /// them when rooms is null). Example: local ids a and b with rooms b and c leave b and c.
    /// </summary>
    public void getInvitesListRequst2(Action<RPCError, GetInvitesListResult, PwfProccess> onResult)
    {
        getInvitesListRequst((er, res) =>
        {
            PwfProccess activeProccess = null;
            if (er != null) { onResult(er, res, activeProccess);
                return;
            }
            Debug.Log("getInvitesListRequst " + JToken.FromObject(res));
            var rooms = res.rooms;
            if (rooms != null)
            {
                foreach (var room in rooms)
                {
                    pwfProcess.updateOrPush (room);
                }
            }
            // Removal is deferred so pwfProcess.data is not changed while it is being enumerated.
            HashSet<PwfProccess> needRemove = new HashSet<PwfProccess>();

            foreach (var v in pwfProcess.data)
            {
                if (rooms == null || rooms.Find((x) => x.id == v.id) == null)
                {
                    needRemove.Add(v);
                }
                // When several entries show the current user as Accept, the last one scanned
                // becomes the reported active process.
                if (v.usersState[UserDataManager.getMyUserData().id].state == Norvenex.PWF.Messages.PwfState.UserState.InvitationStatus.Accept)
                {
                    activeProccess = v;
                    Debug.Log("-haaaaaaaaaaaaaaaaaaaaaaaaaaaave active request");
                }
            }
            foreach (var v in needRemove)
            {
                pwfProcess.remove(v);
            }
            onResult(er, res , activeProccess);
        });
    }
    /// <summary>
    /// Raw RPC with no list changes; getInvitesListRequst2 wraps it and reconciles the local list.
    /// </summary>
    void getInvitesListRequst(Action<RPCError, GetInvitesListResult> onResult)
    {
        GetInvitesListRequst request = new GetInvitesListRequst()
        {
        };
        MainApi.Instance.SendRPC(request,  onResult
           );
    }

    public void sendGetFrindsListRequst(Action<RPCError, GetFriendsListResult> onResult)
    {
        GetFriendsListRequst request = new GetFriendsListRequst()
        {
        };
        MainApi.Instance.SendRPC(request,
           onResult
           );
    }

    public void sendGetUserStateListRequst(Action<RPCError, UserStateListResult> onResult)
    {
        UserStateListRequest request = new UserStateListRequest()
        {
        };
        MainApi.Instance.SendRPC(request,
           onResult
           );
    }

    //new PwfProccss
    public void sendPwfCreateMatchRequest(string lig_id, List<string> users,Action<RPCError , PwfProccess > onResult)
    { 
        PwfCreateMatchRequest pwfCreateMatchRequest = new PwfCreateMatchRequest()
        {
            invitedUsers = users,
        };
        // On error a dialog shows the message and onResult is not called; onResult runs only when
        // the reply carries process data, with the merged list entry.
        MainApi.Instance.SendRPC(pwfCreateMatchRequest,
           (RPCError er,PwfCreateMatchResponse res) =>
           {

               if (er != null)
               {
                      
                   Dialog.OpenDefault(er.message);
                   return;
               }
               if (res.data != null)
               {
                   var item = Instance.getProccessList().updateOrPush(res.data);
                   onResult(er, item);
               }
           }
           );
    }

    //update PwfProccess
    public void sendPwfClientInviteClientAnswer(string matchingProccessId, PwfClientAnswer.Type answer, Action<RPCError, PwfClientAnswerResponse> onResult)
    {

        PwfClientAnswer pwfClientInviteClientAnswer = new PwfClientAnswer(matchingProccessId)
        {
            matchingProccessId = matchingProccessId,
            type =answer,
        };
        // A rejected invite is removed locally before the RPC is sent, so it leaves the list
        // without waiting for the reply.
        if (answer== PwfClientAnswer.Type.reject) {
            if (pwfProcess.ContainsKey(matchingProccessId))
            {
                pwfProcess.remove(pwfProcess.get(matchingProccessId));
            }

        }
        MainApi.Instance.SendRPC(pwfClientInviteClientAnswer,
           (RPCError er, PwfClientAnswerResponse res) =>
           {
               if (er != null)
               {
                   onResult(er, res);
                   return;
               }
               if (res.data != null)
               {
                   // When the server reports that the process no longer exists, the local entry
                   // for that id is removed.
                   if (!res.data.exist)
                   {
                       pwfProcess.remove(pwfProcess.get(matchingProccessId));
                   }
               }
             onResult(er, res);
           }
           );
    }

    /// <summary>
    /// Sends the cancel RPC only; this method does not change the local list.
    /// </summary>
    public void sendPwfCreateCancelRequest(string matchingProccessId, Action<RPCError, BooleanRPCResult> onResult)
    {

        PwfCancelRequest msg = new PwfCancelRequest(matchingProccessId)
        {
            matchingProccessId = matchingProccessId,
        };
        MainApi.Instance.SendRPC(msg, onResult);
    }
    public void sendPwfCreateFinalizeRequest(string matchingProccessId, Action<RPCError, BooleanRPCResult> onResult)
    {

        var msg = new PwfFinalizeRequest(matchingProccessId)
        {
            matchingProccessId = matchingProccessId,
        };
        MainApi.Instance.SendRPC(msg, onResult);
    }


    /// <summary>
    /// The blocks list reply uses the same result type as the friends list.
    /// </summary>
    public void sendGetBlocksListRequst(Action<RPCError, GetFriendsListResult> onResult)
    {
        GetBlocksListRequst request = new GetBlocksListRequst()
        {
        };
        MainApi.Instance.SendRPC(request,
           onResult
           );
    }
}
