/*
 * Drives the matchmaking wait screen. Init stamps the start time, hides every player slot, shows
 * the table title and icon, and starts a countdown that refreshes every 0.2 seconds. As
 * participants join or leave, AddParticipant maps each role to a PlayerInfoMM slot in playersInfo:
 * the current user gets the dedicated slot, and other players get the first inactive opponent
 * container. CancelMatchMaking asks the server to cancel and clears the slots when it succeeds.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using RALVORIAStandalone.Core.ClientMessage;
using RALVORIA.PrivelixGameCenter;
using Norvenex.Entity;
using Norvenex.MetaMessage;
using UnityEngine;
using UnityEngine.UI;

public class SearchMMManager : MonoBehaviour
{
    public enum MatchType
    {
        Online,
        Friendly
    }

    public PlayerInfoMM currentPlayerInfo;
    public PlayerInfoMM[] oppPlayers;
    public Transform[] oppPlayerContainer;
    public Text timer;
    public Text tableTittle;
    public Image tableIcon;
    public Text colorText;

    [HideInInspector] public DateTime endTime;
    public Sprite[] spritesBagde;

    /// <summary>
    /// Maps a role to the slot showing that participant; a role missing here has no slot.
    /// </summary>
    [HideInInspector] public Dictionary<int, PlayerInfoMM> playersInfo = new Dictionary<int, PlayerInfoMM>();

    public long startTime;

    public virtual void Init(MatchRequestResponse state, Match m)
    {
        // Milliseconds since the Unix epoch in UTC; for example, one second past the epoch gives
        // 1000.
        startTime = (long)(DateTime.UtcNow - new DateTime(1970, 01, 01)).TotalMilliseconds;
        ClearDict();
        endTime = state.endStimate;
        StartCoroutine(UpdateTime());
        // The integer value of mapSkin indexes spritesBagde, so the array needs an entry for every
        // skin that can arrive.
        tableIcon.sprite = spritesBagde[(int)m.mapSkin];
        tableTittle.text = m.title;
    }

    public IEnumerator UpdateTime()
    {
        while (true)
        {
            DateTime timeNow = DateTime.UtcNow;
            // Whole seconds left, truncated toward zero: 12.7 seconds shows "00:12", and 5 seconds
            // shows "00:5" because there is no padding. Past the deadline the label shows "00:0".
            var timeLeft = (long)(endTime - timeNow).TotalSeconds;
            if (timeLeft < 0)
            {
                timer.text = "00:" + 0;
            }
            else
            {
                timer.text = "00:" + "#".Replace("#", timeLeft.ToString());
            }

            yield return new WaitForSeconds(0.2f);
        }
    }

    public virtual void ClearDict()
    {
        playersInfo.Clear();

        // Loops to the length of oppPlayerContainer but indexes oppPlayers, so oppPlayers needs at
        // least that many entries.
        for (int i = 0; i < oppPlayerContainer.Length; i++)
        {
            oppPlayers[i].gameObject.SetActive(false);
        }

        currentPlayerInfo.gameObject.SetActive(false);
    }


    public virtual void AddParticipant(MatchRequestResponse.JoinData participant)
    {
        PlayerInfoMM playerInfoMm = null;
        // A role already in playersInfo reuses its slot, so a repeat join for that role updates
        // the same slot instead of taking another.
        if (playersInfo.ContainsKey(participant.role))
        {
            playerInfoMm = playersInfo[participant.role];
        }

        // A null userId marks the role as leaving; no profile is fetched then.
        var userProfile = participant.userId == null ? null : RalbeZa.RalbeZa.Instance.getUserProfile2(participant.userId, new TimeSpan(10, 0, 0, 0, 0));

        PlayerInfo playerInfo = new PlayerInfo()
        {
            role = participant.role,
            userData = userProfile,
            isCurrentUser = participant.userId == DravoliaAuthentication.cachedUserId
        };

        // The current user always goes into currentPlayerInfo and returns here, so they never use
        // an opponent slot. The role picks both the color name and the color from
        // playerInfoMm.colors.
        if (playerInfo.isCurrentUser)
        {
            currentPlayerInfo.gameObject.SetActive(true);
            currentPlayerInfo.Init(playerInfo, false, 15000f, -1);
            playerInfoMm = currentPlayerInfo;
            playersInfo[participant.role] = playerInfoMm;
            ScaleAnimation(playerInfoMm);
            colorText.text = TeamIndexToTxtColor(participant.role);
            colorText.color = playerInfoMm.colors[participant.role];
            return;
        }

        // Only a joining participant with no slot yet claims a free one. If every container is
        // taken, FindEmptySlot returns null and the join is not shown.
        if (playerInfoMm == null && participant.userId != null)
        {
            playerInfoMm = FindEmptySlot();
        }

        if (playerInfoMm != null)
        {
            if (participant.userId != null)
            {
                playerInfoMm.Init(playerInfo, false, 15000f, -1);
                playersInfo[participant.role] = playerInfoMm;
                ScaleAnimation(playerInfoMm);
            }
            else
            {
                // Frees the slot and the role, so a player who takes the slot meanwhile keeps it
                // and this role gets a free slot if it joins again.
                UnScaleAnimation(playerInfoMm);
                playersInfo.Remove(participant.role);
            }
        }
    }

    /// <summary>
    /// Returns the PlayerInfoMM of the first container whose first child is inactive. It activates
    /// that child so the next call skips it, and returns null when every container is in use.
    /// </summary>
    PlayerInfoMM FindEmptySlot()
    {
        for (int i = 0; i < oppPlayerContainer.Length; i++)
        {
            if (!oppPlayerContainer[i].GetChild(0).gameObject.activeSelf)
            {
                oppPlayerContainer[i].GetChild(0).gameObject.SetActive(true);
                return oppPlayerContainer[i].GetComponentInChildren<PlayerInfoMM>();
            }
        }

        return null;
    }

    public void ScaleAnimation(PlayerInfoMM playerInfo)
    {
        playerInfo.gameObject.SetActive(true);
    }

    public void UnScaleAnimation(PlayerInfoMM playerInfo)
    {
        playerInfo.gameObject.SetActive(false);
    }

    /// <summary>
    /// The table has four entries, so teamIndex must be 0 to 3.
    /// </summary>
    string TeamIndexToTxtColor(int teamIndex)
    {
        var colors = new[] { "قرمز", "سبز", "آبی", "نارنجی" };
        return colors[teamIndex];
    }

    public void CancelMatchMaking()
    {
        OverlayCanvas.setLoading(true);
        // The loading overlay stays up until the callback runs. On an error a dialog opens and the
        // slots are left as they are.
        MatchFindingApi.Instance.sendMatchCancel(
            delegate(RPCError err, MatchCancelResult res)
            {
                OverlayCanvas.setLoading(false);

                if (err != null)
                {
                    Dialog.OpenDefault("خطایی پیش آمده!");
                    return;
                }

                ClearDict();
            } 
        );
    }

    /// <summary>
    /// Does nothing here; because it is virtual, a subclass may override it.
    /// </summary>
    public virtual void InitCoop(MatchRequestResponse t, Match m)
    {
    }
}
