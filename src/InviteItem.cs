/*
 * Shows one incoming friendly-match invitation with the sender's avatar, name and a countdown, and
 * sends the player's answer to the server. Init must run first: it stores the sender data, the
 * invitation process and the matchmaking screen that the answer callbacks and the countdown use
 * later. The item subscribes to the sender's change event so avatar and name stay current, and
 * OnDestroy removes that subscription. Accept opens the matchmaking screen on success. Reject and
 * BlockUser both send a reject answer, and BlockUser also asks the server to block the sender.
 */
using System.Collections;
using System.Collections.Generic;
using Firebase.Analytics;
using RALVORIAStandalone.Core.ClientMessage;
using Norvenex;
using Norvenex.Entity;
using Norvenex.MetaMessage;
using Norvenex.PWF.Messages;
using RalbeZa;
using UnityEngine;
using UnityEngine.UI;

public class InviteItem : MonoBehaviour
{
    public Image avatar;
    public Button accBtn;
    public Text displayName;
    public Text timerTxt;
    public PwfProccess inviteData;
    public FriendlyMatchMaking friendlyMatchMaking;
    public UserDataEsencial ud;
    public GameObject blockField;
    /// <summary>
    /// Binds the row to one invitation, which the answer methods and the countdown read later. The
    /// change handler subscribed here is removed in OnDestroy through the stored ud. The block
    /// control is shown only when the invitation is blockable.
    /// </summary>
    public void Init(UserDataEsencial userData, PwfProccess data, FriendlyMatchMaking friendly)
    {
        ud = userData;
        avatar.sprite = ResourceManager.LoadAvatar(userData.avatarId);
        displayName.text = userData.displayName;
        inviteData = data;
        friendlyMatchMaking = friendly;
        userData.changeHandler += OnChangeUserData;

        RalbeZa.RalbeZa.Instance.getUserProfile2(userData.id, new System.TimeSpan(10, 0, 0, 0));
        blockField.SetActive(data.blockable);
    }

    public void OnDestroy()
    {
        if (ud != null)
        {
            ud.changeHandler -= OnChangeUserData;
        }
    }

    /// <summary>
    /// Start and OnEnable do nothing until inviteData is set. Unity stops an object's coroutines
    /// when it is deactivated, so OnEnable starts the countdown again each time the row is shown.
    /// </summary>
    public void Start()
    {
        if (inviteData != null)
        {
            StartCoroutine(timer(inviteData.finishTime));
        }
    }

    public void OnEnable()
    {
        if (inviteData != null)
        {
            StartCoroutine(timer(inviteData.finishTime));
        }
    }

    public void OnChangeUserData(UserDataEsencial userData, System.EventArgs args)
    {
        avatar.sprite = ResourceManager.LoadAvatar(userData.avatarId);
        displayName.text = userData.displayName;
    }

    /// <summary>
    /// Does nothing if the entry-fee check fails. The button is disabled while the request is
    /// pending so it can't be tapped twice.
    /// </summary>
    public void Accept()
    {
        if (!friendlyMatchMaking.pWFManager.checkEntryFee())
        {
            return;
        }
        accBtn.interactable = false;
        PwfApi.Instance.sendPwfClientInviteClientAnswer(inviteData.id, PwfClientAnswer.Type.accept, (RPCError er, PwfClientAnswerResponse res) =>
                {
                    // The reply can arrive after the row has been destroyed, so the button is
                    // re-enabled only if it still exists.
                    if (!accBtn.IsDestroyed())
                    {
                        accBtn.interactable = true;
                    }
                    if (er != null)
                    {
                        Dialog.OpenDefault(er.message, null, null);
                        return;
                    }
                    // Only the NotExist and unknownTryAgain results show a message. Any other
                    // failure closes silently.
                    if (!res.res)
                    {
                        if (res.msg == PwfClientAnswerResponse.JoinResponseType.NotExist)
                        {
                            Dialog.OpenDefault("درخواست وجود ندارد", null, null);
                        }
                        if (res.msg == PwfClientAnswerResponse.JoinResponseType.unknownTryAgain)
                        {
                            Dialog.OpenDefault("دوباره تلاش کنید", null, null);
                        }


                    }
                    else
                    {
                        AnalyticsHandler.InviteFriendlyMatch(true);
                        if (MenuManager.Instance != null)
                        {
                            // The menu is pushed before Init, so the screen is on the stack before
                            // it is filled with this invitation.
                            MenuManager.Instance.PushMenu(friendlyMatchMaking.gameObject);
                            friendlyMatchMaking.Init(inviteData);
                        }
                    }
                });
    }
    public void Reject()
    {
        // The reject answer is sent only after the player confirms the dialog.
        Dialog.OpenDefaultYesNo(Localize.Get("Do you want to reject invitation request?"), () =>
                {
                    PwfApi.Instance.sendPwfClientInviteClientAnswer(inviteData.id, PwfClientAnswer.Type.reject, (RPCError er, PwfClientAnswerResponse res) =>
                            {

                                if (er != null)
                                {
                                    Dialog.OpenDefault(er.message, null, null);
                                    return;
                                }
                                if (!res.res)
                                {
                                    if (res.msg == PwfClientAnswerResponse.JoinResponseType.unknownTryAgain)
                                    {
                                        Dialog.OpenDefault("دوباره تلاش کنید", null, null);
                                    }
                                }
                                else
                                {
                                    AnalyticsHandler.InviteFriendlyMatch(false);
                                    // On success the invitation is removed from the shared process
                                    // list by its id.
                                    PwfApi.Instance.getProccessList().removeWithKey(inviteData.id);
                                }
                            });
                });
    }

    /// <summary>
    /// Shows the remaining time as mm:ss until endTime. After the deadline it waits six seconds and
    /// then asks the process list to check for expired entries.
    /// </summary>
    IEnumerator timer(System.DateTime endTime)
    {

        while (endTime > MainApi.CurrentUtc)
        {
            System.TimeSpan span = endTime - MainApi.CurrentUtc;
            if (span.TotalSeconds < 0)
            {
                timerTxt.text = "";
                gameObject.SetActive(false);
                yield return null;
            }

            timerTxt.text = span.ToString(@"mm\:ss");
            // Waits for the fraction of a second left plus 10 ms, so each refresh lands just after
            // the displayed second changes. For example, with 2:05.340 left it waits 0.35 s, and
            // the next pass shows 02:04.
            yield return new WaitForSeconds((span.Milliseconds * 0.001f) + 0.01f);
        }
        yield return new WaitForSeconds(6f);
        PwfApi.Instance.getProccessList().expiryCheck();
    }


    public void BlockUser()
    {
        // The reject answer is sent with an empty callback, so its result is ignored. The block
        // request below is sent right away and does not wait for it.
        PwfApi.Instance.sendPwfClientInviteClientAnswer(inviteData.id, PwfClientAnswer.Type.reject, (RPCError er, PwfClientAnswerResponse res) =>
                {

                });

        PwfApi.Instance.sendBlockRequest(ud.id, true, (RPCError er, BooleanRPCResult res) =>
                    {
                        if (er != null)
                        {
                            // Server messages for the block request are passed through Localize
                            // before they are shown.
                            Dialog.OpenDefault(Localize.Get(er.message), null, null);
                            return;
                        }
                        if (res.res)
                        {
                            AnalyticsHandler.BlockUser();
                        }
                        else
                        {
                            Dialog.OpenDefault(Localize.Get(res.msg), null, null);
                        }
                    });
    }
}
