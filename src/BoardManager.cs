/*
 * Draws a ten-column board that snakes back and forth, and plays back what the game logic reports
 * as coroutines: moves, snake bites, ladder climbs, hits and tokens. Nearly every animation goes
 * through CellIndexToPosition to turn cell indices into world positions. Shared state lives in
 * dictionaries keyed by logic objects, player role or map item index (pieces, info panels,
 * teleporters, tokens). LoadSkinMap should run before GenerateTeleporters, because the snake
 * texture is picked from mapSkinType. Dice calls are routed through numberOfDie, which moves them
 * from the two-die set to the single-die set once SetSingleDice runs.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using GameData;
using static Norvenex.Entity.Match;
using Norvenex.GameLogic;
using Norvenex.GameMessage;
using UnityEngine;

public class BoardManager : MonoBehaviour
{

    /// <summary>
    /// The direction a piece's arrow currently shows; it is checked before firing a trigger so the
    /// same animator trigger is not fired twice.
    /// </summary>
    public enum ArrowState { Right, Left, Up };

        #region inspector

        [Header("Prefabs")]
        public Piece piecePrefab;
        public PlayerInfoUI playerInfoPrefab;
        public Teleporter ladderPrefab;
        public Teleporter snakePrefab;

        [Header("References")]
        public SpriteRenderer mapSkin;
        public GameObject[] baseCells;
        public PlayerInfoUI currentPlayerInfo;
        [SerializeField] public PlayerDie[] die;
        public PlayerDie[] singleDie;
        public TokenItem tokenPrefab;
        public HighlightCell[] directionCells;
        public Animator directionCellsAnim;
        public AnimationClip moveAnimationClip;

        Coroutine arrowHintCoroutine;

        /// <summary>
        /// Starts at 2. SetSingleDice sets it to 1, and getDie and getActiveDiece return the
        /// single-die set for any value other than 2.
        /// </summary>
        int numberOfDie = 2;
        public PlayerDie getDie(int i)
        {
            Debug.Log("getDie(" + i + ")/" + numberOfDie);
            if (numberOfDie == 2)
                return die[i];
            else
                return singleDie[i];
        }
        /// <summary>
        /// Writes to both dice sets so that the target survives a later switch to single dice. Only
        /// index 0 is copied into singleDie, since i &lt; 1 holds for that index alone.
        /// </summary>
        public void setDieTarget(int i, GameLogic.Dice target, int ownerId)
        {
            die[i].target = target;
            die[i].ownerPlayerId = ownerId;
            if (i < 1)
            {
                singleDie[i].target = target;
                singleDie[i].ownerPlayerId = ownerId;
            }
        }

        public PlayerDie[] getActiveDiece()
        {
            Debug.Log("getActiveDiece()/" + numberOfDie);
            if (numberOfDie == 2)
                return die;
            else
                return singleDie;
        }



        [HideInInspector] public MapSkin mapSkinType;

        public Transform teamsBarContainer;
        public HighlightCell[] highlightCells;
        public Transform startPos, endPos;
        public Transform teleporterContainer;
        public Transform tokensContainer;

        public GameObject touchRollDice;
        public Animator lightAnimator;

        [Header("Properties")]
        public Vector2 offset;
        public Vector2 boardDimension;
        /// <summary>
        /// Step duration for MoveOneStep. AnimateNormalMove uses its own local 0.3 instead.
        /// </summary>
        float stepTime =  0.135f;
    [HideInInspector]  public float moveAnimTime =  0.3f;

        /// <summary>
        /// Highlighted cells grow to 1.05 times their size; TurnOffHighlightCells sets them back to
        /// Vector3.one.
        /// </summary>
        private const float cellHighScaleCoeff = 1.05f;

    #endregion

    #region class

    /// <summary>
    /// Keyed by the item's index in map.items. Each map item goes into exactly one of the two
    /// dictionaries, so the keys in either one can have gaps.
    /// </summary>
    [HideInInspector] public Dictionary<int, Teleporter> laddersDic = new Dictionary<int, Teleporter>();
    [HideInInspector] public Dictionary<int, Teleporter> snakesDic = new Dictionary<int, Teleporter>();
    [HideInInspector]
    public Dictionary<GameLogic.Piece, Piece> playersPiece = new Dictionary<GameLogic.Piece, Piece>();
    /// <summary>
    /// Keyed by player role; ShowOppChat and UpdatePlayerInfo look panels up here.
    /// </summary>
    [HideInInspector] public Dictionary<int, PlayerInfoUI> playersInfo = new Dictionary<int, PlayerInfoUI>(); //roll, data
    [HideInInspector] public Dictionary<int, int> playersToken = new Dictionary<int, int>();
    /// <summary>
    /// Maps each logic token to its spawned view. createToken fills it and collectToken reads it.
    /// </summary>
    Dictionary<Norvenex.GameLogic.TokenItem, TokenItem> tokens = new Dictionary<Norvenex.GameLogic.TokenItem, TokenItem>();

    /// <summary>
    /// Editor test that spawns a token view on cell 10.
    /// </summary>
    [ContextMenu("generateToken")]
    public void create()
    {
        var item = Instantiate(tokenPrefab, transform.position, transform.rotation, tokensContainer);
        item.Init(CellIndexToPosition(10, 0), currentPlayerInfo);
    }

    /// <summary>
    /// Starts createToken on its own instead of running it inside the caller, so the caller does
    /// not wait through the one-second delay.
    /// </summary>
    public IEnumerator createTokenAnimation(Norvenex.GameLogic.TokenItem.Event ev)
    {
        StartCoroutine(createToken(ev));
        return null;
    }
    public IEnumerator createToken(Norvenex.GameLogic.TokenItem.Event ev)
    {
        Debug.Log("TOKEn create");
        // Skips creation when a live view already exists. A destroyed Unity object compares equal
        // to null, so a destroyed view is created again.
        if (tokens.ContainsKey(ev.token) && tokens[ev.token] != null) yield break;
        yield return new WaitForSeconds(1f);
        Debug.Log("token create 2");
        var item = Instantiate(tokenPrefab, transform.position, transform.rotation, tokensContainer);
        item.Init(CellIndexToPosition(ev.inCell.index, 0), currentPlayerInfo);
        tokens[ev.token] = item;
    }

    public IEnumerator collectTokenAnimation(Norvenex.GameLogic.TokenItem.Event ev)
    {
        yield return StartCoroutine(collectToken(ev));
    }
    public IEnumerator collectToken(Norvenex.GameLogic.TokenItem.Event ev)
    {

        // Nothing happens when the token has no live view.
        if (!tokens.ContainsKey(ev.token) || tokens[ev.token] == null) yield break;
        tokens[ev.token].Collect(ev.collector.player.role, ev);
    }

    [ContextMenu("generateSnake")]
    public void TestInit()
    {
        var item = Instantiate(snakePrefab, transform.position, transform.rotation, teleporterContainer);
        // Editor test that treats snakeTestPos.x and snakeTestPos.y as cell indices and stores the
        // result under key 0.
        item.InitSnake(CellIndexToPosition((int)snakeTestPos.x, 0), CellIndexToPosition((int)snakeTestPos.y, 0), 0, 0, 0, 0);
        snakesDic[0] = item;
    }
    [ContextMenu("highlight")]
    public void TestHighlight()
    {
        SetHighlightCell(highlightCells[0], 33);
        biteContainer.transform.position = CellIndexToPosition(90, 0);
        biteContainer.SetActive(true);
    }
    [ContextMenu("GenerateBoard")]
    public void GenerateBoardTest()
    {
        // Only the lookup tables are cleared inside GenerateTeleporters, so the old teleporter
        // objects are destroyed here before the board is rebuilt.
        foreach (Transform child in teleporterContainer)
            DestroyImmediate(child.gameObject);

        GenerateTeleporters();
    }

    #endregion

    /// <summary>
    /// Sets mapSkinType, which GenerateTeleporters later reads to choose snake textures, then
    /// re-initialises every highlight and direction cell with the skin id.
    /// </summary>
    public void LoadSkinMap(MapSkin id)
    {
        mapSkinType = id;
        AudioManager.PlayEnvSFX((int)id);
        mapSkin.sprite = ResourceManager.LoadMapSkin((int)id);
        foreach (var chl in highlightCells)
        {
            chl.Init((int)id);
        }
        foreach (var chl in directionCells)
        {
            chl.Init((int)id);
        }
    }

    /// <summary>
    /// Converts the skin into a snake texture index; any skin not listed gets 0.
    /// </summary>
    private int SetSnakeSkin(MapSkin id)
    {
        switch (id)
        {
            case MapSkin.DesertDungeon: return 4;

            case MapSkin.Beach: return 2;

            case MapSkin.Ice: return 3;

            default: return 0;
        }
    }

    /// <summary>
    /// With no online map, loads built-in map 0 and picks a random texture from 0 to 4, since the
    /// integer Random.Range excludes its upper bound.
    /// </summary>
    public void GenerateTeleporters(GameData.BoardMap onlineMap = null)
    {
        GameData.BoardMap map = onlineMap;
        if (map == null)
        {
            map = GameData.BoardMap.LoadFromString(GameData.BoardMap.LoadString(0));
            map.texture = UnityEngine.Random.Range(0, 5);
        }

        // Only the dictionaries are cleared here; objects already under teleporterContainer stay
        // in the scene.
        laddersDic.Clear();
        snakesDic.Clear();

        int textureIndex = SetSnakeSkin(mapSkinType);

        if (map.items != null)
            for (int i = 0; i < map.items.Count; i++)
            {
                GameData.MapItem item = map.items[i];
                if (item.isSnake)
                {
                    var snake = Instantiate(snakePrefab, transform.position, transform.rotation, teleporterContainer);
                    // A snake gets end and then start, a ladder gets start and then end. The item
                    // index i is both the dictionary key and the id passed to Init.
                    snake.InitSnake(CellIndexToPosition(item.end, 0), CellIndexToPosition(item.start, 0), item.type, textureIndex, item.flip, i);
                    snakesDic[i] = snake;
                }
                else
                {
                    var ladder = Instantiate(ladderPrefab, transform.position, transform.rotation, teleporterContainer);
                    ladder.InitLadder(CellIndexToPosition(item.start, 0), CellIndexToPosition(item.end, 0), i);
                    laddersDic[i] = ladder;
                }
            }


            // With no snakes there is no longest snake to retexture and no idle loop to run.
            if (snakesDic.Count <=0) return;

            // LongSnakeIndex returns -1 when no snake has a positive length, so the retexture is
            // skipped in that case.
            int longSnakeIndex = LongSnakeIndex();
            if (longSnakeIndex > -1)
            snakesDic[longSnakeIndex].snake.UpdateSnakeTexture(SetLongSnakeTexture(textureIndex));
            StartCoroutine(RunIdleSnakeRandomely(15));
    }








    public void TurnOffHighlightCells()
    {
        for (int i = 0; i < highlightCells.Length; i++)
        {
            highlightCells[i].transform.localScale = Vector3.one;
            highlightCells[i].gameObject.SetActive(false);
        }
    }
    public void BackDieToBase()
    {
        foreach (var d in getActiveDiece())
        {
            d.BackDieToBase();
        }
    }

    public void ReadyMyPlayerDiceToRoll(int turnId)
    {
        foreach (var d in getActiveDiece())
        {
            d.ReadyMyPlayerDiceToRoll(turnId);
        }
    }

    /// <summary>
    /// Returns the same view on repeat calls for a logic piece. A new piece spawns on the base cell
    /// for its player's role.
    /// </summary>
    public Piece addPiece(GameLogic.Piece p)
    {

        if (playersPiece.ContainsKey(p))
        {
            return playersPiece[p];
        }

        var piece = Instantiate(piecePrefab, baseCells[p.player.role].transform.position, baseCells[p.player.role].transform.rotation);
        piece.Init(p);

        return playersPiece[p] = piece;

    }

    /// <summary>
    /// Builds a PlayerInfo from the joined user's profile, fetched with a two-day TimeSpan. The
    /// current user reuses the fixed currentPlayerInfo panel. Every other player gets a new panel
    /// under teamsBarContainer and has chat enabled. The panel is then stored under its role,
    /// replacing any earlier one.
    /// </summary>
    public void AddParticipant(Norvenex.MetaMessage.MatchRequestResponse.JoinData participant)
    {

        Debug.Log("AddParticipant----------------------------");
        Debug.Log("contain");
        var userProfile = RalbeZa.RalbeZa.Instance.getUserProfile2(participant.userId, TimeSpan.FromDays(2));
        PlayerInfo data = new PlayerInfo
        {
            role = participant.role,
            userData = userProfile,
            isCurrentUser = participant.userId == RALVORIA.PrivelixGameCenter.DravoliaAuthentication.cachedUserId
        };

        PlayerInfoUI p;
        if (data.isCurrentUser)
        {
            Debug.Log("is  my user " + participant.role + " " + participant.team);
            currentPlayerInfo.Init(data, false, 15000, participant.team);
            p = currentPlayerInfo;
        }
        else
        {

            Debug.Log("not my user " + participant.role + " " + participant.team);
            p = Instantiate(playerInfoPrefab, teamsBarContainer, false);
            p.Init(data, false, 15000, participant.team);
            Debug.Log("Instantiate(playerInfoPrefab, teamsBarContainer, false)" + p);
            GameController.Instance.gameSceneManager.chatEnables[data.userData] = true;
        }
        playersInfo[participant.role] = p;
        Debug.Log("create wel");
    }



    /// <summary>
    /// Only the first piece is removed from playersPiece, but every Piece object in the scene whose
    /// target belongs to this player is destroyed. Panels are destroyed only for other users, so
    /// the current user's panel stays.
    /// </summary>
    public void RemoveParticipant(GameLogic.Player player)
    {
        playersPiece.Remove(player.pieces[0]);
        playersInfo.Remove(player.role);

        foreach (var piece in FindObjectsOfType<Piece>())
        {
            if (piece.target.player == player)
            {
                Destroy(piece.gameObject);
            }
        }

        foreach (Transform tinfo in teamsBarContainer)
        {
            var info = tinfo.GetComponent<PlayerInfoUI>();
            // Panels that were never given data are skipped.
            if (info.data != null)
                if (info.data.role == player.role && !info.data.isCurrentUser)
                    Destroy(tinfo.gameObject);
        }

    }

    /// <summary>
    /// Exactly the panel whose role equals currentTurn is shown as active; all others are shown as
    /// inactive.
    /// </summary>
    public void UpdatePlayerInfo(int currentTurn)
    {
        foreach (var playerInfo in playersInfo)
        {
            if (playerInfo.Key == currentTurn)
            {
                playerInfo.Value.SetInfoActive(true);
            }
            else
            {
                playerInfo.Value.SetInfoActive(false);
            }
        }
    }

    public void DimAllPieces()
    {
        foreach (var playerPiece in playersPiece)
        {
            playerPiece.Value.DimPieceVisual();
        }
    }

    /// <summary>
    /// Colours both dice sets so the colour holds after SetSingleDice.
    /// </summary>
    internal void SetMyPlayerDieColor(int myPlayerIndex)
    {
        foreach (var item in die)
        {
            item.SetDiceColor(myPlayerIndex);
        }
        foreach (var item in singleDie)
        {
            item.SetDiceColor(myPlayerIndex);
        }
    }

    #region  Board

    #region CellInfo Functions

    void SetCellInfo(HighlightCell cell, int cellIndex)
    {
        cell.transform.position = CellIndexToPosition(cellIndex, 0);
        cell.cellIndex = cellIndex;
        cell.indexText.text = cell.cellIndex.ToString();
    }


    /// <summary>
    /// Places and labels the cell, scales it up to 1.05 over 0.2 seconds, then runs
    /// Utils.JollyEffect on it when the scaling finishes.
    /// </summary>
    public void SetHighlightCell(HighlightCell cell, int cellIndex)
    {
        SetCellInfo(cell, cellIndex);
        cell.gameObject.SetActive(true);
        StartCoroutine(Utils.ScaleItem(cell.transform, cellHighScaleCoeff * Vector3.one, 0.2f, () =>
        {

            StartCoroutine(Utils.JollyEffect(cell.transform, 0.1f, null, 3));

        }, false));
    }
    #endregion   
    /// <summary>
    /// Cell 0 is the base of teamIndex, and teamIndex matters only for cell 0. Otherwise row is
    /// (cell-1)/10 and col is (cell-1)%10, with odd rows reversed. The step is (endPos-startPos)/9,
    /// so startPos is row 0, column 0. For example, cell 10 gives row 0, col 9; cell 11 gives row
    /// 1, col 9, right above it; cell 15 gives row 1, col 4, reversed to 5.
    /// </summary>
    public Vector2 CellIndexToPosition(int cellIndex, int teamIndex = 0)
    {
        if (cellIndex == 0)
        {
            return baseCells[teamIndex].transform.position;
        }

        int row = (cellIndex - 1) / 10;

        var col = (cellIndex - 1) % 10;
        if (row % 2 == 1)
            col = 9 - col;
        var step = (endPos.position - startPos.position) / 9;

        return new Vector2(startPos.position.x + step.x * col, startPos.position.y + step.y * row);
    }

    /// <summary>
    /// Puts the arrow halfway between targetCell and the next cell and rotates it to point from
    /// that midpoint back toward targetCell. If targetCell lies to the left, dir points left and
    /// the angle is 180 degrees.
    /// </summary>
    public void SetArrow(int targetCell)
    {
        arrow.transform.position = (CellIndexToPosition(targetCell, 0) + CellIndexToPosition(targetCell + 1, 0)) / 2;
        Vector2 dir = CellIndexToPosition(targetCell, 0) - (Vector2)arrow.transform.position;
        Quaternion q = Quaternion.AngleAxis(Mathf.Atan2(dir.y, dir.x) * Mathf.Rad2Deg, Vector3.forward);
        arrow.transform.rotation = q;
        arrowContainer.SetActive(true);
    }

    /// <summary>
    /// Stays visible for the length of the bite clip.
    /// </summary>
    public IEnumerator BiteParticle(int targetCell)
    {
        biteContainer.transform.position = CellIndexToPosition(targetCell, 0);
        biteContainer.SetActive(true);
        yield return new WaitForSeconds(biteParticle.length);
        biteContainer.SetActive(false);
    }

    public IEnumerator HitParticle(int targetCell)
    {
        hitContainer.transform.position = CellIndexToPosition(targetCell, 0);
        hitContainer.SetActive(true);
        ShakeBoard(0.3f, 0.05f);
        yield return new WaitForSeconds(hitParticle.length);
        hitContainer.SetActive(false);
    }

    /// <summary>
    /// Plays the sound and waits for the full hit particle, then slides the piece to its role's
    /// base over 0.3 seconds. Finally it resets the arrow to Up, as it is at the start.
    /// </summary>
    public IEnumerator HitPlayer(Piece player, int targetCell, float time = 0.3f)
    {
        AudioManager.PlayHit();
        yield return StartCoroutine(HitParticle(targetCell));
        yield return StartCoroutine(MoveToCell(player, baseCells[player.target.player.role].transform.position, 0.3f));
        if (player.arrowCurrntState != ArrowState.Up)
        {
            player.arrowAnim.SetTrigger("Up");
            player.arrowCurrntState = ArrowState.Up;
        }
    }

    /// <summary>
    /// The move to base is started but not waited on; the coroutine ends after one frame.
    /// </summary>
    public IEnumerator KikPlayer(GameLogic.Player player)
    {
        StartCoroutine(MoveToCell(playersPiece[player.pieces[0]], baseCells[player.role].transform.position, 0.3f));
        yield return null;
    }

    /// <summary>
    /// The piece movement and the ladder animation run in parallel. Only the ladder animation is
    /// waited on before the trail is switched off and the arrow updated.
    /// </summary>
    public IEnumerator JumpWithLadder(Piece player, int targetCell, int ladderKey, float time = 0.25f)
    {
        player.TrailOn(true);
        StartCoroutine(MoveToCell(player, targetCell, 0.3f));
        yield return StartCoroutine(laddersDic[ladderKey].UpLadder(time));
        player.TrailOn(false);
        SetArrowDirectionTeleport(player, targetCell);
    }

    /// <summary>
    /// Stops any running hint first, so only one hint coroutine exists at a time.
    /// </summary>
    public void ArrowHint(Piece player, int PlayerCell)
    {
        if (arrowHintCoroutine != null)
            StopCoroutine(arrowHintCoroutine);

        arrowHintCoroutine = StartCoroutine(HintArrowIE(player, PlayerCell));
    }

    private IEnumerator HintArrowIE(Piece player, int PlayerCell)
    {
        HintArrowAnim(player, PlayerCell);
        yield return new WaitForSeconds(0.2f);
    }

    /// <summary>
    /// Uses cell/10, not (cell-1)/10, so a row's tenth cell counts as its end. For example, 10 or
    /// 20 gives UpHint, 15 has odd row 1 and gives LeftHint, and 5 has even row 0 and gives
    /// RightHint. This matches the reversed odd rows in CellIndexToPosition.
    /// </summary>
    private void HintArrowAnim(Piece player, int playerCell)
    {
        int row = (playerCell / 10) % 10;
        if (playerCell % 10 == 0)
        {
            player.arrowAnim.SetTrigger("UpHint");
        }
        else if (row % 2 == 0)
        {
            player.arrowAnim.SetTrigger("RightHint");
        }
        else
        {
            player.arrowAnim.SetTrigger("LeftHint");
        }
    }

    /// <summary>
    /// Waits 60% of the bite clip before starting the particle at particleIndexCell without waiting
    /// on it. After another 0.2 seconds the piece moves to targetCell and its arrow follows the
    /// landing cell.
    /// </summary>
    public IEnumerator BitePlayer(Piece player, int targetCell, int snakeKey, int particleIndexCell, float time = 0.3f)
    {
        StartCoroutine(snakesDic[snakeKey].snake.SnakeBiteCoroutine());
        yield return new WaitForSeconds(snakesDic[snakeKey].snake.biteAnimation.length * 0.6f);
        StartCoroutine(BiteParticle(particleIndexCell));
        yield return new WaitForSeconds(0.2f);
        yield return StartCoroutine(MoveToCell(player, targetCell, 0.3f));
        SetArrowDirectionTeleport(player, targetCell);
        yield return new WaitForSeconds(0.2f);
    }
    /// <summary>
    /// Every wTime seconds one randomly chosen snake plays its idle animation; the loop runs for
    /// the component's lifetime, or until the board has no snakes.
    /// </summary>
    IEnumerator RunIdleSnakeRandomely(float wTime)
    {
        if (snakesDic.Count <= 0) yield break;
        while (true)
        {
            yield return new WaitForSeconds(wTime);
            // Checked again after each wait, because GenerateTeleporters may have cleared the
            // snakes in the meantime.
            if (snakesDic == null || snakesDic.Count <= 0) yield break;
            // Keys are copied to an array because they are map item indices, not 0 to Count-1.
            var keys = snakesDic.Keys.ToArray();
            var indexToRun = UnityEngine.Random.Range(0, snakesDic.Count);
            snakesDic[keys[indexToRun]].snake.RunIdle();
        }
    }

    /// <summary>
    /// Yields the nested enumerator directly, so it runs inside this coroutine.
    /// </summary>
    public IEnumerator MoveToCell(Piece player, Vector2 targetPos, float time = 0.3f)
    {
        yield return Utils.MoveItem(player.transform, targetPos, time);
    }

    /// <summary>
    /// Converts the cell using the piece's own role, so cell 0 means that player's base.
    /// </summary>
    public IEnumerator MoveToCell(Piece player, int targetCell, float time = 0.3f)
    {
        var targetPos = CellIndexToPosition(targetCell, player.target.player.role);
        yield return StartCoroutine(MoveToCell(player, targetPos, time));
    }


    #endregion   
    #region Moves
    /// <summary>
    /// Starts the move without any way for the caller to wait on it.
    /// </summary>
    public void AnimatermalMove(Piece piece, List<int> path)
    {
        StartCoroutine(AnimateNormalMove(piece, path));
    }



    #endregion    
    #region Arrow
    /// <summary>
    /// Fires on directionAnim rather than arrowAnim.
    /// </summary>
    void SetArrowUp(Piece player)
    {
        player.directionAnim.SetTrigger("HitUp");
        player.arrowCurrntState = ArrowState.Up;
    }

    /// <summary>
    /// Ones digit 0 means the last cell of a row, so Up. An even tens digit means Right and an odd
    /// one means Left. For example, 20 gives Up, 23 gives Right and 37 gives Left. A trigger fires
    /// only when the stored state changes.
    /// </summary>
    void CheckArrowDirection(Piece piece, int tensCell, int onesCell)
    {
        if (onesCell == 0)
        {
            if (piece.arrowCurrntState != ArrowState.Up)
            {
                piece.arrowAnim.SetTrigger("Up");
                piece.arrowCurrntState = ArrowState.Up;
            }
        }
        else if (tensCell % 2 == 0)
        {
            if (piece.arrowCurrntState != ArrowState.Right)
            {
                piece.arrowAnim.SetTrigger("UpRight");
                piece.arrowCurrntState = ArrowState.Right;
            }
        }
        else if (piece.arrowCurrntState != ArrowState.Left)
        {
            piece.arrowAnim.SetTrigger("UpLeft");
            piece.arrowCurrntState = ArrowState.Left;
        }
    }

    public void SetArrowDirectionTeleport(Piece piece, int cellIndex)
    {
        // Taking % 10 keeps the tens digit in 0 to 9, so cell 100 gives tens 0 and ones 0, which
        // is Up.
        int tensCell = (cellIndex / 10) % 10;
        var onesCell = cellIndex % 10;

        CheckArrowDirection(piece, tensCell, onesCell);
    }

    /// <summary>
    /// Leaving the base (startCell 0) changes nothing, not even the final arrow. Within one tens
    /// group, ones digits that add to 1 mean a row change straight up, such as 20 to 21; otherwise
    /// the x positions decide Left or Right. Across groups, only a one-cell step such as 9 to 10
    /// gets a Left or Right trigger. Longer jumps only update the arrow.
    /// </summary>
    private void AnimatePieceArrow(Piece piece, int startCell, int endCell)
    {
        if (startCell == 0) return;

        var tensStartCell = (startCell / 10) % 10;
        var tensEnddCell = (endCell / 10) % 10;

        var onesStartCell = startCell % 10;
        var onesEnddCell = endCell % 10;

        if (tensStartCell == tensEnddCell)
        {
            if (onesStartCell + onesEnddCell == 1)
            {
                piece.directionAnim.SetTrigger("Up");
            }
            else
            {
                if (CellIndexToPosition(startCell, 0).x > CellIndexToPosition(endCell, 0).x)
                {
                    piece.directionAnim.SetTrigger("Left");
                }
                if (CellIndexToPosition(startCell, 0).x < CellIndexToPosition(endCell, 0).x)
                {
                    piece.directionAnim.SetTrigger("Right");
                }
            }
        }
        else if (Mathf.Abs(startCell - endCell) == 1)
        {
            if (CellIndexToPosition(startCell, 0).x > CellIndexToPosition(endCell, 0).x)
            {
                piece.directionAnim.SetTrigger("Left");
            }
            if (CellIndexToPosition(startCell, 0).x < CellIndexToPosition(endCell, 0).x)
            {
                piece.directionAnim.SetTrigger("Right");
            }
        }

        CheckArrowDirection(piece, tensEnddCell, onesEnddCell);
    }

    private void SetDirection(Vector2 path1, Vector2 path2)
    {

    }


    /// <summary>
    /// With stepTime 0.3, the voice delay is 0.3*0.23/0.3 = 0.23. The two waits add to 0.3 seconds
    /// per cell, so each new move starts just as the one before ends. Unscaled waits ignore
    /// Time.timeScale.
    /// </summary>
    public IEnumerator AnimateNormalMove(Piece piece, List<int> path)
    {
        float stepTime = 0.3f;

        float voiceDElay = stepTime * 0.23f / 0.3f;

        for (int i = 0; i < path.Count; i++)
        {
            StartCoroutine(MoveToCell(piece, CellIndexToPosition(path[i], piece.target.player.role), stepTime));
            AudioManager.PlayMovePiece();
            yield return Utils.WaitForSecondsUnscaled(voiceDElay);
            yield return Utils.WaitForSecondsUnscaled(stepTime - voiceDElay);
        }

    }


    #endregion   
    #region Regular Functions


    /// <summary>
    /// Turns the event's path cells into indices and waits for the whole walk.
    /// </summary>
    public IEnumerator MoveRegular(GameLogic.Piece.Event ev, bool myUser)
    {
        Debug.Log("MoveRegular   -- > ");
        yield return StartCoroutine(AnimateNormalMove(playersPiece[ev.target], ev.path.Select(x => x.index).ToList()));
    }

    /// <summary>
    /// Sets the arrow first and waits a scaled 0.065 seconds. It then starts the 0.135-second move
    /// and holds for an unscaled 0.25 seconds, so the step finishes before the next begins.
    /// </summary>
    public IEnumerator MoveOneStep(GameLogic.Piece.Event ev, bool myUser)
    {

        var voiceDelay = 0.1f;

        var piece = playersPiece[ev.target];
        AnimatePieceArrow(piece, ev.startCell.index, ev.endCell.index);
        yield return new WaitForSeconds(0.065f);
        StartCoroutine(MoveToCell(piece, CellIndexToPosition(ev.endCell.index, piece.target.player.role), stepTime));

        yield return Utils.WaitForSecondsUnscaled(voiceDelay + 0.15f);

    }

    #endregion    
    #region Animations


    public void ScaleLightAnimation(bool start)
    {
        if (start)
        {
            lightAnimator.SetTrigger("Start");
        }
        else
        {
            lightAnimator.SetTrigger("Stop");
        }
    }


    /// <summary>
    /// The start is excluded and the end included, so 3 to 6 gives [4, 5, 6]. When end is not above
    /// start, the result is empty.
    /// </summary>
    public List<int> GeneratePath(int start, int end)
    {
        var result = new List<int>();
        for (int i = start + 1; i <= end; i++)
        {
            result.Add(i);
        }
        return result;
    }


    #endregion  
    #region Helper Functions

    /// <summary>
    /// Hides the two-die set and shows the single-die set, and from then on routes die lookups to
    /// the single set.
    /// </summary>
    public void SetSingleDice()
    {
        numberOfDie = 1;
        foreach (var item in die)
        {
            item.gameObject.SetActive(false);
        }
        foreach (var item in singleDie)
        {
            item.gameObject.SetActive(true);
        }
    }

    #region upate

    public void ShowMyChat(string chatTxt, ReserveChatMsg.Type chatType, float wtime = 3f)
    {
        currentPlayerInfo.ShowChat(chatTxt, chatType, wtime);
        AudioManager.PlayChatBubble();
    }

    /// <summary>
    /// The role must already be in playersInfo, which AddParticipant fills.
    /// </summary>
    public void ShowOppChat(int role, string chatTxt, ReserveChatMsg.Type chatType, float wtime = 3f)
    {
        Debug.Log(" ShowOppChat "+ role+" " +chatTxt);
        playersInfo[role].ShowChat(chatTxt, chatType, wtime);
        AudioManager.PlayChatOther();
    }
    #endregion
    #endregion

    #region  Animation



    Coroutine shake;

    [ContextMenu("Shake")]
    public void ShakeBoard(float duration = 0.3f, float magnitude = 0.05f)
    {
        if (shake != null)
        {
            StopCoroutine(shake);
        }
        shake = StartCoroutine(Utils.Shake(transform, duration, magnitude));
    }
    #endregion

    #region  Snake Tools
    /// <summary>
    /// Uses strict &gt;, so on a tie the first snake found is kept. Returns -1 if no snake has a
    /// positive length.
    /// </summary>
    int LongSnakeIndex()
    {
        float length = 0;
        int index = -1;
        foreach (var snake in snakesDic)
        {
            if (snake.Value.snake.snakeLength > length)
            {
                index = snake.Key;
                length = snake.Value.snake.snakeLength;
            }
        }
        return index;
    }

   /// <summary>
   /// For the values SetSnakeSkin produces (0, 2, 3, 4) this returns 4, 3, 0, 1; any value not
   /// listed gives -1.
   /// </summary>
   private  int SetLongSnakeTexture(int texture)
    {
        switch (texture)
        {
            case 0: return 4;
            case 1: return 3;
            case 2: return 3;
            case 3: return 0;
            case 4: return 1;
            case 5: return 0;
            case 6: return 1;
            default: return -1;
        }
    }
    #endregion
    /// <summary>
    /// Cell indices used only by TestInit.
    /// </summary>
    public Vector2 snakeTestPos;
    /// <summary>
    /// The particle containers are moved onto cells and switched on for the length of their clips.
    /// </summary>
    public GameObject biteContainer;
    public GameObject hitContainer;
    public AnimationClip biteParticle;
    public AnimationClip hitParticle;
    public GameObject arrowContainer;
    public Animator arrowAnimator;
    /// <summary>
    /// Positioned and rotated by SetArrow.
    /// </summary>
    public Transform arrow;


}
