/*
 * Runs the game's start and several engine-wide services in-process against the test server: first
 * launch and relaunch, a refused saved login, the version check, log upload, overlay dialogs and
 * toasts, transitions and fades, the overlay's connection listener, and menu music across an
 * initScene reload. The tests move frames and time forward with EngineLoop's RunFor, RunUntil and
 * RunFrame, so coroutines, timeouts and transitions play out.
 */
using System;
using System.Collections;
using System.Linq;
using System.Reflection;
using Norvenex.Entity;
using RALVORIA.PrivelixGameCenter;
using UnityEngine;
using UnityEngine.Audio;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Xunit;

/// <summary>The game's start (Initializer in initScene, and its install ping) and the log upload against the stand-in server, in-process.</summary>
public class StartTests : ServerTest
{
    [Fact]
    public void NewPlayerReachesTheMenuAndComesBackAsTheSamePlayer()
    {
        // On first launch a new guest account with 500 gems and a loaded catalog reaches
        // MenuScene.
        start(() => SceneManager.GetActiveScene().name == "MenuScene");
        var me = UserDataManager.getMyUserData();
        Assert.Equal(DravoliaAuthentication.cachedUserId, me.id);
        Assert.Equal(500, me.gem);
        Assert.StartsWith("guest", me.displayName);
        Assert.NotNull(CatalogManager.GetCatalog());
        // initScene's DownloadSubmit pings the install on the first run only.
        Assert.True(EngineLoop.RunUntil(() => PlayerPrefs.HasKey("DownloadSubmit_FirstRun")));
        // The install ping reached the server exactly once and carried the device id as its first
        // value.
        Assert.Equal(SystemInfo.deviceUniqueIdentifier, Assert.Single(server.installs)[0]);

        var first = Initializer.instance;
        // The second start counts only once a new Initializer has reached the menu. The same
        // cached id signs back in, and after another half second the install list still holds a
        // single entry.
        start(() => !ReferenceEquals(Initializer.instance, first) && SceneManager.GetActiveScene().name == "MenuScene");
        Assert.Equal(me.id, DravoliaAuthentication.cachedUserId);
        Assert.Equal(me.id, UserDataManager.getMyUserData().id);
        EngineLoop.RunFor(0.5);
        Assert.Single(server.installs);
    }

    [Fact]
    public void ASavedLoginTheServerRefusesStartsAgainAsANewPlayer()
    {
        signIn();
        var refused = DravoliaAuthentication.cachedUserId;
        // Logging the saved token out on the server makes the next sign-in reject it, so the
        // client gets a new account and the profile follows the new id.
        server.accounts.Logout(refused, DravoliaAuthentication.cachedLoginToken);
        signIn();
        Assert.NotEqual(refused, DravoliaAuthentication.cachedUserId);
        Assert.Equal(DravoliaAuthentication.cachedUserId, UserDataManager.getMyUserData().id);
    }

    [Fact]
    public void OldClientIsToldToUpdate()
    {
        // A minimum version above the client's stops start in initScene with a dialog that offers
        // an offline game, and the player is not logged in.
        server.game.settings.minVersion = "9.9.9";
        start(() => Initializer.instance != null && Initializer.instance.tmpDialogue != null);
        Assert.Equal("initScene", SceneManager.GetActiveScene().name);
        Assert.False(DravoliaAuthentication.IsLoggedIn);
        Assert.Contains(Initializer.instance.tmpDialogue.elements.OfType<DialogButton>(), b => b.text == "Offline Game");
    }

    [Fact]
    public void ALogRowWithoutArgsIsSentAndItsBatchNotKept()
    {
        var logs = LogOutputHandler.Instance;
        logs.url = server.Url + "/log";
        // blocks is private, so the test reads the queue of pending batches through reflection.
        var blocks = (IList)typeof(LogOutputHandler).GetField("blocks", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(logs);

        // A row logged with null args is queued as one batch, and the wait passes only after it is
        // sent to /log and the batch is dropped.
        LogOutputHandler.Log(LogType.Error, this, "at a\nat b", "upload failed", null);
        Assert.Single(blocks);
        Assert.True(EngineLoop.RunUntil(() => blocks.Count == 0, 10));
        UnityEngine.Object.DestroyImmediate(logs.gameObject);
    }

    /// <summary>A TransformManager on a new child of the parent, whose steps 0 and 1 each take the given seconds.</summary>
    static TransformManager mover(GameObject parent, float seconds = 0.1f)
    {
        var go = new GameObject("Mover");
        go.transform.SetParent(parent.transform);
        go.AddComponent<Itween>();
        var tm = go.AddComponent<TransformManager>();
        tm.path = new[] { part<Transform>(parent), part<Transform>(parent) };
        tm.movementSpeed = new[] { seconds, seconds };
        // The two keys make the curve run from 0 at time 0 to 1 at time 1.
        var curve = new AnimationCurve { keys = new[] { new Keyframe(), new Keyframe { time = 1, value = 1 } } };
        tm.movementCurve = new[] { curve, curve };
        return tm;
    }

    [Fact]
    public void TheOverlaysMessageBoxAndToastsCloseOnTheirOwnTime()
    {
        signIn();
        var overlay = OverlayCanvas.instance;
        var box = overlay.messageDialogue = part<ReferenceHelper>(overlay.gameObject);
        box.texts = new[] { part<Text>(box.gameObject) };
        box.images = new[] { part<Image>(box.gameObject) };
        box.buttons = new[] { part<Button>(box.gameObject) };
        overlay.messageDialogueTransitor = part<TransitionHelper>(box.gameObject);
        overlay.messageDialogueTransitor.preTransit = new TransitionHelper[0];
        overlay.messageDialogueTransitor.transforms = new[] { mover(box.gameObject) };
        // Closed by a click before its timeout, the first box's timeout leaves the next box open.
        OverlayCanvas.showMessageBox("first", 1f);
        EngineLoop.RunFor(0.3);
        box.buttons[0].onClick.Invoke();
        EngineLoop.RunFor(0.3);
        Assert.False(box.gameObject.activeSelf);
        OverlayCanvas.showMessageBox("second", 0f);
        EngineLoop.RunFor(1);
        Assert.True(box.gameObject.activeSelf);

        overlay.toastTM = mover(overlay.gameObject);
        overlay.toastLittleTM = mover(overlay.gameObject);
        // Both toasts last 0.3 seconds, and both are hidden one second later.
        overlay.ToastLittleMsg("little", 0.3f);
        overlay.ToastMsg("normal", 0.3f);
        EngineLoop.RunFor(1);
        Assert.False(overlay.toastLittleTM.gameObject.activeSelf);
        Assert.False(overlay.toastTM.gameObject.activeSelf);
    }

    [Fact]
    public void AGroupMovesOutOnceEachTimeAndAFadeKeepsItsColour()
    {
        var root = new GameObject("Group");
        var pre = part<TransitionHelper>(root);
        pre.preTransit = new TransitionHelper[0];
        pre.transforms = new[] { mover(root), mover(root, 0.3f) };
        var group = part<TransitionHelper>(root);
        group.preTransit = new[] { pre };
        group.transforms = new[] { mover(root), mover(root) };
        int outs = 0;
        // Each transit(false) must call its callback exactly once, even though a pre-transition
        // has two movers of unequal length, and again after the group has come back in.
        group.transit(false, () => outs++);
        EngineLoop.RunFor(1);
        Assert.Equal(1, outs);
        group.transit(true);
        EngineLoop.RunFor(0.5);
        group.transit(false, () => outs++);
        EngineLoop.RunFor(1);
        Assert.Equal(2, outs);

        var fader = part<ColorFader>(root);
        fader.target = part<SpriteRenderer>(root);
        // The FadeOut is interrupted halfway by a FadeIn of 0.2 seconds. After both, the renderer
        // is expected to be disabled with its alpha back at 1.
        fader.FadeOut(0.4f);
        EngineLoop.RunFor(0.2);
        fader.FadeIn(0.2f);
        EngineLoop.RunFor(0.6);
        Assert.False(fader.target.enabled);
        Assert.Equal(1f, fader.target.color.a);
    }

    [Fact]
    public void AReplacedOverlayNoLongerHearsTheConnection()
    {
        signIn();
        var old = OverlayCanvas.instance;
        var api = MainApi.Instance;
        // Building the start scene again creates a new overlay. When the connection then closes,
        // only the new overlay reports Disconnected, while the old one still shows Connected.
        Program.buildStartScene();
        EngineLoop.RunFrame();
        api.ForceClose();
        Assert.Equal(OverlayCanvas.ConnectionState.Disconnected, OverlayCanvas.instance.lastState);
        Assert.Equal(OverlayCanvas.ConnectionState.Connected, old.lastState);
    }

    [Fact]
    public void MusicStillStopsAfterInitSceneIsLoadedAgain()
    {
        int made = 0;
        // Each load of initScene gets a new AudioManager with a 60 second menu clip, and made
        // counts these loads.
        Action<Scene, LoadSceneMode> addAudio = (scene, mode) =>
        {
            if (scene.name != "initScene") return;
            var audio = new GameObject("AudioManager").AddComponent<AudioManager>();
            audio.normalSnapshot = audio.muteSnapshot = new AudioMixerSnapshot();
            audio.menuMusic = part<AudioSource>(audio.gameObject);
            audio.menuMusic.clip = new AudioClip { length = 60 };
            made++;
        };
        SceneManager.sceneLoaded += addAudio;
        signIn();
        var music = AudioManager.Instance.menuMusic;
        // After Reload, the wait needs the second manager, the music at full volume, the menu
        // scene and no Initializer. The source captured before the reload must then stop within
        // 1.5 seconds.
        AudioManager.PlayMenuMusic();
        Initializer.Reload();
        Assert.True(EngineLoop.RunUntil(() => made == 2 && music.volume == 1 && SceneManager.GetActiveScene().name == "MenuScene" && Initializer.instance == null, 30));
        AudioManager.StopMenuMusic();
        EngineLoop.RunFor(1.5);
        SceneManager.sceneLoaded -= addAudio;
        Assert.False(music.isPlaying);
        UnityEngine.Object.Destroy(AudioManager.Instance.gameObject);
    }
}
