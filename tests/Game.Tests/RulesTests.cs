/*
 * Drives GameLogic as the master through a scripted clock and scripted dice, and checks what its
 * rules produce: moves along a board of jump items, captures, timeouts and kicks, token pickup, a
 * bot's task surviving a dump and restore, and IndexerMap ordering. Every game is built by
 * master(), which seats the roles and sets the first turn. turn() then queues the rolls, plays die
 * 0 and die 1, and moves the clock so that update() leaves the animation wait. Views records the
 * events, game endings and kicks that the assertions read.
 */
using System.Collections.Generic;
using System.Linq;
using GameData;
using Norvenex.Entity;
using Norvenex.GameLogic;
using Xunit;

/// <summary>GameLogic's rules as the master plays them: the terminals' roll, then both dice in the order picked.</summary>
public class RulesTests
{
    /// <summary>
    /// The logic sees only the time a test writes into now, and the offset is always 0.
    /// </summary>
    class Clock : TimeProvider
    {
        public long now;
        public long getTime() => now;
        public long getOfsset() => 0;
    }

    class ScriptedDice : RandomProvider
    {
        /// <summary>
        /// Values are used in order: two for each two-die roll and one for each one-die roll. An
        /// empty queue makes Dequeue throw, so every roll needs its values queued first.
        /// </summary>
        public Queue<int> next = new Queue<int>();
        public int[] getTwoDie() => new[] { next.Dequeue(), next.Dequeue() };
        public int[] getOneDie() => new[] { next.Dequeue() };
        public int[] getRandomRange() => new[] { 1, 2, 3, 4, 5, 6 };
    }

    /// <summary>Keeps the bots' tasks and gives the bot of a role back, as a room does.</summary>
    class Room : AbstractTaskScheduler, LogicProvider
    {
        public GameLogic logic;
        public Dictionary<int, BotInterface> bots = new Dictionary<int, BotInterface>();
        public List<AbstractTask> tasks = new List<AbstractTask>();
        public void schedule(AbstractTask task) => tasks.Add(task);
        public GameLogic getLogic() => logic;
        public BotInterface getBot(int roleId) => bots[roleId];
    }

    /// <summary>
    /// The clock, the dice and the recording view are shared by each game a test builds, so queued
    /// values and seen events carry over between calls within one test.
    /// </summary>
    readonly Clock clock = new Clock();
    readonly ScriptedDice dice = new ScriptedDice();
    readonly Views views = new Views();

    GameLogic master(int[] teams, params MapItem[] items)
    {
        var g = new GameLogic(new BoardMap { items = items.ToList() }, 15000, 2) { isMaster = true, handler = views, timeProvider = clock, randomProvider = dice };
        for (int role = 0; role < teams.Length; role++)
            g.addPlayerToRole(role, teams[role]);
        g.SetFirstTurn();
        return g;
    }

    /// <summary>One turn: roll, play the dice (first, then the other), let the animation window pass.</summary>
    void turn(GameLogic g, params int[] values)
    {
        foreach (var v in values) dice.next.Enqueue(v);
        g.useRoleOfTheDie(g.RollTheDie(g.GetTime()));
        g.MovePiece(g.currentRole, 0);
        g.MovePiece(g.currentRole, 1);
        // The clock is set, not advanced, to one tick past the piece animation time, so update()
        // sees the window over and passes the turn.
        clock.now = g.turnTime.picesAnimationTime + 1;
        g.update();
    }

    /// <summary>
    /// Only the first piece of a role is tracked.
    /// </summary>
    static int cell(GameLogic g, int role) => g.players[role].pieces[0].currentCell.index;

    [Fact]
    public void DiceMoveThePieceByTheBoard()
    {
        // Two items of type 0 lead from 3 to 20 and from 4 to 97, and one item of type 1 leads
        // from 30 down to 9.
        var g = master(new[] { -1, -1 }, new MapItem { itemType = 0, start = 3, end = 20 }, new MapItem { itemType = 0, start = 4, end = 97 }, new MapItem { itemType = 1, start = 30, end = 9 });

        // Rolls of 1 and 2 leave role 0 on 20, the end of the item that starts at 3.
        turn(g, 1, 2);
        Assert.Equal(20, cell(g, 0));

        turn(g, 1, 2);
        // Role 1 lands on the same cell, and role 0's piece is sent back to a base cell.
        Assert.Equal(20, cell(g, 1));
        Assert.True(g.players[0].pieces[0].currentCell.baseCell);

        // Role 0 rolls 1 and 3 from base and ends on 97 through the item at 4. Role 1 rolls 6 and
        // 4 from 20, reaches 30 and is carried down to 9.
        turn(g, 1, 3);
        turn(g, 6, 4);
        Assert.Equal(97, cell(g, 0));
        Assert.Equal(9, cell(g, 1));

        // From 97 neither 4 nor 6 can be played, so both dice must be UnPlayable, and the logic
        // waits only for the animation before giving the turn to role 1.
        dice.next.Enqueue(4);
        dice.next.Enqueue(6);
        g.useRoleOfTheDie(g.RollTheDie(g.GetTime()));
        Assert.All(g.dices, d => Assert.Equal(GameLogic.Dice.State.UnPlayable, d.state));
        Assert.Equal(GameLogic.State.WToAnimation, g.state);
        clock.now = g.turnTime.picesAnimationTime + 1;
        g.update();
        Assert.Equal(1, g.currentRole);

        turn(g, 1, 1);
        // Rolls of 1 and 2 take role 0 from 97 to the end, and exactly one EndGameData names role
        // 0 as the winner.
        turn(g, 1, 2);
        Assert.Equal(GameLogic.State.EndGame, g.state);
        var end = Assert.Single(views.seen.OfType<GameLogic.EndGameData>());
        Assert.Equal(0, end.winerRole);
        Assert.Equal(new[] { 0 }, end.winnerRols);
    }

    [Fact]
    public void ThreeTimeoutsKickAndTheLastTeamWinsOnce()
    {
        var g = master(new[] { 0, 1 });
        // Each step moves the clock on by 16000, so turns lapse with no roll, and the loop stops
        // at the end of the game or after 20 steps. Role 0 times out first in every round, so it
        // runs out of warnings and is kicked while role 1 still has one left.
        for (int i = 0; i < 20 && g.state != GameLogic.State.EndGame; i++)
        {
            clock.now += 16000;
            g.update();
        }
        Assert.False(g.players[0].is_alive);
        Assert.Equal(0, g.players[0].remain_warnings);
        Assert.Equal(1, g.players[1].remain_warnings);
        var end = Assert.Single(views.seen.OfType<GameLogic.EndGameData>());
        Assert.Equal(1, end.winerRole);
    }

    [Fact]
    public void AKickedPlayerIsNotAmongItsTeamsWinners()
    {
        // Roles 0 and 2 form team 0, and roles 1 and 3 form team 1. Once role 2 and all of team 1
        // are kicked, the game ends once, and only role 0 is among the winners, not role 2.
        var g = master(new[] { 0, 1, 0, 1 });
        g.kickPlayer(2);
        g.kickPlayer(1);
        g.kickPlayer(3);
        var end = Assert.Single(views.seen.OfType<GameLogic.EndGameData>());
        Assert.Equal(new[] { 0 }, end.winnerRols);
    }

    [Fact]
    public void SingleDieTurnCollectsEveryTokenOnItsCellAndTellsTheNextPlayer()
    {
        var g = master(new[] { -1, -1 });
        // With every player on one die, turn(g, 5) moves role 0 onto cell 5, where both tokens
        // were placed, and each token gives one Collect event.
        g.setAllPlayerDieNumbers(1);
        g.addToken(g.generateToken(5));
        g.addToken(g.generateToken(5));
        // Clearing the list keeps the setup's events out of the assertions.
        views.seen.Clear();

        turn(g, 5);
        Assert.Equal(5, cell(g, 0));
        Assert.Equal(2, g.players[0].tokens);
        Assert.Equal(2, views.seen.OfType<Norvenex.GameLogic.TokenItem.Event>().Count(e => e.type == Norvenex.GameLogic.TokenItem.Event.Type.Collect));
        // Only events after the turn change count here: role 1 must be told that it rolls one die.
        var afterTurn = views.seen.SkipWhile(e => !(e is GameLogic.ChangeTurnEvent)).ToList();
        Assert.Contains(afterTurn.OfType<GameLogic.ChangeDiceEvent>(), e => e.playerIndex == 1 && e.numberOfdie == 1);
    }

    [Fact]
    public void ABotsTaskDumpsAsItsOwnClassAndRestoresToItsBot()
    {
        var g = master(new[] { -1, -1 });
        // The room queues the bot's tasks and hands out the logic and role 1's bot, which is how a
        // restored task finds them.
        var room = new Room { logic = g };
        var bot = new SimpleBot { gameLogic = g, myRole = 1 };
        var connector = new BotConnector { bot = bot, gameLogic = g, myRole = 1, taskScheduler = room };
        bot.inpuHandler = connector;
        room.bots[1] = bot;
        // Both the recording view and the connector hear the logic, so the connector learns when
        // role 1's turn comes.
        var handlers = new GameViewHandlerMultipeler();
        handlers.Add(views);
        handlers.Add(connector);
        g.handler = handlers;
        turn(g, 1, 2);

        // After role 0's turn, the first scheduled task is the bot's roll.
        AbstractTask roll = room.tasks[0];
        var data = roll.onDump();
        Assert.Equal(typeof(SimpleBot.RoleTask).FullName, data["className"]);
        // The room goes into the dump data before restoring, because the restored task is built
        // with null and takes what it needs from this data.
        data["room"] = room;
        AbstractTask restored = new SimpleBot.RoleTask(null);
        restored.onRestor(data);
        dice.next.Enqueue(3);
        dice.next.Enqueue(4);
        // Running the restored task rolls 3 and 4 for role 1, which leaves the logic waiting for a
        // move.
        restored.run();
        Assert.Equal(GameLogic.State.WToMove, g.state);
    }

    [Fact]
    public void IndexerMapKeepsOneEntryPerPlayerInScoreOrder()
    {
        var ranks = new BaseDataStructure.IndexerMap<string, int>();
        // Adding an existing key replaces its entry, so that key moves from 10 to 40. After one
        // key is removed, the values come out in ascending sort key, 30 then 40.
        ranks.addOrUpdate("sara", 30);
        ranks.addOrUpdate("ali", 10);
        ranks.addOrUpdate("reza", 30);
        ranks.addOrUpdate("ali", 40);
        ranks.remove("reza");
        Assert.Equal(new[] { "sara", "ali" }, ranks.Select(e => e.value));
        Assert.True(ranks.TryGet("ali", out var ali) && ali.sortKey == 40);
        Assert.False(ranks.TryGet("reza", out _));
    }
}

/// <summary>A view that keeps what the logic tells it.</summary>
public class Views : IGameViewHandler
{
    /// <summary>
    /// Each callback that carries data appends it here in call order, and the other callbacks
    /// record nothing.
    /// </summary>
    public List<object> seen = new List<object>();
    public void startGame(Match strtMsg) { }
    public void changeTurn(GameLogic.ChangeTurnEvent e) => seen.Add(e);
    public void startRole() { }
    public void animateDiceToValue(int teamIndex, GameLogic.DiceResult res) => seen.Add(res);
    public void animateMoves(int teamIndex, int dieIndex, List<GameLogic.Event> keyTargetCells = null) { }
    public void changeWarnning(int role) { }
    public void onKickPlayer(GameLogic.Player role) => seen.Add(role);
    public void onEndGame(GameLogic.EndGameData data) => seen.Add(data);
    public void addSingleAnimation(GameLogic.Event mevent) => seen.Add(mevent);
    public void addDebugTrigger(string text) { }
}
