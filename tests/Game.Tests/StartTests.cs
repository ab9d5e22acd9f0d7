using System.Collections;
using System.Linq;
using System.Reflection;
using Norvenex.Entity;
using RALVORIA.PrivelixGameCenter;
using UnityEngine;
using UnityEngine.SceneManagement;
using Xunit;

/// <summary>The game's start (Initializer in initScene, and its install ping) and the log upload against the stand-in server, in-process.</summary>
public class StartTests : ServerTest
{
    [Fact]
    public void NewPlayerReachesTheMenuAndComesBackAsTheSamePlayer()
    {
        start(() => SceneManager.GetActiveScene().name == "MenuScene");
        var me = UserDataManager.getMyUserData();
        Assert.Equal(DravoliaAuthentication.cachedUserId, me.id);
        Assert.Equal(500, me.gem);
        Assert.StartsWith("guest", me.displayName);
        Assert.NotNull(CatalogManager.GetCatalog());
        // initScene's DownloadSubmit pings the install on the first run only.
        Assert.True(EngineLoop.RunUntil(() => PlayerPrefs.HasKey("DownloadSubmit_FirstRun")));
        Assert.Equal(SystemInfo.deviceUniqueIdentifier, Assert.Single(server.installs)[0]);

        var first = Initializer.instance;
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
        server.accounts.Logout(refused, DravoliaAuthentication.cachedLoginToken);
        signIn();
        Assert.NotEqual(refused, DravoliaAuthentication.cachedUserId);
        Assert.Equal(DravoliaAuthentication.cachedUserId, UserDataManager.getMyUserData().id);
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

    [Fact]
    public void ALogRowWithoutArgsIsSentAndItsBatchNotKept()
    {
        var logs = LogOutputHandler.Instance;
        logs.url = server.Url + "/log";
        var blocks = (IList)typeof(LogOutputHandler).GetField("blocks", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(logs);

        LogOutputHandler.Log(LogType.Error, this, "at a\nat b", "upload failed", null);
        Assert.Single(blocks);
        Assert.True(EngineLoop.RunUntil(() => blocks.Count == 0, 10));
        Object.DestroyImmediate(logs.gameObject);
    }
}
