/*
 * Connects a board-game match either to a game simulated entirely on the device or to one driven
 * by the match server. AbstractGameTerminal holds the shared state: board manager, controller,
 * game logic, room and match ids, start message and time provider. Its create_logic builds a
 * GameLogic from the stored start message, seats the players and loads the initial state.
 * GameOflineTerminal runs that logic as master, feeds its own rolls and moves back through the
 * shared arrival handlers, and runs bot tasks from a queue polled in update. GameTerminal sends
 * requests to the server, offsets its clock with a time sync and applies the results; on both
 * paths createMatch stores the start message that create_logic reads.
 */
using RALVORIA.PrivelixGameCenter;
using Norvenex.Entity;
using Norvenex.GameLogic;
using Norvenex.GameMessage;
using Norvenex.MetaMessage;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using UnityEngine;
using UnityEngine.SceneManagement;
/// <summary>
/// End-of-game hook for offline play: hides the tutorial button when there is one, then rewrites
/// the prizes and winner id from the stored start message.
/// </summary>
public class offlinelhandler : GameViewHandlerSimple
{
  /// <summary>
  /// Must be set before onEndGame runs; createOfline copies the terminal's start message into it.
  /// </summary>
  public MatchResult start_msg;
  public override void onEndGame(GameLogic.EndGameData data)
  {
    // An exception from the tutorial lookup is swallowed, so a missing tutorial does not stop the
    // end-game handling below.
    try
    {
      TutorialManager.Instance.IKonwBtn.gameObject.SetActive(false);
    }
    catch (System.Exception)
    {

    }
    // A fresh four-slot array replaces any prizes, so every seat, the winner included, ends with
    // zero; winerRole must be in 0–3.
    data.prizes = new long[4];
    data.prizes[data.winerRole] = 0;
    // users is keyed by role, so the winning role maps straight to its user id; that role must be
    // present in the dictionary.
    data.winerUserId = start_msg.users[data.winerRole];
  }
}
/// <summary>
/// Offline terminal; it implements AbstractTaskScheduler so bot connectors can queue delayed tasks
/// on it.
/// </summary>
public class GameOflineTerminal : AbstractGameTerminal, AbstractTaskScheduler
{

  public override void createMatch(MatchResult jp)
  {
    UnityEngine.Debug.Log("GameTerminal::createMatch ");
    // A non-null roomId means a match was already stored, so repeat calls are ignored;
    // base.createMatch sets roomId only for a finished (done) match.
    if (roomId != null)
    {
      return;
    }
    base.createMatch(jp);
    SceneManager.LoadScene("GameScene");
  }
  /// <summary>
  /// FIFO of bot tasks; schauledUpdate only checks the head, so a task queued behind one with a
  /// later time waits for it.
  /// </summary>
  private Queue<AbstractTask> sortedTask = new Queue<AbstractTask>();
  private System.Random random = new System.Random();
  public override void Init()
  {
    UnityEngine.Debug.Log("ofline GameTerminal::Init ");
    // createOfline reads start_msg.users, so a start message must already be stored, through
    // createMatch or createStub.
    createOfline();
  }

  public override void RollTheDie()
  {
    UnityEngine.Debug.Log("ofline RollTheDie");
    // The roll is made locally at the logic's current time; a null result is dropped without any
    // callback.
    GameLogic.DiceResult result = gameLogic.RollTheDie(gameLogic.GetTime());
    if (result == null) return;
    onAriveDiceResult(result);

  }

  public override void MovePiece(int cellIndex)
  {
    // Only the die index is set, so role_id keeps its default and, with no state snapshots,
    // onAriveGameAction just moves pieces in the logic.
    var r = new GameMoveResult();
    r.die_indx = cellIndex;
    onAriveGameAction(r);
  }

  public override void LeaveRoom()
  {
    // Leaving offline kicks the local player's role through the same handler a server kick would
    // use.
    var r = new GameKickResult();
    r.role_id = gameLogic.myPlayer.role;
    onAriveKickAction(r);
  }
  /// <summary>
  /// Builds a two-player offline start message only when none exists: role 0 is the cached
  /// signed-in user, role 1 a fixed local id.
  /// </summary>
  private void createStub()
  {
    Dictionary<int, string> users = new Dictionary<int, string>();
    users[0] = DravoliaAuthentication.cachedUserId;
    users[1] = "local_id_1";
    if (start_msg == null)
    {
      // Map 2, single-die mode, both players on cell 97 waiting to roll, a 15 000 ms turn; the six
      // -1 entries meet create_logic's count of at least six, so a range provider is installed.
      start_msg = new MatchResult()
      {
        matchId = Match.OFLINE,
        roomId = "0",
        start_time = Utils.ToTimeStampMilliseconds(MainApi.CurrentUtc),
        users = users,
        match = new Match()
        {
          mapId = 2,
          gameMode = Match.GameMode.SingleDie,
          dieRandomRange = new MyList<int>()
          {
            -1,-1,-1,-1,-1,-1
          }

        },
        game_state = new GameLogic.RoomSectionState()
        {
          turnTime = new GameLogic.TurnTimeData()
          {
            now = 0,
            start = 0,
            end = 15 * 1000,
            picesAnimationTime=15*1000
          },
          current_role = 0,
          next_role = 1,
          state = GameLogic.State.WToRoll,
          current_state = new GameLogic.RoomSectionState.CheckPointState()
          {
            players = new List<GameLogic.Player.State>()
            {
              new GameLogic.Player.State ()
              {
                id = 0,
                cell_idx = 97
              },
              new GameLogic.Player.State ()
              {
                id = 1,
                cell_idx = 97
              }
            },
            dice = new List<GameLogic.RoomSectionState.Die>()
            {
              new GameLogic.RoomSectionState.Die()
              {
                value = 1,
                state =  GameLogic.Dice.State.WToRoll
              },
              new GameLogic.RoomSectionState.Die()
              {
                value = 6,
                state =  GameLogic.Dice.State.WToRoll
              }
            }
          }
        }
      };
    }
  }
  /// <summary>
  /// シングルゲームのロジックの作成
  /// </summary>
  private void createOfline()
  {
    // The base builds the logic with isMaster false and the controller as sole handler; the lines
    // below override those for local play.
    base.create_logic();
    gameLogic.timeProvider = this.time_provider = new UnityTimeProvider();
    // As master, the local logic decides outcomes itself instead of waiting for server results.
    gameLogic.isMaster = true;
    gameLogic.is_terminal = true;
    // The multiplexer lets the end-game handler, the controller and every bot connector receive
    // logic events; the end handler is added first.
    GameViewHandlerMultipeler handlers = new GameViewHandlerMultipeler();
    var endHandler = new offlinelhandler();
    handlers.Add(endHandler);
    endHandler.start_msg = start_msg;
    handlers.Add(controler);
    gameLogic.handler = handlers;
    foreach (var item in start_msg.users)
    {
      // Role 0 is the local human; every other seat in the start message gets a bot.
      if (item.Key == 0)
        continue;
      var bot = new SimpleBot();
      var connector = new BotConnector();
      // Bot actions are queued on this terminal and run from schauledUpdate during update.
      connector.taskScheduler = this;
      connector.bot = bot;
      connector.gameLogic = gameLogic;
      bot.gameLogic = gameLogic;
      bot.inpuHandler = connector;
      bot.myRole = item.Key;
      connector.myRole = item.Key;
      handlers.Add(connector);
    }
  }

  public virtual void updateState(MatchRequestResponse jp)
  {
    UnityEngine.Debug.Log("----------------------------------------------------error----------------------");
    // Adds each joined user to the board.
    foreach (var item in jp.users)
    {
      boardManager.AddParticipant(item);
    }
  }




  public override void sendReserveMsg(ReserveChatMsg.Type t, string codeOrText)
  {
    // The local player's chat is echoed straight back as a received message, with role fixed at 1
    // and a fixed user id.
    var m = new ReserveChatMsg()
    {
      type = t,
      msgCodeOrText = codeOrText,
      role = 1,
      userId = "llll"
    };
    getReserveMsg(m);
  }

  /// <summary>
  /// Explicit interface implementation, callable only through an AbstractTaskScheduler reference.
  /// </summary>
  void AbstractTaskScheduler.schedule(AbstractTask task)
  {
    sortedTask.Enqueue(task);
  }

  /// <summary>
  /// Runs at most one task per update, and only when the head's onRoomTime is strictly earlier than
  /// logic time: a task at 5000 waits at time 5000 and runs at 5001.
  /// </summary>
  public void schauledUpdate()
  {
    if (sortedTask.Count < 1)
      return;
    var task = sortedTask.Peek();
    if (task.onRoomTime < gameLogic.GetTime())
    {
      // A throwing task is swallowed and still dequeued, so it cannot block the tasks behind it.
      try
      {
        task.run();
      }
      catch
      {
      }
      sortedTask.Dequeue();
    }
  }
  public override void update()
  {
    // Logic advances first, then any due bot task runs.
    base.update();
    schauledUpdate();
  }
}

/// <summary>
/// Clock used online: local UTC Unix milliseconds plus the offset measured by the time sync.
/// </summary>
public class ServerTimeProvider : TimeProvider
{
  /// <summary>
  /// Set by GameTerminal.onAriveTimeSync; zero until the first sync reply.
  /// </summary>
  public long client_delay_from_server;
  public long getTime()
  {
    // With local time 1 000 000 ms and an offset of 250, getTime returns 1 000 250.
    return (long)(System.DateTime.UtcNow - new System.DateTime(1970, 1, 1)).TotalMilliseconds + client_delay_from_server;
  }

  public long getOfsset()
  {
    return client_delay_from_server;
  }
}
/// <summary>
/// Online terminal; as GameFetcher it lets the logic ask for fresh state (fetch) and end turns
/// (passTurn).
/// </summary>
public class GameTerminal : AbstractGameTerminal, GameFetcher
{

  public override void create_logic()
  {
    // After the base builds the logic, this hooks in the fetcher, the server-offset clock and a
    // handler multiplexer.
    base.create_logic();
    gameLogic.fetcher = this;
    gameLogic.timeProvider = this.time_provider;
    GameViewHandlerMultipeler handlers = new GameViewHandlerMultipeler();
    handlers.Add(controler);
    gameLogic.handler = handlers;
    handlers.Add(controler);
    // myPlayer is chosen by matching each seat's userId to the cached signed-in user; empty seats
    // are skipped.
    foreach (var item in gameLogic.players)
    {
      if (item == null)
      {
        continue;
      }

      if (item.userId == RALVORIA.PrivelixGameCenter.DravoliaAuthentication.cachedUserId)
      {
        gameLogic.myPlayer = item;
      }

    }
  }

  public override void createMatch(MatchResult jp)
  {
    UnityEngine.Debug.Log("GameTerminal::createMatch ");
    // The current client time is sent with the request and comes back in
    // TimeSyncResult.client_time for the offset estimate. Its reply may come before create_logic,
    // so the provider it updates is made first.
    this.time_provider = new ServerTimeProvider();
    MatchFindingApi.Instance.sendTimeSyncRequest(jp.roomId, (long)(System.DateTime.UtcNow - new System.DateTime(1970, 1, 1)).TotalMilliseconds);
    base.createMatch(jp);
    // create_logic needs boardManager for the skin and participants; without one, logic is built
    // later from Init.
    if (boardManager != null)
    {
      create_logic();
    }
  }


  public override void Init()
  {
    UnityEngine.Debug.Log("GameTerminal::Init ");
    // Builds logic only if createMatch already stored a start message.
    if (start_msg != null)
    {
      create_logic();
    }

  }


  public override void updateState(MatchRequestResponse jp)
  {
    // Participants are added only once a board exists.
    if (boardManager != null)
    {
      foreach (var item in jp.users)
      {
        boardManager.AddParticipant(item);
      }
    }

  }
  /// <summary>
  /// Estimates the clock offset assuming equal delay both ways: sent 1000, received 1200, server
  /// 5100 gives midpoint 1100 and offset 4000. The cast requires the ServerTimeProvider made in
  /// createMatch.
  /// </summary>
  public override void onAriveTimeSync(TimeSyncResult inp)
  {
    var receivedTime = (long)(System.DateTime.UtcNow - new System.DateTime(1970, 1, 1)).TotalMilliseconds;
    var sentTime = inp.client_time;
    var ts = inp.server_time;
    var tmp = ((sentTime + receivedTime) / 2);
    tmp = ts - tmp;

    ((ServerTimeProvider)time_provider).client_delay_from_server = tmp;
    UnityEngine.Debug.Log("onAriveTimeSync :::::::::::::::::::::: " + tmp);
  }

  /// <summary>
  /// One timestamp throttles both fetch and passTurn, so either call blocks the other for 1000 ms.
  /// </summary>
  private long last_fetch_and_pass_time = 0;
  public override void RollTheDie()
  {
    // Only a request is sent; the logic is not changed until the server replies.
    var msg = new GameDiceRequest();
    MatchFindingApi.Instance.sendGameAction(roomId, msg);
  }

  public override void MovePiece(int cellIndex)
  {
    var msg = new GameMoveRequest();
    msg.die_indx = cellIndex;
    // Sent with the logic's current role, then applied at once locally for the own role without
    // waiting for the server.
    msg.role_id = gameLogic.currentRole;
    MatchFindingApi.Instance.sendGameAction(roomId, msg);
    gameLogic.MovePiece(gameLogic.myPlayer.role, cellIndex);
  }
  public override void onAriveGameConfig(GameConfigResult config)
  {
    UnityEngine.Debug.Log("--------------onAriveGameConfig--- " + config.data.turn_id + "  : " + config.data.section_id);
    if (gameLogic == null)
    {
      return;
    }
    // Only a higher section id is loaded, so stale or repeated configs are ignored.
    if (config.data != null && gameLogic.section_id < config.data.section_id)
    {
      gameLogic.loadFromState(config.data);
    }


  }
  /// <summary>
  /// サーバーから整合性をとるために最新のステータスを貰ってくる
  /// </summary>
  public void fetch()
  {
    var tm = Utils.ToTimeStampMilliseconds(MainApi.CurrentUtc);
    // At most one request per 1000 ms: with the last at 10 000, a call at 10 600 is dropped and
    // one at 11 000 is sent.
    if (last_fetch_and_pass_time + 1000 > tm) return;
    if (controler != null)
    {
      controler.addDebugTrigger("request new turn");
    }
    last_fetch_and_pass_time = tm;
    MatchFindingApi.Instance.sendGameAction(roomId, new GameConfigRequest());
  }
  /// <summary>
  /// サーバーにターン終了の連絡をとる
  /// </summary>
  public void passTurn(int turn_id)
  {
    var tm = Utils.ToTimeStampMilliseconds(MainApi.CurrentUtc);
    // Same shared 1000 ms throttle as fetch.
    if (last_fetch_and_pass_time + 1000 > tm)
      return;
    last_fetch_and_pass_time = tm;
    MatchFindingApi.Instance.sendGameAction(roomId, new GamePassTurn() { turn_id = turn_id });
  }
}
/// <summary>
/// Clock used offline: local UTC milliseconds with no offset.
/// </summary>
public class UnityTimeProvider : TimeProvider
{
  public long getTime()
  {
    return Utils.ToTimeStampMilliseconds(System.DateTime.UtcNow);
  }

  public long getOfsset()
  {
    return 0;
  }
}
/// <summary>
/// Base terminal holding the shared match state; operations a subclass does not support only write
/// a log line.
/// </summary>
public class AbstractGameTerminal
{
  public BoardManager boardManager;
  public GameController controler;
  public GameLogic gameLogic;
  public string roomId;
  public int matchId;
  public MatchResult start_msg;
  public TimeProvider time_provider;
  public static AbstractGameTerminal terminal;
  public virtual void createMatch(MatchResult jp)
  {
    UnityEngine.Debug.Log("AbstractGameTerminal::createMatch ");
    // A match that is not done pops the waiting menu and leaves the stored start message, room and
    // match ids unchanged.
    if (!jp.done)
    {
      MenuManager.Instance.PopMenu(MenuManager.Instance.MMWaiting);
      return;
    }
    start_msg = jp;
    roomId = jp.roomId;
    matchId = jp.matchId;
  }
  public virtual void updateState(MatchRequestResponse jp)
  {
    UnityEngine.Debug.Log("----------------------------------------------------error----------------------");
  }
  public virtual void reconnect()
  {
    UnityEngine.Debug.Log("----------------------------------------------------error----------------------");
  }

  public virtual void roomError(RALVORIA.Client.Client.RoomErrorType error)
  {
    UnityEngine.Debug.Log("----------------------------------------------------error----------------------");
  }

  public virtual void RollTheDie()
  {
    UnityEngine.Debug.Log("----------------------------------------------------error----------------------");
  }

  public virtual void MovePiece(int cellIndex)
  {
    UnityEngine.Debug.Log("----------------------------------------------------error----------------------");
  }
  public virtual void LeaveRoom()
  {
    UnityEngine.Debug.Log("----------------------------------------------------error----------------------");
  }

  public virtual void sendReserveMsg(ReserveChatMsg.Type t, string codeOrText)
  {
    UnityEngine.Debug.Log("----------------------------------------------------error----------------------");
  }

  public virtual void getReserveMsg(ReserveChatMsg jp)
  {
    if (controler != null)
    {
      controler.getReserveMsg(jp);
    }

  }
  public virtual void onAriveGameConfig(GameConfigResult config)
  {

  }

  public virtual void onAriveTimeSync(TimeSyncResult inp)
  {

  }
  public virtual void onAriveGameAction(GameMoveResult r)
  {
    UnityEngine.Debug.Log("  on arivegameaction " + r.role_id + " " + r.die_indx);
    // Applies the snapshot before the action, moves with both dice, then applies the snapshot
    // after it.
    if (r.befor_action_state != null)
    {
      gameLogic.loadFromState(r.befor_action_state);
    }

    if (gameLogic == null) return;
    gameLogic.MovePiece(r.role_id, r.die_indx);
    // 1 - die_indx gives the other die: index 1 moves first, then index 0.
    gameLogic.MovePiece(r.role_id, 1 - r.die_indx);

    if (r.after_action_state != null)
    {
      gameLogic.loadFromState(r.after_action_state);
    }

  }

  public virtual void onAriveKickAction(GameKickResult r)
  {
    UnityEngine.Debug.Log("  on arivegameaction " + (r.role_id));
    if (gameLogic == null) return;
    controler.addDebugTrigger("onAriveGameAction " + r.role_id);
    gameLogic.kickPlayer(r.role_id);
  }
  public virtual void onAriveDiceResult(GameLogic.DiceResult r)
  {
    UnityEngine.Debug.Log("--onAriveDiceResult--");
    if (gameLogic == null) return;
    // Applies the roll, then marks which dice the current role may select.
    gameLogic.useRoleOfTheDie(r);
    gameLogic.SetDiceSelectables(gameLogic.currentRole);

  }

  public virtual void onAriveEndGame(GameEndResult r)
  {
    controler.onEndGame(r.state.endGameData);
  }
  public virtual void Init()
  {

  }
  /// <summary>
  /// Builds a fresh logic from start_msg unless one exists that has not ended; the skin and matchId
  /// are updated even when it returns early.
  /// </summary>
  public virtual void create_logic()
  {
    boardManager.LoadSkinMap(start_msg.match.mapSkin);
    matchId = start_msg.matchId;
    UnityEngine.Debug.Log("GameTerminal::create_logic " + start_msg.users.Count);
    if (gameLogic != null && gameLogic.state != GameLogic.State.EndGame)
    {
      return;
    }
    // Role of the signed-in user, or 0 when that user is not in the match.
    int self_id = 0;
    foreach (var item in start_msg.users)
    {
      if (item.Value == RALVORIA.PrivelixGameCenter.DravoliaAuthentication.cachedUserId)
      {
        self_id = item.Key;
      }
    }
    var addedSeats = new HashSet<int>();
    var map = start_msg.match.boardMap;
    // When the match carries no board map, it is loaded by mapId.
    if (map == null)
      map = GameData.BoardMap.LoadFromString(GameData.BoardMap.LoadString(start_msg.match.mapId));
    gameLogic = new GameLogic(
      map,
      start_msg.maxTurnTime,
      2
      );
    foreach (var item in start_msg.users)
    {
      var player = gameLogic.addPlayerToRole(item.Key, -1);
      // FindLast takes the last state entry for the role; every user's role needs an entry, since
      // teamId is read from it.
      var state = start_msg.game_state.current_state.players.FindLast(x => x.role == item.Key);
      player.setState(state);
      player.userId = item.Value;
      player.teamId = state.teamId;
      player.setState(state);
      if (item.Value == RALVORIA.PrivelixGameCenter.DravoliaAuthentication.cachedUserId)
      {
        gameLogic.myPlayer = gameLogic.players[item.Key];
      }
    }
    gameLogic.isMaster = false;
    gameLogic.is_terminal = true;
    gameLogic.room_start_time = start_msg.start_time;
    // The first turn is set here, and the later loadFromState replaces it with the received game
    // state.
    gameLogic.SetFirstTurn();
    for (int i = 0; i < gameLogic.dices.Count; i++)
    {
      boardManager.setDieTarget(i, gameLogic.dices[i], gameLogic.myPlayer.role);
    }
    boardManager.GenerateTeleporters(map);
    controler.gameLogic = gameLogic;
    gameLogic.handler = controler;

    // Seats are visited from the own seat: self_id 2 gives 2, 3, 0, 1, so the local player is
    // added to the board first; addedSeats adds each seat once, and a failing seat is skipped
    // without stopping the rest.
    for (int i = 0; i < 4; i++)
    {
      try
      {
        int seat = (i + self_id) % 4;
        if (start_msg.users.ContainsKey(seat) && !addedSeats.Contains(seat))
        {
          addedSeats.Add(seat);
          boardManager.AddParticipant(new MatchRequestResponse.JoinData()
          {
            role = seat,
            userId = start_msg.users[seat],
            team = start_msg.game_state.current_state.players[seat].teamId
          });
          if (gameLogic.players[seat] != null && gameLogic.players[seat].pieces.Count() > 0)
            boardManager.addPiece(gameLogic.players[seat].pieces[0]);
        }
      }
      catch (System.Exception)
      {
      }

    }
    if (start_msg.game_state != null)
    {
      gameLogic.loadFromState(start_msg.game_state);
    }
    // Single-die mode gives every player one die.
    if (start_msg.match.gameMode == Match.GameMode.SingleDie)
    {
      gameLogic.setAllPlayerDieNumbers(1);
    }

    // A range of at least six values replaces the logic's random source, and the controller gets
    // the same array.
    if (start_msg.match.dieRandomRange != null && start_msg.match.dieRandomRange.Count >= 6)
    {
      var rangeProvider = new SimpleInRangeRandomProvider();
      rangeProvider.rr = start_msg.match.dieRandomRange.ToArray();
      gameLogic.randomProvider = rangeProvider;
      controler.changeDiceRange(rangeProvider.rr);
    }

    // A failure inside the controller's start is swallowed, so the logic built above stays in
    // place.
    try
    {
      controler.startGame(start_msg.match);
    }
    catch (System.Exception)
    {
    }

  }
  public virtual void update()
  {
    if (gameLogic != null)
    {
      // Logic advances only once it has been built.
      gameLogic.update();
    }
  }
}

/// <summary>
/// End-game hook that looks up the local player's prize; core must be set before the game ends.
/// </summary>
public class FinalErenGemhandler : GameViewHandlerSimple
{
  public GameLogic core;
  public override void onEndGame(GameLogic.EndGameData data)
  {
    var myPrize = data.prizes[core.myPlayer.role];

  }
}
