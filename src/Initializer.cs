using System;
using System.Collections;
using System.Threading.Tasks;
using Firebase.RemoteConfig;
using Norvenex.Entity;
using RALVORIA.Client;
using RALVORIA.Common;
using RALVORIA.PrivelixGameCenter;
using UnityEngine;
using UnityEngine.SceneManagement;

/// <summary>
/// Controller of "initScene": loads the local caches, asks the backend for its version, signs up a new player or
/// connects a returning one, sends the init message and then opens the menu (or the tutorial match on the first
/// run). A recovery in progress is handed to the scene's RecoveryManager instead.
/// </summary>
public class Initializer : MonoBehaviour
{
    /// <summary>
    /// Base address of the game backend; api-info is read from it and the game server is reached on its host and
    /// port.
    /// </summary>
    public static string url = "https://api.gamecenter.example";

    public static Initializer instance;

    /// <summary>
    /// Time of the last login or resume; OverlayCanvas reloads after more than 3 hours away.
    /// </summary>
    public static DateTime lastLoginTime;

    public RemoteConfigManager remoteConfigManager;
    public RecoveryManager recoveryManager;

    /// <summary>
    /// The error or old-version dialog; its offline button (OverlayCanvas.GoToOffline) closes it.
    /// </summary>
    public Dialog tmpDialogue;

    private MainApi mainApi;
    private Task remoteConfigTask;

    /// <summary>
    /// The recovery steps that outlive a reload: RecoveryManager stores the chosen method and account here, and
    /// flush keeps them in the prefs until clearInstance.
    /// </summary>
    public class RecoveryStateData
    {
        public enum State
        {
            None,
            GetUserData,
            GetTempPass
        }

        private const string prefKey = "RecoveryStateData";
        private static RecoveryStateData _instance;

        public State state = State.None;
        public DravoliaAuthentication.RecoveryMethod method;
        public DravoliaAuthentication.RecoveryUser alterUSer;

        public static RecoveryStateData getInstance()
        {
            if (_instance == null)
            {
                _instance = Config.GetPref<RecoveryStateData>(prefKey, null) ?? new RecoveryStateData();
            }
            return _instance;
        }

        public static void clearInstance()
        {
            _instance = null;
            Config.RemovePref(prefKey);
        }

        public void flush()
        {
            Config.SetPref(prefKey, this);
        }
    }

    private void Awake()
    {
        instance = this;
    }

    private IEnumerator Start()
    {
        // The remote config runs beside the connection; its segment is only needed for the init message.
        remoteConfigTask = remoteConfigManager.Init();

        // Cached data first, so the offline game has the last profile and catalog when the server cannot be
        // reached.
        UserDataManager.loadMyUser();
        UserDataManager.loadAll();
        BuyableItem.Manager.loadAll();
        Match.Manager.loadAll();
        AudioManager.Init();

        var recoveryState = RecoveryStateData.getInstance();
        if (recoveryState.state != RecoveryStateData.State.None)
        {
            openRecovery(recoveryState);
            yield break;
        }

        MainApi.Initialize(url, onInitialized);
    }

    /// <summary>
    /// Push handlers live on the MainApi that Initialize has just made, so they are registered here and not
    /// before.
    /// </summary>
    private void onInitialized(Error err, MainApi.InitializeData data)
    {
        if (err != null || data.status == MainApi.InitializeData.Status.Error)
        {
            AnalyticsHandler.NoInternet();
            showError(err != null ? err.message : "Unknown Error");
            return;
        }

        if (data.status == MainApi.InitializeData.Status.OldClientVersion)
        {
            tmpDialogue = Dialog.Open(
                Dialog.GetTextElement(Localize.Get("A new version of the game is available, please update it")),
                Dialog.GetButtonElement(Localize.Get("Offline Game"), () => OverlayCanvas.instance.GoToOffline(), 0, false));
            return;
        }

        mainApi = MainApi.Instance;
        mainApi.OnConnectionStatusChanged += onConnectionStatusChanged;
        // A saved login the server refuses (ForceLogout) runs the start again, which signs up a new player.
        mainApi.OnLogout += Reload;

        RalbeZa.RalbeZa.Instance.setup();
        PwfApi.Instance.setup();
        MatchFindingApi.Instance.setup();
        EmailNewsApi.Instance.setup();

        if (!DravoliaAuthentication.IsLoggedIn)
        {
            mainApi.SignUp((e, done) =>
            {
                if (e != null)
                {
                    showError(e.message);
                    return;
                }
                // SignUp connects without MainApi.setup, which Init does beside connect.
                mainApi.setup();
                AnalyticsHandler.SignUp();
            });
        }
        else
        {
            mainApi.Init();
        }
    }

    private void onConnectionStatusChanged(Client.ClientEventType type)
    {
        if (type != Client.ClientEventType.SessionStarted)
        {
            return;
        }

        // Only the first session leads on to the menu; later reconnects are the client's own business.
        mainApi.OnConnectionStatusChanged -= onConnectionStatusChanged;
        StartCoroutine(sendInit());
    }

    private IEnumerator sendInit()
    {
        yield return new WaitUntil(() => remoteConfigTask.IsCompleted);

        var segment = FirebaseRemoteConfig.GetValue("Segment").StringValue;
        RalbeZa.RalbeZa.Instance.sendInitMessage(segment, (e, res) =>
        {
            if (e != null)
            {
                showError(e.message);
                return;
            }

            AnalyticsHandler.LoginSuccess();
            lastLoginTime = DateTime.Now;

            if (UserDataManager.getMyUserData().tutorialState == 0)
            {
                startTutorial();
                return;
            }
            SceneManager.LoadScene("MenuScene");
        });
        MainApi.Instance.sendTimeSyncRequestMeta();
    }

    /// <summary>
    /// A first-time player plays the local tutorial match before seeing the menu.
    /// </summary>
    private void startTutorial()
    {
        var terminal = new GameTutorialTerminal();
        AbstractGameTerminal.terminal = terminal;
        MatchFindingApi.Instance.game_terminal = terminal;
        terminal.createMatch(null);
    }

    /// <summary>
    /// The recovery panel opens on the page of its stored step: asking for the account for GetUserData, the code
    /// for GetTempPass (of the method RecoveryManager keeps in the RecoveryMethod pref: 1 e-mail, 2 Telegram).
    /// </summary>
    private void openRecovery(RecoveryStateData recoveryState)
    {
        recoveryManager.OpenRecoveryInStart();
        var email = recoveryState.method == DravoliaAuthentication.RecoveryMethod.Email;
        var telegram = recoveryState.method == DravoliaAuthentication.RecoveryMethod.Telegram;
        if (recoveryState.state == RecoveryStateData.State.GetUserData)
        {
            if (email) recoveryManager.GoToEmailSet();
            if (telegram) recoveryManager.GoToTelegramSetUsernamePage();
        }
        else
        {
            if (PlayerPrefs.GetInt(RecoveryManager.RecoveyMethod) == 1) recoveryManager.GoToEmailConfirmationPage();
            if (PlayerPrefs.GetInt(RecoveryManager.RecoveyMethod) == 2) recoveryManager.GoToTelegramConfirmCodePage();
        }
    }

    private void showError(string msg)
    {
        tmpDialogue = Dialog.Open(
            Dialog.GetTextElement(Localize.Get(msg ?? "Unknown Error")),
            Dialog.GetButtonElement(Localize.Get("Try again"), ReloadInitializer),
            Dialog.GetButtonElement(Localize.Get("Offline Game"), () => OverlayCanvas.instance.GoToOffline(), 0, false));
    }

    private void OnDestroy()
    {
        if (mainApi != null)
        {
            mainApi.OnConnectionStatusChanged -= onConnectionStatusChanged;
            mainApi.OnLogout -= Reload;
        }
    }

    public void ReloadInitializer()
    {
        Reload();
    }

    /// <summary>
    /// Runs the whole start again by loading initScene.
    /// </summary>
    public static void Reload()
    {
        SceneManager.LoadScene("initScene");
    }

    /// <summary>
    /// Signs the player out and starts again, which signs up a new guest unless a recovery brings an account.
    /// </summary>
    public static void StartChangeAccount()
    {
        MainApi.Instance.Logout(null);
        Reload();
    }
}
