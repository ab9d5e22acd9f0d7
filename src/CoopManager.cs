/*
 * Drives the co-op matchmaking lobby, placing each participant who joins or leaves into the
 * current user's view, the teammate view or an opponent slot. Init resets the views, starts the
 * countdown and records the user's team. AddParticipant then sorts each join update by comparing
 * teams with that stored team. The playersInfo dictionary, keyed by role, tracks which view shows
 * whom, and oppCount counts the opponents who are present.
 */
using Norvenex.Entity;
using Norvenex.MetaMessage;
using System;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

public class CoopManager : SearchMMManager
{
    public PlayerInfoMM teamPlayerInfo;
    public Transform teamPlayerContainer;

    public Text entryFeeTxt;
    public Text prizeTxt;

    public Image[] teamBadges;
    public Sprite[] badgeSprites;
    public Text teamColorTxt;

    public GameObject[] coopHands;
    public GameObject[] findingTxt;

    public Animator teammateAnimator;
    public Sprite[] spriteBagde;

    private int oppCount;

    int currentUserTeam = -1;

    public override void Init(MatchRequestResponse state,Match m )
    {
        // Unix time in milliseconds, taken when the lobby opens.
        startTime = (long)(DateTime.UtcNow - new DateTime(1970, 1, 1)).TotalMilliseconds;

        ClearDict();

        endTime = state.endStimate;
        StartCoroutine(UpdateTime());

        // The map skin's enum value indexes the badge sprite array directly.
        tableIcon.sprite = spriteBagde[(int)m.mapSkin];
        tableTittle.text = m.mapTittle;

        oppCount = 0;

        // The server lists the lobby by role, so a teammate may come before the current user; the
        // current user's team is taken from the list first.
        var me = state.users.Find(u => u.userId == RALVORIA.PrivelixGameCenter.DravoliaAuthentication.cachedUserId);
        // Stays -1 when the user isn't in the list. AddParticipant overwrites it when the user's
        // own join arrives.
        currentUserTeam = me == null ? -1 : me.team;

        // Every hand starts hidden and every finding label starts shown. findingTxt needs at least
        // as many entries as coopHands.
        for (int i = 0; i < coopHands.Length; i++)
        {
            coopHands[i].SetActive(false);
            findingTxt[i].SetActive(true);
        }
    }

    public override void InitCoop(MatchRequestResponse state, Match m)
    {
        Init(state, m);

        prizeTxt.text = m.prize.ToString();
    }

    public override void ClearDict()
    {
        playersInfo.Clear();
        for (int i = 0; i < oppPlayerContainer.Length; i++)
        {
            oppPlayers[i].gameObject.SetActive(false);
        }
        teamPlayerInfo.gameObject.SetActive(false);
        currentPlayerInfo.gameObject.SetActive(false);
    }

    /// <summary>
    /// The first two badges take the user's team sprite and the last two take the other team's. For
    /// example, teamIndex 0 gives sprites 0, 0, 1, 1. The 1 - teamIndex step suits only team
    /// indices 0 and 1.
    /// </summary>
    public void SetTeamBadge(int teamIndex)
    {
        for (int i = 0; i < 4; i++)
        {
            if (i < 2)
            {
                teamBadges[i].sprite = badgeSprites[teamIndex];
            }
            else
            {
                teamBadges[i].sprite = badgeSprites[1 - teamIndex];
            }
        }
    }

    /// <summary>
    /// A join update with a null userId means that role is leaving.
    /// </summary>
    public override void AddParticipant(MatchRequestResponse.JoinData participant)
    {
        PlayerInfoMM playerInfoMm = null;
        // An existing entry for the role is reused, so a repeated update changes the same view and
        // doesn't take a new slot.
        if (playersInfo.ContainsKey(participant.role))
        {
            playerInfoMm = playersInfo[participant.role];
        }
        var newPlayer = new PlayerInfo { role = participant.role, userData = participant.userId == null ? null : UserDataManager.getUserData(participant.userId), isCurrentUser = participant.userId == RALVORIA.PrivelixGameCenter.DravoliaAuthentication.cachedUserId, teamIndex = participant.team };

        if (newPlayer.isCurrentUser)
        {
            SetTeamBadge(participant.team);
            currentUserTeam = participant.team;
            currentPlayerInfo.gameObject.SetActive(true);
            currentPlayerInfo.Init(newPlayer, false);
            playerInfoMm = currentPlayerInfo;
            playersInfo[participant.role] = playerInfoMm;
            EnableItem(playerInfoMm);

            // The colour label and text colour are chosen by role, not by team.
            colorText.text = TeamIndexToTxtColor(participant.role);
            colorText.color = playerInfoMm.colors[participant.role];

            return;
        }
        // Anyone on the user's team goes to the single teammate view, whether they are joining or
        // leaving.
        if (participant.team == currentUserTeam)
        {
            SetTeamPlayer(newPlayer, participant);
            return;
        }
        else if (playerInfoMm == null && participant.userId != null)
        {
            // A new opponent takes the first free slot. The result is null when every slot is in
            // use, and then the join is not shown.
            playerInfoMm = FindEmptySlot();

        }


        if (playerInfoMm != null)
        {
            if (participant.userId != null)
            {
                playerInfoMm.Init(newPlayer, false, 15000f, 1);
                playersInfo[participant.role] = playerInfoMm;
                EnableItem(playerInfoMm);

                // Counts arrivals, so the second opponent to arrive (oppCount going from 1 to 2)
                // shows the second hand and hides its finding label.
                if (++oppCount == 2)
                { 
                    coopHands[1].SetActive(true);
                    findingTxt[1].SetActive(false);
                }

            }
            else
            {
                // Reached only when the role already had a view. Freeing it lets FindEmptySlot
                // hand the slot out again.
                oppCount--;
                DisableItem(playerInfoMm);
                playersInfo.Remove(participant.role);

            }
        }

    }

    void SetTeamPlayer(PlayerInfo playerInfo, MatchRequestResponse.JoinData participant)
    {
        if (participant.userId != null)
        {
            teamPlayerInfo.Init(playerInfo, false);
            playersInfo[participant.role] = teamPlayerInfo;
            EnableItem(teamPlayerInfo);

            teamColorTxt.text = TeamIndexToTxtColor(participant.role);
            teamColorTxt.color = teamPlayerInfo.colors[participant.role];

            findingTxt[0].gameObject.SetActive(false);

            // The teammate's hand appears half a second after the finding label is hidden.
            StartCoroutine(Utils.DoDelayed(.5f, () =>
            { 
                coopHands[0].gameObject.SetActive(true);
            }));
        }
        else
        {
            DisableItem(teamPlayerInfo);

        }
    }

    /// <summary>
    /// Scans the containers in order and treats a container as free when its first child is
    /// inactive. It activates that child before returning its PlayerInfoMM.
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

    public void EnableItem(PlayerInfoMM playerInfo)
    {
        playerInfo.gameObject.SetActive(true);


    }

    public void DisableItem(PlayerInfoMM playerInfo)
    {
        playerInfo.gameObject.SetActive(false);

    }

    /// <summary>
    /// Indexes a fixed table of four labels. Any value outside 0–3 throws IndexOutOfRangeException.
    /// </summary>
    string TeamIndexToTxtColor(int teamIndex)
    {
        var result = new string[] { "قرمز", "سبز", "آبی", "نارنجی" };

        return result[teamIndex];
    }

    /// <summary>
    /// Hides the hands and every player view when the lobby closes, so a reopened lobby starts with
    /// no players shown.
    /// </summary>
    private void OnDisable()
    {
        foreach (var item in coopHands)
        {
            item.gameObject.SetActive(false);
        }

        for (int i = 0; i < oppPlayerContainer.Length; i++)
        {
            oppPlayers[i].gameObject.SetActive(false);
        }
        teamPlayerInfo.gameObject.SetActive(false);
        currentPlayerInfo.gameObject.SetActive(false);
    }

    /// <summary>
    /// Shows a loading overlay while the cancel request runs. The views are cleared only if the
    /// call succeeds; otherwise an error dialog appears.
    /// </summary>
    public void CancelMatchMaking()
    {
        OverlayCanvas.setLoading(true);
        MatchFindingApi.Instance.sendMatchCancel((err, res) =>
        {
            OverlayCanvas.setLoading(false);
            if (err != null)
            {
                Dialog.OpenDefault("خطایی پیش آمده!");
                return;
            }
            ClearDict();
        });
    }
}
