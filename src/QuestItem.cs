/*
 * Shows one quest row: the title, the prize on every reward label, a state icon, a progress bar,
 * and one of three state panels chosen by the quest state. Init treats the quest as a NumberQuest
 * to read its progress. In the Done state the claim button calls the server; on success a gem
 * animation runs toward the main currency display, and AfterClaim restyles the row as collected
 * without calling Init again.
 */
using UnityEngine;
using Norvenex.Entity;
using UnityEngine.UI;
using RALVORIAStandalone.Core.ClientMessage;

public class QuestItem : MonoBehaviour
{
    /// <summary>
    /// The panel at index 0 is for Created, 1 for Done and 2 for Collected, as used by SetState and
    /// AfterClaim.
    /// </summary>
    public GameObject[] states;
    public Sprite[] stateIcons;
    public Image sIconImage;
    public Text titleTxt;
    public Text[] rewardTxt;
    public Button claimBtn;
    public Text doneNumsTxt;
    public Image barImage;
    public Image barTopImage;

    /// <summary>
    /// The done colors are applied only in the Collected state; every other state uses the
    /// in-progress colors.
    /// </summary>
    Color doneBarColor = ColorSetter.CodeToColor("af8073");
    Color inProgBarColor = ColorSetter.CodeToColor("09884f");
    Color doneBarTopColor = ColorSetter.CodeToColor("d1b5a3");
    Color inProgBarTopColor = ColorSetter.CodeToColor("0dba70");
    Color doneTxtColor = ColorSetter.CodeToColor("664536");

    Quest initData;
    public void Init(Quest initData)
    {
        this.initData = initData;
        titleTxt.text = initData.title;
        foreach (var rewtxt in rewardTxt)
        {
            rewtxt.text = "" + initData.prize;
        }

        // Icon 0 only for Created; Done and Collected both use icon 1.
        if (initData.state != Quest.State.Created)
        {
            sIconImage.sprite = stateIcons[1];
        }
        else
        {
            sIconImage.sprite = stateIcons[0];
        }
        SetState(initData);

        // The cast to float avoids integer division, so 3 collected out of 5 gives a fill of 0.6.
        barImage.fillAmount = (float)(initData as NumberQuest).colloctedNumber / (initData as NumberQuest).richToNumber;
        doneNumsTxt.text = (initData as NumberQuest).colloctedNumber + "/" + (initData as NumberQuest).richToNumber;


        barImage.color = initData.state == Quest.State.Collected ? doneBarColor : inProgBarColor;
        barTopImage.color = initData.state == Quest.State.Collected ? doneBarTopColor : inProgBarTopColor;
        doneNumsTxt.color = initData.state == Quest.State.Collected ? doneTxtColor : Color.white;

    }

    void DeactivateAllStates()
    {
        foreach (var item in states)
        {
            item.gameObject.SetActive(false);
        }
    }
    void SetState(Quest initData)
    {
        DeactivateAllStates();
        if (initData.state == Quest.State.Created)
        {
            states[0].SetActive(true);
        }
        else if (initData.state == Quest.State.Done)
        {
            states[1].SetActive(true);
            // Listeners are cleared first so that calling Init again does not stack several claim
            // handlers.
            claimBtn.onClick.RemoveAllListeners();
            claimBtn.onClick.AddListener(() => ClaimApi());
        }
        else if (initData.state == Quest.State.Collected)
        {
            states[2].SetActive(true);
        }

    }

    /// <summary>
    /// Applies the same look Init gives a Collected quest, without refreshing the quest data.
    /// </summary>
    void AfterClaim()
    {
        DeactivateAllStates();
        states[2].SetActive(true);

        sIconImage.sprite = stateIcons[1];
        barImage.color = doneBarColor;
        barTopImage.color = doneBarTopColor;
        doneNumsTxt.color = doneTxtColor;

    }


    void ClaimApi()
    {
        // Animation is turned off during the request and turned back on in the callback, whatever
        // the outcome.
        UserDataManager.getMyUserData().animationActive = false;
        OverlayCanvas.setLoading(true);
        EmailNewsApi.Instance.claimQuest(initData, (err, res) =>
        {
            UserDataManager.getMyUserData().animationActive = true;
            OverlayCanvas.setLoading(false);
            // A failure is either a transport error or a false res flag; the dialog shows
            // whichever message applies.
            if (err != null || !res.res)
            {
                Dialog.OpenDefault(err != null ? err.message : res.msg);
            }
            else
            {
                Vector3 targetpos = MenuManager.Instance.mainCurrencyItem.transform.position;
                MenuManager.Instance.StartCoroutine(MenuManager.Instance.SpinGem(claimBtn.transform.position, targetpos, res.addedGem, () =>
                {
                    UserDataManager.getMyUserData().triggerCoinChange();
                    Dialog.OpenDefault(Localize.Get("You got {0} gems", res.addedGem));
                }));

                // Runs right away, while the gem animation is still playing; the coin change is
                // triggered only when that animation ends.
                AfterClaim();
            }
        });

    }

}
