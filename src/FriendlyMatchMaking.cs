/*
 * Runs the lobby screen of a friendly match while invited players answer. Init binds the screen to
 * one match process and gives each invited player a card slot. It then replays their current
 * answers and follows the process's user-state events, which update the cards, the joined-count
 * texts and the start button. A coroutine redraws the countdown to the finish time, and the
 * process list's removal event closes the screen once. The owner can cancel or finalize the match;
 * any other player who leaves sends a reject answer instead.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using RALVORIA.PrivelixGameCenter;
using RALVORIAStandalone.Core.ClientMessage;
using Norvenex.Entity;
using Norvenex.MetaMessage;
using Norvenex.PWF.Messages;
using RalbeZa;
using Newtonsoft.Json;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

public class FriendlyMatchMaking : MonoBehaviour
{
    public PWFManager        pWFManager; // Assign in inspector
    public MenuManager       menuManager; // Assign in inspector
    public                   GameObject[] status; // Assign in inspector
    public                   GameObject[] invitations; // Assign in inspector
    public                   Text         acceptionTxt; // Assign in inspector
    public                   Text         duringStartTxt; // Assign in inspector
    public                   Button       startButton; // Assign in inspector
    public                   GameObject[] startStatus; // Assign in inspector
    public                   Text         timer; // Assign in inspector
    public                   Text         colorText; // Assign in inspector
    public                   PlayerInfoMM currentPlayerInfo; // Assign in inspector
    /// <summary>
    /// Player cards keyed by role; OnCurrentPlayerAccept stores the local card here.
    /// </summary>
    [HideInInspector] public Dictionary<int, PlayerInfoMM> playersInfo = new Dictionary<int, PlayerInfoMM>();
    public                   PlayerInfoMM[] oppPlayers; // Assign in inspector
    public                   Transform[]    oppPlayerContainer; // Assign in inspector
    [HideInInspector] public int            time = 30;
    /// <summary>
    /// Set by Init to milliseconds since the Unix epoch, in UTC.
    /// </summary>
    [HideInInspector] public long           startTime;
    /// <summary>
    /// Waiting view for one opponent slot, set in the inspector. It follows the assigned user's
    /// change events so the name stays current, and Dispose detaches that handler.
    /// </summary>
    [Serializable]
    public class WaitingOppInfo : IDisposable
    {
        public                 UserDataEsencial ud;
        public                 Text             displayName; // Assign in inspector
        public                 GameObject[]     status; // Assign in inspector

        /// <summary>
        /// status[0] is the waiting mark and status[1] the rejected mark; Accept leaves both off.
        /// </summary>
        public void SetState(State state)
        {
            foreach (GameObject obj in status) { obj.SetActive(false); }

            if (state == State.Reject) { status[1].SetActive(true); }
            else if (state == State.Waiting) { status[0].SetActive(true); }
        }

        public enum State
        {
            Waiting,
            Reject,
            Accept
        }

        public void setUserData(UserDataEsencial _ud)
        {
            // Detaches from the previous user first, so a reused slot stops reacting to that
            // user's changes.
            Dispose();
            ud                  =  _ud;
            displayName.text    =  ud.displayName;
            RalbeZa.RalbeZa.Instance.getUserProfile2(_ud.id, new TimeSpan(10, 0, 0, 0, 0));
            ud.changeHandler += OnChangeUserData;
        }

        public void Dispose()
        {
            if (ud != null)
                ud.changeHandler -= OnChangeUserData;
        }

        public void OnChangeUserData(UserDataEsencial userData, EventArgs args)
        {
            displayName.text = userData.displayName;
        }
    }

    public WaitingOppInfo[]                 wOppInfo; // Assign in inspector
    /// <summary>
    /// Maps an opponent's user id to its card container, and cardMapInfo maps it to the slot index
    /// shared by oppPlayerContainer and wOppInfo; SetOtherPlayersWaiting fills both, and they are
    /// read when that user answers.
    /// </summary>
    private Dictionary<string, GameObject>  cardMap     = new Dictionary<string, GameObject>();
    private Dictionary<string, int>         cardMapInfo = new Dictionary<string, int>();
    [HideInInspector] public bool           isAdmin;
    private                  PwfProccess    _data;
    /// <summary>
    /// Lets OnRemove close the screen only once per Init, even if the removal is reported more than
    /// once.
    /// </summary>
    private                  bool           ifIsFirstCancel = true;

    public void Init(PwfProccess data)
    {
        _data = data;
        startTime = (long)(DateTime.UtcNow - new DateTime(1970, 1, 1)).TotalMilliseconds;
        ResetPlayerCards();
        TimeSpan diff = data.finishTime - MainApi.CurrentUtc;
        time = diff.Seconds;
        StartCoroutine(UpdateTime());

        // The process owner is the admin: it sees the start control, and when it leaves the whole
        // match is cancelled.
        isAdmin = data.ownerId == UserDataManager.getMyUserData().id;

        // Every user in the process except the local one gets an opponent slot, in the key order
        // of usersState.
        var selectedFriendsIDs = data.usersState.Keys.ToList();
        selectedFriendsIDs.Remove(UserDataManager.getMyUserData().id);

        SetOtherPlayersWaiting(selectedFriendsIDs);
        ResetTopText();
        startButton.interactable = false;

        if (!isAdmin)
        {
            startStatus[0].SetActive(true);
            startStatus[1].SetActive(false);
        }

        duringStartTxt.text = "برای شروع بازی حداقل یک بازیکن دیگر نیاز است";

        // The loop below sends each user's current state through the same handler, so answers
        // given before the screen opened show as if just received.
        _data.usreStateChange += OnMMStateChange;

        foreach (KeyValuePair<string, PwfState.UserState> entry in _data.usersState)
        {
            OnMMStateChange(_data, entry.Key, entry.Value);
        }

        PwfApi.Instance.getProccessList().onRemove += OnRemove;
        // Shows the local card; this throws if the local id is missing from usersState.
        OnCurrentPlayerAccept(UserDataManager.getMyUserData().id, data.usersState[UserDataManager.getMyUserData().id].role);
        ifIsFirstCancel = true;
    }

    /// <summary>
    /// Assumes Init has already set _data, since both handlers are attached there.
    /// </summary>
    private void OnDisable()
    {
        _data.usreStateChange              -= OnMMStateChange;
        PwfApi.Instance.getProccessList().onRemove -= OnRemove;
    }

    /// <summary>
    /// Reacts only to the removal of this screen's process: it shows the removal text, if any, for
    /// two seconds and pops the menu.
    /// </summary>
    void OnRemove(ListModel<PwfProccess> sender, PwfProccess item)
    {
        if (item.id == _data.id)
        {
            if (ifIsFirstCancel == true)
            {
                if (item.removeText != null) OverlayCanvas.instance.ToastMsg(item.removeText, 2f);
                menuManager.PopMenu(gameObject);
                ifIsFirstCancel = false;
            }
        }
    }


    private void OnMMStateChange(PwfProccess sender, string userId, PwfState.UserState item)
    {
        // Example: with joinedUsers 3, ChangeMiddleText gets 2 and shows a 3-player start, and
        // SetTopTxtStatus gets 2 and shows the plural joined text. With joinedOrWatingUsers 1 or
        // less, the top shows status[2]. Otherwise the default from ResetTopText stays.
        ChangeMiddleText(sender.joinedUsers - 1);
        ResetTopText();
        if (sender.joinedOrWatingUsers <= 1) SetTopTxtStatus(0);
        if (sender.joinedUsers > 1) SetTopTxtStatus(sender.joinedUsers - 1);

        Debug.Log("get state change event");
        // Only other players' answers change opponent cards; Init sets the local player's card.
        if (userId != UserDataManager.getMyUserData().id)
        {
            if (item.state == PwfState.UserState.InvitationStatus.Accept)
                OnOtherPlayerAccept(userId, item.role);

            if (item.state == PwfState.UserState.InvitationStatus.Reject)
                OnOtherPlayerReject(userId);
        }
    }

    public void ResetPlayerCards()
    {
        playersInfo.Clear();
        cardMap.Clear();
        cardMapInfo.Clear();

        // Assumes oppPlayers is at least as long as oppPlayerContainer, since both are indexed by
        // i.
        for (int i = 0; i < oppPlayerContainer.Length; i++)
        {
            oppPlayerContainer[i].gameObject.SetActive(false);
            oppPlayers[i].gameObject.SetActive(false);
        }

        currentPlayerInfo.gameObject.SetActive(false);
        duringStartTxt.text = "برای شروع بازی حداقل یک بازیکن دیگر نیاز است";
    }

    /// <summary>
    /// Runs while the component keeps its coroutines, redrawing about five times a second, and
    /// shows a fixed zero text past the finish time. When the process is no longer available, it
    /// asks the process list to run its expiry check.
    /// </summary>
    public IEnumerator UpdateTime()
    {
        while (true)
        {
            var diff = _data.finishTime - MainApi.CurrentUtc;
            if (diff.TotalSeconds < 0) timer.text = "00:0";
            else timer.text = diff.ToString(@"mm\:ss");

            yield return new WaitForSeconds(0.2f);

            if (_data.isAvailable() == false)
            {
                PwfApi.Instance.getProccessList().expiryCheck();
            }
        }
    }

    private void SetOtherPlayersWaiting(List<string> selectedFriendsIDs)
    {
        // Slot i of oppPlayerContainer and wOppInfo serves friend i, so the list must not be
        // longer than either array. Child 0 of a container is the waiting view and child 1 the
        // player card, which stays hidden until that user accepts.
        for (int i = 0; i < selectedFriendsIDs.Count; i++)
        {
            if (selectedFriendsIDs[i] != UserDataManager.getMyUserData().id)
            {
                oppPlayerContainer[i].gameObject.SetActive(true);
                oppPlayerContainer[i].transform.GetChild(0).gameObject.SetActive(true);
                oppPlayerContainer[i].transform.GetChild(1).gameObject.SetActive(false);
                wOppInfo[i].SetState(WaitingOppInfo.State.Waiting);
                wOppInfo[i].setUserData(UserDataManager.getUserData(selectedFriendsIDs[i]));
                cardMap[selectedFriendsIDs[i]]     = oppPlayerContainer[i].gameObject;
                cardMapInfo[selectedFriendsIDs[i]] = i;
            }
        }
    }

    /// <summary>
    /// Fills the local player's card and team colour from its role; the role indexes both the
    /// colour names and the card's colors.
    /// </summary>
    public void OnCurrentPlayerAccept(string userId, int role)
    {
        PlayerInfoMM playerInfoMm = null;
        if (playersInfo.ContainsKey(role) == true)
            playerInfoMm = playersInfo[role];

        PlayerInfo playerInfo = new PlayerInfo
        {
            role          = role,
            userData      = UserDataManager.getUserData(userId),
            isCurrentUser = (userId == DravoliaAuthentication.cachedUserId)
        };

        currentPlayerInfo.gameObject.SetActive(true);
        currentPlayerInfo.Init(playerInfo, false, 15000f, -1);
        playerInfoMm = currentPlayerInfo;

        // Registers the local card under its role, replacing any card already stored there.
        playersInfo[role] = playerInfoMm;
        playerInfoMm.gameObject.SetActive(true);
        colorText.text  = TeamIndexToTxtColor(role);
        colorText.color = playerInfoMm.colors[role];
    }

    public void OnCurrentPlayerLeave()
    {
        // The admin cancels the whole process; anyone else only answers reject to the invitation,
        // and the reply is not handled.
        if (isAdmin == true)
        {
            // Confirmation is asked only when someone besides the admin is joined or waiting and
            // the process is still available; the analytics flag records which path was taken.
            if (_data.joinedOrWatingUsers > 1 && _data.isAvailable() == true)
                Dialog.OpenDefaultYesNo("آیا مطمئنید که میخواهید بازی دوستانه را لغو کنید؟", () =>
                {
                    PwfApi.Instance.sendPwfCreateCancelRequest(_data.id, (RPCError er, BooleanRPCResult msg) =>
                        {
                            if (er != null)
                            {
                                Dialog.OpenDefault(er.message, null, null);
                                return;
                            }
                            if (msg.res == true)
                            {
                                AnalyticsHandler.CancelFriendlyMatch(true);
                                // On success the process is also dropped from the local process
                                // list by its id.
                                PwfApi.Instance.getProccessList().removeWithKey(_data.id);
                            }

                        }
                    );
                }, null);
            else
                PwfApi.Instance.sendPwfCreateCancelRequest(_data.id, (RPCError er, BooleanRPCResult msg) =>
                    {
                        if (er != null)
                        {
                            Dialog.OpenDefault(er.message, null, null);
                            return;
                        }
                        if (msg.res == true)
                        {
                            AnalyticsHandler.CancelFriendlyMatch(false);
                            PwfApi.Instance.getProccessList().removeWithKey(_data.id);
                        }
                    }
                );
        }
        else
        {
            PwfApi.Instance.sendPwfClientInviteClientAnswer(_data.id, PwfClientAnswer.Type.reject, (RPCError er, PwfClientAnswerResponse msg) =>
                {
                }
            );
        }
    }

    public void OnOtherPlayerReject(string userId)
    {
        // Throws if SetOtherPlayersWaiting gave userId no card. The waiting view comes back with
        // the rejected mark, and the player card is hidden.
        cardMap[userId].transform.GetChild(0).gameObject.SetActive(true);
        cardMap[userId].transform.GetChild(1).gameObject.SetActive(false);
        wOppInfo[cardMapInfo[userId]].SetState(WaitingOppInfo.State.Reject);
    }

    public void OnOtherPlayerAccept(string userId, int role)
    {
        Debug.Log("OnOtherPlayerAccept " + userId);
        // Swaps the waiting view for the player card in the same container and fills the card with
        // the user's role.
        PlayerInfoMM playerInfoMm = cardMap[userId].transform.GetChild(1).GetComponent<PlayerInfoMM>();
        if (playerInfoMm != null)
        {
            playerInfoMm.gameObject.SetActive(true);
            cardMap[userId].transform.GetChild(0).gameObject.SetActive(false);
            PlayerInfo playerInfo = new PlayerInfo
            {
                role          = role,
                userData      = UserDataManager.getUserData(userId),
                isCurrentUser = (userId == DravoliaAuthentication.cachedUserId)
            };
            playerInfoMm.Init(playerInfo, false, 15000f, -1);
        }
    }

    public void ChangeMiddleText(int acceptFriends)
    {
        // The admin sees startStatus[1] and everyone else sees startStatus[0].
        startStatus[0].SetActive(!isAdmin);
        startStatus[1].SetActive(isAdmin);
        duringStartTxt.text = ".";

        if (acceptFriends == 0)
        {
            duringStartTxt.text = "برای شروع بازی حداقل یک بازیکن دیگر نیاز است";
            if (isAdmin)
                startButton.interactable = false;
        }
        else
        {
            // Adds the local player to the count shown, so 2 accepted friends give a 3-player
            // start text. The button is enabled once any friend has accepted, and it is disabled
            // at zero only for the admin.
            acceptFriends++;
            duringStartTxt.text     = "در حال شروع بازی # نفره".Replace("#", acceptFriends.ToString());
            startButton.interactable = true;
        }
    }

    void ResetTopText()
    {
        foreach (GameObject obj in status)
        {
            obj.gameObject.SetActive(false);
        }

        status[0].SetActive(true);
    }

    /// <summary>
    /// acceptedCount 0 shows status[2]; 1 shows status[1] with the singular text; 2 or more use the
    /// plural text.
    /// </summary>
    void SetTopTxtStatus(int acceptedCount)
    {
        ResetTopText();
        status[0].SetActive(false);
        if (acceptedCount == 0)
        {
            status[2].SetActive(true);
            return;
        }

        status[1].SetActive(true);
        if (acceptedCount > 1)
        {
            acceptionTxt.text = "# بازیکن به بازی پیوستند".Replace("#", acceptedCount.ToString());
            return;
        }

        acceptionTxt.text = "# بازیکن به بازی پیوست".Replace("#", acceptedCount.ToString());
    }

    public void StartMatchByAdmin()
    {
        // Asks the server to finalize the process; the reply is ignored here.
        PwfApi.Instance.sendPwfCreateFinalizeRequest(_data.id, (RPCError er, BooleanRPCResult msg) =>
            {
            }
        );
    }

    string TeamIndexToTxtColor(int teamIndex)
    {
        // Only team indexes 0 to 3 are valid; any other index throws IndexOutOfRangeException.
        string[] colorNames = new string[] { "قرمز", "سبز", "آبی", "نارنجی" };
        return colorNames[teamIndex];
    }
}
