/*
 * Drives one day tile of the daily-reward week and the full-screen chest sequence it opens.
 * PreparingToOpenChest enlarges the ready chest onto the chest page and asks the server for the
 * prize at the same time, and GetPrize stores the granted amount in addedGem. Taps on touchPlace
 * go to IntractChest, which alternates OpenChest and CloseChest, and touchPlace.raycastTarget is
 * off while each animation runs. CloseChest puts the chest back, refreshes the manager and flies
 * addedGem gems to the currency counter.
 */
using DG.Tweening;
using RalbeZa;
using UnityEngine;
using UnityEngine.UI;

public class DRItem : MonoBehaviour
{
    public Text gemPrizeNum;
    public Text dayTittle;
    public GameObject[] statusObjs;
    public Animator chestAnimator;
    public int dayId;
    public DRManager.Status status;
    public Text dayTxt;

    [Header("Spine")]
    public Material goldMaterial;
    public Spine.Unity.SkeletonAnimator skeletonAnimator;
    public Material originalMaterial;

    public GameObject[] chests;
    public Image chestPage;
    public Transform chestHolder;
    public Canvas canvasChest;
    public RibbonChest ribbonChest;
    public DRManager dRManager;
    public Image touchPlace;
    public GameObject border;
    Vector3 defaultScale;
    public Transform afterClosePos;
    void Start()
    {
        // dayId 6, 13 and so on is the last day of a seven-day cycle, so that tile's Spine
        // skeleton gets the gold material.
        if (dayId % 7 == 6)
        {
            SetGoldTexture();
        }
        // Captured before any enlargement so CloseChest can restore the chest after
        // PreparingToOpenChest multiplies its scale by 3.5.
        defaultScale = chests[1].transform.localScale;
    }

    public void PreparingToOpenChest()
    {
        dRManager.clock.SetActive(false);
        canvasChest.gameObject.SetActive(true);
        StartCoroutine(chestPage.TintCoroutine(true, 0.8f));
        // chests is indexed by the DRManager.Status value (see SetChestSprite), so index 1 is the
        // Ready chest, the only one shown and animated here.
        ActiveAnimationChest();
        StartCoroutine(chests[1].transform.ScaleItem(chests[1].transform.localScale * 3.5f, 0.5f));
        StartCoroutine(chests[1].transform.MoveItem(Vector3.zero, 0.5f, () =>
        {
            chestAnimator.SetTrigger("Shake");
            // Taps are accepted only after the chest has arrived and starts shaking.
            touchPlace.raycastTarget = true;
        }));
        chests[1].transform.parent = chestPage.transform;
        chests[1].transform.localPosition = Vector3.zero;
        // The request runs alongside the animation, and addedGem keeps its earlier value until the
        // callback sets it.
        GetPrize();
    }

    private bool isOpened;

    /// <summary>
    /// The first tap opens the chest and the next closes it; isOpened flips inside OpenChest and
    /// CloseChest.
    /// </summary>
    public void IntractChest()
    {
        if (isOpened)
        {
            CloseChest();
        }
        else
        {
            OpenChest();
        }
    }
    public void OnRaycast()
    {
        touchPlace.raycastTarget = true;
    }
    public void OpenChest()
    {
        Debug.Log("OpenChest!");
        // Off until ribbonChest.StartAction finishes and calls OnRaycast, so a tap during the
        // ribbon animation cannot close the chest early.
        touchPlace.raycastTarget = false;
        ribbonChest.gameObject.SetActive(true);
        // The ribbon shows the amount from this tile's label, not addedGem.
        ribbonChest.gemNum.text = gemPrizeNum.text;
        StartCoroutine(ribbonChest.StartAction(
            () => OnRaycast()));
        chestAnimator.SetTrigger("Open");
        isOpened = true;
    }
    private void CloseChest()
    {
        // Blocks taps for the whole close sequence; it stays off until the next
        // PreparingToOpenChest turns it back on.
        touchPlace.raycastTarget = false;
        isOpened = false;

        StartCoroutine(chests[1].transform.MoveItem(afterClosePos.position, 0.5f));
        StartCoroutine(ribbonChest.transform.parent.MoveItem(afterClosePos.position, 0.5f, () =>
        {
            // Returns the chest to its tile with its original scale and parent, centred.
            chests[1].transform.localScale = defaultScale;
            chests[1].transform.parent = chestHolder.transform;
            chests[1].transform.localPosition = Vector3.zero;
            ribbonChest.gemNum.gameObject.SetActive(false);
            ribbonChest.gem.gameObject.SetActive(false);
            ribbonChest.gameObject.SetActive(false);
            dRManager.clock.SetActive(true);
            // Fades the page to transparent over 0.2 s before hiding the canvas; Init then redraws
            // every tile with the statuses that follow the claim.
            DOTween.ToAlpha(() => chestPage.color, x => chestPage.color = x, 0, 0.2f)
            .OnComplete(() =>
            {
                canvasChest.gameObject.SetActive(false);
                ribbonChest.transform.parent.localPosition = Vector3.zero;
                dRManager.Init();
                chestPage.gameObject.SetActive(false);
                MenuManager.Instance.OpenDailyReward(false);
                // Gems fly only after a successful claim; the callback then marks the currency
                // animation active and fires the coin-change event.
                if (addedGem > 0)
                MenuManager.Instance.StartCoroutine(
                MenuManager.Instance.SpinGem(Vector3.zero, 
                                            MenuManager.Instance.mainCurrencyItem.transform.position,
                                            addedGem,
                                            () => {UserDataManager.getMyUserData().animationActive = true;
                                                    UserDataManager.getMyUserData().triggerCoinChange();}));
            });
        }));
    }

    private void ActiveAnimationChest()
    {
        foreach (var chest in chests)
        {
            chest.gameObject.SetActive(false);
        }
        chests[1].gameObject.SetActive(true);
    }

    public void SetGoldTexture()
    {
        // A material swap is added only when a gold material is assigned; otherwise the tile keeps
        // its normal look.
        if (goldMaterial != null)
            skeletonAnimator.CustomMaterialOverride.Add(originalMaterial, goldMaterial);
    }
    /// <summary>
    /// st is a DRManager.Status value (0 Opened, 1 Ready, 2 NOTReady) and picks the visible entry
    /// of both statusObjs and chests.
    /// </summary>
    public void SetStatus(int st)
    {
        foreach (var obj in statusObjs)
        {
            obj.gameObject.SetActive(false);
        }
        statusObjs[st].gameObject.SetActive(true);
        border.SetActive(false);
        SetChestSprite(st);

        // Ready gets full white text and the border, Opened gets white at 0.6 alpha, and NOTReady
        // leaves the text colours as they were.
        if (st == 1)
        {
            dayTittle.color = Color.white;
            dayTxt.color = Color.white;
            border.SetActive(true);
        }
        else if (st == 0)
        {
            dayTxt.color = Color.white;
            dayTxt.color = new Color(dayTxt.color.r, dayTxt.color.g, dayTxt.color.b, 0.6f);

            dayTittle.color = Color.white;
            dayTittle.color = new Color(dayTittle.color.r, dayTittle.color.g, dayTittle.color.b, 0.6f);
        }
    }

    private int addedGem;
    public void GetPrize()
    {
        RalbeZa.RalbeZa.Instance.sendDailyRewardRequset((er, result) =>
        {
            // On an error or a refusal nothing is added and only a dialog is shown; the chest
            // animation still runs.
            if (er != null || result.res.type != Norvenex.Entity.MyClientUserData.DailyClaclResult.Type.Ok)
            {
                addedGem = 0;
                Dialog.OpenDefault(er != null ? er.message : Localize.Get("Your daily reward is not ready yet"));
                return;
            }
            addedGem = result.res.addedGem;
            Debug.Log("----------------->>>>rS" + result.res.addedGem);
            AnalyticsHandler.EarnedGems(result.res.addedGem, AnalyticsHandler.GemEarnChannel.daily_reward);
            AnalyticsHandler.SetResource(GameAnalyticsSDK.GAResourceFlowType.Source, result.res.addedGem, "DailyReward", dayId.ToString());
            AnalyticsHandler.DailyReward(dayId + 1);

        });
    }

    private void SetChestSprite(int st)
    {
        foreach (var chest in chests)
        {
            chest.SetActive(false);
        }
        chests[st].SetActive(true);
    }
}
