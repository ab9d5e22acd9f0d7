using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text.RegularExpressions;
using Norvenex.MetaMessage;
using RALVORIA.PrivelixGameCenter;
using UnityEngine;
using UnityEngine.SceneManagement;
using Xunit;

/// <summary>The profile's name change, linking an email and recovering the account by it, against the stand-in server.</summary>
public class AccountTests : ServerTest
{
    const string address = "navid@example.com";
    /// <summary>
    /// Set by addStartRecovery each time initScene loads; the recovery test waits on it after the
    /// game restarts.
    /// </summary>
    RecoveryManager startRecovery;

    public AccountTests()
    {
        // Removed again in Dispose, so this instance's hook does not keep building panels in
        // scenes that later tests load.
        SceneManager.sceneLoaded += addStartRecovery;
    }

    public override void Dispose()
    {
        SceneManager.sceneLoaded -= addStartRecovery;
        base.Dispose();
    }

    // initScene also holds the recovery panel the Initializer opens for a recovery in progress; MenuScene has its dialogs.
    void addStartRecovery(Scene scene, LoadSceneMode mode)
    {
        // Any scene other than initScene, MenuScene included, gets a new DialogContainer using the
        // test program's dialog prefab.
        if (scene.name == "initScene")
            Initializer.instance.recoveryManager = startRecovery = (RecoveryManager)build(typeof(RecoveryManager));
        else
            new GameObject("DialogContainer").AddComponent<DialogContainer>().dialogPrefab = Program.dialogPrefab();
    }

    /// <summary>A panel as its scene holds it: each of its GameObject and component fields gets an object of its own.</summary>
    static Component build(Type type)
    {
        // Only public instance fields declared by the type itself are filled; inherited ones stay
        // unset. A component field whose type is in the panel's own assembly is built by this same
        // method, so its fields get objects too. A library component such as a Unity Text or Image
        // gets a bare GameObject named after the field.
        var c = new GameObject(type.Name).AddComponent(type);
        foreach (var f in type.GetFields(BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly))
            if (f.FieldType == typeof(GameObject))
                f.SetValue(c, new GameObject(f.Name));
            else if (typeof(Component).IsAssignableFrom(f.FieldType))
                f.SetValue(c, f.FieldType.Assembly == type.Assembly ? build(f.FieldType) : new GameObject(f.Name).AddComponent(f.FieldType));
        return c;
    }

    /// <summary>
    /// Only dialogs whose elements are set count, so an unfilled dialog is skipped; null when there
    /// is none.
    /// </summary>
    static Dialog lastDialog() => UnityEngine.Object.FindObjectsOfType<Dialog>().LastOrDefault(d => d.elements != null);

    /// <summary>Links the email from the profile's recovery panel with the code the service mailed.</summary>
    void linkEmail()
    {
        var recovery = (RecoveryManager)build(typeof(RecoveryManager));
        recovery.email.text = address;
        recovery.SetEmailToLink();
        // A hidden setEmail step shows the server took the address, and only then is there a
        // mailed code to read.
        Assert.True(EngineLoop.RunUntil(() => !recovery.setEmail.activeSelf, 20));
        // The code is the last mail sent to the signed-in user.
        recovery.codeFromEmail.text = server.accounts.outbox[DravoliaAuthentication.cachedUserId].Last();
        recovery.ConfirmEmailCodeToLink();
        // The LinkedAcount pref turning 1 marks the link as done, and the profile's edit container
        // must be shown afterwards.
        Assert.True(EngineLoop.RunUntil(() => PlayerPrefs.GetInt(RecoveryManager.LinkedAcount) == 1, 20));
        Assert.True(recovery.menuProfile.EditContainer.activeSelf);
    }

    [Fact]
    public void NameIsChangedAndARefusedOneNeverSent()
    {
        signIn();
        var sent = new List<string>();
        var handler = server.game.rpcHandlers[typeof(ChangeNameRequest)];
        // Wraps the server's handler so that every display name reaching the server is recorded
        // before being handled as before.
        server.game.rpcHandlers[typeof(ChangeNameRequest)] = (s, r) => { sent.Add(((ChangeNameRequest)r).displayName); return handler(s, r); };
        var profile = (MenuProfile)build(typeof(MenuProfile));

        // A word the filter refuses, taken from its own list and never shown.
        profile.displayNameProfile.text = WordChecker.badWords1.First(w => Regex.IsMatch(w, "^[a-z]{4,20}$"));
        // The refused name has to be stopped on the client: the check below expects only the
        // second name in sent.
        profile.ChangeDisplayName();
        profile.displayNameProfile.text = "Navid_1372";
        profile.ChangeDisplayName();

        // Waits until the label shows the new name, then checks there was exactly one request and
        // that the server's stored profile has the name.
        Assert.True(EngineLoop.RunUntil(() => profile.displayName.text == "Navid_1372", 20));
        Assert.Equal(new[] { "Navid_1372" }, sent);
        Assert.Equal("Navid_1372", server.game.GetPlayer(DravoliaAuthentication.cachedUserId).profile.displayName);
    }

    [Fact]
    public void EmailIsLinkedAndVerified()
    {
        signIn();
        linkEmail();

        DravoliaProfile profile = null;
        // The callback fills profile once the account service answers; pendingEmail must be
        // cleared by the confirmation.
        DravoliaAuthentication.GetProfile((e, p) => profile = p);
        Assert.True(EngineLoop.RunUntil(() => profile != null, 20));
        Assert.Equal(address, profile.email);
        Assert.Null(profile.pendingEmail);
    }

    [Fact]
    public void TelegramIsLinkedWhenThePlayerComesBackFromItsPage()
    {
        signIn();
        string page = null;
        // The handler watches the log for lines beginning with "OpenURL " and keeps what follows
        // those 8 characters as the page.
        Application.LogCallback opened = (text, _, _) => { if (text.StartsWith("OpenURL ")) page = text.Substring(8); };
        Application.logMessageReceived += opened;
        var recovery = (RecoveryManager)build(typeof(RecoveryManager));
        try
        {
            recovery.ConfirmTelegramToLink();
            Assert.True(EngineLoop.RunUntil(() => page != null, 20));
        }
        finally { Application.logMessageReceived -= opened; }

        // The browser signs in to Telegram on the page; the game hears of it only when the player comes back.
        using (var browser = new System.Net.Http.HttpClient())
            browser.GetStringAsync(page + "&username=navid_tg").Wait();
        // After half a second of play there is still no dialog, because nothing is checked while
        // the game stays in front.
        EngineLoop.RunFor(0.5);
        Assert.Null(lastDialog());
        // Pausing and resuming the loop stands for the player coming back to the game, and the
        // link dialog is expected only after this.
        EngineLoop.SetPaused(true);
        EngineLoop.SetPaused(false);
        Assert.True(EngineLoop.RunUntil(() => lastDialog() != null, 20));
        Assert.Equal(Localize.Get("This Acount is Linked To Telegram Now!"), lastDialog().elements.OfType<DialogText>().Single().text);
        Assert.Equal(1, PlayerPrefs.GetInt(RecoveryManager.LinkedAcount));
        // The server's stored profile is turned into a JObject, and its telegramLinked property is
        // read as a bool.
        Assert.True((bool)Newtonsoft.Json.Linq.JObject.FromObject(server.accounts.GetProfile(DravoliaAuthentication.cachedUserId))["telegramLinked"]);
    }

    [Fact]
    public void AccountIsRecoveredByEmailOnAnotherDevice()
    {
        signIn();
        var recovered = DravoliaAuthentication.cachedUserId;
        linkEmail();

        // The next signIn is meant to see the new prefs folder as another device; the NotEqual
        // below checks that it got a new id.
        Environment.SetEnvironmentVariable("UNITY_PREFS_DIR", Path.Combine(Path.GetTempPath(), "game-" + Guid.NewGuid().ToString("N")));
        signIn();
        Assert.NotEqual(recovered, DravoliaAuthentication.cachedUserId);
        var recovery = (RecoveryManager)build(typeof(RecoveryManager));
        recovery.email.text = address;
        recovery.SetEmailToRecover();
        // GetTempPass in RecoveryStateData is what the restarted game finds, so that it opens at
        // the code page.
        Assert.True(EngineLoop.RunUntil(() => Initializer.RecoveryStateData.getInstance().state == Initializer.RecoveryStateData.State.GetTempPass, 20));

        // The game restarts with the recovery in progress and opens at the code page.
        start(() => startRecovery != null && !startRecovery.setEmail.activeSelf);
        // The code is read from the recovered account's outbox, not from the new account's.
        startRecovery.codeFromEmail.text = server.accounts.outbox[recovered].Last();
        startRecovery.ConfirmEmailCodeToRecover();
        Assert.True(EngineLoop.RunUntil(() => lastDialog() != null && DravoliaAuthentication.cachedUserId == recovered, 20));
        // The success dialog's single button continues the recovery.
        lastDialog().elements.OfType<DialogButton>().Single().action();

        // The recovery ends in MenuScene with the Initializer gone, signed in as the recovered id,
        // and with the recovery state back at None.
        Assert.True(EngineLoop.RunUntil(() => SceneManager.GetActiveScene().name == "MenuScene" && Initializer.instance == null, 30));
        Assert.Equal(recovered, UserDataManager.getMyUserData().id);
        Assert.Equal(Initializer.RecoveryStateData.State.None, Initializer.RecoveryStateData.getInstance().state);
    }
}
