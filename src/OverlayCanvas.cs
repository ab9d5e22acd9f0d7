/*
 * Runs one persistent overlay that outlives scene loads and offers a loading page, two kinds of
 * toast, a floating info label, a timed message box and a connection dialog. Update watches
 * MainApi.Instance and keeps setState subscribed to whichever api is current, so connection events
 * drive the dialog. The static helpers go through instance, so Awake must have run before they are
 * called.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using DG.Tweening;
using RALVORIA.Client;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

public class OverlayCanvas : MonoBehaviour
{
    /// <summary>
    ///     Singleton instance of the Overlay that will be spawned when the game was started.
    /// </summary>
    public static OverlayCanvas instance;

    public GameObject loadingPage;

    public GameObject touchBlocker;

    public GameObject offlineButton;

    public Text toasttext;

    public Text toastltext;
    public TransformManager toastTM;
    public TransformManager toastLittleTM;

    public GameObject connectionDialogue;

    public Text connectionDialogueText;
    public TransitionHelper connectionDialogueTransitor;

    public ConnectionState lastState = ConnectionState.Connected;

    public class MyLink
    {
        public string url;
    }

    private List<MyLink> myLink = new List<MyLink>();

    private MainApi mainApi;

    public ReferenceHelper messageDialogue;
    public TransitionHelper messageDialogueTransitor;
    public Transform infoBox;
    public Text infoTxt;
    private Coroutine toastCoroutine;
    private Coroutine toastLittleCoroutine;

    private bool canDiscard;
    private int messageBoxCount;

    private void Awake()
    {
        // A newer overlay replaces the old one: the old GameObject is destroyed and instance
        // points at this one.
        if (instance != null)
        {
            Destroy(instance.gameObject);
        }

        instance = this;
        DontDestroyOnLoad(gameObject);

        print("..");
        connectionDialogueTransitor.gameObject.SetActive(false);

        // Loads initScene in single mode, which unloads the current scenes; the overlay survives
        // because of DontDestroyOnLoad above.
        SceneManager.LoadSceneAsync("initScene");
    }

    private void onSetUrlSelection(MyLink link)
    {
        Initializer.url = link.url;
        SceneManager.LoadSceneAsync("initScene");
    }

    public static void setLoading(bool state)
    {
        // The page goes last among its siblings so it draws above the rest of the overlay UI.
        instance.loadingPage.SetActive(state);
        instance.loadingPage.transform.SetAsLastSibling();
    }

    public void ShowInfo(string msg, Vector3 startPos)
    {
        // Pausing the tweens running on both targets keeps an earlier label from moving or fading
        // while this one starts.
        infoBox.DOPause();
        infoTxt.DOPause();

        infoTxt.text = msg;
        infoBox.transform.position = startPos;
        infoBox.gameObject.SetActive(true);
        infoTxt.color = Color.white;

        var endColor = new Color(infoTxt.color.r, infoTxt.color.g, infoTxt.color.b, 0f);

        // Over two seconds the box rises 100 units and the text fades to alpha 0; the end of the
        // fade hides the box and restores white.
        infoBox.transform.DOMoveY(startPos.y + 100f, 2f);
        infoTxt.DOColor(endColor, 2f).OnComplete(ResetTxtInfo);
    }

    private void ResetTxtInfo()
    {
        infoTxt.color = Color.white;

        infoBox.gameObject.SetActive(false);
    }

    public void setState(Client.ClientEventType state)
    {
        Debug.Log("setState to " + state);

        // Disconnected brings the dialog in; Connecting only changes its text, and Connected hides
        // it only after one of those two states.
        if (state == Client.ClientEventType.Disconnected)
        {
            connectionDialogueText.text = Localize.Get("Disconnected!");
            connectionDialogueTransitor.gameObject.SetActive(true);
            connectionDialogueTransitor.transit(true);
            lastState = ConnectionState.Disconnected;
        }


        if (state == Client.ClientEventType.Connecting)
        {
            connectionDialogueText.text = Localize.Get("trying to reconnect");
            lastState = ConnectionState.Connecting;
        }

        if (state == Client.ClientEventType.Connected)
        {
            // lastState starts as Connected, so the first Connected event, or a repeated one,
            // shows nothing.
            if (lastState == ConnectionState.Connecting || lastState == ConnectionState.Disconnected)
            {
                lastState = ConnectionState.Connected;
                connectionDialogueText.text = Localize.Get("Connection connected");
                connectionDialogueTransitor.gameObject.SetActive(true);

                // The dialog is deactivated only when its move out ends.
                connectionDialogueTransitor.transit(false, () =>
                {
                    connectionDialogueTransitor.gameObject.SetActive(false);
                });
            }
        }
    }

    /// <summary>
    /// One toast coroutine of each kind runs at a time; a new toast cancels the pending hide of
    /// the old one of its kind.
    /// </summary>
    public void ToastLittleMsg(string msg, float waitTime)
    {
        if (toastLittleCoroutine != null)
        {
            StopCoroutine(toastLittleCoroutine);
        }

        toastLittleCoroutine = StartCoroutine(ToastMsgIEnum(msg, waitTime, true));
    }

    public void ToastMsg(string msg, float waitTime)
    {
        if (toastCoroutine != null)
        {
            StopCoroutine(toastCoroutine);
        }

        toastCoroutine = StartCoroutine(ToastMsgIEnum(msg, waitTime));
    }

    /// <summary>
    /// Both texts get the message, but only one manager moves: step 0 shows it, and step 1 hides
    /// and deactivates it after waitTime.
    /// </summary>
    private IEnumerator ToastMsgIEnum(string msg, float waitTime, bool isLittle = false)
    {
        toasttext.text = Localize.Get(msg);
        toastltext.text = Localize.Get(msg);
        if (isLittle)
        {
            toastLittleTM.SetMovement(0, false);
        }
        else
        {
            toastTM.SetMovement(0, false);
        }

        // WaitForSeconds uses scaled time, so a timeScale of 0 holds the toast open.
        yield return new WaitForSeconds(waitTime);
        if (isLittle)
        {
            toastLittleTM.SetMovement(1, true);
        }
        else
        {
            toastTM.SetMovement(1, true);
        }
    }

    /// <summary>
    ///     Shows a messagebox with the given message and disappears after the given seconds.
    /// </summary>
    /// <param name="msg"></param>
    /// <param name="timeOut">If a valid longer than 0 is given, messagebox disappears on the given time.</param>
    /// <param name="spr">If not null, an image will be changed</param>
    public static void showMessageBox(string msg, float timeOut = 3f, Sprite spr = null)
    {
        instance.messageDialogue.gameObject.SetActive(true);
        instance.messageDialogue.texts[0].text = msg;
        // A null sprite leaves whatever image the box showed last.
        if (spr != null)
        {
            instance.messageDialogue.images[0].sprite = spr;
        }

        // Clicks are ignored until the show move ends and sets canDiscard.
        instance.canDiscard = false;
        // Example: box 1 is shown, then box 2 before box 1's timer fires; the count is now 2, so
        // box 1's timer does nothing.
        int shown = ++instance.messageBoxCount;

        // If one click calls discardMessageBox more than once, canDiscard makes every call after
        // the first do nothing.
        instance.messageDialogue.buttons[0].onClick.AddListener(instance.discardMessageBox);

        instance.messageDialogueTransitor.transit(true, () =>
        {
            instance.canDiscard = true;

            // A timeOut of 0 or less leaves the box open until its button is clicked.
            if (timeOut > 0f)
            {
                // The auto close calls the same discard path, so a click before the timeout makes
                // it do nothing; a message box shown since then is not closed by it.
                instance.StartCoroutine(Utils.DoDelayed(timeOut, () => { if (shown == instance.messageBoxCount) instance.discardMessageBox(); }));
            }
        });
    }

    /// <summary>
    ///     Discards the current open messagebox
    /// </summary>
    public void discardMessageBox()
    {
        if (canDiscard)
        {
            // Cleared before the hide starts so a second click or the timer cannot start another
            // hide.
            canDiscard = false;

            messageDialogueTransitor.transit(false, () => { messageDialogue.gameObject.SetActive(false); });
        }
    }

    public void GoToOffline()
    {
        SceneManager.LoadSceneAsync("OfflineScene");
        offlineButton.SetActive(false);
        Initializer.instance.tmpDialogue.Close();

        AnalyticsHandler.ButtonClick("offline_splash");
    }


    [ContextMenu("Clear Data")]
    public void ClearData()
    {
        // Removes every PlayerPrefs key, including the isMute and NotifOn settings used by the
        // toggle handlers.
        PlayerPrefs.DeleteAll();
    }

    private void Update()
    {
        // Polled each frame; while MainApi.Instance is the same object nothing is done.
        if (MainApi.Instance == mainApi)
        {
            return;
        }

        if (mainApi != null)
        {
            // Unsubscribing from the old api first keeps it from still calling setState after it
            // is replaced.
            mainApi.OnConnectionStatusChanged -= setState;
        }

        mainApi = MainApi.Instance;

        if (mainApi != null)
        {
            mainApi.OnConnectionStatusChanged += setState;
        }
    }

    private void OnDestroy()
    {
        // Unsubscribes so the api does not keep calling setState on a destroyed overlay.
        if (mainApi != null)
        {
            mainApi.OnConnectionStatusChanged -= setState;
        }
    }

    void OnApplicationPause(bool pause)
    {
        // Only a resume is checked: after more than three hours away, say 3.5, Initializer.Reload
        // runs.
        if (!pause)
        {
            if ((DateTime.Now - Initializer.lastLoginTime).TotalHours > 3)
            {
                Initializer.Reload();
            }
        }

        // Set on pause too, so the gap checked on resume starts no earlier than the pause.
        Initializer.lastLoginTime = DateTime.Now;
    }

    [ContextMenu("TestToast")]
    public void TestToast()
    {
        // Editor test: the sample text replaces the # in the message.
        var text = "a1232ssdasdasasfasda";

        var finalMsg = "# به لیست دوستان شما اضافه شد".Replace("#", text);

        ToastLittleMsg(finalMsg, 3);
    }

    [ContextMenu("Reconect")]
    public void ForceClose()
    {
        MainApi.Instance.ForceClose();
    }

    public enum ConnectionState
    {
        Connected,
        Disconnected,
        Connecting,
        ConnectionFailed
    }
}
