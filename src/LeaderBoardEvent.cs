/*
 * Leaderboard screen for the current event. The title and timer visibility come from the event's
 * dates. The board is then fetched from the server and rebuilt as rows in a top-players list and
 * an optional nearby-players list. A coroutine counts down to the board's end time while the timer
 * area is visible. Each tab selection repeats the same sequence: set the tab highlight, set the
 * title, fetch, rebuild.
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


public class LeaderBoardEvent : MonoBehaviour
{
    public LeaderboardItem leaderboardItemPrefab;
    public Transform bestPlayerContainer;
    public Transform nearPlayerContainer;
    private LeaderBoardTab currentTab;
    public LeaderBoardTab[] lbTAbs;
    public GameObject info;
    public GameObject timerContainer;
    public Text infoTime;
    public Text tittle;
    private Coroutine timerCoroutine;
    public GameObject nearContainer;
    public RectTransform scrollviewRTransform;
    public float normalViewportH = 690;
    public float bigViewportH = 1350;
    private List<LeaderboardItem> lbItems = new();
    public EventsManager eventsManager;
    /// <summary>
    /// Every time the screen opens it goes back to the first tab and fetches again.
    /// </summary>
    private void OnEnable()
    {
        SelectTab(0);
    }

    /// <summary>
    /// Whatever tab is chosen, the request is always for the Event board of the current event id.
    /// The tab id only chooses which tab looks selected. SetLBTittle runs before the fetch because
    /// SetInfo in the callback checks whether the timer area is active.
    /// </summary>
    public void SelectTab(int id)
    {
        currentTab = lbTAbs[id];
        foreach (LeaderBoardTab item in lbTAbs)
        {
            item.ChangeStatus(item.lbId == id);
        }
        SetLBTittle();
        GetLeaderBoard(Norvenex.Entity.LeaderBoardData.HeaderData.BoardType.Event, eventsManager.eventData.evGame.id);
    }

    private void SetLBTittle()
    {
        EventGame eventGame = eventsManager.eventData.evGame;
        // The event counts as finished when its finish date has passed but its expiry date has
        // not. In that case the timer area is hidden.
        if (eventGame.expiryDate > MainApi.CurrentUtc && eventGame.finishDate < MainApi.CurrentUtc)
        {
            tittle.text = "رویداد به پایان رسیده است";
            timerContainer.SetActive(false);
        }
        else
        {
            tittle.text = "زمان باقیمانده تا اعلام برترین ها";
            timerContainer.SetActive(true);
        }
    }

    void GetLeaderBoard(Norvenex.Entity.LeaderBoardData.HeaderData.BoardType boardType, string id)
    {
        OverlayCanvas.setLoading(true);
        if (boardType == Norvenex.Entity.LeaderBoardData.HeaderData.BoardType.Friends)
        {
            info.SetActive(false);
        }
        // On success the rows are rebuilt. On error the old rows are cleared and the server
        // message is shown.
        RalbeZa.RalbeZa.Instance.getLeaderBoard(boardType, id, (RPCError er, LeaderBoardResult result) =>
        {
            OverlayCanvas.setLoading(false);
            if (er == null)
            {
                AnalyticsHandler.CheckLeaderBoard(boardType.ToString());
                if (boardType != Norvenex.Entity.LeaderBoardData.HeaderData.BoardType.Friends)
                {
                    SetInfo(result.data.headerData.endTime);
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
    /// Returns early when the title logic has hidden the timer area. Any previous countdown is
    /// stopped first, so only one coroutine updates infoTime.
    /// </summary>
    void SetInfo(System.DateTime wtime)
    {
        if (!timerContainer.activeSelf)
        {
            return;
        }

        info.SetActive(true);
        if (timerCoroutine != null)
        {
            StopCoroutine(timerCoroutine);
        }

        timerCoroutine = StartCoroutine(timer(wtime));
    }


    /// <summary>
    /// Destroy takes effect at the end of the frame, so rows removed here may still be present
    /// until then.
    /// </summary>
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

    /// <summary>
    /// A Win board sets the score label text. A Token board swaps the label for the token icon. Any
    /// other property type leaves the prefab as it is.
    /// </summary>
    void SetRankBaseTxt(LeaderboardItem lbItem, Norvenex.Entity.LeaderBoardData.HeaderData.PropertyType propertyType)
    {
        if (propertyType == Norvenex.Entity.LeaderBoardData.HeaderData.PropertyType.Win)
        {
            lbItem.lbData.winTxt.text = "تعداد برد";
        }
        else if(propertyType == Norvenex.Entity.LeaderBoardData.HeaderData.PropertyType.Token)
        {
            lbItem.lbData.winTxt.gameObject.SetActive(false);
            lbItem.lbData.tokenIcon.gameObject.SetActive(true);
        }
    }
    void InitLeaderBoardItems(Norvenex.Entity.LeaderBoardData lboardData)
    {
        RemoveItems();

        // With a rank of 10 or better, the near panel is hidden and the list is given the tall
        // viewport.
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
            SetRankBaseTxt(lbItem , lboardData.headerData.propertyType);

        }

        // Nearby rows are built only when the player ranks below the top ten. This matches the
        // panel shown above.
        if (lboardData.yourRank > 10)
        {
            foreach (Norvenex.Entity.LeaderBoardData.LeaderBoardRow row in lboardData.nears)
            {
                LeaderboardItem lbItem = Instantiate(leaderboardItemPrefab, nearPlayerContainer);
                lbItem.Init(row, lboardData);
                SetRankBaseTxt(lbItem , lboardData.headerData.propertyType);
                lbItems.Add(lbItem);
            }
        }
    }

    /// <summary>
    /// With a day or more left it shows only the whole day count plus a suffix and refreshes every
    /// second. For example, 1 day 3 hours shows the count 1. Under a day it shows hh:mm:ss and
    /// refreshes every half second, e.g. 05:02:09.
    /// </summary>
    IEnumerator timer(System.DateTime endTime)
    {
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
