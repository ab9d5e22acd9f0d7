/*
 * Runs the main-menu event card. OnEnable and the end of each countdown pick one event from
 * RalbeZa.Instance.eventGames through SetEvent. InitEvent fills the card, starts a countdown to
 * the event's start or finish and stores the event in eventData.evGame for onClick.
 * SetEventPermission then locks the card when the user may not join and keeps the reason in err
 * for ShowInfo. onClick checks the entry fee, opens the waiting panel that matches the team mode
 * and sends the match request.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using RalbeZa;
using UnityEngine;
using UnityEngine.UI;

public class EventsManager : MonoBehaviour
{
    public Sprite[] frames;
    public Sprite[] buttons;
    public Text lbTittle;

    public EventData eventData;
    public Norvenex.Entity.EventGame eventGame;
    public Sprite[] spriteBadge;

    private void OnEnable()
    {
        // The order matters: SetEvent sets eventGame, which SetEventPermission then checks.
        SetEvent(RalbeZa.RalbeZa.Instance.eventGames);
        SetEventPermission();
    }

    public void SetEventPermission()
    {
        // Any exception leaves the card as SetEvent left it.
        try
        {
            // isAvailabe writes its reason into err, which ShowInfo later displays next to the
            // lock button.
            if (eventGame != null && !eventGame.isAvailabe(UserDataManager.getMyUserData(), out err))
            {
                eventData.snakeOff.gameObject.SetActive(false);
                eventData.snakeOn.gameObject.SetActive(false);
                eventData.lockIcon.gameObject.SetActive(true);
                eventData.LockBtn.gameObject.SetActive(true);
                for (int i = 0; i < eventData.grayoutEffects.Length; i++)
                {
                    eventData.grayoutEffects[i].GrayOut = true;
                }
            }
        }
        catch (Exception)
        {
        }
    }


    /// <summary>
    /// Priority: a running event first, then one in its preview window; otherwise the card shows no
    /// event, keeping a leaderboard link for a finished event until it expires.
    /// </summary>
    public void SetEvent(List<Norvenex.Entity.EventGame> eventsGame)
    {
        foreach (var eg in eventsGame)
        {
            if (eg.startDate < MainApi.CurrentUtc && eg.finishDate > MainApi.CurrentUtc)
            {
                // The first running event in list order wins, and later ones are ignored.
                InitEvent(eg, true);
                return;
            }
        }
        foreach (var eg in eventsGame)
        {
            if (eg.showDate < MainApi.CurrentUtc && eg.startDate > MainApi.CurrentUtc)
            {
                InitEvent(eg, false);
                return;
            }
        }

        // Resets the card, including hiding the leaderboard button, before looking for a finished
        // event.
        SetDefault(false);
        foreach (var eg in eventsGame)
        {
            // There is no break, so when several finished events are still before expiry, the last
            // one in the list ends up in evGame.
            if (eg.finishDate < MainApi.CurrentUtc && eg.expiryDate > MainApi.CurrentUtc)
            {
                eventData.leaderboardButton.gameObject.SetActive(true);
                eventData.evGame = eg;
            }
        }
    }
    string err;

    public void ShowInfo()
    {
        MenuManager.Instance.ShowInfoNotice(err, eventData.LockBtn.transform.position, 3f, 50);
    }

    void SetDefault(bool active)
    {
        if (eventData != null)
        {
            // Index 0 of frames and buttons is the active look, and index 1 is the inactive one.
            eventData.frame.sprite = active ? frames[0] : frames[1];
            eventData.tittleBtn.sprite = active ? buttons[0] : buttons[1];
            eventData.updateNotif.gameObject.SetActive(false);
            eventData.eventButton.interactable = active;
            eventData.prizeFrame.gameObject.SetActive(active);
            eventData.timerFrame.gameObject.SetActive(active);
            eventData.snakeOff.SetActive(!active);
            eventData.snakeOn.SetActive(active);
            eventData.noEvent.SetActive(!active);
            eventData.leaderboardButton.gameObject.SetActive(false);
            eventData.lockIcon.gameObject.SetActive(false);
            eventData.LockBtn.gameObject.SetActive(false);
            if (!active)
            {
                eventData.title.text = "رویدادها";
            }
        }
    }

    private void CheckForNull(Text txt, string st)
    {
        // A null string clears the label instead of keeping old text from a previous event.
        if (st != null)
        {
            txt.text = st;
        }
        else
        {
            txt.text = string.Empty;
        }
    }


    Coroutine timeCoroutine;
    void InitEvent(Norvenex.Entity.EventGame eventGame, bool isActive)
    {
        this.eventGame = eventGame;
        // The card is reset before the version check, so a blocked event still shows the inactive
        // look.
        SetDefault(isActive);

        System.Version appVersion = new System.Version(Application.version);
        // System.Version compares component by component. A minVersion of "2.1" against an app
        // version of "2.0.5" gives a positive result, so the card only asks for an update and
        // stops before any text or timer is set.
        var versionOrder = new System.Version(eventGame.minVersion).CompareTo(appVersion);
        if (versionOrder > 0)
        {
            SetDefault(false);
            eventData.updateNotif.gameObject.SetActive(true);
            eventData.snakeOff.gameObject.SetActive(false);

            return;
        }

        CheckForNull(eventData.title, eventGame.title);
        CheckForNull(this.lbTittle, eventGame.leaderBoardTitle);

        CheckForNull(eventData.entryFee, " ورودی " + eventGame.roomData.match.enterFee.ToString());
        CheckForNull(eventData.prize, " جایزه " + eventGame.roomData.match.prize.ToString());

        if (isActive)
        {
            // A running event shows its leaderboard button only when the event has one, and it
            // counts down to finishDate.
            eventData.leaderboardButton.gameObject.SetActive(eventGame.haveLeaderBoard);
            eventData.descriptionTime.text = "زمان باقیمانده تا پایان رویداد";
            if (timeCoroutine != null)
            {
                StopCoroutine(timeCoroutine);
            }
            // StartCoroutine cannot run on an inactive object, so the countdown starts only while
            // the card's object is itself active.
            if(gameObject.activeSelf)
            timeCoroutine = StartCoroutine(timer(eventData.endTime, eventGame.finishDate));
        }
        else
        {
            eventData.leaderboardButton.gameObject.SetActive(false);
            // SetDefault(false) hid these, so a previewed event turns prize, timer and the
            // no-event panel back to a preview layout and counts down to startDate.
            eventData.prizeFrame.gameObject.SetActive(true);
            eventData.timerFrame.gameObject.SetActive(true);
            eventData.noEvent.gameObject.SetActive(false);
            eventData.descriptionTime.text = "زمان باقیمانده تا آغاز رویداد";
            if (timeCoroutine != null)
            {
                StopCoroutine(timeCoroutine);
            }
            if(gameObject.activeSelf)
            timeCoroutine = StartCoroutine(timer(eventData.endTime, eventGame.startDate));
        }

        // onClick reads the event from here.
        eventData.evGame = eventGame;

    }
    public void UpdateLink()
    {

    }

    public void onClick()
    {
        // A user without enough gems for the entry fee is only offered the shop.
        if (UserDataManager.getMyUserData().gem < eventData.evGame.roomData.match.enterFee)
        {
            Dialog.OpenDefaultYesNo("الماس کافی نداری میخوای بریم فروشگاه؟", () =>
            {
                MenuManager.Instance.PushMenu(MenuManager.Instance.shop);
            });
            return;
        }
        // Touches are blocked before the waiting panel opens, and the panel is popped again on an
        // error or a refusal.
        MenuManager.Instance.BlockTouch();

        // Normal team mode uses the single-player waiting panel and any other mode uses the
        // cooperative one; the same choice later selects the terminal's search manager.
        var mmpanel = eventData.evGame.roomData.match.teamMode == Norvenex.Entity.Match.TeamMode.Normal
                       ? MenuManager.Instance.MMWaiting
                       : MenuManager.Instance.MMCoopWaiting;

        MenuManager.Instance.PushMenu(mmpanel);

        AnalyticsHandler.SelectTable(eventData.evGame.roomData.match);

        MatchFindingApi.Instance.sendMatchRequest(null, eventData.evGame.id, (err, result) =>
        {
            Debug.Log("match request get ack");
            if (err != null)
            {
                Dialog.OpenDefault(Localize.Get(err.message));
                MenuManager.Instance.PopMenu(mmpanel);
                return;
            }

            if (result.res)
            {
                AnalyticsHandler.GameEvent(eventData.evGame.roomData.match.id.ToString());

                var match = eventGame.roomData.match;
                // On a successful response, the terminal gets the search manager of the panel that
                // was pushed, is initialised with the response and then has its state updated.
                var terminal = AbstractGameTerminal.terminal as GameTerminalFinal;
                if(match.teamMode == Norvenex.Entity.Match.TeamMode.Normal)
                {
                    terminal.searchMMManager = MenuManager.Instance.MMWaiting.GetComponent<SearchMMManager>();
                    terminal.searchMMManager.Init(result, result.match);
                }
                else
                {
                    terminal.searchMMManager = MenuManager.Instance.MMCoopWaiting.GetComponent<CoopManager>();

                    terminal.searchMMManager.InitCoop(result, match);
                }
                terminal.updateState(result);
            }
            else
            {
                // A refusal with an empty message closes the panel without a dialog.
                if (!string.IsNullOrEmpty(result.msg))
                {
                    Dialog.OpenDefault(Localize.Get(result.msg));
                }
                MenuManager.Instance.PopMenu(mmpanel);
            }

        });
    }

    IEnumerator timer(Text infoTime, DateTime endTime)
    {
        while (endTime > MainApi.CurrentUtc)
        {
            TimeSpan span = endTime - MainApi.CurrentUtc;
            if (span.TotalSeconds < 0)
            {
                infoTime.text = "";
                yield return null;
            }
            // A span of a day or more shows days, hours and minutes and refreshes each second;
            // under a day it shows hh:mm:ss every half second.
            if (span.Days > 0)
            {
                infoTime.text = span.Days + "  روز و " + span.Hours + " ساعت و " + span.Minutes + "دقیقه ";
                yield return new WaitForSeconds(1f);
            }
            else
            {
                infoTime.text = span.ToString(@"hh\:mm\:ss");
                yield return new WaitForSeconds(0.5f);
            }
        }

        // When the target passes the card is chosen again, so an event that has just started or
        // finished is replaced by whatever SetEvent now picks.
        SetEvent(RalbeZa.RalbeZa.Instance.eventGames);
        SetEventPermission();
    }

    void CheckScale()
    {
        if (eventData != null)
        {
            if (eventData.evGame.startDate < MainApi.CurrentUtc && MainApi.CurrentUtc < eventData.evGame.finishDate)
            {
                PlayerPrefs.SetInt(eventData.evGame.roomData.match.id.ToString(), 1);
            }
        }
    }

    [Serializable]
    public class EventData
    {
        public Image frame;
        public Image tittleBtn;
        public Text title;
        public Text descriptionTime;
        public Text endTime;
        public Text entryFee;
        public Text prize;
        public GameObject prizeFrame;
        public GameObject timerFrame;
        public GameObject snakeOn;
        public GameObject noEvent;
        public GameObject snakeOff;
        public Button eventButton;
        public GameObject updateNotif;
        [HideInInspector]
        public Norvenex.Entity.EventGame evGame;
        public Button leaderboardButton;
        public Button LockBtn;
        public GameObject lockIcon;
        public GrayoutEffect[] grayoutEffects;
    }
}
