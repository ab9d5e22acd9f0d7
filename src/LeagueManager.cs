/*
 * League screen. A single detail request supplies the title, description, rank, end time and rows.
 * On success the league menu is pushed and the list is rebuilt. The player's own row is added
 * twice: once in the scrolling list and once pinned below it. While the list is not near the top
 * for the player, Update watches the own row's world y against tmp to resize the viewport and show
 * or hide the pinned copy.
 */
using System.Collections;
using System.Collections.Generic;
using DG.Tweening;
using RALVORIAStandalone.Core.ClientMessage;
using Norvenex.Entity;
using Norvenex.MetaMessage;
using RalbeZa;
using UnityEngine;
using UnityEngine.UI;


public class LeagueManager : MonoBehaviour
{
    public LeaderboardItem leaderboardItemPrefab;
    public Transform allPlayerContainer;
    public Transform currentPlayerContainer;
    public Text infoTime;
    public Text timerMenuTxt;
    public Text rankMain;
    public Text rankHeader;
    public Text prizeHeader;
    public Text Tittle;
    public Text description; 
    private LeaderboardItem currentPlayerItem;
    private List<LeaderboardItem> lbItems = new();
    public float normalViewportH = 690;
    public float bigViewportH = 1350;
    public RectTransform scrollviewRTransform;

    /// <summary>
    /// World-space y threshold that Update compares against the player's own row.
    /// </summary>
    public float tmp;
    private Coroutine timerCoroutine;
    /// <summary>
    /// Set when the player ranks in the top four. Update then skips resizing, since the own row
    /// stays in view.
    /// </summary>
    private bool isMyPlayerTop;
    public void Init()
    {
        // Opens the screen only through the fetch callback, so the menu is pushed only after the
        // data has arrived.
        GetLeaderBoard(LeaderBoardData.HeaderData.BoardType.League);
    }

    void GetLeaderBoard(Norvenex.Entity.LeaderBoardData.HeaderData.BoardType boardType)
    {
        OverlayCanvas.setLoading(true);

        RalbeZa.RalbeZa.Instance.getLeagueDetail((RPCError er, LeagueEventDetailResponse result) =>
        {
            OverlayCanvas.setLoading(false);
            if (er == null)
            {
                AnalyticsHandler.CheckLeague(boardType.ToString());
                MenuManager.Instance.PushMenu(MenuManager.Instance.league);
                SetInfo(result.data.headerData.endTime);
                Tittle.text = result.title;
                description.text = result.des;
                rankHeader.text = result.data.yourRank.ToString();
                InitLeaderBoardItems(result.data);
            }
            else
            {
                RemoveItems();
                Dialog.OpenDefault(er.message, null, null);
            }
        });
    }

    void SetInfo(System.DateTime wtime)
    {
        if (timerCoroutine != null)
        {
            StopCoroutine(timerCoroutine);
        }

        timerCoroutine = StartCoroutine(timer(wtime));
    }


    void RemoveItems()
    {
        lbItems.Clear();
        foreach (Transform child in allPlayerContainer)
        {
            Destroy(child.gameObject);
        }
        foreach (Transform child in currentPlayerContainer)
        {
            Destroy(child.gameObject);
        }
    }

    void InitLeaderBoardItems(Norvenex.Entity.LeaderBoardData lboardData)
    {
        RemoveItems();
        isMyPlayerTop = false;
        foreach (Norvenex.Entity.LeaderBoardData.LeaderBoardRow row in lboardData.bests)
        {
            LeaderboardItem lbItem = Instantiate(leaderboardItemPrefab, allPlayerContainer);
            var userData = UserDataManager.getUserData(row.userId);
            // Profiles are requested for each row. Each row gets the cached user data, so it
            // subscribes to that user's changes.
            RalbeZa.RalbeZa.Instance.getUserProfile2(row.userId, new System.TimeSpan(10, 0, 0, 0));
            lbItem.Init(row, lboardData, userData);
            lbItems.Add(lbItem);

            if (row.userId == UserDataManager.getMyUserData().id)
            {
                currentPlayerItem = lbItem;
                // The prize header is set only when there is a prize list whose length covers a
                // positive rank. For example, rank 3 needs at least 3 entries and shows priz[2].
                if (lboardData.priz != null && row.rank > 0 && lboardData.priz.Count >= row.rank)
                {
                    prizeHeader.text = lboardData.priz[(int)(row.rank - 1)].ToString();
                }

                rankMain.text = row.rank.ToString();
                // The pinned copy gets no user data, so it does not follow later profile changes.
                LeaderboardItem pinnedItem = Instantiate(leaderboardItemPrefab, currentPlayerContainer);
                pinnedItem.Init(row, lboardData);
                lbItems.Add(pinnedItem);
            }
        }

        if (lboardData.yourRank <= 4)
        {
            SetScrollSize(true);
            isMyPlayerTop = true;
        }
        else
        {
            SetScrollSize(false);
        }
    }

    /// <summary>
    /// Shows total hours uncapped, followed by mm:ss. For example, 30 h 5 min 9 s shows 30:05:09.
    /// It refreshes every half second.
    /// </summary>
    public IEnumerator timer(System.DateTime endTime)
    {
        while (endTime > MainApi.CurrentUtc)
        {
            System.TimeSpan span = endTime - MainApi.CurrentUtc;
            if (span.TotalSeconds < 0)
            {
                infoTime.text = "";
                yield return null;
            }

            infoTime.text = (int)(span.TotalHours) + ":" + span.ToString(@"mm\:ss");
            yield return new WaitForSeconds(0.5f);
        }
    }

    /// <summary>
    /// Runs every frame. Own row at or below tmp: normal viewport and pinned copy shown. Own row
    /// above tmp: tall viewport and pinned copy hidden.
    /// </summary>
    private void Update()
    {
        if (isMyPlayerTop)
        {
            return;
        }
        if (currentPlayerItem == null)
        {
            return;
        }
        if (currentPlayerItem.transform.position.y <= tmp)
        {

            SetScrollSize(false);
        }
        else if (currentPlayerItem.transform.position.y > tmp)
        {
            SetScrollSize(true);
        }
    }

    /// <summary>
    /// Only one of two states is possible: tall viewport with the pinned row hidden, or normal
    /// viewport with the pinned row shown.
    /// </summary>
    void SetScrollSize(bool higher)
    {
        if (higher)
        {
            scrollviewRTransform.sizeDelta = new Vector2(scrollviewRTransform.sizeDelta.x, bigViewportH);
            currentPlayerContainer.gameObject.SetActive(false);
        }
        else
        {
            scrollviewRTransform.sizeDelta = new Vector2(scrollviewRTransform.sizeDelta.x, normalViewportH);
            currentPlayerContainer.gameObject.SetActive(true);
        }
    }
}
