/*
 * Runs a match from the client side. GameTerminalFinal plays online: createMatch resets sync
 * state, creates a ServerTimeProvider, sends the first time sync request and loads GameScene.
 * create_logic then wires the controller and handlers into the game logic. update keeps resending
 * sync requests every 4000 ms until a reply is accepted, and pumps the network API each frame.
 * Player actions go to the server through MatchFindingApi, and fetch and passTurn share one
 * throttle timestamp. GameTerminalTest adds a bot driven by a time-ordered task queue.
 * GameTutorialTerminal runs an offline match with scripted dice, a tutorial handler and a TBot
 * opponent in role 1.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Firebase.Analytics;
using GameAnalyticsSDK;
using RALVORIA.Client;
using RALVORIA.PrivelixGameCenter;
using RALVORIAStandalone.Core.ClientMessage;
using Norvenex;
using Norvenex.Entity;
using static Norvenex.Entity.Catalog;
using Norvenex.GameLogic;
using Norvenex.GameMessage;
using Norvenex.MetaMessage;
using UnityEngine;
using UnityEngine.Analytics;
using UnityEngine.SceneManagement;
using Object = System.Object;
using GameLogic = Norvenex.GameLogic;

/// <summary>
/// Online terminal that also serves as the logic's fetcher, so the logic can call fetch and
/// passTurn.
/// </summary>
public class GameTerminalFinal : AbstractGameTerminal, GameLogic.GameFetcher
{
    public SearchMMManager searchMMManager;
    
    /// <summary>
    /// Becomes true only when a sync reply's round trip is under 4000 ms; until then passTurn does
    /// nothing and update keeps retrying.
    /// </summary>
    private bool timesynced = false;
    /// <summary>
    /// Unix milliseconds of the last sync request; update sends another once this is more than 4000
    /// ms old.
    /// </summary>
    private long lastTimeTry = 0;

    /// <summary>
    /// Shared by fetch (2000 ms window) and passTurn (15000 ms window), and each resets it. For
    /// example, after a fetch at 10000, a passTurn at 20000 returns because 10000 + 15000 &gt;
    /// 20000.
    /// </summary>
    private long last_fetch_and_pass_time = 0;

    /// <summary>
    /// Chat flags are set on the controller before base.create_logic builds the logic; the fetcher
    /// and handlers are attached afterwards.
    /// </summary>
    public override void create_logic()
    {
        controler.setTextChatAvailable(start_msg.match.chatAvailabe);
        controler.setReserveChatAvailable(start_msg.match.chatStickerAvailabe);
        base.create_logic();
        gameLogic.fetcher = this;
        // The provider is made by createMatch, so a time sync reply that came while the scene
        // loaded is kept.
        gameLogic.timeProvider = time_provider;
        GameLogic.GameViewHandlerMultipeler viewHandlerMultipeler = new GameLogic.GameViewHandlerMultipeler();
        viewHandlerMultipeler.Add(this.controler);
        // The controller is added to the multiplexer twice, both before and after it becomes the
        // handler; the multiplexer keeps a set, so it receives each event once.
        this.gameLogic.handler = viewHandlerMultipeler;
        viewHandlerMultipeler.Add(this.controler);
        viewHandlerMultipeler.Add(new FinalErenGemhandler()
        {
            core = this.gameLogic
        });
        // If several players match the cached user id, the last one wins; if none match, myPlayer
        // keeps whatever value it already had.
        foreach (GameLogic.GameLogic.Player player in this.gameLogic.players)
        {
            if (player != null && player.userId == DravoliaAuthentication.cachedUserId)
                this.gameLogic.myPlayer = player;
        }

        // StartGame is reported before the room lookup, so it is still sent if the lookup fails.
        // Any exception in these analytics calls is swallowed, so a failed lookup or report does
        // not stop the match from starting.
        try
        {
            AnalyticsHandler.StartGame("match:"+start_msg.matchId);
            RoomData roomData = CatalogManager.GetCatalog().rooms.Find(x => x.matchId == start_msg.matchId);
            AnalyticsHandler.SpentGems((int)roomData.match.enterFee, AnalyticsHandler.SpentGemsChannel.match);
            AnalyticsHandler.SetResource(GAResourceFlowType.Sink, (int)roomData.match.enterFee, "StartGame", "match:" + AbstractGameTerminal.terminal.matchId);
        }
        catch
        {
            
        }
       
       
    }

    /// <summary>
    /// Records the attempt time first so update can space retries. onAriveTimeSync treats the
    /// reply's client_time as this send time.
    /// </summary>
    private void tryTimeSync()
    {
        lastTimeTry = (long) (System.DateTime.UtcNow - new System.DateTime(1970, 1,1)).TotalMilliseconds;
        MatchFindingApi.Instance.sendTimeSyncRequest(roomId, (long) (System.DateTime.UtcNow - new System.DateTime(1970, 1,1)).TotalMilliseconds);
    }
    

    /// <summary>
    /// Returns at once if a room is already set, so a second result does nothing while a match is
    /// active.
    /// </summary>
    public override void createMatch(MatchResult jp)
    {
        Debug.Log("GameTerminal::createMatch ");
        if (roomId != null)
            return;
        // Reset before the done check, so a new match always needs a fresh accepted sync before
        // turns can be passed.
        timesynced = false;
        // An unfinished result only closes the waiting menu; no match is created.
        if (!jp.done)
        {
            MenuManager.Instance.PopMenu(MenuManager.Instance.MMWaiting);
            return;
        }
        // The PWF match id with the local user in the first seat is reported separately to analytics
        // as an admin friendly match.
        if (jp.matchId == Match.PWF && jp.users[0] == UserDataManager.getMyUserData().id)
        {
            AnalyticsHandler.StartAdminFriendlyMatch(jp.users.Count);
        }
        base.createMatch(jp);
        // The first sync request goes out before the scene loads, so a reply can arrive during
        // loading; it goes to this match's provider, which create_logic hands to the logic.
        time_provider = new ServerTimeProvider();
        tryTimeSync();
        SceneManager.LoadScene("GameScene");
    }

    /// <summary>
    /// Logic is built only when a start message is already present; otherwise nothing happens.
    /// </summary>
    public override void Init()
    {
        Debug.Log("GameTerminal::Init ");
        if (start_msg != null)
        {
            create_logic();
        }
    }

    /// <summary>
    /// Does nothing without a search manager; otherwise it adds every user in the response and
    /// takes the estimated end time.
    /// </summary>
    public override void updateState(MatchRequestResponse jp)
    {
        {
            if (searchMMManager != null)
                foreach (var matchRequestResponse_JoinData in jp.users)
                {
                    searchMMManager.AddParticipant(matchRequestResponse_JoinData);
                }

            if (searchMMManager != null)
                searchMMManager.endTime = jp.endStimate;
        }
    }

    /// <summary>
    /// Estimates the server clock offset from the midpoint of the round trip. Example: sent at
    /// t1=1000, reply at t2=1200, server_time=5000 gives tMid=1100 and a delay of 3900. The delay
    /// is always stored, but a round trip of 4000 ms or more leaves timesynced false, so update
    /// retries. The cast throws if time_provider is not a ServerTimeProvider.
    /// </summary>
    public override void onAriveTimeSync(TimeSyncResult inp)
    {
        var now = DateTime.UtcNow;
        var loc_now = (now - new System.DateTime(1970, 1,1));
        var t1 = inp.client_time;
        var t2 = (long)loc_now.TotalMilliseconds;
        var ts = inp.server_time;
        var tMid = (t1 + t2) / 2;
        var tdelay = ts - tMid;
        ((ServerTimeProvider) time_provider).client_delay_from_server = tdelay;
        Debug.Log("onAriveTimeSync :::::::::::::::::::::: " + tdelay);
        if(t2-t1 < 4000)
            timesynced = true;
    }

    /// <summary>
    /// No local roll; the request only carries the logic's current time.
    /// </summary>
    override public void RollTheDie()
    {
        var request = new GameDiceRequest()
        {
            time = gameLogic.GetTime()
        };
        MatchFindingApi.Instance.sendGameAction(roomId, request);
    }

    /// <summary>
    /// Sends the move, then applies two local moves for the player's role: with cellIndex 0 it
    /// applies 0 and then 1; with 1 it applies 1 and then 0.
    /// </summary>
    public override void MovePiece(int cellIndex)
    {
        var request = new GameMoveRequest();
        request.die_indx = cellIndex;
        request.role_id = gameLogic.currentRole;
        MatchFindingApi.Instance.sendGameAction(roomId, request);
        gameLogic.MovePiece(gameLogic.myPlayer.role, cellIndex);
        gameLogic.MovePiece(gameLogic.myPlayer.role, 1 - cellIndex);
    }

    public override void LeaveRoom()
    {
        MatchFindingApi.Instance.sendLeaveRequest(roomId);
    }

    /// <summary>
    /// A snapshot is loaded only when its section_id is greater than the logic's current one, so
    /// equal or older snapshots are ignored. Nothing happens before the logic exists.
    /// </summary>
    public override void onAriveGameConfig(GameConfigResult config)
    {
        if (gameLogic == null)
            return;

        if(config.data != null && gameLogic.section_id < config.data.section_id)
            gameLogic.loadFromState(config.data);
    }
    public override void sendReserveMsg(ReserveChatMsg.Type t, string codeOrText)
    {
        MatchFindingApi.Instance.sendGameAction(roomId,
            new ReserveChatMsg() {type = t, msgCodeOrText = codeOrText});
    }

    /// <summary>
    /// Throttled to one request per 2000 ms, counted from the last fetch or passed turn. On the
    /// first call the stored time is 0, so it goes through.
    /// </summary>
    public void fetch()
    {
        long time_now = Utils.ToTimeStampMilliseconds(System.DateTime.UtcNow);
        
        if(last_fetch_and_pass_time + 2000 > time_now)
            return;
        Debug.Log("fetch " + last_fetch_and_pass_time + " +15000 < " + time_now);
        last_fetch_and_pass_time = time_now;
       
        MatchFindingApi.Instance.sendGameAction(roomId,
            new GameConfigRequest());
    }


    /// <summary>
    /// Does nothing before time sync. After sync it always records the turn id in the logic, even
    /// when the 15000 ms throttle then blocks the request.
    /// </summary>
    public void passTurn(int turn_id)
    {
        if(!timesynced)
            return;
        
        gameLogic.passdTurn = turn_id;

        long time_now = Utils.ToTimeStampMilliseconds(System.DateTime.UtcNow);
        
        if(last_fetch_and_pass_time + 15000 > time_now)
            return;
        Debug.Log("passTurn");
        last_fetch_and_pass_time = time_now;
      
        MatchFindingApi.Instance.sendGameAction(roomId, new GamePassTurn()
        {
            turn_id = turn_id
        });
    }

   
    /// <summary>
    /// Acts only while no room is set, by sending a ready message. If the reply has no error and
    /// res is false, the waiting menu is closed. With a room set it does nothing.
    /// </summary>
    public override void reconnect()
    {
        if (roomId == null)
        {
            MatchFindingApi.Instance.sendImReady((er, msg) =>
            {
                if (er == null)
                {
                    if (!msg.res)
                    {
                        MenuManager.Instance.PopMenu(MenuManager.Instance.MMWaiting);
                    }
                }
            });
            return;
        }
    }

    /// <summary>
    /// Every room error type leads back to the menu.
    /// </summary>
    public override void roomError(Client.RoomErrorType error)
    {
        controler.goToMenu();
        Debug.Log("----------------------------------------------------error----------------------");           
    }

    /// <summary>
    /// Sync retries come before base.update and the network pump, so a due request is issued in the
    /// same frame.
    /// </summary>
    public override void update()
    {

        long time = (long) (System.DateTime.UtcNow - new System.DateTime(1970, 1,1)).TotalMilliseconds;
        if (!timesynced && lastTimeTry + 4000 < time)
        {
            tryTimeSync();
        }
        base.update();
        MatchFindingApi.Instance.update();
    }

   
}

/// <summary>
/// Online terminal that also plays the local user's seat with a bot, which runs its actions through
/// this class's task queue.
/// </summary>
public class GameTerminalTest : GameTerminalFinal, AbstractTaskScheduler
{
    /// <summary>
    /// First in, first out: only the head task is checked, so tasks run in the order they were
    /// scheduled, whatever their times.
    /// </summary>
    private Queue<AbstractTask> sortedTask = new Queue<AbstractTask>();

    public override void create_logic()
    {
        base.create_logic();
        // Relies on base.create_logic having installed a multiplexer; otherwise the cast gives
        // null.
        var multiHundler = (gameLogic.handler as GameLogic.GameViewHandlerMultipeler);
        foreach (GameLogic.GameLogic.Player player in this.gameLogic.players)
        {
            if (player != null && player.userId == DravoliaAuthentication.cachedUserId)
                this.gameLogic.myPlayer = player;
        }

        // No bot is attached unless the local user was found among the players.
        if (gameLogic.myPlayer != null)
        {
            var bot = new SimpleBot();
            var connector = new BotRemoteConnector();
            connector.terminal = this;
            connector.taskScheduler = this;
            connector.bot = bot;
            connector.gameLogic = gameLogic;
            bot.gameLogic = gameLogic;
            bot.inpuHandler = connector;
            bot.myRole = this.gameLogic.myPlayer.role;
            connector.myRole = this.gameLogic.myPlayer.role;
            multiHundler.Add(connector);
        }
    }

    void AbstractTaskScheduler.schedule(AbstractTask task)
    {
        sortedTask.Enqueue(task);
    }

    /// <summary>
    /// Runs at most one task per frame, and only once the task's room time is strictly earlier than
    /// the logic time. An exception from the task is swallowed.
    /// </summary>
    public void schauledUpdate()
    {
        if (sortedTask.Count < 1)
            return;

        AbstractTask task = sortedTask.Peek();
        if (task.onRoomTime < gameLogic.GetTime())
        {
            try
            {
                task.run();
            }
            catch
            {
                
            }
            // The task is removed even if it threw, so one failing task cannot block the queue.
            sortedTask.Dequeue();
        }
    }

    public override void update()
    {
        base.update();
        schauledUpdate();
    }
}

/// <summary>
/// Tutorial view handler: it reports analytics steps numbered from the logic's turn id and sets the
/// tutorial prize when the game ends.
/// </summary>
public class tutorialhandler : GameLogic.GameViewHandlerSimple
{
    public GameLogic.GameLogic core;

    public override void changeTurn(GameLogic.GameLogic.ChangeTurnEvent e)
    {
        AnalyticsHandler.TutorialStep(core.turn_id+5, "Playing TeamIndex " + e.currentRole  );
    }

    public override void onEndGame(GameLogic.GameLogic.EndGameData data)
    {
        TutorialManager.Instance.IKonwBtn.gameObject.SetActive(false);
        // Makes a four-slot prize array and fills only the winner's slot, so winerRole must be
        // from 0 to 3.
        data.prizes = new long[4];
        data.prizes[data.winerRole] = CatalogManager.GetCatalog().tutorialPrize;
        
        AnalyticsHandler.TutorialStep(core.turn_id+6, "End Game");
        FirebaseAnalytics.LogEvent(FirebaseAnalytics.EventTutorialComplete);
    }
}

/// <summary>
/// Wall-clock time in Unix milliseconds; both offset getters return the same public field.
/// </summary>
public class TutorialTimeProvider : GameLogic.TimeProvider
{
    public long offset;
    
    public long getTime()
    {
        return Utils.ToTimeStampMilliseconds(System.DateTime.UtcNow);
    }

    public long getOffset()
    {
        return offset;
    }

    public long getOfsset()
    {
        return offset;
    }
}

/// <summary>
/// Dice source for the tutorial: it hands out queued values first and falls back to random values
/// once the queue is empty.
/// </summary>
internal class TRandomProvider : GameLogic.RandomProvider
{
    private System.Random random = new System.Random();

    /// <summary>
    /// Queued pairs feed getTwoDie and queued single values feed getOneDie. addNextRandom fills
    /// both queues, while setNextRandom replaces only the pairs and leaves the singles untouched.
    /// </summary>
    private List<int[]> nextPairs = new List<int[]>();
    private List<int> singleValues = new List<int>();

    public void setNextRandom(int[] t)
    {
        nextPairs.Clear();
        nextPairs.Add(t);
    }

    public void addNextRandom(int[] t)
    {
        nextPairs.Add(t);
        foreach (var i in t)
        {
            singleValues.Add(i);
        }
    }

    /// <summary>
    /// Queued pairs come out in insertion order and the stored array itself is returned.
    /// Random.Next(1, 7) gives a value from 1 to 6.
    /// </summary>
    public int[] getTwoDie()
    {
        if (nextPairs.Count < 1)
        {
            return new int[]
            {
                random.Next(1, 7),
                random.Next(1, 7),
            };
        }

        var t = nextPairs[0];
        nextPairs.RemoveAt(0);
        return t;
    }


    /// <summary>
    /// Takes queued values one at a time, so each queued pair also gives two single-die results.
    /// </summary>
    public int[] getOneDie()
    {
        if (singleValues.Count < 1)
            return new[] {random.Next(1, 7),};
        
        var t = new [] {singleValues[0],};
        singleValues.RemoveAt(0);
        return t;
    }

    public int[] getRandomRange()
    {
        return new int[] {1, 2, 3, 4, 5, 6};
    }
}

/// <summary>
/// Tutorial opponent: on its own turns after the first turn it rolls and then moves die 0 after
/// random delays.
/// </summary>
public class TBot : GameLogic.BotInterface
{
    public MonoBehaviour tims;

    public override void changeTurn(GameLogic.GameLogic.ChangeTurnEvent e)
    {
        // The opponent introduction is triggered on every turn change until selectOnce becomes
        // true.
        if (!TutorialManager.Instance.selectOnce)
        {
            TutorialManager.Instance.OppIntroduce();
        }
        if (gameLogic.currentRole == myRole && gameLogic.turn_id > 1)
        {
            var rnd = new System.Random();
            // The roll comes 500–2999 ms after the turn change, and the move 2000–2999 ms after
            // the roll. For example, a rollTime of 1000 gives a moveTime from 3000 to 3999, so
            // delays of 1.0 s and 3.0–4.0 s.
            var rollTime = rnd.Next(500, 3000);
            var moveTime = rollTime + rnd.Next(2000, 3000);
            TutorialManager.Instance.StartCoroutine(Utils.DoDelayed(rollTime*0.001f, (() =>
            {
                inpuHandler.role();
            })));
            TutorialManager.Instance.StartCoroutine(Utils.DoDelayed(moveTime*0.001f, (() =>
            {
                inpuHandler.move(0);
            })));
        }
    }

    /// <summary>
    /// Coroutine that rolls and then moves die 0 after 1.2 s, without the turn checks that
    /// changeTurn makes.
    /// </summary>
    public IEnumerator botFirstAction()
    {
        inpuHandler.role();
        yield return new WaitForSeconds(1.2f);
        inpuHandler.move(0);
    }
}

public class GameTutorialTerminal : AbstractGameTerminal
{
    public TBot  tbot;
    private bool isGameEnded = false;

    /// <summary>
    /// Ignores the incoming result and builds a local match before loading the scene.
    /// </summary>
    public override void createMatch(MatchResult jp)
    {
        Debug.Log("GameTerminal::createMatch ");
        createOfline();
        SceneManager.LoadScene("GameScene");
    }

    /// <summary>
    /// Checked every frame, so EndTutorial runs on each frame while the state is EndGame.
    /// </summary>
    public override void update()
    {
        base.update();
        if (gameLogic.state == GameLogic.GameLogic.State.EndGame)
        {
            EndTutorial();
        }
    }

    /// <summary>
    /// tutorialState is set on each call, but the server step is sent once because of isGameEnded.
    /// </summary>
    void EndTutorial()
    {
        UserDataManager.getMyUserData().tutorialState = 1;
        if (!isGameEnded)
        {
            RalbeZa.RalbeZa.Instance.setTutorialStep((RPCError er, TutorialPassdMessageResult ou) => { });
            isGameEnded = true;
        }

    }
    
    /// <summary>
    /// Empty on purpose, since StartTutorial builds the logic instead.
    /// </summary>
    public override void Init()
    {
        
    }
    
    public void StartTutorial()
    {
        base.create_logic();
        // The same local clock provider goes to both the terminal and the logic.
        gameLogic.timeProvider = time_provider = new UnityTimeProvider();

        // Nine pairs are queued and used in order for two-dice rolls; any rolls after them are
        // random.
        TRandomProvider rnd = new TRandomProvider();
        rnd.addNextRandom(new int[] {2, 6});
        rnd.addNextRandom(new int[] {4, 6});
        rnd.addNextRandom(new int[] {5, 3});
        rnd.addNextRandom(new int[] {1, 5});
        rnd.addNextRandom(new int[] {4, 3});
        rnd.addNextRandom(new int[] {2, 3});
        rnd.addNextRandom(new int[] {3, 3});
        rnd.addNextRandom(new int[] {4, 6});
        rnd.addNextRandom(new int[] {5, 6});
        gameLogic.randomProvider = rnd;
        this.gameLogic.isMaster = true;
        this.gameLogic.is_terminal = true;
        var multiHundler = new GameLogic.GameViewHandlerMultipeler();
        multiHundler.Add(this.controler);
        this.gameLogic.handler = multiHundler;
        var tutorialHandler = new tutorialhandler();
        tutorialHandler.core = gameLogic;
        multiHundler.Add(tutorialHandler);


        {
            // The bot takes role 1, the seat createOfline gives to the local opponent id.
            TBot bot = new TBot();
            {
                GameLogic.BotConnector connector = new GameLogic.BotConnector();
                connector.bot = bot;
                connector.gameLogic = gameLogic;
                bot.gameLogic = gameLogic;
                bot.inpuHandler = connector;
                bot.myRole = 1;
                connector.myRole = 1;
                multiHundler.Add(connector);
                this.tbot = bot;

            }
        }
    }

    /// <summary>
    /// Rolls locally with the logic's time. A null result means no roll took place, and then
    /// nothing is reported. The first roll schedules the select-die hint after 0.6 s.
    /// </summary>
    public override void RollTheDie()
    {
        Debug.Log("RollTheDie");
        var result = gameLogic.RollTheDie(gameLogic.GetTime());
        if (result == null)
        {
            return;
        }
        if (!TutorialManager.Instance.rolledOnce)
        {
            TutorialManager.Instance.StartCoroutine(Utils.DoDelayed(.6f, (() =>
            {
                TutorialManager.Instance.WToSelectDie();
            })));
        }
        onAriveDiceResult(result);
    }

    /// <summary>
    /// Builds a move result and feeds it straight into the arrival path, as if the server had sent
    /// it.
    /// </summary>
    public override void MovePiece(int cellIndex)
    {
        var request = new GameMoveResult();
        request.die_indx = cellIndex;
        onAriveGameAction(request);
    }

    /// <summary>
    /// Leaving is handled as a local kick of the player's own role.
    /// </summary>
    public override void LeaveRoom()
    {
        var request = new GameKickResult();
        request.role_id = gameLogic.myPlayer.role;
        onAriveKickAction(request);
    }

    /// <summary>
    /// Two seats: role 0 is the signed-in user and role 1 the local opponent named "Opponent". The
    /// 1000000 turn limits make turn time run out far later than the tutorial lasts, and role 0
    /// rolls first.
    /// </summary>
    void createOfline()
    {
        var ids = new Dictionary<int, string>();
        ids[0] = DravoliaAuthentication.cachedUserId;
        ids[1] = "local_id_1";

        UserDataManager.getUserData("local_id_1").displayName = "Opponent";
        {
            var matchResult = new  MatchResult()
            {
                matchId = Match.TOTURIAL,
                roomId = "0",
                start_time = Utils.ToTimeStampMilliseconds(MainApi.CurrentUtc),
                users = ids,
                match = new Match()
                {
                    mapId =  -2
                },
                maxTurnTime = 1000000,
                game_state = new GameLogic.GameLogic.RoomSectionState()
                {
                    turnTime = new GameLogic.GameLogic.TurnTimeData()
                    {
                        now = 0,
                        start = 0,
                        end = 1000000,
                        picesAnimationTime = 1000000,
                    },
                    current_role = 0,
                    next_role = 1,
                    state = GameLogic.GameLogic.State.WToRoll,
                    current_state = new GameLogic.GameLogic.RoomSectionState.CheckPointState()
                    {
                        players = new List<GameLogic.GameLogic.Player.State>()
                        {
                            new GameLogic.GameLogic.Player.State() {id = 0, role = 0, cell_idx = 0,},
                            new GameLogic.GameLogic.Player.State() {id = 1, role = 1, cell_idx = 0,},
                        },
                        
                        dice = new List<GameLogic.GameLogic.RoomSectionState.Die>()
                        {
                            new GameLogic.GameLogic.RoomSectionState.Die()
                            {
                                value = 2,
                                state = GameLogic.GameLogic.Dice.State.WToRoll
                            }
                            , new GameLogic.GameLogic.RoomSectionState.Die()
                            {
                                value = 1,
                                state = GameLogic.GameLogic.Dice.State.WToRoll
                            }
                        }
                    }

                },


                
            };
            this.start_msg = matchResult;
        }
    }
    
    /// <summary>
    /// Declared virtual, not override. It logs the error banner and adds each user to boardManager.
    /// </summary>
    public virtual void updateState(MatchRequestResponse jp)
    {
        Debug.Log("----------------------------------------------------error----------------------");           
        foreach (var matchRequestResponse_JoinData in jp.users)
        {
            boardManager.AddParticipant(matchRequestResponse_JoinData);
        }
    }
}
