/*
 * Runs client components without a server: Persian shaping in PersianText, the right-to-left
 * alignment fixer, WordChecker's filter, offline chat reaching a bot's bubble, and a player card's
 * ban state. Each test builds by hand the GameObjects and fields its component reads, then
 * destroys them at the end so that later tests start from an empty scene.
 */
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Text.RegularExpressions;
using Norvenex.Entity;
using Norvenex.GameMessage;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

/// <summary>Persian labels, the word filter, the offline chat and the in-game player card.</summary>
public class ChatTextTests
{
    [Fact]
    public void PersianTextShapesASentenceWithALatinWordAndDigitsOnce()
    {
        var label = new GameObject("label").AddComponent<PersianText>();
        label.rectTransform.sizeDelta = new Vector2(400, 40);
        var sentence = "بازی با Ali ساعت 12:30";

        // The sentence is set twice: the second set must give the same shown text, so shaping is
        // applied once per set and never to already shaped text, and RawText keeps the input.
        label.text = sentence;
        var shown = label.text;
        label.text = sentence;

        Assert.Equal(sentence, label.RawText);
        // The shaped result is compared as a literal string, with the digits and the Latin word in
        // their own order.
        Assert.Equal("12:30 \uFE96\uFECB\uFE8E\uFEB3 Ali \uFE8E\uFE91 \uFBFC\uFEAF\uFE8E\uFE91", shown);
        Assert.Equal(shown, label.text);
        UnityEngine.Object.DestroyImmediate(label.gameObject);
    }

    [Fact]
    public void ALabelTakesTheRightToLeftLayoutInArabic()
    {
        var label = new GameObject("label").AddComponent<Text>();
        var fixer = label.gameObject.AddComponent<LocalizationLayoutFixer>();
        fixer.Target = label;
        // In fixAlignment mode, fix() is expected to give the target rtlAlignemnt while the
        // language is Arabic.
        fixer.fixMode = LocalizationLayoutFixer.FixMode.fixAlignment;
        fixer.rtlAlignemnt = TextAnchor.MiddleRight;
        var language = Localize.CurrentLanguage;
        try
        {
            Localize.CurrentLanguage = Localize.Language.Arabic;
            fixer.fix();
            Assert.Equal(TextAnchor.MiddleRight, label.alignment);
        }
        finally
        {
            // The language is restored even when the assert fails, so later tests do not run in
            // Arabic.
            Localize.CurrentLanguage = language;
            UnityEngine.Object.DestroyImmediate(label.gameObject);
        }
    }

    /// <summary>
    /// Reads the private static list by reflection; if the field is renamed, GetField returns null
    /// and the GetValue call throws.
    /// </summary>
    static List<string> badWordsPersian() =>
        (List<string>)typeof(WordChecker).GetField("badWordsPersian", BindingFlags.NonPublic | BindingFlags.Static).GetValue(null);

    [Fact]
    public void TheWordFilterCatchesItsOwnWordsInCapitalsToo()
    {
        // A hidden word is taken from the filter's own list and never shown in a message.
        var word = WordChecker.badWords1.First(w => Regex.IsMatch(w, "^[a-z]{4,20}$"));
        // The pattern (.)\1 finds a letter repeated next to itself, so one Persian word is picked
        // without such a pair and one with it; both must be censored.
        var persian = badWordsPersian().First(w => Regex.IsMatch(w, "^[\u0600-\u06FF]+$") && !Regex.IsMatch(w, @"(.)\1"));
        var doubled = badWordsPersian().First(w => Regex.IsMatch(w, "^[\u0600-\u06FF]+$") && Regex.IsMatch(w, @"(.)\1"));

        // Lower case, all capitals and a capital first letter must all be caught, and each is
        // replaced by exactly four asterisks whatever its length.
        foreach (var w in new[] { word, word.ToUpper(), char.ToUpper(word[0]) + word.Substring(1) })
        {
            Assert.True(WordChecker.CheckWord(w) == WordChecker.WordState.BadWord);
            Assert.True(WordChecker.CensorText("gg " + w + " gg") == "gg **** gg");
        }
        Assert.True(WordChecker.CensorText("سلام " + persian) == "سلام ****");
        Assert.True(WordChecker.CensorText("سلام " + doubled) == "سلام ****");
        Assert.Equal(WordChecker.WordState.Usable, WordChecker.CheckWord("DiceKing_7"));
        // A two-letter name is refused as InvalidFormat rather than as BadWord.
        Assert.Equal(WordChecker.WordState.InvalidFormat, WordChecker.CheckWord("ab"));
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
        // The bot is found by its role, 1, in playersInfo, and its chat is on in chatEnables,
        // which is keyed by the same UserDataEsencial instance given to the mute box below.
        controller.boardManager.playersInfo[1] = bot;
        controller.gameSceneManager.chatEnables[bot.data.userData] = true;
        var terminal = new GameOflineTerminal { controler = controller };

        terminal.sendReserveMsg(ReserveChatMsg.Type.ReserveChat, "GG");
        Assert.Equal("GG", bot.chatBubble.chatTxt.RawText);

        var box = controller.gameObject.AddComponent<AddFriendData>();
        box.userData = bot.data.userData;
        box.line = new GameObject("line").AddComponent<Image>();
        box.muteChatDes = new GameObject("des").AddComponent<Text>();
        // Muting through the friend box must stop the next offline message, so the bubble still
        // holds "GG".
        box.SetMute();
        terminal.sendReserveMsg(ReserveChatMsg.Type.ReserveChat, "Hi");
        Assert.Equal("GG", bot.chatBubble.chatTxt.RawText);

        foreach (var go in new[] { controller.gameObject, bot.gameObject })
            UnityEngine.Object.DestroyImmediate(go);
    }

    [Fact]
    public void APlayerCardLiftedFromItsBanLightsUpOnItsTurnAgain()
    {
        var controller = new GameObject("GameController").AddComponent<GameController>();
        controller.boardManager = controller.gameObject.AddComponent<BoardManager>();
        controller.gameLogic = new Norvenex.GameLogic.GameLogic(new GameData.BoardMap { items = new List<GameData.MapItem>() }, 15000, 2);
        // playersToken[1] is set to 0 for the card's role, 1, before SetInfoActive is called.
        controller.boardManager.playersToken[1] = 0;
        var card = new GameObject("card").AddComponent<PlayerInfoUI>();
        card.data = new PlayerInfo { role = 1, userData = new UserDataEsencial { id = "local_id_1" } };
        Image image() => new GameObject("image").AddComponent<Image>();
        (card.timerIndicator, card.forbiddenObj, card.dimImageContainer, card.card, card.borderImage, card.avatarBack) = (image(), image(), image(), image(), image(), image());
        (card.clockContainer, card.warningContainer, card.oppDieContainer) = (new GameObject("clock"), new GameObject("warnings"), new GameObject("dice"));
        card.clockAnimator = card.gameObject.AddComponent<Animator>();
        card.xWarningImage = new Image[0];

        // While banned, the card's turn must not show the clock; once the ban is lifted, the next
        // turn shows it again and the dim image is hidden.
        card.ForbidPlayer(true);
        card.SetInfoActive(true);
        Assert.False(card.clockContainer.activeSelf);
        card.ForbidPlayer(false);
        card.SetInfoActive(true);
        Assert.True(card.clockContainer.activeSelf);
        Assert.False(card.dimImageContainer.gameObject.activeSelf);

        foreach (var go in new[] { controller.gameObject, card.gameObject })
            UnityEngine.Object.DestroyImmediate(go);
    }
}
