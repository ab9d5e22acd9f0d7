// Example host: does the Unity player's part for the game's start and no more. It builds the start scene's
// OverlayCanvas, which loads initScene, and what initScene holds (the Initializer with the AnalyticsHandler and
// RemoteConfigManager it relies on, and the install ping's DownloadSubmit), runs the frame loop, prints
// each scene it enters, and on MenuScene prints the signed-in player and ends; if the start ends in a dialog
// (old version, no connection) it prints the dialog and ends.
// Settings: SERVER_URL (the game backend, given to Initializer.url), UNITY_PREFS_DIR (PlayerPrefs folder, read by
// the engine stand-in), UNITY_URL_MAP (where the fixed service addresses go; by default to SERVER_URL).
using System;
using System.Threading;
using UnityEngine;
using UnityEngine.Networking;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

public static class Program
{
    public static int Main()
    {
        var url = Environment.GetEnvironmentVariable("SERVER_URL") ?? "http://127.0.0.1:5080";
        Initializer.url = url;
        if (UrlMap.Map == null)
            UrlMap.Map = "https://api.gamecenter.example=" + url + ";http://gameservice.example=" + url;

        int? exitCode = null;
        SceneManager.sceneLoaded += (scene, mode) =>
        {
            Console.WriteLine("scene: " + scene.name);
            if (scene.name == "initScene")
                buildInitScene();
            // The tutorial match (GameScene) needs the game scene's objects, which this host does not build.
            if (scene.name == "MenuScene" || scene.name == "GameScene")
            {
                var me = UserDataManager.getMyUserData();
                Console.WriteLine("player: id=" + me.id + " name=" + me.displayName + " gems=" + me.gem);
                exitCode = 0;
            }
        };

        buildStartScene();
        var end = DateTime.UtcNow.AddSeconds(60);
        while (exitCode == null && DateTime.UtcNow < end)
        {
            EngineLoop.RunFrame();
            Thread.Sleep(10);
            var dialog = Initializer.instance != null ? Initializer.instance.tmpDialogue : null;
            if (dialog != null)
            {
                foreach (var e in dialog.elements)
                    Console.WriteLine("dialog: " + ((e as DialogText)?.text ?? (e as DialogButton)?.text));
                exitCode = 2;
            }
        }
        if (exitCode == null)
            Console.WriteLine("no menu within 60 s");
        EngineLoop.Quit();
        return exitCode ?? 1;
    }

    /// <summary>
    /// The start scene: the OverlayCanvas with the loading page, toast, connection dialog and offline button its code
    /// uses. It is woken once all are in place, and its Awake loads initScene.
    /// </summary>
    public static void buildStartScene()
    {
        var root = new GameObject("OverlayCanvas");
        root.SetActive(false);
        var overlay = root.AddComponent<OverlayCanvas>();
        overlay.loadingPage = template<Image>(root, "LoadingPage").gameObject;
        overlay.offlineButton = template<Button>(root, "OfflineButton").gameObject;
        overlay.toasttext = template<Text>(root, "Toast");
        overlay.toastltext = template<Text>(root, "LittleToast");
        overlay.toastTM = overlay.toasttext.gameObject.AddComponent<TransformManager>();
        overlay.connectionDialogueText = template<Text>(root, "ConnectionDialogue");
        overlay.connectionDialogue = overlay.connectionDialogueText.gameObject;
        overlay.connectionDialogueTransitor = overlay.connectionDialogue.AddComponent<TransitionHelper>();
        overlay.connectionDialogueTransitor.preTransit = new TransitionHelper[0];
        overlay.connectionDialogueTransitor.transforms = new TransformManager[0];
        root.SetActive(true);
    }

    /// <summary>What initScene holds: the Initializer and the components it relies on, and the install ping.</summary>
    public static void buildInitScene()
    {
        new GameObject("DownloadSubmit").AddComponent<DownloadSubmit>();
        new GameObject("DialogContainer").AddComponent<DialogContainer>().dialogPrefab = dialogPrefab();
        var remoteConfig = new GameObject("RemoteConfigManager").AddComponent<RemoteConfigManager>();
        new GameObject("AnalyticsHandler").AddComponent<AnalyticsHandler>();
        new GameObject("Initializer").AddComponent<Initializer>().remoteConfigManager = remoteConfig;
    }

    /// <summary>The dialog the scene's DialogContainer clones: text, title and button templates under one object.</summary>
    public static Dialog dialogPrefab()
    {
        var root = new GameObject("Dialog");
        var dialog = root.AddComponent<Dialog>();
        dialog.dialogAnimator = root.AddComponent<Animator>();
        dialog.dialogTextPrefab = template<DialogTextBehaviour>(root, "Text");
        dialog.dialogTextPrefab.textComponent = dialog.dialogTextPrefab.gameObject.AddComponent<Text>();
        dialog.dialogTitlePrefab = template<DialogTitleBehaviour>(root, "Title");
        dialog.dialogTitlePrefab.textComponent = dialog.dialogTitlePrefab.gameObject.AddComponent<Text>();
        var buttons = new GameObject("Buttons");
        buttons.transform.SetParent(root.transform);
        var button = dialog.dialogButtonPrefab = template<DialogButtonBehaviour>(buttons, "Button");
        button.buttonComponent = button.gameObject.AddComponent<Button>();
        button.buttonImage = button.gameObject.AddComponent<Image>();
        button.sprites = new Sprite[2];
        button.textComponent = template<Text>(button.gameObject, "Label");
        button.textComponent.gameObject.SetActive(true);
        return dialog;
    }

    static T template<T>(GameObject parent, string name) where T : Component
    {
        var go = new GameObject(name);
        go.transform.SetParent(parent.transform);
        go.SetActive(false);
        return go.AddComponent<T>();
    }
}
