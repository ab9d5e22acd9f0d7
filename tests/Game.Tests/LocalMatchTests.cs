/*
 * Plays whole local matches end to end. Each test starts a match the way the app does, and a
 * scene-loaded hook builds a minimal GameScene object graph whenever a scene named GameScene
 * loads. play then waits for the controller's logic, gives it a clock driven by engine time and
 * adds the shared views recorder to its handler. It keeps touching both dice and pressing the
 * tutorial button until the logic reaches EndGame. The constructor registers the hook and Dispose
 * removes it, so each test instance does its own scene building. The asserts read what views
 * recorded and the players' final state.
 */
using System;
using System.Linq;
using Norvenex.Entity;
using Norvenex.GameLogic;
using Norvenex.MetaMessage;
using RALVORIA.PrivelixGameCenter;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Xunit;

/// <summary>
/// The matches played on this machine, from their real starts: OfflineScene's seat selection, and the start of a
/// new player (the tutorial). The player touches the dice as PlayerDie does; the matches run at 50× speed (the
/// engine's time scale, with the logic's clock following the engine's time).
/// </summary>
public class LocalMatchTests : ServerTest
{
    /// <summary>
    /// Set only by buildGameScene when GameScene loads. play polls until both it and its gameLogic
    /// exist, so it stays null until that scene has loaded.
    /// </summary>
    GameController controller;
    readonly Views views = new Views();

    /// <summary>
    /// The base receives newPlayerTutorialState 0. The offline test overrides this by storing a
    /// user whose tutorialState is 1.
    /// </summary>
    public LocalMatchTests() : base(newPlayerTutorialState: 0)
    {
        // Subscribed before any test body runs, so every scene load during a test passes through
        // buildGameScene, which ignores all scenes but GameScene.
        SceneManager.sceneLoaded += buildGameScene;
    }

    public override void Dispose()
    {
        SceneManager.sceneLoaded -= buildGameScene;
        // Reset here as well as in play, because a play whose RunUntil assertion fails never
        // reaches its own reset and leaves the 50× scale in place.
        Time.timeScale = 1;
        base.Dispose();
    }

    /// <summary>
    /// Returns milliseconds that advance with Time.time, so at a 50× time scale the logic's timers
    /// run 50 times faster than wall time. origin pins the start to wall-clock now: at Time.time
    /// 2.5, origin is now−2500 and the first getTime returns now.
    /// </summary>
    class EngineClock : Norvenex.GameLogic.TimeProvider
    {
        readonly long origin = DateTimeOffset.UtcNow.ToUnixTimeMilliseconds() - (long)(Time.time * 1000);
        public long getTime() => origin + (long)(Time.time * 1000);
        public long getOfsset() => 0;
    }

    /// <summary>
    /// Makes n separate T components under parent with one part call each; an n of 0 gives an empty
    /// array.
    /// </summary>
    static T[] parts<T>(GameObject parent, int n) where T : Component => Enumerable.Range(0, n).Select(_ => part<T>(parent)).ToArray();

    // What GameScene holds for these jobs: the controller, the board (dice and the snake and ladder prefabs) and the
    // scene manager with the tutorial object.
    void buildGameScene(Scene scene, LoadSceneMode mode)
    {
        // The scene name is the only gate, so a second GameScene load would build a second root
        // and replace controller.
        if (scene.name != "GameScene") return;
        var root = new GameObject("GameScene");
        // The root stays inactive while fields are wired, so its components' Awake and OnEnable do
        // not run with unassigned references. The SetActive(true) at the end activates them all at
        // once.
        root.SetActive(false);
        var board = part<BoardManager>(root);
        board.mapSkin = board.gameObject.AddComponent<SpriteRenderer>();
        // Both fields share one empty array, so there are no highlight or direction cells to show.
        board.highlightCells = board.directionCells = new HighlightCell[0];
        board.die = parts<PlayerDie>(root, 2);
        board.singleDie = parts<PlayerDie>(root, 1);
        foreach (var die in board.die.Concat(board.singleDie))
        {
            die.triggers = Enumerable.Range(0, 8).Select(i => "trigger" + i).ToArray();
            die.dieAnimator = die.gameObject.AddComponent<Animator>();
            die.diceModel = die.transform;
            die.meshFilter = die.gameObject.AddComponent<MeshFilter>();
            die.meshes = new Mesh[2];
            die.questionMarkObj = new GameObject("?");
        }
        board.startPos = part<Transform>(root);
        board.endPos = part<Transform>(root);
        // Puts endPos at (9,9,0) so that it is a distinct point from startPos.
        board.endPos.position = new Vector3(9, 9, 0);
        board.touchRollDice = new GameObject("touch");
        var prefabs = new GameObject("prefabs");
        // The holder of the ladder and snake templates stays inactive, so the templates' own
        // components never start.
        prefabs.SetActive(false);
        board.ladderPrefab = part<Teleporter>(prefabs);
        board.ladderPrefab.type = Teleporter.TeleportType.Ladder;
        board.ladderPrefab.ladderStep = parts<Step>(prefabs, 3);
        foreach (var step in board.ladderPrefab.ladderStep)
            step.spr = step.gameObject.AddComponent<SpriteRenderer>();
        var snake = part<Snake>(prefabs);
        snake.snakeMesh = snake.gameObject.AddComponent<MeshRenderer>();
        snake.headPos = part<Transform>(snake.gameObject);
        snake.tailPos = part<Transform>(snake.gameObject);
        snake.tailPos.position = Vector3.one;
        board.snakePrefab = part<Teleporter>(prefabs);
        // Both snake visuals refer to the same Snake, whose tail is placed at (1,1,1), apart from
        // its head.
        board.snakePrefab.snakeVisual = new[] { snake, snake };

        var tutorial = part<TutorialManager>(root);
        // The tutorial and its button start hidden; play presses IKonwBtn only while the button is
        // active.
        tutorial.gameObject.SetActive(false);
        tutorial.IKonwBtn = part<Button>(root);
        tutorial.IKonwBtn.gameObject.SetActive(false);
        tutorial.rollHint = tutorial.selectHint = tutorial.oppHint = new GameObject("hint");
        var sceneManager = part<GameSceneManager>(root);
        sceneManager.chatBtn = part<Button>(root);
        sceneManager.tutObject = tutorial.gameObject;
        controller = part<GameController>(root);
        controller.boardManager = board;
        controller.gameSceneManager = sceneManager;
        // Activating the root last runs every component's startup with all fields already
        // assigned.
        root.SetActive(true);
    }

    /// <summary>
    /// Runs the match until it ends, touching each die as PlayerDie.OnTouched does (OnDieSelect, then RollDie) and
    /// pressing the tutorial's button when it shows.
    /// </summary>
    GameLogic play()
    {
        // Waits, with a limit of 30, until the scene hook has run and the controller has created
        // its logic.
        Assert.True(EngineLoop.RunUntil(() => controller != null && controller.gameLogic != null, 30));
        var logic = controller.gameLogic;
        // Swapped in before the speed-up, so turn time from here on follows engine time rather
        // than wall time.
        logic.timeProvider = new EngineClock();
        ((GameViewHandlerMultipeler)logic.handler).Add(views);
        Time.timeScale = 50;
        Assert.True(EngineLoop.RunUntil(() =>
        {
            // Both dice are touched on every poll whatever the turn, so the player's die is rolled
            // as soon as a turn allows it.
            for (int i = 0; i < 2; i++)
            {
                controller.OnDieSelect(i);
                controller.RollDie();
            }
            // TutorialManager.Instance can be null, as in a match with no tutorial. The button is
            // pressed only while it is shown.
            var button = TutorialManager.Instance != null ? TutorialManager.Instance.IKonwBtn : null;
            if (button != null && button.gameObject.activeSelf)
                button.onClick.Invoke();
            return logic.state == GameLogic.State.EndGame;
        }, 120));
        // Reached only when the match ended within the limit; Dispose covers the failing path.
        Time.timeScale = 1;
        return logic;
    }

    [Fact]
    public void OfflineMatchAgainstTwoBotsPlaysToAWinner()
    {
        // The cached id and a stored profile with tutorialState 1 and 100 gems make this a
        // returning player whose gems exceed the offline entry of 50.
        DravoliaAuthentication.cachedUserId = "me";
        UserDataManager.addUser(new MyClientUserData { id = "me", gem = 100, tutorialState = 1 });
        CatalogManager.set(new Catalog { offlineEntry = 50 });
        var screen = new GameObject("OfflineScene");
        screen.SetActive(false);
        var selection = screen.AddComponent<SelectionManager>();
        // Three spots and three piece images, one per seat used in this match.
        selection.spots = parts<GrayoutEffect>(screen, 3);
        selection.pieces = parts<Image>(screen, 3);
        selection.buttonHighlights = Enumerable.Range(0, 10).Select(_ => new GameObject()).ToArray();
        selection.tipTxt = part<Text>(screen);
        selection.gemEntry = part<Text>(screen);
        selection.startButton = selection.backButton = part<Button>(screen);
        selection.grayoutEffectBtn = part<GrayoutEffect>(screen);
        screen.SetActive(true);
        // Seats 1 and 3 are given to bots. The asserts below expect three players, in roles 0 to
        // 2.
        selection.SetCPU(1);
        selection.SetCPU(3);
        selection.startOfflineGame();

        var logic = play();
        // The terminal in use must be the offline one.
        Assert.IsType<GameOflineTerminal>(AbstractGameTerminal.terminal);
        Assert.Equal(3, logic.players.Count(p => p != null));
        // Each of the three players still has GameLogic.maxWarnings left at the end.
        Assert.All(logic.players.Take(3), p => Assert.Equal(GameLogic.maxWarnings, p.remain_warnings));
        var end = Assert.Single(views.seen.OfType<GameLogic.EndGameData>());
        // The winner's first piece must stand on the cell with index 100.
        Assert.Equal(100, logic.players[end.winerRole].pieces[0].currentCell.index);
        // Roles map to user ids in order: role 0 is the local user, and roles 1 and 2 are
        // local_bot_0 and local_bot_2.
        Assert.Equal(new[] { "me", "local_bot_0", "local_bot_2" }[end.winerRole], end.winerUserId);
        // prizes holds four entries even though three players took part.
        Assert.Equal(4, end.prizes.Length);
    }

    [Fact]
    public void NewPlayerPlaysTheTutorialFirstThenStartsInTheMenu()
    {
        // Starts the app from initScene. With tutorial state 0, the match that play runs is the
        // tutorial.
        SceneManager.LoadScene("initScene");
        play();
        Assert.IsType<GameTutorialTerminal>(AbstractGameTerminal.terminal);
        var rolls = views.seen.OfType<GameLogic.DiceResult>().Select(r => r.die_numbers.ToArray());
        // The tutorial's dice are fixed, so the nine rolls seen must be exactly these pairs, in
        // this order.
        Assert.Equal(new[] { new[] { 2, 6 }, new[] { 4, 6 }, new[] { 5, 3 }, new[] { 1, 5 }, new[] { 4, 3 }, new[] { 2, 3 }, new[] { 3, 3 }, new[] { 4, 6 }, new[] { 5, 6 } }, rolls);
        Assert.Equal(0, Assert.Single(views.seen.OfType<GameLogic.EndGameData>()).winerRole);
        var me = server.game.GetPlayer(DravoliaAuthentication.cachedUserId);
        // Completion must reach both the client profile and the server's player record, with a
        // limit of 10.
        Assert.True(EngineLoop.RunUntil(() => UserDataManager.getMyUserData().tutorialState == 1 && me.profile.tutorialState == 1, 10));
        // Signing in again reloads the profile, so the gem total shows the starting 500 plus the
        // catalog's tutorialPrize.
        signIn();
        var prize = CatalogManager.GetCatalog().tutorialPrize;
        Assert.Equal(500 + prize, UserDataManager.getMyUserData().gem);

        // A second pass of the tutorial pays nothing.
        call<TutorialPassdMessageResult>(cb => RalbeZa.RalbeZa.Instance.setTutorialStep(cb));
        // me is the server-side record, so the unchanged total is checked at the source.
        Assert.Equal(500 + prize, me.profile.gem);
    }
}
