/*
 * Fills and animates the end-of-match panel. SetText shows a prize line for a winner and plain
 * text otherwise. SetLoseCoop swaps the main text for a list of cooperative winners and their
 * prizes. The animation methods only fire animator triggers, and the lose sequence starts the
 * second animator one second later.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class EndGameUI : MonoBehaviour
{
    public Text endGameTxt;
    public Animator dragonBonesAnim;
    public Animator winAnim;
    public Animator loseAnim;
    public Animator backlight;
    public Text addedGem;
    public Text currencyItemTxt;

    public GameObject coopContainer;
    public Text[] coopWinners;
    public Text[] coopWinnersPrize;
    public Text winnerTittle;
    public Text tokenCount;

    public GameObject TokenInfo;

    [ContextMenu("Text")]
    public void Test()
    {
        string gems = "300";
        endGameTxt.text = "+"+gems+" الماس ";
    }

    public void SetToken(int token)
    {
        tokenCount.text = token.ToString();
        TokenInfo.SetActive(true);
    }

    public void SetText(bool isWinnerDialoge, string endgametxt)
    {
        if (isWinnerDialoge)
        {
            endGameTxt.text = "+"+endgametxt+" الماس ";
            addedGem.text = "+"+endgametxt;
            // Shows the user's current gem total alongside the added amount.
            currencyItemTxt.text = UserDataManager.getMyUserData().gem.ToString();
        }
        else
        {
            endGameTxt.text = endgametxt;
        }
    }
    public void SetLoseCoop(List<string> winnerRoles, List<string> prizes)
    {
        winnerTittle.text = "بازیکنان برنده";

        coopContainer.SetActive(true);
        endGameTxt.transform.parent.gameObject.SetActive(false);

        // Both lists must hold at least coopWinners.Length entries, and coopWinnersPrize must be
        // at least as long as coopWinners.
        for (int i = 0; i < coopWinners.Length; i++)
        {
            coopWinners[i].text = winnerRoles[i];
            coopWinnersPrize[i].text = prizes[i];
        }
    }

    [ContextMenu("TestWin")]
    public void StartWinAnimation()
    {
        winAnim.SetTrigger("Open");
    }
    public void ClaimPrize()
    {
        winAnim.SetTrigger("StartCurrency");
    }
    public void FixCurrency()
    {
        winAnim.SetTrigger("FixCurrency");
    }


    [ContextMenu("TestLose")]
    public void StartLoseAnimation()
    {
        loseAnim.SetTrigger("Open");
        // The dragon animation starts one second after the lose panel opens.
        StartCoroutine( Utils.DoAfterTime(1f, ()=>dragonBonesAnim.SetTrigger("Start"), null));
    }
}
