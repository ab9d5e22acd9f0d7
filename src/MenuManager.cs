/*
 * Runs the main menu scene as a singleton MonoBehaviour that keeps a stack of panels whose top is
 * the visible one: PushMenu and PopMenu slide panels through their TransformManager and tint a
 * darkening background, and Escape pops the top or, at the root, asks to quit. Start wires a new
 * game terminal into the match-finding API, whose ready reply can reopen a pending match search,
 * then subscribes to the email, claim, news, quest and PWF lists to drive notification badges and
 * loads league and event data. CheckRateProSpinDR picks one celebratory dialog in priority order:
 * an uncollected pro-player claim, a gem spin for new wins, league stars, then the daily reward.
 * The shared dialogOpend flag gates that choice. Coroutines keep the daily-reward and league
 * countdowns and the gem, star and info-text animations running.
 */
using DG.Tweening;
using Firebase.RemoteConfig;
using RALVORIAStandalone.Core.ClientMessage;
using RalbeZa;
using Norvenex.Entity;
using static Norvenex.Entity.UserEmailData;
using Norvenex.MetaMessage;
using Norvenex.NewsModule.Messages;
using Norvenex.PWF.Messages;
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class MenuManager : MonoBehaviour
{
    /// <summary>
    /// Set in Awake and cleared in OnDestroy; while it is null the Instance getter falls back to a
    /// scene search.
    /// </summary>
    private static MenuManager _instance;

    [Header("References")]
    public GameObject canvas;
    public GameObject main;
    public GameObject rateUs;
    public GameObject shop;
    public GameObject offlineMenu;
    public GameObject MMWaiting;
    public GameObject MMCoopWaiting;
    public GameObject MMTables;
    public GameObject pwf;
    public GameObject league;
    public GameObject notifTabInvite;
    public GameObject recovery;
    public RecoveryManager recoveryManager;
    public Image darkenBackground;
    public Image DailyBG;
    public Image TouchBlocker;
    public Image rateusBG;
    public SearchMMManager searchMMManager;
    public CoopManager coopManager;
    public MenuProfile menuProfile;
    public GameObject notifPwf;
    public MenuTutorialManager menuTutorialManager;
    [HideInInspector]
    public Stack<GameObject> stack = new Stack<GameObject>();
    [Header("DailyReward")]
    public TransformManager dailyRewardTM;
    public DRManager drManager;
    public LeagueManager leagueManager;
    public ShopManager shopManager;
    public Animator DRBtnAnimator;
    public TransformManager rateUsTM;
    public FriendlyMatchMaking friendlyMM;
    public Text rateUsTxt;
    public GameObject newsNotif;
    public PWFManager pwfManager;
    public GameObject mainCurrencyItem;
    public Transform freeGemCurrencyItem;

    [Header("GemSpin")]
    public GameObject gemClaim;
    public Transform gemTarget;
    public Text gemCurrencyCount;
    public Transform gemContainer;
    public Transform starContainer;
    public GameObject starLeague;
    public AnimationCurve ease;

    /// <summary>
    /// Static, so it outlives the menu object; nothing in this class sets it back to false, so the
    /// automatic daily-reward opening happens at most once per run of the app.
    /// </summary>
    public static bool IsDailyRewardOpend = false;
    [HideInInspector]
    public bool LockBack = false;
    private bool firstInitialize;
    public EventsManager eventsManager;
    public QuestManager questManager;
    public FreeGemMenu freeGemMenu;
    public GameObject downLeaf;
    public Transform infoBox;
    public Text infoTxt;
    public Image infoBack;
    public Button leagueBtn;
    public Button dailyQuestBtn;
    private DateTime questFinishTime = DateTime.Now.AddDays(1);
    private List<Quest> quests = new List<Quest>();
    public Text leaguetime;
    public GameObject norouzContainer;
    private Coroutine timerCoroutine;
    private Coroutine timerLeagueCoroutine;
    [HideInInspector]
    public bool menuTutorial;
    /// <summary>
    /// Null when the player is in no league or the request failed; CheckRateProSpinDR reads it to
    /// choose the winner or loser star count.
    /// </summary>
    private LeagueEventResponse leagueData;

    public static MenuManager Instance
    {
        get
        {
            if (_instance == null)
            {
                _instance = FindObjectOfType<MenuManager>();
            }
            return _instance;
        }
    }

   
    #region Awake&Reset

    /// <summary>
    /// Assigning here lets other components reach Instance during their own Start without the
    /// FindObjectOfType fallback.
    /// </summary>
    private void Awake()
    {
        _instance = this;
        AudioManager.PlayMenuMusic();
        Screen.sleepTimeout = SleepTimeout.SystemSetting;
    }

    /// <summary>
    /// Per-source counts of active items; activesChange shows the news badge when their sum is
    /// positive, e.g. news 0, emails 2, claims 0 gives 2 and turns the badge on.
    /// </summary>
    [HideInInspector] public int news_active = 0; 
    [HideInInspector] public int emails_active = 0;
    [HideInInspector] public int claims_active = 0;

    public void activesChange() {
        int all = news_active + emails_active + claims_active;
        NewsNotifOn(all > 0);
    }

    public void onEmailActiveChange(object sender,int count) {
        emails_active = count;
        activesChange();
    }

    public void onClaimActiveChange(object sender, int count) {
        claims_active = count;
        activesChange();
    }

    public void onNewsActiveChange(object sender, int count) {
        news_active = count;
        activesChange();
    }

    /// <summary>
    /// Each claim added to the list re-runs the dialog choice, so a pro-player claim that arrives
    /// after Start can still open its celebration.
    /// </summary>
    public void onAddClaim(ListModel<ForClaim> sender, ForClaim item)
    {
        CheckRateProSpinDR();
    }

    private void Start()
    {
        Debug.Log("MenuManger::start ");
        OverlayCanvas.setLoading(false);

        // One terminal instance is shared through the static AbstractGameTerminal.terminal and the
        // match-finding API; the ready callback below attaches the matching search manager to it.
        var game_terminal = new GameTerminalFinal();
        AbstractGameTerminal.terminal = game_terminal;
        MatchFindingApi.Instance.game_terminal = game_terminal;
        // A reply with no error and res true means a match search is in progress: normal team mode
        // restores MMWaiting with its SearchMMManager, any other mode restores MMCoopWaiting with
        // its CoopManager, and both push the new state to the terminal.
        MatchFindingApi.Instance.sendImReady((er, arg) =>
          {
              if (er != null)
              {
                  return;
              }


              if (!arg.res)
              {
                 return;
              }
              if (arg.match.teamMode == Norvenex.Entity.Match.TeamMode.Normal)
              {
                  Instance.PushMenu(Instance.MMWaiting);
                  var m = Instance.MMWaiting.GetComponent<SearchMMManager>();
                  game_terminal.searchMMManager = m;
                  m.Init(arg, arg.match);
                  game_terminal.updateState(arg);
                  return;
              }
              else
              {
                  Instance.PushMenu(Instance.MMCoopWaiting);
                  var m = Instance.MMCoopWaiting.GetComponent<CoopManager>();
                  game_terminal.searchMMManager = m;
                  m.InitCoop(arg, arg.match);
                  game_terminal.updateState(arg);
                  return;
              }

          });

        // These three handlers feed activesChange; they are removed in OnDestroy.
        EmailNewsApi.Instance.getEmailsList().onActiveChange += onEmailActiveChange;
        EmailNewsApi.Instance.getCailmList().onActiveChange += onClaimActiveChange;
        EmailNewsApi.Instance.getNewsList().onActiveChange += onNewsActiveChange;

        EmailNewsApi.Instance.loadAll();
        EmailNewsApi.Instance.loadAllEmail();
        // Removed in OnDestroy together with the active-count handlers.
        EmailNewsApi.Instance.getCailmList().onAdd += onAddClaim;

        EmailNewsApi.Instance.getAllNews((msg, err) =>
        {

        });

        EmailNewsApi.Instance.getEmails((msg, err) =>
        {

        });



        // The handler reads only sender.Count, so calling it once with 0 syncs the quest button to
        // the current list before any change event fires.
        EmailNewsApi.Instance.getQuestList().onCountChange += OnQuestListCountChange;
        OnQuestListCountChange(EmailNewsApi.Instance.getQuestList(), 0);

        EmailNewsApi.Instance.getQuests((err, msg) =>
        {
        });
        // Restarts the league countdown only when leagueData is already set; the getInLeague reply
        // below is what fills it.
        CheckLeague();

        // An error or a reply without an id clears leagueData, so no league stars are shown; a
        // reply with an id starts the countdown, shows the rank and keeps the end time for
        // CheckLeague.
        RalbeZa.RalbeZa.Instance.getInLeague((err, msg) =>
        {
            if (err != null)
            {
                leagueData = null;
                return;
            }
            if (msg.id != null)
            {
                SetLeagueTimer(msg.endTime);
                leagueManager.rankMain.text = msg.rank.ToString();
                leagueData = msg;

                leagueEnd = msg.endTime;

                return;
            }
            leagueData = null;
            return;
        });


        // Reads the Remote Config "NewYear" boolean from whatever values Remote Config holds at
        // this moment.
        norouzContainer.SetActive(FirebaseRemoteConfig.GetValue("NewYear").BooleanValue);

        // Pushed directly instead of through PushMenu, so the root panel gets no slide-in and no
        // background fade.
        stack.Push(main);
        main.SetActive(true);
        menuProfile.Init();

        NotifOnOff();

        GetEvents();

        SetDRTimer();

        // Zero wins plus zero losses marks a new player; the same total also blocks the automatic
        // daily reward in CheckRateProSpinDR.
        if (UserDataManager.getMyUserData().win + UserDataManager.getMyUserData().lose <= 0)
        {
            menuTutorialManager.Init();
        }
        else
        {
            menuTutorialManager.gameObject.SetActive(false);
        }

        // leagueData is seen here only if the getInLeague reply has already arrived; otherwise
        // this pass skips the league celebration.
        CheckRateProSpinDR();

        freeGemMenu.CheckVideoAdButton(freeGemMenu.videoButtons);
    }

    private void CheckLeague()
    {
        if(leagueData != null)
        {
            SetLeagueTimer(leagueEnd);
        }
    }

    #endregion

    #region GeneralFunc

    /// <summary>
    /// With no daily rewards in the catalog the reward button is hidden; otherwise any running
    /// countdown is stopped first, so only one timer coroutine updates the label.
    /// </summary>
    public void SetDRTimer()
    {
        if (CatalogManager.GetCatalog() == null || CatalogManager.GetCatalog().dailyRewards == null ||
            CatalogManager.GetCatalog().dailyRewards.Count < 1)
        {
            DRBtnAnimator.gameObject.SetActive(false);
            return;
        }
        if (timerCoroutine != null)
            StopCoroutine(timerCoroutine);
        timerCoroutine = StartCoroutine(timer(UserDataManager.getMyUserData().nextDailytime));
    }
    /// <summary>
    /// Same replace-then-start pattern as SetDRTimer, keeping one league countdown at a time.
    /// </summary>
    public void SetLeagueTimer(DateTime endTime)
    {
        if (timerLeagueCoroutine != null)
            StopCoroutine(timerLeagueCoroutine);
        timerLeagueCoroutine = StartCoroutine(timerLeague(endTime));
    }
    void SaveRate()
    {
        PlayerPrefs.SetInt("RateUs", 1);
        PlayerPrefs.Save();
    }
    void AskForRate()
    {
    }
    /// <summary>
    /// Any exception from toggling the badge is swallowed, so a list event that arrives when
    /// newsNotif can't be toggled doesn't propagate to the list raising it.
    /// </summary>
    void NewsNotifOn(bool activate)
    {
        try
        {
            newsNotif.SetActive(activate);
        }
        catch
        {

        }
    }

    /// <summary>
    /// PlayerPrefs flag that GetProPrize sets to 1 after a successful claim; once set, checkIsPro
    /// returns false without scanning claims.
    /// </summary>
    const string proKey = "ProPrizeKey";

    /// <summary>
    /// Opens the celebration for the first uncollected ProPlayer claim and remembers its id,
    /// because GetProPrize claims by that id.
    /// </summary>
    bool checkIsPro()
    {
        if (PlayerPrefs.GetInt(proKey, 0) == 0)
        {
            var claims = EmailNewsApi.Instance.getCailmList().data;
            for (int i = 0; i < claims.Count; i++)
            {
                if (claims[i].announcetype == ForClaim.AnnounceType.ProPlayer && claims[i].collected == false)
                {
                    StartCelebrationPro(claims[i].gem);
                    claimIdProCeleb = claims[i].id;
                    return true;
                }
            }
            return false;
        }
        return false;
    }

    private void CheckRateProSpinDR()
    {
        // A pro celebration takes priority; the win baseline and pending gems are reset so the gem
        // spin for those wins is not played afterwards.
        dialogOpend = checkIsPro();

        if (dialogOpend)
        {
            oldWins = UserDataManager.getMyUserData().win;
            wins = UserDataManager.getMyUserData().win;
            gemsWon = 0;
            return;
        }

        // Example: oldWins 10, wins 11 and gemsWon 20 spin 20 gems into the main currency; when
        // the spin ends the baseline is realigned to the user's win count, then winner stars play
        // if league data exists, otherwise dialogOpend is cleared.
        if (wins > oldWins && gemsWon > 0)
        {
            dialogOpend = true;

            spinCoroutine = StartCoroutine(SpinGem(new Vector3(0, -2.5f, 0), mainCurrencyItem.transform.position, gemsWon, () =>
            {
                oldWins = UserDataManager.getMyUserData().win;
                wins = UserDataManager.getMyUserData().win;

                if (leagueData != null)
                {
                    LeagueCelebration(leagueData.leagueWinerStar);
                }
                else dialogOpend = false;
            }));

            // Zeroed at once rather than in the callback, so a second call during the spin can't
            // start another one.
            gemsWon = 0;

            return;
        }

        // With league data but no gem spin, the loser star count is celebrated; SpinStar gets no
        // callback here, so dialogOpend stays true after the stars finish.
        if (leagueData != null)
        {
            dialogOpend = true;
            LeagueCelebration(leagueData.leagueLoserStar);
            return;
        }

        if (dialogOpend)
            return;
        if (CatalogManager.GetCatalog() == null || CatalogManager.GetCatalog().dailyRewards == null)
            return;

        if (CatalogManager.GetCatalog().dailyRewards.Count < 1)
            return;

        // Auto-opens only for a player with at least one finished game, once the server-time clock
        // has passed nextDailytime, and only if it hasn't already opened in this run.
        if (UserDataManager.getMyUserData().win + UserDataManager.getMyUserData().lose > 0 &&
           UserDataManager.getMyUserData().nextDailytime < MainApi.CurrentUtc && !IsDailyRewardOpend)
        {
            OpenDailyReward(true);
            dialogOpend = true;
            IsDailyRewardOpend = true;
        }
        else return;
    }
    /// <summary>
    /// Stops a star spin still spawning before starting a new one, so two spins don't interleave.
    /// </summary>
    void LeagueCelebration(int starNum)
    {
        if (spinStarCoroutine != null)
            StopCoroutine(spinStarCoroutine);
        spinStarCoroutine = StartCoroutine(SpinStar(new Vector3(0, -2.5f, 0), starNum));
    }

    Coroutine spinStarCoroutine, spinCoroutine;
    /// <summary>
    /// Does nothing for false; for true it shakes the badge by 10 degrees once, after a 3 s delay.
    /// </summary>
    void NewsPunch(bool activate)
    {
        if (!activate) return;
        newsNotif.transform.DOPunchRotation(new Vector3(0, 0, 10), 1, 10, 1).SetDelay(3);
    }
    /// <summary>
    /// On success the event list is stored on the RalbeZa singleton before the events manager reads
    /// it back; on error nothing changes.
    /// </summary>
    void GetEvents()
    {
        RalbeZa.RalbeZa.Instance.getEventList(new Action<RPCError, EventRoomResult>((er, res) =>
            {
                if (er == null)
                {
                    RalbeZa.RalbeZa.Instance.eventGames = res.events;
                    eventsManager.SetEvent(RalbeZa.RalbeZa.Instance.eventGames);
                    eventsManager.SetEventPermission();
                }
            }));

    }
    /// <summary>
    /// Context-menu entry that plays the spin with the default 300 gems.
    /// </summary>
    [ContextMenu("GemSpin")]
    public void ClaimGemr()
    {
        spinCoroutine = StartCoroutine(SpinGem(new Vector3(0, -2.5f, 0), mainCurrencyItem.transform.position));
    }

    /// <summary>
    /// Same spin, but it lands on the shop's currency item instead of the main menu's.
    /// </summary>
    public void GemSpinPurchase(int addedGem)
    {
        spinCoroutine = StartCoroutine(SpinGem(new Vector3(0, -2.5f, 0), shopManager.currencyItem.transform.position, addedGem));
    }

    [ContextMenu("StopGemSpin")]
    public void StopClaimGem()
    {
        if (spinCoroutine != null)
            StopCoroutine(spinCoroutine);
        gemContainer.parent.gameObject.SetActive(false);
    }

    /// <summary>
    /// Shows the gem target at the given position and puts the stored "CurrentGem" preference in
    /// the info text, with no flight or counter.
    /// </summary>
    public void ShowFakeInfo(Vector3 target)
    {
        gemTarget.parent.position = target;
        gemContainer.parent.gameObject.SetActive(true);
        gemTarget.parent.gameObject.SetActive(true);
        gemParticle.transform.position = gemTarget.position;
        infoTxt.text = PlayerPrefs.GetInt("CurrentGem").ToString();
    }

    /// <summary>
    /// Static so the values survive menu reloads; CheckRateProSpinDR spins only when wins exceeds
    /// oldWins and gemsWon is positive.
    /// </summary>
    [HideInInspector]
    public static int wins = 0;
    private static int oldWins = 0;
    [HideInInspector]
    public static int gemsWon = 0;
    /// <summary>
    /// Shared gate: set whenever a celebration or the daily reward is chosen, and cleared when the
    /// daily reward closes or a gem spin without league data ends.
    /// </summary>
    bool dialogOpend = false;

    public ParticleSystem gemParticle;

    /// <summary>
    /// Plays a fixed five gems, 0.5 s apart, whatever addedGem is; addedGem only sets the label and
    /// how far the counter runs. Callback onEnd runs about 2.5 s in, right after the fifth gem is
    /// spawned and before its 1 s flight lands.
    /// </summary>
    public IEnumerator SpinGem(Vector3 start, Vector3 target, int addedGem = 300, Action onEnd = null)
    {
        gemTarget.parent.position = target;
        gemContainer.parent.gameObject.SetActive(true);
        gemTarget.parent.gameObject.SetActive(true);
        gemParticle.transform.position = gemTarget.position;
        // ShowInfo also sets the currency label to the user's gems minus addedGem, so the counter
        // visibly starts from the pre-reward amount.
        ShowInfo("+" + addedGem.ToString(), addedGem, new Vector2(start.x, start.y + .5f), 2, 80, false);
        bool startcounter = false;
        for (int i = 0; i < 5; i++)
        {
            var offsetX = UnityEngine.Random.Range(-.5f, .5f);
            var gem = Instantiate(gemClaim, gemContainer.transform);
            AudioManager.PlayGemCollect(0);
            gem.transform.position = new Vector2(start.x + offsetX, start.y);
            gem.transform.DOMove(gemTarget.position, 1).OnStart(() =>
            {
                StartCoroutine(Utils.DoDelayed(.35f, () =>
                {
                    AudioManager.PlayGemCollect(1);
                }));
            }).SetEase(ease).OnComplete(() =>
            {
                gemTarget.DOShakeScale(.2f, .5f);
                Destroy(gem.gameObject);
                StartCoroutine(Utils.DoDelayed(.1f, () =>
                {
                    AudioManager.PlayGemCollect(2);
                }));
                gemParticle.Play();
                // startcounter is shared by all five completion closures, so only the first gem to
                // land starts the count-up.
                if (!startcounter)
                {
                    SetCounter(addedGem, 2.5f);
                    startcounter = true;
                }
            });
            yield return new WaitForSeconds(.5f);
        }
        if (onEnd != null)
            onEnd();
    }
    /// <summary>
    /// Spawns one star per addedStar, 1 s apart, each flying to the league button; zero or a
    /// negative count spawns none but still shows the label.
    /// </summary>
    public IEnumerator SpinStar(Vector3 start, int addedStar = 3, Action onEnd = null)
    {
        starContainer.parent.gameObject.SetActive(true);
        ShowInfo("+" + addedStar.ToString(), addedStar, new Vector2(start.x, start.y + .5f), 2, 80, false);
        for (int i = 0; i < addedStar; i++)
        {
            var offsetX = UnityEngine.Random.Range(-.5f, .5f);
            var star = Instantiate(starLeague, starContainer);
            star.transform.position = new Vector2(start.x + offsetX, start.y);
            star.transform.DOMove(leagueBtn.transform.position, 1).OnStart(() =>
            {
                StartCoroutine(Utils.DoDelayed(.35f, () =>
                {
                    AudioManager.PlayGemCollect(1);
                }));
            }).SetEase(ease).OnComplete(() =>
            {
                leagueBtn.transform.GetChild(0).DOShakeScale(.2f, .5f);
                Destroy(star.gameObject);
            });
            yield return new WaitForSeconds(1f);
        }
        // The container is hidden right after the last star is spawned, not after it lands.
        starContainer.parent.gameObject.SetActive(false);
    }
    /// <summary>
    /// Counts from the user's gems minus count up to the current gems over the duration, e.g. 1000
    /// gems with count 300 runs 700 to 1000 in 2.5 s; completion hides the gem target and
    /// container, ending the spin visuals.
    /// </summary>
    private void SetCounter(int count, float duration)
    {
        int currentGem = (int)UserDataManager.getMyUserData().gem - count;
        int endValue = count + currentGem;
        DOTween.To(() => currentGem, x => currentGem = x, endValue, duration).OnStart(() =>
        {
            gemCurrencyCount.transform.localScale = Vector3.one * 1.3f;
        }).OnUpdate(() =>
        {
            gemCurrencyCount.text = currentGem.ToString();
        }).OnComplete(() =>
        {
            gemCurrencyCount.transform.localScale = Vector3.one;
            gemTarget.parent.gameObject.SetActive(false);
            gemContainer.parent.gameObject.SetActive(false);
        });
    }

    public void StopGemSpin()
    {
        gemContainer.parent.gameObject.SetActive(false);
    }

    /// <summary>
    /// Blocks touches on the menu for one second, for example during a panel transition.
    /// </summary>
    public void BlockTouch()
    {
        TouchBlocker.gameObject.SetActive(true);
        StartCoroutine(Utils.DoAfterTime(1, () =>
        {
            TouchBlocker.gameObject.SetActive(false);
        }));
    }
    /// <summary>
    /// Shows the PWF badge from the current process count, subscribes to count changes, and opens
    /// the friendly panel when the invites request reports an active process.
    /// </summary>
    private void NotifOnOff()
    {
        notifPwf.SetActive(PwfApi.Instance.getProccessList().Count > 0);
        PwfApi.Instance.getProccessList().onCountChange += OnCountChange;
        PwfApi.Instance.getInvitesListRequst2((err, msg, activepr) =>
        {
            if (activepr != null)
            {
                Instance.PushMenu(friendlyMM.gameObject);
                friendlyMM.Init(activepr);
            }
        });

        // Starts the once-per-second expiry poll, then syncs both badges, including the invite tab
        // one, through the same handler the list raises.
        StartCoroutine(UpdateTime());
        OnCountChange(PwfApi.Instance.getProccessList(), 0);
    }

    /// <summary>
    /// Loops with no exit condition; it only ends when Unity stops the object's coroutines.
    /// </summary>
    public IEnumerator UpdateTime()
    {
        while (true)
        {
            PwfApi.Instance.getProccessList().expiryCheck();
            yield return new WaitForSeconds(1);
        }
    }

    private void OnCountChange(ListModel<PwfProccess> sender, int count)
    {
        notifPwf.SetActive(PwfApi.Instance.getProccessList().Count > 0);
        notifTabInvite.SetActive(PwfApi.Instance.getProccessList().Count > 0);
    }

    private void OnQuestListCountChange(ListModel<Quest> sender, int count)
    {
        CheckActiveQuest(sender.Count > 0);
    }

    /// <summary>
    /// The email, claim and news handlers are detached in OnDestroy instead.
    /// </summary>
    private void OnDisable()
    {
        PwfApi.Instance.getProccessList().onCountChange -= OnCountChange;
        EmailNewsApi.Instance.getQuestList().onCountChange -= OnQuestListCountChange;
    }

    private void OnDestroy()
    {
        // Clearing the reference makes the Instance getter search the scene again rather than
        // return a destroyed object.
        _instance = null;
        EmailNewsApi.Instance.getCailmList().onAdd -= onAddClaim;
        EmailNewsApi.Instance.getEmailsList().onActiveChange -= onEmailActiveChange;
        EmailNewsApi.Instance.getCailmList().onActiveChange -= onClaimActiveChange;
        EmailNewsApi.Instance.getNewsList().onActiveChange -= onNewsActiveChange;
    }

    #endregion
    private GameObject currentLeaveDialog;
    bool exitGameOpened;
    /// <summary>
    /// Escape at the root opens the quit confirmation once; yes quits the app, no clears
    /// exitGameOpened so it can open again, and PopMenu then returns because only one entry is
    /// left. H cancels a match search by hand.
    /// </summary>
    void Update()
    {
        if (Input.GetKeyUp(KeyCode.Escape))
        {
            if (LockBack)
                return;
            if (stack.Count <= 1 && !exitGameOpened)
            {
                exitGameOpened = true;
                Dialog.OpenDefaultYesNo("آیا می خواهید از بازی خارج شوید؟\u200C", () =>
                {
                    Application.Quit();
                }, () =>
                {
                    exitGameOpened = false;
                });
            }
            // The friendly panel runs its own leave flow instead of a plain pop.
            if (stack.Peek().gameObject == friendlyMM.gameObject)
            {
                friendlyMM.OnCurrentPlayerLeave();
            }
            else
                PopMenu(stack.Peek());
        }
        else if (Input.GetKeyDown(KeyCode.H))
        {
            CancelMMManualy();
        }
    }
    /// <summary>
    /// Pushing the panel that is already on top is ignored. The old top moves to position 0, and
    /// the new one slides from 2 to 1 and is raised above its siblings with downLeaf kept over it.
    /// Both panels must carry a TransformManager, because the result isn't null-checked.
    /// </summary>
    public void PushMenu(GameObject menu)
    {
        if (stack.Count > 0 && stack.Peek() == menu)
            return;

        if (stack.Count > 0)
        {
            var oldTop = stack.Peek().GetComponent<TransformManager>();
            oldTop.SetMovement(0, true);
        }

        stack.Push(menu);
        stack.Peek().SetActive(true);

        var newTop = stack.Peek().GetComponent<TransformManager>();
        newTop.SetMovementFromTo(2, 1);

        stack.Peek().transform.SetAsLastSibling();
        downLeaf.transform.SetAsLastSibling();
        FadeBackground(true);

    }
    /// <summary>
    /// PopMenu acts only on the current top, so with main, MMTables and MMWaiting stacked both are
    /// popped in that order; with MMTables on top only it is popped. The dictionary is cleared
    /// either way.
    /// </summary>
    public void CancelMMManualy()
    {
        PopMenu(MMWaiting);
        PopMenu(MMTables);
        searchMMManager.ClearDict();
    }
    /// <summary>
    /// Pops only the current top and never the root entry. The referral gift window, the PWF block
    /// and search boxes and the recovery panel are closed by their own managers, and this method
    /// returns without popping. The two waiting panels cancel their match search first, then pop
    /// normally.
    /// </summary>
    public void PopMenu(GameObject menu)
    {
        if (stack.Count <= 1)
            return;

        if (menu != stack.Peek())
            return;

        if (menu == freeGemMenu.refGiftWindow.gameObject)
        {
            freeGemMenu.CloseDialogRefGift();
            return;
        }
        if (menu == pwfManager.blockBoxAnim.gameObject)
        {
            pwfManager.CloseBlockBox();
            return;
        }
        if (menu == pwfManager.searchBoxAnim.gameObject)
        {
            pwfManager.CloseSearchBox();
            return;
        }
        if (menu == recovery.gameObject)
        {
            recoveryManager.CloseRecoveryPanel();
            return;
        }

        if (menu == MMWaiting)
            searchMMManager.CancelMatchMaking();

        if (menu == MMCoopWaiting.gameObject)
            coopManager.CancelMatchMaking();

        // The panel being removed slides to position 2 if it has a TransformManager; the one below
        // returns to position 1 and the background fades out.
        if (stack.Peek().GetComponent<TransformManager>() != null)
        {
            stack.Peek().GetComponent<TransformManager>().SetMovement(2, true);
        }
        stack.Pop();
        stack.Peek().GetComponent<TransformManager>().SetMovement(1);
        FadeBackground(false);

    }

    /// <summary>
    /// Locks Escape for as long as the loading overlay is shown.
    /// </summary>
    public void SetLoading(bool show)
    {
        OverlayCanvas.setLoading(show);
        LockBack = show;
    }

    #region Timers/Animations

    /// <summary>
    /// Opening tints the background after 2 s and slides the panel in after 1.5 s; closing fades
    /// out in 0.3 s, slides it to 0 and saves the rated flag.
    /// </summary>
    public void OpenRateUs(bool Opening)
    {

        if (Opening)
        {
            StartCoroutine(Utils.DoAfterTime(2f, () => StartCoroutine(Utils.TintCoroutine(rateusBG, Opening, .8f))));

            StartCoroutine(Utils.DoAfterTime(1.5f, () => rateUsTM.SetMovement(1, !Opening, () =>
              {
                  AskForRate();
              })));
        }
        else
        {
            StartCoroutine(Utils.TintCoroutine(rateusBG, Opening, .3f));
            rateUsTM.SetMovement(0, !Opening);
            SaveRate();
        }
    }

    public void SoundTab()
    {
        AudioManager.PlayClickTab();
    }

    /// <summary>
    /// While the panel opens, the countdown and the button shake stop; once it reaches position 1
    /// the reward manager is initialised and the timer restarted. Closing clears dialogOpend and
    /// restarts the countdown only if the next reward time is still in the future.
    /// </summary>
    public void OpenDailyReward(bool Opening)
    {
        if (Opening)
        {
            StartCoroutine(Utils.DoAfterTime(.5f, () => StartCoroutine(Utils.TintCoroutine(DailyBG, Opening, .7f))));
            dailyRewardTM.SetMovement(1, !Opening, () =>
            {
                drManager.Init();
                SetDRTimer();
            });
            DRBtnShaking(false);
            if (timerCoroutine != null)
                StopCoroutine(timerCoroutine);
        }
        else
        {
            dialogOpend = false;
            StartCoroutine(Utils.TintCoroutine(DailyBG, Opening, .3f));
            dailyRewardTM.SetMovement(0, !Opening);
            if (MainApi.CurrentUtc < UserDataManager.getMyUserData().nextDailytime)
                timerCoroutine = StartCoroutine(timer(UserDataManager.getMyUserData().nextDailytime));
        }
    }

    public void FadeBackground(bool fadeIn)
    {
        StartCoroutine(Utils.TintCoroutine(darkenBackground, fadeIn, 1));
    }

    /// <summary>
    /// Updates the label every second; "hh" is the TimeSpan hours component, so a span of 26 h
    /// shows as 02:00:00. When the target passes, the label hides and the button starts shaking.
    /// </summary>
    IEnumerator timer(DateTime target)
    {
        DRBtnShaking(false);
        drManager.timerMenuTxt.transform.parent.gameObject.SetActive(true);
        while (MainApi.CurrentUtc < target)
        {
            TimeSpan span = target.Subtract(MainApi.CurrentUtc);
            drManager.timerMenuTxt.text = span.ToString(@"hh\:mm\:ss");
            yield return new WaitForSeconds(1f);
        }
        drManager.timerMenuTxt.transform.parent.gameObject.SetActive(false);
        DRBtnShaking(true);
    }
    Coroutine shakeGift;
    /// <summary>
    /// Stops any running shake loop before starting another, so at most one loop runs.
    /// </summary>
    private void DRBtnShaking(bool start)
    {
        drManager.giftIcon.DOPause();
        if (shakeGift != null)
            StopCoroutine(shakeGift);
        if (start)
            shakeGift = StartCoroutine(setGiftShake());
    }
    /// <summary>
    /// Punches the gift icon by 10 degrees every 10 s until DRBtnShaking stops the loop.
    /// </summary>
    IEnumerator setGiftShake()
    {
        while (true)
        {
            yield return new WaitForSeconds(10);
            drManager.giftIcon.transform.DOPunchRotation(new Vector3(0, 0, 10), 2, 5, 1);
        }
    }

    DateTime leagueEnd;
    /// <summary>
    /// Shows the league button while the end time is in the future and refreshes every 0.5 s using
    /// total hours, e.g. 30 h 5 min 9 s shows 30:05:09; the button hides once the end passes.
    /// </summary>
    IEnumerator timerLeague(DateTime endTime)
    {
        leagueBtn.gameObject.SetActive(true);
        while (endTime > MainApi.CurrentUtc)
        {
            TimeSpan span = endTime - MainApi.CurrentUtc;
            if (span.TotalSeconds < 0)
            {
                leaguetime.text = "";
                yield return null;
            }
            leaguetime.text = (int)span.TotalHours + ":" + span.ToString("mm\\:ss");
            yield return new WaitForSeconds(.5f);
        }
        leagueBtn.gameObject.SetActive(false);
    }

    private void CheckActiveQuest(bool isActive)
    {
        dailyQuestBtn.gameObject.SetActive(isActive);
    }

    public void OpenQuestPanel()
    {
        questManager.OpenPanel();
    }
    #endregion

    #region Rate Us Page
    /// <summary>
    /// Both calls set the RateUs preference: closing the panel through SaveRate and OpenRateUrl
    /// directly.
    /// </summary>
    public void OpenRatePage()
    {
        OpenRateUs(false);
        OpenRateUrl();
    }

    public void OpenRateUrl()
    {
        PlayerPrefs.SetInt("RateUs", 1);
        PlayerPrefs.Save();

        Debug.Log("Opened Rate page!");
    }
    void SetComeBackLocal()
    {
    }

    #endregion

    /// <summary>
    /// Pausing the box and text tweens keeps an earlier message's animation from moving or fading
    /// this one. The text rises 3 units over duration and starts fading after 0.5 s, then
    /// ResetTxtInfo hides it; the currency label is set to the user's gems minus addedGem when user
    /// data exists.
    /// </summary>
    public void ShowInfo(string msg, int addedGem, Vector3 startPos, float duration = 3f, int fontSize = 50, bool hasBack = true)
    {
        infoBox.DOPause();
        infoTxt.DOPause();
        infoTxt.text = msg;
        infoBack.enabled = hasBack;
        infoTxt.fontSize = fontSize;
        infoBox.position = startPos;
        infoBox.gameObject.SetActive(true);
        infoTxt.color = Color.white;
        Color endValue = new Color(infoTxt.color.r, infoTxt.color.g, infoTxt.color.b, 0);
        if (UserDataManager.getMyUserData() != null)
            gemCurrencyCount.text = ((int)UserDataManager.getMyUserData().gem - addedGem).ToString();
        infoBox.transform.DOMoveY(startPos.y + 3f, duration).SetEase(ease);
        infoTxt.DOColor(endValue, duration).OnComplete(ResetTxtInfo).SetDelay(.5f);
    }
    /// <summary>
    /// Pops the box in from zero scale in 0.5 s, then rises 3 units over duration; the fade always
    /// starts at 2 s and lasts 2 s whatever duration is. Unlike ShowInfo it leaves infoBack and the
    /// gem count as they are.
    /// </summary>
    public void ShowInfoNotice(string msg, Vector3 startPos, float duration = 3f, int fontSize = 50, bool hasBack = true)
    {
        infoBox.DOPause();
        infoTxt.DOPause();
        infoTxt.text = msg;
        infoTxt.fontSize = fontSize;
        infoBox.position = startPos;
        infoBox.gameObject.SetActive(true);
        infoTxt.color = Color.white;
        Color endValue = new Color(infoTxt.color.r, infoTxt.color.g, infoTxt.color.b, 0);
        infoBox.transform.localScale = Vector3.zero;
        infoBox.transform.DOScale(Vector3.one, .5f);
        infoBox.transform.DOMoveY(startPos.y + 3f, duration).SetEase(ease).SetDelay(.5f);
        infoTxt.DOColor(endValue, 2f).OnComplete(ResetTxtInfo).SetDelay(2);
    }

    public GameObject proCelebration;
    private int claimIdProCeleb;
    /// <summary>
    /// GetProPrize is passed as the celebration's callback, and prize is the claim's gem amount.
    /// </summary>
    void StartCelebrationPro(int prize)
    {
        proCelebration.SetActive(true);
        var txt = "تبریک میگم! بازیکن حرفه ای شدی";
        celebrationManager.Init(txt, GetProPrize, prize, "proplayer");
    }


    [ContextMenu("Testtt1223")]
    void StartCelebration()
    {
        proCelebration.SetActive(true);
        var txt = " بازیکن حرفه ای شدی";
        celebrationManager.Init(txt, GetProPrize, 100, "league");
    }

    public CelebrationManager celebrationManager;
    /// <summary>
    /// animationActive stays false while the claim is pending. A failure shows the error or the
    /// reply's message and restores it; on success the prize gems spin in, animationActive returns
    /// and a coin change is triggered when the spin ends, and proKey is saved immediately.
    /// </summary>
    public void GetProPrize()
    {
        proCelebration.gameObject.SetActive(false);
        UserDataManager.getMyUserData().animationActive = false;
        
        EmailNewsApi.Instance.claimClaimItem(claimIdProCeleb, (er, msg) =>
        {
            if (er != null || !msg.res)
            {
                Dialog.OpenDefault(er != null ? er.message : msg.msg);
                UserDataManager.getMyUserData().animationActive = true;
            }
            else
            {
                StartCoroutine(SpinGem(Vector3.zero, mainCurrencyItem.transform.position, celebrationManager.prize, () =>
                {
                    UserDataManager.getMyUserData().animationActive = true;
                    UserDataManager.getMyUserData().triggerCoinChange();
                }));
                PlayerPrefs.SetInt(proKey, 1);
            }
        });
    }
    /// <summary>
    /// Restores opaque white so the next message starts visible, then hides the box.
    /// </summary>
    void ResetTxtInfo()
    {
        infoTxt.color = Color.white;
        infoBox.gameObject.SetActive(false);
    }
    [ContextMenu("testRendrer")]
    public void testRendrer()
    {
        ShowInfoNotice("برای ورود به این میز شما باید 3 بازی دیگر برنده شوید!", Vector3.zero, 3f, 50);
    }

    /// <summary>
    /// Sends the button name to the analytics handler for click tracking.
    /// </summary>
    public void TouchButton(string button)
    {
        AnalyticsHandler.ButtonClick(button);
    }
}
