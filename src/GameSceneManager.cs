/*
 * Drives the in-game overlay: the slide-out menu, the chat list, the leave-match and
 * leave-tutorial dialogs, and the exits to other scenes. The isMenuOpen and isChatOpen flags are
 * shared state. Opening either panel shows the full-screen touch catcher, and TurnOffTouch hides
 * it only once both flags are false, so each close path clears its own flag first. Touch and
 * CloseWithTouch close whatever is open when that catcher is tapped. Leaving or ending a match
 * reports the game time divided by 60000 to AnalyticsHandler, then loads a scene chosen by the
 * match id.
 */
using Firebase.Messaging;
using System.Collections.Generic;
using RalbeZa;
using Norvenex.Entity;
using Norvenex.GameMessage;
using RALVORIAStandalone.Core.ClientMessage;
using System;
using Norvenex.MetaMessage;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using DG.Tweening;


public class GameSceneManager : MonoBehaviour
{
    [Header("References")]
    public TransformManager menuPanel;
    public TransformManager leaveRoomPanel;
    public Animator leaveRoomAnim;
    public Animator chatListAnimAnim;
    public GameObject touch;
    public Button chatBtn;
    public Button menuBtn;
    public Image bgTintImage;
    public TransformManager winDialogeTM;
    public TransformManager loseDialogeTM;
    public TransformManager ChatList;
    public EndGameUI winDialoge;
    public EndGameUI loseDialoge;

    public ChatManager chatManager;

    [HideInInspector]
    public bool isMenuOpen;
    [HideInInspector]
    public bool isChatOpen;

    public GameObject tutObject;
    public Animator leaveRoomAnimtut;

    public AddFriendData addFriendData;
    [HideInInspector] public bool isFriendly;


    [HideInInspector]
    public int currentGem;

    public Dictionary<UserDataEsencial, bool> chatEnables = new Dictionary<UserDataEsencial, bool>();


    /// <summary>
    /// Handles to the pending text prompt and the pending chat-list deactivation; each is stopped
    /// before a new one starts, so only one of each is live.
    /// </summary>
    Coroutine freeChatCoroutine , closeChatCoroutine;
    /// <summary>
    /// With user data present, tutorialState above zero destroys the tutorial object; otherwise the
    /// chat button is hidden and the tutorial shown. With no user data nothing runs here and
    /// currentGem stays 0.
    /// </summary>
    private void Awake()
    {
        if (UserDataManager.getMyUserData() != null)
        {
            if (UserDataManager.getMyUserData().tutorialState > 0)
            {
                if (tutObject != null)
                {
                    Destroy(tutObject);
                }
            }
            else
            {
                // ChatTouch returns early while this button is inactive, so hiding it also blocks
                // chat during the tutorial.
                chatBtn.gameObject.SetActive(false);
                tutObject.SetActive(true);
            }
           
            currentGem = (int)UserDataManager.getMyUserData().gem;
        }
      
    }
    /// <summary>
    /// Toggles the menu, calling SetMovement(0) to open and SetMovement(1, true) to close. The flag
    /// is cleared before TurnOffTouch, so the catcher can hide when chat is closed too.
    /// </summary>
    public void MenuTouch()
    {
        if (!isMenuOpen)
        {
            isMenuOpen = true;
            touch.SetActive(true);
            menuPanel.SetMovement(0);
        }
        else
        {
            isMenuOpen = false;
            TurnOffTouch();
            menuPanel.SetMovement(1, true);
        }
    }
    /// <summary>
    /// Closing the menu while chat is still open leaves the catcher active; it hides only when
    /// neither flag is set.
    /// </summary>
    void TurnOffTouch()
    {
        if (!isChatOpen && !isMenuOpen)
        {
            touch.SetActive(false);
        }
    }
    /// <summary>
    /// Passing true closes the leave-room dialog: the Close trigger fires, and the object is
    /// deactivated one second later so the animation can play out. Passing false toggles the menu,
    /// plays the popup sound and opens the dialog. The background tint follows !isOpen with a limit
    /// of 0.7.
    /// </summary>
    public void LeaveMatchDialog(bool isOpen)
    {
        if (isOpen == true)
        {
            leaveRoomAnim.SetTrigger("Close");
            
            StartCoroutine(Utils.DoAfterTime(1, () =>
            {
                leaveRoomAnim.gameObject.SetActive(false);
            }));
        }
        else
        {
            // MenuTouch toggles, so this closes the menu only if it is open at this point.
            MenuTouch();
            
            AudioManager.PlayPopup();
            leaveRoomAnim.gameObject.SetActive(true);
            leaveRoomAnim.SetTrigger("Open");
        }

        Tint(bgTintImage, !isOpen, 0.7f);
    }
    /// <summary>
    /// Leaves the room, logs the exit, then routes by matchId: OFLINE goes to OfflineScene and
    /// everything else to MenuScene. Only matches that are neither offline nor tutorial add one to
    /// the local lose count.
    /// </summary>
    public void LeavingTheRoom()
    {
        AbstractGameTerminal.terminal.LeaveRoom();
        AnalyticsHandler.LeaveGame(AbstractGameTerminal.terminal.matchId.ToString(), GameController.Instance.gameLogic.GetTime() / 60000);
        if (AbstractGameTerminal.terminal.matchId == Match.OFLINE)
        {
            SceneManager.LoadScene("OfflineScene");
        }
        else if (AbstractGameTerminal.terminal.matchId == Match.TOTURIAL)
        {
            SceneManager.LoadScene("MenuScene");
        }
        else
        {
            UserDataManager.getMyUserData().lose++;
            SceneManager.LoadScene("MenuScene");
        }



    }
    /// <summary>
    /// Same scene routing as LeavingTheRoom, but without leaving the room or touching the lose
    /// count.
    /// </summary>
    public void EndGame()
    {
        AnalyticsHandler.EndGame(AbstractGameTerminal.terminal.matchId.ToString(), GameController.Instance.gameLogic.GetTime() / 60000);
        if (AbstractGameTerminal.terminal.matchId == Match.OFLINE)
        {
            SceneManager.LoadScene("OfflineScene");
        }
        else if (AbstractGameTerminal.terminal.matchId == Match.TOTURIAL)
        {
            SceneManager.LoadScene("MenuScene");
        }
        else
        {
            SceneManager.LoadScene("MenuScene");
        }

    }

   
    /// <summary>
    /// Chat and menu are checked separately, so both close when both are open. The chat list is
    /// deactivated 0.5 seconds after its Close trigger, and any earlier pending deactivation is
    /// stopped so only one timer remains.
    /// </summary>
    public void CloseWithTouch()
    {
        if (isChatOpen == true)
        {
            isChatOpen = false;
            TurnOffTouch();

            chatListAnimAnim.SetTrigger("Close");
            if (closeChatCoroutine != null)
            {
                StopCoroutine(closeChatCoroutine);
            }

            closeChatCoroutine = StartCoroutine(Utils.DoAfterTime(0.5f, () =>
            {
                ChatList.gameObject.SetActive(false);
            }));
        }
        if (isMenuOpen == true)
        {
            isMenuOpen = false;
            TurnOffTouch();
            menuPanel.SetMovement(1, true);
        }
    }
    public void Touch()
    {
        CloseWithTouch();
    }
    /// <summary>
    /// The fade runs as a coroutine on this component, so it stops if this object is deactivated.
    /// </summary>
    public void Tint(Image image, bool On, float maxFadeVal)
    {
        StartCoroutine(Utils.TintCoroutine(image, On, maxFadeVal));
    }
    /// <summary>
    /// Used in friendly matches in place of the preset chat list. It opens a text prompt and sends
    /// the censored text. A prompt that is still waiting is stopped first, so two prompts never run
    /// together.
    /// </summary>
    void FreeChat()
    {
        if (freeChatCoroutine != null)
        {
            StopCoroutine(freeChatCoroutine);
        }

        freeChatCoroutine = StartCoroutine(TextInput.GetText("متن را وارد کنید", (txt) =>
        {
            // Null or empty input sends nothing.
            if (!string.IsNullOrEmpty(txt))
            {
                sendTextMessage(WordChecker.CensorText(txt));
            }

        }));
    }
    /// <summary>
    /// Shows the message on the local board for 3 seconds, then sends it through GameController as
    /// a TextChat message.
    /// </summary>
    void sendTextMessage(string msg)
    {
        GameController.Instance.boardManager.ShowMyChat(msg, ReserveChatMsg.Type.TextChat, 3f);
        GameController.Instance.SendMyChat(msg, ReserveChatMsg.Type.TextChat);
    }
    /// <summary>
    /// Friendly matches go straight to the free-text prompt. Otherwise the chat list toggles:
    /// opening activates it and calls chatManager.Init before the Open trigger, and closing mirrors
    /// CloseWithTouch.
    /// </summary>
    public void ChatTouch()
    {
        if (!chatBtn.gameObject.activeSelf) return;
        if (isFriendly)
        {
            FreeChat();
            return;
        }
        if (isChatOpen == false)
        {
            isChatOpen = true;
            touch.SetActive(true);
            ChatList.gameObject.SetActive(true);
            chatManager.Init();
            chatListAnimAnim.SetTrigger("Open");
        }
        else
        {
            isChatOpen = false;
            TurnOffTouch();

            chatListAnimAnim.SetTrigger("Close");
            if (closeChatCoroutine != null)
            {
                StopCoroutine(closeChatCoroutine);
            }

            closeChatCoroutine = StartCoroutine(Utils.DoAfterTime(0.5f, () =>
            {
                ChatList.gameObject.SetActive(false);
            }));
        }
    }
    /// <summary>
    /// Same open and close pattern as LeaveMatchDialog for the tutorial's dialog, without the menu
    /// toggle or the tint.
    /// </summary>
    public void LeaveTutorial(bool isOpen)
    {
        if (isOpen == true)
        {
            leaveRoomAnimtut.SetTrigger("Close");
            StartCoroutine(Utils.DoAfterTime(1, () =>
            {
                leaveRoomAnimtut.gameObject.SetActive(false);
            }));
        }
        else
        {
            AudioManager.PlayPopup();
            leaveRoomAnimtut.gameObject.SetActive(true);
            leaveRoomAnimtut.SetTrigger("Open");
        }
    }
    /// <summary>
    /// Starts loading MenuScene asynchronously, reports where the tutorial was left and marks it
    /// done. With logic present and tutorialStep above 5, the value sent is turn_id + 5; otherwise
    /// it is tutorialStep - 1, so step 3 reports 2.
    /// </summary>
    public void AskLeaveTutorial()
    {
        SceneManager.LoadSceneAsync("MenuScene");
        if (AbstractGameTerminal.terminal != null && AbstractGameTerminal.terminal.gameLogic != null)
        {
            if ((int)TutorialManager.Instance.tutorialStep > 5)
            {
                AnalyticsHandler.LeaveTutorial(AbstractGameTerminal.terminal.gameLogic.turn_id + 5);
            }
            else
            {
                AnalyticsHandler.LeaveTutorial((int)TutorialManager.Instance.tutorialStep - 1);
            }
        }
        else
        {
            AnalyticsHandler.LeaveTutorial((int)TutorialManager.Instance.tutorialStep - 1);
        }
        // Setting tutorialState to 1 makes Awake destroy the tutorial object in the next game
        // scene. The callback given to setTutorialStep ignores its arguments.
        UserDataManager.getMyUserData().tutorialState = 1;
        RalbeZa.RalbeZa.Instance.setTutorialStep((er, o) => { });
    }
}
