/*
 * Shows the player's gem count and follows the user data's change event, subscribing in Start and
 * unsubscribing in OnDestroy. In matchmaking mode a change is shown as a count-up from the value
 * stored under the CurrentGem PlayerPrefs key, which then saves the new total.
 */
using DG.Tweening;
using Norvenex.Entity;
using System;
using System.Collections;
using UnityEngine;
using UnityEngine.UI;

public class CurrencyItem : MonoBehaviour
{
    public Text currencyTxt;
    public long curgem;
    public bool isMatchMacking;

    private void Start()
    {
        if (UserDataManager.getMyUserData() != null)
        {
            currencyTxt.text = UserDataManager.getMyUserData().gem.ToString();
            UserDataManager.getMyUserData().coinChangeHandler += ChangeTxt;
        }
    }

    public void ChangeTxt(MyClientUserData sender, EventArgs args)
    {
        // Changes are ignored unless the sender has animationActive set.
        if (!sender.animationActive)
            return;

        if (!isMatchMacking)
        {
            Debug.Log("CurrencyItem.ChangeTxt");
             currencyTxt.text = sender.gem.ToString();
            return;
        }

        Debug.Log("CurrencyItem.ChangeTxtAnim");

        SetCounter((int)sender.gem, 1.5f);
        
    }

    void SetCounter(int targetGem,float duration)
    {
        int currentGem = PlayerPrefs.GetInt("CurrentGem");

        // When the stored value is missing or 0, nothing is animated and the text keeps its old
        // value.
        if (currentGem == 0)
            return;

        // While counting, the item is scaled to 1.3x and the text follows the tweened value. When
        // the tween ends, the scale resets and the target is saved.
        DOTween.To(() => currentGem, x => currentGem = x, targetGem, duration)
            .OnStart(() => { this.transform.localScale = Vector3.one * 1.3f; })
            .OnUpdate(() => { currencyTxt.text = currentGem.ToString(); })
            .OnComplete(() => { PlayerPrefs.SetInt("CurrentGem", targetGem); this.transform.localScale = Vector3.one; });
    }

    public void UpdateCurrency(MyClientUserData sender, float animTime = 1.5f)
    {
    }

    private void OnDestroy()
    {
        if (UserDataManager.getMyUserData() != null)
            UserDataManager.getMyUserData().coinChangeHandler -= ChangeTxt;
    }

    IEnumerator counterAnim(long currentGem, long finalGem, float totalTime)
    {
        this.gameObject.SetActive(true);

        // Takes about one step per 0.017 s frame, so 1.5 s gives 89 steps. Each step adds the
        // remaining amount divided by the steps left, plus a random extra while more than two
        // steps and more than 10 gems remain.
        int step_size = (int)(totalTime / 0.017f) + 1;

        System.Random rnd = new System.Random();
        
        while (step_size > 0)
        {
            long remaining = finalGem - currentGem;

            if (remaining == 0)
                yield break;

            long adder = remaining / step_size;
            
            if (step_size > 2 && remaining > 10)
                adder += rnd.Next((int)remaining / 2);

            currentGem += adder;
            currencyTxt.text = currentGem.ToString();

            yield return new WaitForEndOfFrame();
            step_size--;
        }
        currencyTxt.text = finalGem.ToString();
        curgem = finalGem;
    }
}
