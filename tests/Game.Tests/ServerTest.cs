using System;
using System.IO;
using RALVORIAStandalone.Core.ClientMessage;
using StandInServer;
using UnityEngine;
using UnityEngine.Networking;
using UnityEngine.SceneManagement;
using Xunit;

/// <summary>
/// Base of the tests that run the game against the stand-in server in-process: a fresh PlayerPrefs folder, the
/// server on a free port, and initScene built as the scene holds it when it loads.
/// </summary>
public abstract class ServerTest : IDisposable
{
    protected readonly StandIn server;

    protected ServerTest(int newPlayerTutorialState = 1)
    {
        Environment.SetEnvironmentVariable("UNITY_PREFS_DIR", Path.Combine(Path.GetTempPath(), "game-" + Guid.NewGuid().ToString("N")));
        server = StandIn.Start(new Settings { port = 0, newPlayerTutorialState = newPlayerTutorialState }).Result;
        Initializer.url = server.Url;
        UrlMap.Map = "https://api.gamecenter.example=" + server.Url + ";http://gameservice.example=" + server.Url;
        SceneManager.sceneLoaded += buildInitScene;
    }

    public virtual void Dispose()
    {
        SceneManager.sceneLoaded -= buildInitScene;
        server.Stop().Wait();
    }

    static void buildInitScene(Scene scene, LoadSceneMode mode)
    {
        if (scene.name == "initScene") Program.buildInitScene();
    }

    /// <summary>Builds the start scene, whose overlay loads initScene, and runs frames until the condition holds.</summary>
    protected static void start(Func<bool> until)
    {
        Program.buildStartScene();
        EngineLoop.RunFrame();
        Assert.True(EngineLoop.RunUntil(until, 30));
    }

    /// <summary>Starts the game as a player (a new one, or the one the prefs hold) and waits for MenuScene.</summary>
    protected static void signIn() => start(() => SceneManager.GetActiveScene().name == "MenuScene" && Initializer.instance == null);

    /// <summary>A component on a new child object of the parent.</summary>
    protected static T part<T>(GameObject parent) where T : Component
    {
        var go = new GameObject(typeof(T).Name);
        go.transform.SetParent(parent.transform);
        return go.GetComponent<T>() ?? go.AddComponent<T>();
    }

    /// <summary>Makes a call that answers through a callback, and runs frames until it answers.</summary>
    protected static (RPCError error, T result) call<T>(Action<Action<RPCError, T>> send)
    {
        bool done = false;
        (RPCError, T) answer = default;
        send((e, r) => { answer = (e, r); done = true; });
        Assert.True(EngineLoop.RunUntil(() => done, 20), "no answer");
        return answer;
    }

    /// <summary>A component on an inactive object, so no Awake or Start of its own runs.</summary>
    protected static T ui<T>(Transform parent = null) where T : Component
    {
        var go = new GameObject(typeof(T).Name);
        go.SetActive(false);
        go.transform.SetParent(parent);
        return go.GetComponent<T>() ?? go.AddComponent<T>();
    }
}
