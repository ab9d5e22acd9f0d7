/*
 * Leaderboard screen with one tab per board type. Each tab's lbId is cast directly to the board
 * type that is requested. Switching tabs scrolls the list to the top, fetches the board, and
 * rebuilds the top-players and nearby-players lists. For boards other than Friends, the prize end
 * time is kept in endTime as seconds since 1970-01-01, and a coroutine counts down to it.
 */
using System.Collections;
using System.Collections.Generic;
using DG.Tweening;
using RALVORIAStandalone.Core.ClientMessage;
using Norvenex.MetaMessage;
using RalbeZa;
using UnityEngine;
using UnityEngine.UI;


public class LeaderBoardManager : MonoBehaviour
{
    public LeaderboardItem leaderboardItemPrefab;
    public Transform bestPlayerContainer;
    public Transform nearPlayerContainer;
    private LeaderBoardTab currentTab;
    public LeaderBoardTab[] lbTAbs;
    public GameObject info;
    public Text infoTime;
    private Coroutine timerCoroutine;
    public GameObject nearContainer;
    public RectTransform scrollviewRTransform;
    public ScrollRect scrollRect;
    public float normalViewportH = 690;
    public float bigViewportH = 1350;
    private List<LeaderboardItem> lbItems = new();
    /// <summary>
    /// Prize end time in seconds since 1970-01-01. It is zero until a board other than Friends has
    /// loaded, and it is not cleared by the Friends board.
    /// </summary>
    private long endTime;
    /// <summary>
    /// When the screen opens again it reselects the last tab. Because SelectTab returns early for
    /// the same tab, the board is not fetched again; only the timer may restart.
    /// </summary>
    private void OnEnable()
    {
        if (currentTab != null)
        {
            SelectTab(currentTab.lbId);
            return;
        }

        SelectTab(0);
    }

    public void SelectTab(int id)
    {
        // Unity stops coroutines when the object is disabled, so the stored end time is used to
        // restart the countdown. This runs before the same-tab check, so it also happens when no
        // new fetch follows.
        if (id != 0 && endTime != 0)
            SetInfo(endTime);
        if (currentTab != null && currentTab.lbId == id)
        {
            return;
        }
        scrollRect.verticalNormalizedPosition = 1;
        currentTab = lbTAbs[id];
        foreach (LeaderBoardTab item in lbTAbs)
        {
            item.ChangeStatus(item.lbId == id);
        }

        // The tab id is cast to the board type, so tab ids must follow the enum's order.
        GetLeaderBoard((Norvenex.Entity.LeaderBoardData.HeaderData.BoardType)id);

    }

    void GetLeaderBoard(Norvenex.Entity.LeaderBoardData.HeaderData.BoardType boardType)
    {
        OverlayCanvas.setLoading(true);
        // The Friends board has no prize timer, so the info area is hidden before the request.
        if (boardType == Norvenex.Entity.LeaderBoardData.HeaderData.BoardType.Friends)
        {
            info.SetActive(false);
        }
        RalbeZa.RalbeZa.Instance.getLeaderBoard(boardType, null, (RPCError er, LeaderBoardResult result) =>
        {
            OverlayCanvas.setLoading(false);
            if (er == null)
            {
                AnalyticsHandler.CheckLeaderBoard(boardType.ToString());
                
                if (boardType != Norvenex.Entity.LeaderBoardData.HeaderData.BoardType.Friends)
                {
                    endTime = result.data.prizeEndTime;
                    SetInfo(result.data.prizeEndTime);
                }

                InitLeaderBoardItems(result.data);
            }
            else
            {
                RemoveItems();
                Dialog.OpenDefault(er.message, null, null);
            }
        });
    }

    /// <summary>
    /// Stops any earlier countdown so only one coroutine writes to infoTime.
    /// </summary>
    void SetInfo(long wtime)
    {
        info.SetActive(true);
        if (timerCoroutine != null)
        {
            StopCoroutine(timerCoroutine);
        }

        timerCoroutine = StartCoroutine(timer(wtime));
    }


    void RemoveItems()
    {
        lbItems.Clear();
        foreach (Transform child in bestPlayerContainer)
        {
            Destroy(child.gameObject);
        }
        foreach (Transform child in nearPlayerContainer)
        {
            Destroy(child.gameObject);
        }
    }

    void InitLeaderBoardItems(Norvenex.Entity.LeaderBoardData lboardData)
    {
        RemoveItems();

        // With a rank of 10 or better there are no nearby rows, so that panel is hidden and the
        // list gets the tall viewport.
        if (lboardData.yourRank <= 10)
        {
            nearContainer.SetActive(false);
            scrollviewRTransform.sizeDelta = new Vector2(scrollviewRTransform.sizeDelta.x, bigViewportH);
        }
        else
        {
            nearContainer.SetActive(true);
            scrollviewRTransform.sizeDelta = new Vector2(scrollviewRTransform.sizeDelta.x, normalViewportH);
        }

        foreach (Norvenex.Entity.LeaderBoardData.LeaderBoardRow row in lboardData.bests)
        {
            LeaderboardItem lbItem = Instantiate(leaderboardItemPrefab, bestPlayerContainer);
            lbItem.Init(row, lboardData);
            lbItems.Add(lbItem);

        }

        if (lboardData.yourRank > 10)
        {
            foreach (Norvenex.Entity.LeaderBoardData.LeaderBoardRow row in lboardData.nears)
            {
                LeaderboardItem lbItem = Instantiate(leaderboardItemPrefab, nearPlayerContainer);
                lbItem.Init(row, lboardData);
                lbItems.Add(lbItem);
            }
        }
    }

    /// <summary>
    /// Turns seconds since 1970-01-01 into a date; for example, 86400 becomes 1970-01-02 00:00.
    /// With a day or more left it shows the day count and refreshes every second. Under a day it
    /// shows hh:mm:ss every half second.
    /// </summary>
    IEnumerator timer(long seconds)
    {
        System.DateTime endTime = new System.DateTime(1970, 1, 1);
        endTime = endTime.AddSeconds(seconds);
        while (endTime > MainApi.CurrentUtc)
        {
            System.TimeSpan span = endTime - MainApi.CurrentUtc;
            if (span.TotalSeconds < 0)
            {
                infoTime.text = "";
                yield return null;
            }
            if (span.Days > 0)
            {
                infoTime.text = span.Days + " روز";
                yield return new WaitForSeconds(1f);
            }
            else
            {
                infoTime.text = span.ToString(@"hh\:mm\:ss");
                yield return new WaitForSeconds(.5f);
            }

        }
    }
}
