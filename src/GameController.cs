using System.Collections;
using System.Collections.Generic;
using Norvenex.Entity;
using Norvenex.GameLogic;
using Norvenex.GameMessage;
using UnityEngine;
using UnityEngine.SceneManagement;

/// <summary>
/// GameScene's controller: hands itself and the board to the match terminal, runs the terminal
/// every frame and plays the logic's events on the view. The logic settles a whole move at once,
/// so its events are queued and played one after another, each when the one before has finished.
/// </summary>
public class GameController : MonoBehaviour, IGameViewHandler
{
    public static GameController Instance;

    public BoardManager boardManager;
    public GameSceneManager gameSceneManager;
    [HideInInspector] public GameLogic gameLogic;

    AbstractGameTerminal terminal;
    Queue<IEnumerator> animations = new Queue<IEnumerator>();
    bool gameEnded;

    void Awake()
    {
        Instance = this;
    }

    /// <summary>
    /// Init builds the logic for offline and online matches; the tutorial builds it later, when
    /// TutorialManager calls StartTutorial.
    /// </summary>
    void Start()
    {
        StartCoroutine(PlayAnimations());
        terminal = AbstractGameTerminal.terminal;
        terminal.controler = this;
        terminal.boardManager = boardManager;
        terminal.Init();
    }

    void Update()
    {
        if (gameLogic == null) return;
        terminal.update();
        PlayerInfoUI info;
        if (boardManager.playersInfo.TryGetValue(gameLogic.currentRole, out info))
            info.UpdateTimer(gameLogic.getTurnTime(), gameLogic.maxTurnTime, gameLogic.isCurrentRoleHaveAction());
    }

    IEnumerator PlayAnimations()
    {
        while (true)
        {
            while (animations.Count > 0)
                yield return StartCoroutine(animations.Dequeue());
            yield return null;
        }
    }

    #region input

    /// <summary>
    /// A die touch calls this and RollDie both; only the one the state allows goes through.
    /// </summary>
    public void OnDieSelect(int dieIndex)
    {
        if (gameLogic.state != GameLogic.State.WToMove || gameLogic.currentRole != gameLogic.myPlayer.role) return;
        if (gameLogic.dices[dieIndex].state != GameLogic.Dice.State.WToPlay) return;
        terminal.MovePiece(dieIndex);
    }

    /// <summary>
    /// roledTurn keeps a turn from being rolled twice while an online result is on its way.
    /// </summary>
    public void RollDie()
    {
        if (gameLogic.state != GameLogic.State.WToRoll || gameLogic.currentRole != gameLogic.myPlayer.role) return;
        if (gameLogic.roledTurn == gameLogic.turn_id) return;
        gameLogic.roledTurn = gameLogic.turn_id;
        foreach (var die in boardManager.getActiveDiece())
            die.StartRolling();
        terminal.RollTheDie();
    }

    public void SetTouchPlace(bool on)
    {
        boardManager.touchRollDice.SetActive(on);
    }

    public void SendMyChat(string codeOrText, ReserveChatMsg.Type type)
    {
        terminal.sendReserveMsg(type, codeOrText);
    }

    public void getReserveMsg(ReserveChatMsg msg)
    {
        boardManager.ShowOppChat(msg.role, msg.msgCodeOrText, msg.type);
    }

    /// <summary>
    /// Free text chat is the friendly-match chat; the chat button stays while either kind is allowed.
    /// </summary>
    public void setTextChatAvailable(bool available)
    {
        gameSceneManager.isFriendly = available;
    }

    public void setReserveChatAvailable(bool available)
    {
        gameSceneManager.chatBtn.gameObject.SetActive(available || gameSceneManager.isFriendly);
    }

    public void changeDiceRange(int[] range)
    {
        foreach (var die in boardManager.die) die.setHasStrangeNums(range);
        foreach (var die in boardManager.singleDie) die.setHasStrangeNums(range);
        foreach (var info in boardManager.playersInfo.Values)
        {
            foreach (var die in info.oppDie) die.setHasStrangeNums(range);
            foreach (var die in info.dieSingle) die.setHasStrangeNums(range);
        }
    }

    public void goToMenu()
    {
        SceneManager.LoadScene("MenuScene");
    }

    #endregion

    #region IGameViewHandler

    /// <summary>
    /// Pieces are made on their bases, while the start state (a running match) may hold them
    /// anywhere, so each goes to its cell first.
    /// </summary>
    public void startGame(Match strtMsg)
    {
        boardManager.SetMyPlayerDieColor(gameLogic.myPlayer.role);
        foreach (var cell in boardManager.highlightCells)
            cell.SetColorHighlight(gameLogic.myPlayer.role);
        foreach (var piece in boardManager.playersPiece)
            animations.Enqueue(boardManager.MoveToCell(piece.Value, piece.Key.currentCell.index));
    }

    public void changeTurn(GameLogic.ChangeTurnEvent e)
    {
        animations.Enqueue(ShowTurn(e));
    }

    public void startRole()
    {
    }

    public void animateDiceToValue(int teamIndex, GameLogic.DiceResult res)
    {
        animations.Enqueue(ShowDice(teamIndex, res));
    }

    public void animateMoves(int teamIndex, int dieIndex, List<GameLogic.Event> keyTargetCells = null)
    {
        if (keyTargetCells == null) return;
        foreach (var e in keyTargetCells)
            addSingleAnimation(e);
    }

    /// <summary>
    /// Red marks count the penalties: a card with 3 marks and 2 warnings left shows 1.
    /// </summary>
    public void changeWarnning(int role)
    {
        boardManager.playersInfo[role].UpdateWarnings(gameLogic.players[role].remain_warnings);
    }

    public void onKickPlayer(GameLogic.Player role)
    {
        animations.Enqueue(ShowKick(role));
    }

    /// <summary>
    /// A client is told of the end by every end-game snapshot; only the first is shown.
    /// </summary>
    public void onEndGame(GameLogic.EndGameData data)
    {
        if (gameEnded) return;
        gameEnded = true;
        animations.Enqueue(ShowEndGame(data));
    }

    public void addSingleAnimation(GameLogic.Event mevent)
    {
        animations.Enqueue(ShowEvent(mevent));
    }

    public void addDebugTrigger(string text)
    {
        Debug.Log(text);
    }

    #endregion

    #region view

    IEnumerator ShowTurn(GameLogic.ChangeTurnEvent e)
    {
        boardManager.UpdatePlayerInfo(e.currentRole);
        boardManager.DimAllPieces();
        boardManager.playersPiece[gameLogic.players[e.currentRole].pieces[0]].ChangeRolePieceVisual();
        if (e.currentRole == gameLogic.myPlayer.role)
        {
            boardManager.ReadyMyPlayerDiceToRoll(e.currentTurnId);
        }
        else
        {
            boardManager.BackDieToBase();
            SetTouchPlace(false);
        }
        yield break;
    }

    /// <summary>
    /// The dice settle at the result's time stamp. Own dice are already spinning since the touch;
    /// once settled, each playable one lights its landing cell.
    /// </summary>
    IEnumerator ShowDice(int teamIndex, GameLogic.DiceResult res)
    {
        bool mine = teamIndex == gameLogic.myPlayer.role;
        GenericDie[] dice = mine ? boardManager.getActiveDiece() : boardManager.playersInfo[teamIndex].getActiveDiece();
        float wait = Mathf.Max(0, (res.time - gameLogic.GetTime()) / 1000f);
        for (int i = 0; i < res.die_numbers.Count; i++)
        {
            int index = i;
            var state = res.getState(i);
            if (!mine)
                dice[i].StartRolling();
            dice[i].StopRotating(res.die_numbers[i], state, wait, !mine ? (System.Action)null : () =>
            {
                boardManager.getDie(index).setReadyToPlay(state);
                var target = gameLogic.dices[index].targetCellIndex;
                if (state == GameLogic.Dice.State.WToPlay && target != null)
                    boardManager.SetHighlightCell(boardManager.highlightCells[index], target.index);
            });
        }
        yield return new WaitForSeconds(wait);
    }

    IEnumerator ShowKick(GameLogic.Player player)
    {
        boardManager.playersInfo[player.role].ForbidPlayer(true);
        yield return boardManager.StartCoroutine(boardManager.KikPlayer(player));
    }

    IEnumerator ShowEvent(GameLogic.Event mevent)
    {
        int myRole = gameLogic.myPlayer.role;
        if (mevent is GameLogic.Piece.Event ev)
        {
            var piece = boardManager.playersPiece[ev.target];
            switch (ev.type)
            {
                case GameLogic.Piece.Event.Type.MoveOneStep:
                    yield return boardManager.StartCoroutine(boardManager.MoveOneStep(ev, ev.target.player.role == myRole));
                    break;
                case GameLogic.Piece.Event.Type.immediateMove:
                    yield return boardManager.StartCoroutine(boardManager.MoveToCell(piece, ev.endCell.index));
                    break;
                case GameLogic.Piece.Event.Type.jumpWithLader:
                    AudioManager.PlayLadderOnBoard();
                    yield return boardManager.StartCoroutine(boardManager.JumpWithLadder(piece, ev.endCell.index, ev.teleporter.id));
                    break;
                case GameLogic.Piece.Event.Type.jumpWithSnake:
                    yield return boardManager.StartCoroutine(boardManager.BitePlayer(piece, ev.endCell.index, ev.teleporter.id, ev.startCell.index));
                    break;
                case GameLogic.Piece.Event.Type.takeHit:
                    yield return boardManager.StartCoroutine(boardManager.HitPlayer(piece, ev.startCell.index));
                    break;
            }
        }
        else if (mevent is GameLogic.Teleporter.Event tev)
        {
            boardManager.StartCoroutine(boardManager.snakesDic[tev.teleporter.id].snake.RunPlayerClose());
        }
        else if (mevent is GameLogic.Dice.Event dev && dev.ownerRole == myRole)
        {
            if (dev.type == GameLogic.Dice.Event.Type.stomp)
            {
                boardManager.TurnOffHighlightCells();
                yield return boardManager.getDie(dev.index).StompDie();
            }
            if (dev.type == GameLogic.Dice.Event.Type.wtoplay)
                yield return boardManager.getDie(dev.index).setWToPlay(dev.turnId);
        }
        else if (mevent is GameLogic.ChangeDiceEvent cev)
        {
            if (cev.playerIndex == myRole)
                boardManager.SetSingleDice();
            else
                boardManager.playersInfo[cev.playerIndex].SetSingleDice();
        }
        else if (mevent is Norvenex.GameLogic.TokenItem.Event kev)
        {
            if (kev.type == Norvenex.GameLogic.TokenItem.Event.Type.Create)
                boardManager.createTokenAnimation(kev);
            if (kev.type == Norvenex.GameLogic.TokenItem.Event.Type.Collect)
                yield return boardManager.StartCoroutine(boardManager.collectToken(kev));
        }
    }

    /// <summary>
    /// Shown when the last move has played out (endTime). Prizes are read here, not when the
    /// event comes, because the terminal's own handler may fill them after this controller.
    /// </summary>
    IEnumerator ShowEndGame(GameLogic.EndGameData data)
    {
        while (gameLogic.GetTime() < data.endTime)
            yield return null;
        SetTouchPlace(false);
        int myRole = gameLogic.myPlayer.role;
        bool won = data.winnerRols.Contains(myRole);
        var dialog = won ? gameSceneManager.winDialoge : gameSceneManager.loseDialoge;
        if (data.tokens != null && data.tokens[myRole] > 0)
            dialog.SetToken(data.tokens[myRole]);
        if (won)
        {
            AudioManager.PlayWinGame();
            dialog.SetText(true, (data.prizes == null ? 0 : data.prizes[myRole]).ToString());
            gameSceneManager.winDialogeTM.SetMovement(0, false);
            dialog.StartWinAnimation();
        }
        else
        {
            AudioManager.PlayLoseGame();
            if (data.winnerTeam != -1)
            {
                var names = new List<string>();
                var prizes = new List<string>();
                foreach (var role in data.winnerRols)
                {
                    names.Add(boardManager.playersInfo[role].data.userData.displayName);
                    prizes.Add((data.prizes == null ? 0 : data.prizes[role]).ToString());
                }
                dialog.SetLoseCoop(names, prizes);
            }
            gameSceneManager.loseDialogeTM.SetMovement(0, false);
            dialog.StartLoseAnimation();
        }
    }

    #endregion
}
