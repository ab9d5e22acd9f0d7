// Example host: does the Unity player's part for the game's start and no more. It builds what initScene holds
// (the Initializer with the AnalyticsHandler and RemoteConfigManager it relies on), runs the frame loop, prints
// each scene it enters, and on MenuScene prints the signed-in player and ends.
// Settings: SERVER_URL (the game backend, given to Initializer.url), UNITY_PREFS_DIR (PlayerPrefs folder, read by
// the engine stand-in), UNITY_URL_MAP (where the fixed service addresses go; by default to SERVER_URL).
using System;
using System.Threading;
using UnityEngine;
using UnityEngine.Networking;
using UnityEngine.SceneManagement;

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
            {
                var remoteConfig = new GameObject("RemoteConfigManager").AddComponent<RemoteConfigManager>();
                new GameObject("AnalyticsHandler").AddComponent<AnalyticsHandler>();
                new GameObject("Initializer").AddComponent<Initializer>().remoteConfigManager = remoteConfig;
            }
            // The tutorial match (GameScene) needs the game scene's objects, which this host does not build.
            if (scene.name == "MenuScene" || scene.name == "GameScene")
            {
                var me = UserDataManager.getMyUserData();
                Console.WriteLine("player: id=" + me.id + " name=" + me.displayName + " gems=" + me.gem);
                exitCode = 0;
            }
        };

        SceneManager.LoadScene("initScene");
        var end = DateTime.UtcNow.AddSeconds(60);
        while (exitCode == null && DateTime.UtcNow < end)
        {
            EngineLoop.RunFrame();
            Thread.Sleep(10);
        }
        if (exitCode == null)
            Console.WriteLine("no menu within 60 s");
        EngineLoop.Quit();
        return exitCode ?? 1;
    }
}
