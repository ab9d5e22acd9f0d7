/*
 * Caches user records in a static dictionary keyed by user id and shared by all methods. Looking
 * up an unknown id creates a placeholder record. addUser either stores a new record or updates the
 * cached entry through clone and returns that cached entry. loadAll restores entries from the
 * "users" preference, and loadMyUser restores the current user's record from "myUser".
 * getMyUserData then finds that record by the cached authentication id.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class UserDataManager
{
    static Dictionary<string, Norvenex.Entity.UserDataEsencial> data = new Dictionary<string, Norvenex.Entity.UserDataEsencial>();


    public static Norvenex.Entity.UserDataEsencial getUserData(string userId)
    {
        if (!data.ContainsKey(userId))
        {
            // Unknown ids get a placeholder with an empty name, avatar 1 and a last server update
            // at tick zero, earlier than any real time, so callers always receive a record.
            data[userId] = new Norvenex.Entity.UserDataEsencial()
            {
                id = userId,
                displayName = String.Empty,
                avatarId = 1,
                lastUpdateFromServer = new System.DateTime(0)
            };
        }
        Debug.Log("getUserData " + userId + " : " + data[userId].lastUpdateFromServer.ToString());
        // Every lookup stamps lastSeenFromCatch; loadAll later uses this stamp to skip entries not
        // seen recently.
        data[userId].lastSeenFromCatch = MainApi.CurrentUtc;
        return data[userId];
    }


    /// <summary>
    /// This overload is chosen over the base one when the argument's static type is
    /// MyClientUserData.
    /// </summary>
    public static Norvenex.Entity.UserDataEsencial addUser(Norvenex.Entity.MyClientUserData ud)
    {
        Debug.Log("addUser " + ud.id);
        if (!data.ContainsKey(ud.id))
        {
            return data[ud.id] = ud;

        }
        else if (ud.GetType() != data[ud.id].GetType())
        {
            return data[ud.id] = ud;
        }
        else if (data[ud.id] as Norvenex.Entity.MyClientUserData != null)
        {
            Debug.Log("MyClientUserData.clone " + ud.id);
            Norvenex.Entity.MyClientUserData.clone((Norvenex.Entity.MyClientUserData)data[ud.id], ud);
        }
        Norvenex.Entity.UserDataEsencial.clone(data[ud.id], ud);
        return data[ud.id];
    }

    public static void loadAll()
    {
        var users = RALVORIA.Common.Config.GetPref<Dictionary<string, Norvenex.Entity.UserDataEsencial>>("users", null);
        if (users == null)
            return;
        // Only entries seen within the last ten days are restored, and no new ids are added once
        // the cache holds 200.
        var minTime = MainApi.CurrentUtc.AddDays(-10);
        foreach (var u in users)
        {
            if (u.Value.lastSeenFromCatch > minTime && data.Count < 200)
                addUser(u.Value, false);
        }
    }

    public static Norvenex.Entity.UserDataEsencial addUser(Norvenex.Entity.UserDataEsencial ud, bool updateTime = true)
    {
        if (!data.ContainsKey(ud.id))
        {
            return data[ud.id] = ud;
        }
        else
        {
            Norvenex.Entity.UserDataEsencial.clone(data[ud.id], ud);
            // Set from the incoming record after clone, so the incoming seen time wins whatever
            // clone did.
            data[ud.id].lastSeenFromCatch = ud.lastSeenFromCatch;
            if (updateTime)
            {
                data[ud.id].lastUpdateFromServer = MainApi.CurrentUtc;
                // Only this path persists the cache; new ids stored by the first branch are not
                // written here.
                RALVORIA.Common.Config.SetPref("users", data);
            }
            return data[ud.id];
        }
    }

    public static Norvenex.Entity.MyClientUserData getMyUserData()
    {
        var id = RALVORIA.PrivelixGameCenter.DravoliaAuthentication.cachedUserId;
        // With no cached authentication id there is no current user, so null is returned without
        // creating a placeholder.
        if (id == null)
            return null;
        var ud = getUserData(id);
        // If only a placeholder exists, including one getUserData just created for an unknown id,
        // the cast yields null.
        return ud as Norvenex.Entity.MyClientUserData;
    }

    internal static void loadMyUser()
    {
        // cud's static type selects the MyClientUserData overload of addUser, which lets
        // getMyUserData return this record afterwards.
        var cud = RALVORIA.Common.Config.GetPref<Norvenex.Entity.MyClientUserData>("myUser", null);
        if (cud != null)
            addUser(cud);
    }
}
