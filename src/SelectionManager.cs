/*
 * Runs the offline game setup screen. Each of three opponent seats is set to None, Player or Cpu.
 * Highlight buttons, grayed pieces and the start button reflect those choices and the user's gem
 * balance against the catalog's offline entry fee. Each Set call records a seat, redraws through
 * Init and rechecks whether the game can start. startOfflineGame builds a join list with the user
 * at role 0 and a local bot for each Cpu seat. GoToOfflineGame turns that list into a MatchResult
 * for a new offline terminal, installed as the shared terminal before the match is created. The
 * back button calls Initializer.Reload.
 */
using System;
using System.Collections.Generic;
using GameAnalyticsSDK;
using Norvenex.MetaMessage;
using Norvenex.Entity;
using Norvenex.GameLogic;
using UnityEngine;
using UnityEngine.UI;

public class SelectionManager : MonoBehaviour
{
    public enum GameType
    {
        Offline,
        Online,
        PlayWithFriends
    }

    public enum OfflinePlayerType
    {
        None,
        Player,
        Cpu
    }

    public GameType gameType;

    /// <summary>
    /// One entry per opponent seat; UI seat n, from 1 to 3, is stored at index n-1.
    /// </summary>
    private OfflinePlayerType[] offlinePlayers = new OfflinePlayerType[3];

    // ------------------Offline-----------
    [Space(20f)]
    [Header("Offline")]
    public GrayoutEffect[] spots;
    public Image[] pieces;
    public GameObject[] buttonHighlights;
    public Text tipTxt;
    public Text gemEntry;
    public Button startButton;
    public GrayoutEffect grayoutEffectBtn;
    public Button backButton;

    void Start()
    {
        BackOffline();
    }

    /// <summary>
    /// In offline mode every seat is reset to None each time the screen is enabled, so earlier
    /// choices do not carry over. Each of the three SetNone calls also plays the click sound and
    /// redraws.
    /// </summary>
    void OnEnable()
    {
        Init();
        if (gameType == GameType.Offline)
        {
            for (int i = 1; i < 4; i++)
            {
                SetNone(i);
            }
        }

        CheckBeforeStart();
    }

    void Init(bool skip = false)
    {
        gemEntry.text = (CatalogManager.GetCatalog().offlineEntry).ToString();

        switch (gameType)
        {
            case GameType.Offline:
                // buttonHighlights holds three entries per seat starting at index 1: seat i uses
                // 3i+1 for None, 3i+2 for Player and 3i+3 for Cpu. For example, i = 1 uses 4, 5
                // and 6. The highest index is 9, so the array needs at least ten entries, and
                // entry 0 is never touched here.
                for (int i = 0; i < 3; i++)
                {
                    if (offlinePlayers[i] == OfflinePlayerType.None)
                    {
                        buttonHighlights[3 * i + 1].SetActive(true);
                        pieces[i].color = Color.gray;
                        spots[i].GrayOut = true;
                    }
                    else
                    {
                        buttonHighlights[3 * i + 1].SetActive(false);
                        pieces[i].color = Color.white;
                        spots[i].GrayOut = false;
                    }

                    if (offlinePlayers[i] == OfflinePlayerType.Player)
                    {
                        buttonHighlights[3 * i + 2].SetActive(true);
                    }
                    else
                    {
                        buttonHighlights[3 * i + 2].SetActive(false);
                    }

                    if (offlinePlayers[i] == OfflinePlayerType.Cpu)
                    {
                        buttonHighlights[3 * i + 3].SetActive(true);
                    }
                    else
                    {
                        buttonHighlights[3 * i + 3].SetActive(false);
                    }
                }

                break;
            case GameType.Online:
            case GameType.PlayWithFriends:
                break;
        }
    }

    public void SetNone(int index)
    {
        AudioManager.PlayClickOpen();
        offlinePlayers[index - 1] = OfflinePlayerType.None;

        Init();
        CheckBeforeStart();
    }

    public void SetPlayer(int index)
    {
        AudioManager.PlayClickOpen();
        offlinePlayers[index - 1] = OfflinePlayerType.Player;
        Init();
        CheckBeforeStart();
    }

    public void SetCPU(int index)
    {
        AudioManager.PlayClickOpen();
        offlinePlayers[index - 1] = OfflinePlayerType.Cpu;
        Init();
        CheckBeforeStart();
    }


    void CheckBeforeStart()
    {
        // If user data is null, the gem check is skipped and only the seat check runs. Too few
        // gems disables start and shows the gem tip whatever the seats hold.
        if (UserDataManager.getMyUserData() != null &&
            UserDataManager.getMyUserData().gem < CatalogManager.GetCatalog().offlineEntry)
        {
            startButton.interactable = false;
            grayoutEffectBtn.GrayOut = true;
            gemEntry.color = Color.red;
            tipTxt.gameObject.SetActive(true);
            tipTxt.text = "برای شروع بازی آفلاین الماس کافی ندارید!";
        }
        else
        {
            gemEntry.color = Color.white;
            // The first Cpu seat enables start, hides the tip and stops the loop. Each non-Cpu
            // seat checked before it shows the pick-a-player tip, which that Cpu seat then clears.
            // For None, Cpu, None: index 0 shows the tip, index 1 clears it and enables start, and
            // index 2 is never checked.
            for (var i = 0; i < offlinePlayers.Length; i++)
            {
                if (offlinePlayers[i] == OfflinePlayerType.Cpu)
                {
                    tipTxt.text = "";
                    tipTxt.gameObject.SetActive(false);
                    startButton.interactable = true;
                    grayoutEffectBtn.GrayOut = false;
                    break;
                }

                tipTxt.gameObject.SetActive(true);
                tipTxt.text = "برای شروع بازی لازم است حداقل یک بازیکن دیگر انتخاب کنید";
                continue;
            }
        }
    }

    public void startOfflineGame()
    {
        var users = new List<MatchRequestResponse.JoinData>();
        users.Add(new MatchRequestResponse.JoinData() { role = 0, userId = UserDataManager.getMyUserData().id });
        for (var i = 0; i < 3; i++)
        {
            // The two conditions together match only Cpu seats, so None and Player seats add no
            // entry here.
            if (offlinePlayers[i] != OfflinePlayerType.None &&
                offlinePlayers[i] == OfflinePlayerType.Cpu)
            {
                // Names the bot's user data before it joins; the ids run from local_bot_0 to
                // local_bot_2 by seat index.
                UserDataManager.getUserData("local_bot_" + i).displayName = "bot_" + i;

                // A bot's role is its seat index plus one, so bots take roles 1 to 3 after the
                // user's role 0.
                var bot = new MatchRequestResponse.JoinData { role = i + 1, userId = "local_bot_" + i };
                users.Add(bot);
            }
        }

        var request = new MatchRequestResponse
        {
            users = users
        };
        // A count below two means only the user is in the list.
        if (users.Count < 2)
        {
            tipTxt.gameObject.SetActive(true);
            tipTxt.text = "لطفا حداقل یک حریف انتخاب کنید";
        }
        else
        {
            GoToOfflineGame(request);
        }
    }

    void GoToOfflineGame(MatchRequestResponse request)
    {
        // The same terminal instance goes into both static holders before createMatch is called on
        // it.
        var terminal = new GameOflineTerminal();
        AbstractGameTerminal.terminal = terminal;
        MatchFindingApi.Instance.game_terminal = terminal;

        var userDic = new Dictionary<int, string>();
        int roles = 0;
        // Renumbers the joined roles into consecutive keys in role order. For example, the user at
        // role 0 and bots at roles 1 and 3 become keys 0, 1 and 2. Find returns null for a role
        // with no entry, and that role is skipped.
        for (var i = 0; i < 4; i++)
        {
            var user = request.users.Find(y => y.role == i);
            if (user != null)
            {
                userDic[roles++] = user.userId;
            }
        }


        // The local match uses fixed values: matchId -1, roomId "0" and map 2. Role 0 moves first
        // and role 1 next, starting in WToRoll with a turn window from 0 to 15000.
        var matchResult = new MatchResult
        {
            matchId = -1,
            roomId = "0",
            start_time = MainApi.CurrentUtc.ToTimeStampMilliseconds(),
            users = userDic,
            match = new Match()
            {
                mapId = 2
            },

            game_state = new GameLogic.RoomSectionState()
            {
                turnTime = new GameLogic.TurnTimeData()
                {
                    now = 0, start = 0, end = 15000, picesAnimationTime = 15000
                },
                current_role = 0,
                next_role = 1,
                state = GameLogic.State.WToRoll,
                current_state = new GameLogic.RoomSectionState.CheckPointState()
                {
                    players = new List<GameLogic.Player.State>()
                }
            }
        };

        foreach (var keyValuePair in userDic)
        {
            // Each player's id and role both equal its renumbered key, and every player starts on
            // cell 0.
            matchResult.game_state.current_state.players.Add(new GameLogic.Player.State()
            {
                id = keyValuePair.Key,
                role = keyValuePair.Key,
                cell_idx = 0
            });
        }

        terminal.createMatch(matchResult);
    }

    void BackOffline()
    {
        // Registered once from Start, so later enables do not add a second listener.
        backButton.onClick.AddListener(() => { backActions(); });
    }

    void backActions()
    {
        Initializer.Reload();
    }
}
