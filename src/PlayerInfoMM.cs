/*
 * Fills a player slot from a PlayerInfo and colours it by role. It keeps the avatar and name
 * current by listening to the player's user-data change event until the object is destroyed.
 */
using System;
using UnityEngine;
using UnityEngine.UI;
using RalbeZa;
using Norvenex.Entity;

public class PlayerInfoMM : PlayerInfoUI
{
    public override void Init(PlayerInfo info , bool isOnline = false, float maxTime = 15000f, int teamIndex = -1)
    {
        data = info;
        Debug.Log("data.teamIndex "+data.role);
        // data.role indexes borderColors, timerSprites and colors, so each array needs an entry
        // for every role value.
        borderImage.sprite = borderColors[data.role];
        username.text = info.userData.displayName;
        if (timerIndicator != null)
        {
            timerIndicator.sprite = timerSprites[data.role];
        }
       
        avatarBack.color = colors[data.role];
        ChangeObjsColor(Color.white);
        avatar.sprite = ResourceManager.LoadAvatar(info.userData.avatarId);
        // Requests the profile with a ten-day TimeSpan. The result is not read here, and the slot
        // only updates through OnChangeUserData.
        RalbeZa.RalbeZa.Instance.getUserProfile2(info.userData.id, new TimeSpan(10, 0, 0, 0));
        data.userData.changeHandler += OnChangeUserData;


        // A teamIndex of -1 leaves the coop badge untouched, and any other value indexes
        // coopIcons.
        if (teamIndex != -1)
        {
            coopContainer.gameObject.SetActive(true);
            coopIconIm.sprite = coopIcons[teamIndex];
            coopContainer.color = colors[data.role];
        }
    }
    public void OnDestroy()
    {
        if (data != null && data.userData != null)
        {
            data.userData.changeHandler -= OnChangeUserData;
        }
    }
    public void OnChangeUserData(UserDataEsencial userData, EventArgs args)
    {
        Debug.Log("PlayerInfoMM -- OnChangeUserData");
        avatar.sprite = ResourceManager.LoadAvatar(userData.avatarId);
        username.text = userData.displayName;
    }
}
