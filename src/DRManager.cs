/*
 * Fills the seven daily-reward tiles from the catalog and the user data and keeps a countdown to
 * the next claim. Init sets each tile's prize label and status, numbers the tiles and restarts the
 * timer. The timer redraws both countdown labels each second and, once the claim time passes,
 * hides the info panel and recomputes every status. DRItem also calls Init after a claim.
 */
using System.Collections;
using System.Collections.Generic;
using RalbeZa;
using UnityEngine;
using UnityEngine.UI;

public class DRManager : MonoBehaviour
{
    public DRItem[] drItems;
    /// <summary>
    /// The loops assume drItems and the catalog's dailyRewards each hold at least seven entries.
    /// </summary>
    const int rewardCycle = 7;
    public Text timeTxt;
    public GameObject info;
    public GameObject clock;
    Coroutine timerCoroutine;
    [HideInInspector] public Coroutine timerMainCoroutine;
    public Text timerMenuTxt;
    public Image giftIcon;
    void Start()
    {
        Init();
    }
    public void Init()
    {
        for (int i = 0; i < rewardCycle; i++)
        {
            drItems[i].gemPrizeNum.text = "+" + CatalogManager.GetCatalog().dailyRewards[i];
            SetStatus(drItems[i]);
        }
        SetDayTittles(UserDataManager.getMyUserData().dailyRewardsCount);
        SetInfo(UserDataManager.getMyUserData().nextDailytime);
    }
    private void SetInfo(System.DateTime targetTime)
    {
        info.SetActive(true);
        // Stops the earlier countdown so that repeated Init calls do not leave two timers writing
        // the same labels.
        if (timerCoroutine != null)
        {
            StopCoroutine(timerCoroutine);
        }
        timerCoroutine = StartCoroutine(timer(targetTime));
    }
    /// <summary>
    /// Numbers the tiles within the current week. Example: nextDayReward 9 gives remainder 2; tiles
    /// 0..2 get 8, 9, 10, then tiles 2..6 are overwritten with 10..14, so the week reads 8..14.
    /// </summary>
    private void SetDayTittles(int nextDayReward)
    {
        int remainder = nextDayReward % rewardCycle;

        int lastdayID = nextDayReward + 1 - remainder;
        for (int i = 0; i <= remainder; i++)
        {
            drItems[i].dayTittle.text = lastdayID.ToString();
            lastdayID++;
        }

        lastdayID = nextDayReward + 1;
        for (int j = remainder; j < rewardCycle; j++)
        {
            drItems[j].dayTittle.text = lastdayID.ToString();
            lastdayID++;
        }
    }
    private void SetStatus(DRItem item)
    {
        // nextRewardDay is the tile due next. Tiles before it are Opened. The tile at it is Ready
        // once nextDailytime has passed and NOTReady before that. Tiles after it are NOTReady.
        // Example: nextRewardDay 3 gives tiles 0..2 Opened and tiles 4..6 NOTReady.
        if (UserDataManager.getMyUserData().nextRewardDay == item.dayId)
        {
            if (UserDataManager.getMyUserData().nextDailytime < MainApi.CurrentUtc)
            {
                item.SetStatus((int)Status.Ready);
            }
            else
            {
                item.SetStatus((int)Status.NOTReady);
            }
        }
        else if (UserDataManager.getMyUserData().nextRewardDay > item.dayId)
        {
            item.SetStatus((int)Status.Opened);
        }
        else
        {
            item.SetStatus((int)Status.NOTReady);
        }
    }
    private IEnumerator timer(System.DateTime target)
    {
        while (MainApi.CurrentUtc < target)
        {
            System.TimeSpan span = target.Subtract(MainApi.CurrentUtc);
            timeTxt.text = span.ToString(@"hh\:mm\:ss");
            timerMenuTxt.text = timeTxt.text;
            yield return new WaitForSeconds(1);
        }
        // Re-evaluating here turns the due tile from NOTReady into Ready without reopening the
        // panel.
        if (MainApi.CurrentUtc >= target)
        {
            info.SetActive(false);
            for (int i = 0; i < rewardCycle; i++)
            {
                SetStatus(drItems[i]);
            }
        }
    }

    /// <summary>
    /// The value order matters, because DRItem.SetStatus uses the cast integer as an index into
    /// statusObjs and chests.
    /// </summary>
    public enum Status
    {
        Opened,
        Ready,
        NOTReady
    }
}
