/*
 * Keeps one shared friends list and one shared blocks list, reached through extension methods on
 * MyClientUserData. A get call returns the cached ListModel straight away, and only the first call
 * or a call after a failed fetch sends a server request, whose callback later fills that same
 * model. Local add and remove calls edit only the cached lists. The filtered view uses the friends
 * list as its source.
 */
using RALVORIAStandalone.Core.ClientMessage;
using Norvenex.PWF.Messages;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Norvenex.Entity
{
    public static class  FriendsManager{
        
        /// <summary>
        /// The fields are static, so every MyClientUserData shares them; no method here reads the
        /// extension target t.
        /// </summary>
        static ListModel<UserDataEsencial> friends;
        static ListModel<UserDataEsencial> blocks;
        static FilterdListModel<UserDataEsencial> filterd;
        /// <summary>
        /// Set by the last callback; true makes the next get call resend the request while keeping
        /// the existing list object.
        /// </summary>
        static bool friendsFailed, blocksFailed;
        public static ListModel<UserDataEsencial> getFreinds(this MyClientUserData t)
        {
            if (friends == null || friendsFailed)
            {
                // On a retry the existing instance is kept, so callers already holding it see the
                // new data.
                if (friends == null)
                    friends = new ListModel<UserDataEsencial>();
                // Cleared before sending, so another call made while the request is pending sends
                // nothing more.
                friendsFailed = false;
                PwfApi.Instance.sendGetFrindsListRequst((RPCError er, GetFriendsListResult msg) =>
                 {
                     // On error the list keeps its old contents; on success setData replaces them
                     // completely.
                     friendsFailed = er != null;
                     if (er != null)
                         return;
                     UnityEngine.Debug.Log("freinds.setData");
                     List<UserDataEsencial> datas = new List<UserDataEsencial>();

                     if (msg.users != null)
                     {
                         foreach (var v in msg.users)
                         {
                             datas.Add(UserDataManager.getUserData(v));
                         }
                     }
                     friends.setData(datas);
                 });
            }
            UnityEngine.Debug.Log("freinds "+friends.Count);
            return friends;
        }

        public static ListModel<UserDataEsencial> getBlocks(this MyClientUserData t)
        {
            if (blocks == null || blocksFailed)
            {
                if (blocks == null)
                    blocks = new ListModel<UserDataEsencial>();
                blocksFailed = false;
                PwfApi.Instance.sendGetBlocksListRequst((RPCError er, GetFriendsListResult msg) =>
                {
                    blocksFailed = er != null;
                    if (er != null)
                        return;
                    UnityEngine.Debug.Log("freinds.setData");
                    List<UserDataEsencial> datas = new List<UserDataEsencial>();

                    if (msg.users != null)
                    {
                        foreach (var v in msg.users)
                        {
                            datas.Add(UserDataManager.getUserData(v));
                        }
                    }
                    blocks.setData(datas);
                });
            }
            UnityEngine.Debug.Log("freinds " + blocks.Count);
            return blocks;
        }

        public static void removeFreind(this MyClientUserData t, UserDataEsencial user)
        {
            // Before getFreinds has created the list, the null-conditional call drops the change.
            friends?.remove(user);
        }

        public static void addFreind(this MyClientUserData t, UserDataEsencial user) {
            friends?.add(user);
        }

        public static void removeBlock(this MyClientUserData t, UserDataEsencial user)
        {
            blocks?.remove(user);
        }

        public static void addBlock(this MyClientUserData t, UserDataEsencial user)
        {
            blocks?.add(user);
        }

        public static FilterdListModel<UserDataEsencial> getFreindsByFilter(this MyClientUserData t, string filter)
        {
            var f = new FilterdListModel<UserDataEsencial>();
            f.setSourceData(friends);
            if (!string.IsNullOrEmpty(filter))
                f.setFilter(ud => ud.displayName.ToLower().StartsWith(filter.ToLower()));
            return f;
        }
    }
}
