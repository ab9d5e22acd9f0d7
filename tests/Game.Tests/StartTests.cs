using System;
using System.IO;
using System.Linq;
using Norvenex.Entity;
using RALVORIA.PrivelixGameCenter;
using StandInServer;
using UnityEngine;
using UnityEngine.Networking;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Xunit;

/// <summary>The game's start (Initializer in initScene) against the stand-in server, in-process.</summary>
public class StartTests : IDisposable
{
    readonly StandIn server;

    public StartTests()
    {
        Environment.SetEnvironmentVariable("UNITY_PREFS_DIR", Path.Combine(Path.GetTempPath(), "start-" + Guid.NewGuid().ToString("N")));
        server = StandIn.Start(new Settings { port = 0, newPlayerTutorialState = 1 }).Result;
        Initializer.url = server.Url;
        UrlMap.Map = "https://api.gamecenter.example=" + server.Url;
        SceneManager.sceneLoaded += buildInitScene;
    }

    public void Dispose()
    {
        SceneManager.sceneLoaded -= buildInitScene;
        server.Stop().Wait();
    }

    // What initScene holds: the Initializer and the components it relies on.
    static void buildInitScene(Scene scene, LoadSceneMode mode)
    {
        if (scene.name != "initScene") return;
        new GameObject("DialogContainer").AddComponent<DialogContainer>().dialogPrefab = dialogPrefab();
        var remoteConfig = new GameObject("RemoteConfigManager").AddComponent<RemoteConfigManager>();
        new GameObject("AnalyticsHandler").AddComponent<AnalyticsHandler>();
        new GameObject("Initializer").AddComponent<Initializer>().remoteConfigManager = remoteConfig;
    }

    static Dialog dialogPrefab()
    {
        var dialog = new GameObject("Dialog").AddComponent<Dialog>();
        dialog.dialogAnimator = dialog.gameObject.AddComponent<Animator>();
        dialog.dialogTextPrefab = template<DialogTextBehaviour>(dialog.gameObject);
        dialog.dialogTextPrefab.textComponent = dialog.dialogTextPrefab.gameObject.AddComponent<Text>();
        var button = dialog.dialogButtonPrefab = template<DialogButtonBehaviour>(template<Transform>(dialog.gameObject).gameObject);
        button.buttonComponent = button.gameObject.AddComponent<Button>();
        button.buttonImage = button.gameObject.AddComponent<Image>();
        button.sprites = new Sprite[2];
        button.textComponent = template<Text>(button.gameObject);
        return dialog;
    }

    static T template<T>(GameObject parent) where T : Component
    {
        var go = new GameObject(typeof(T).Name);
        go.transform.SetParent(parent.transform);
        go.SetActive(false);
        return go.GetComponent<T>() ?? go.AddComponent<T>();
    }

    static void start(Func<bool> until)
    {
        SceneManager.LoadScene("initScene");
        Assert.True(EngineLoop.RunUntil(until, 30));
    }

    [Fact]
    public void NewPlayerReachesTheMenuAndComesBackAsTheSamePlayer()
    {
        start(() => SceneManager.GetActiveScene().name == "MenuScene");
        var me = UserDataManager.getMyUserData();
        Assert.Equal(DravoliaAuthentication.cachedUserId, me.id);
        Assert.Equal(500, me.gem);
        Assert.StartsWith("guest", me.displayName);
        Assert.NotNull(CatalogManager.GetCatalog());

        var first = Initializer.instance;
        start(() => !ReferenceEquals(Initializer.instance, first) && SceneManager.GetActiveScene().name == "MenuScene");
        Assert.Equal(me.id, DravoliaAuthentication.cachedUserId);
        Assert.Equal(me.id, UserDataManager.getMyUserData().id);
    }

    [Fact]
    public void OldClientIsToldToUpdate()
    {
        server.game.settings.minVersion = "9.9.9";
        start(() => Initializer.instance != null && Initializer.instance.tmpDialogue != null);
        Assert.Equal("initScene", SceneManager.GetActiveScene().name);
        Assert.False(DravoliaAuthentication.IsLoggedIn);
        Assert.Contains(Initializer.instance.tmpDialogue.elements.OfType<DialogButton>(), b => b.text == "Offline Game");
    }
}
