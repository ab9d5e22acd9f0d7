using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text.RegularExpressions;
using Norvenex.Entity;
using Norvenex.GameMessage;
using StandInServer;
using UnityEngine;
using UnityEngine.Networking;
using UnityEngine.UI;
using Xunit;

/// <summary>Persian labels, the word filter, the offline chat and the install ping.</summary>
public class ChatTextTests
{
    [Fact]
    public void PersianTextShapesASentenceWithALatinWordAndDigitsOnce()
    {
        var label = new GameObject("label").AddComponent<PersianText>();
        label.rectTransform.sizeDelta = new Vector2(400, 40);
        var sentence = "بازی با Ali ساعت 12:30";

        label.text = sentence;
        var shown = label.text;
        label.text = sentence;

        Assert.Equal(sentence, label.RawText);
        Assert.Equal("12:30 \uFE96\uFECB\uFE8E\uFEB3 Ali \uFE8E\uFE91 \uFBFC\uFEAF\uFE8E\uFE91", shown);
        Assert.Equal(shown, label.text);
        UnityEngine.Object.DestroyImmediate(label.gameObject);
    }

    static List<string> filterList(string name)
    {
        var flags = BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Static;
        var checker = Type.GetType("WordChecker, Game");
        return (List<string>)(checker.GetProperty(name, flags)?.GetValue(null) ?? checker.GetField(name, flags).GetValue(null));
    }

    static object checkWord(string word) =>
        Type.GetType("WordChecker, Game").GetMethod("CheckWord").Invoke(null, new object[] { word });

    static string censorText(string text) =>
        (string)Type.GetType("WordChecker, Game").GetMethod("CensorText").Invoke(null, new object[] { text });

    [Fact]
    public void TheWordFilterCatchesItsOwnWordsInCapitalsToo()
    {
        // A hidden word is taken from the filter's own list and never shown in a message.
        var word = filterList("badWords1").First(w => Regex.IsMatch(w, "^[a-z]{4,20}$"));
        var persian = filterList("badWordsPersian").First(w => Regex.IsMatch(w, "^[\u0600-\u06FF]+$") && !Regex.IsMatch(w, @"(.)\1"));

        foreach (var w in new[] { word, word.ToUpper(), char.ToUpper(word[0]) + word.Substring(1) })
        {
            Assert.True(checkWord(w).ToString() == "BadWord");
            Assert.True(censorText("gg " + w + " gg") == "gg **** gg");
        }
        Assert.True(censorText("سلام " + persian) == "سلام ****");
        Assert.Equal("Usable", checkWord("DiceKing_7").ToString());
        Assert.Equal("InvalidFormat", checkWord("ab").ToString());
    }

    [Fact]
    public void OfflineChatIsAnsweredForTheBotUnlessMuted()
    {
        var controller = new GameObject("GameController").AddComponent<GameController>();
        controller.boardManager = controller.gameObject.AddComponent<BoardManager>();
        controller.gameSceneManager = controller.gameObject.AddComponent<GameSceneManager>();
        var bot = new GameObject("bot").AddComponent<PlayerInfoUI>();
        bot.data = new PlayerInfo { role = 1, userData = new UserDataEsencial { id = "local_id_1" } };
        bot.chatBubble = new GameObject("bubble").AddComponent<ChatBubble>();
        bot.chatBubble.chatTxt = new GameObject("text").AddComponent<PersianText>();
        bot.chatBubble.emoji = new GameObject("emoji").AddComponent<Image>();
        bot.chatBubble.chatAnimator = bot.chatBubble.gameObject.AddComponent<Animator>();
        controller.boardManager.playersInfo[1] = bot;
        controller.gameSceneManager.chatEnables[bot.data.userData] = true;
        var terminal = new GameOflineTerminal { controler = controller };

        terminal.sendReserveMsg(ReserveChatMsg.Type.ReserveChat, "GG");
        Assert.Equal("GG", bot.chatBubble.chatTxt.RawText);

        var box = controller.gameObject.AddComponent<AddFriendData>();
        box.userData = bot.data.userData;
        box.line = new GameObject("line").AddComponent<Image>();
        box.muteChatDes = new GameObject("des").AddComponent<Text>();
        box.SetMute();
        terminal.sendReserveMsg(ReserveChatMsg.Type.ReserveChat, "Hi");
        Assert.Equal("GG", bot.chatBubble.chatTxt.RawText);

        foreach (var go in new[] { controller.gameObject, bot.gameObject })
            UnityEngine.Object.DestroyImmediate(go);
    }

    [Fact]
    public void TheInstallPingIsSentOnce()
    {
        Environment.SetEnvironmentVariable("UNITY_PREFS_DIR", Path.Combine(Path.GetTempPath(), "ping-" + Guid.NewGuid().ToString("N")));
        var server = StandIn.Start(new Settings { port = 0 }).Result;
        try
        {
            UrlMap.Map = "http://gameservice.example=" + server.Url;
            new GameObject("DownloadSubmit").AddComponent<DownloadSubmit>();
            Assert.True(EngineLoop.RunUntil(() => PlayerPrefs.HasKey("DownloadSubmit_FirstRun")));
            Assert.Equal(SystemInfo.deviceUniqueIdentifier, Assert.Single(server.installs)[0]);

            new GameObject("DownloadSubmit").AddComponent<DownloadSubmit>();
            EngineLoop.RunFor(0.5);
            Assert.Single(server.installs);
        }
        finally
        {
            server.Stop().Wait();
        }
    }
}
