/*
 * Triggers end-of-game effects: star particles by index, a snake animation, repeated confetti and
 * firework bursts, and a gem counter. Each burst coroutine moves its single particle system to a
 * random spot, plays it and waits one main duration before the next burst.
 */
using System.Collections;
using UnityEngine;
using DG.Tweening;

public class StarParticle : MonoBehaviour
{
    public ParticleSystem[] startParticle;
    public Animator snakeAnim;

    public ParticleSystem confetti;
    public ParticleSystem firework;

    public EndGameUI endGameUI;

    public void PlayParticle(int index)
    {
        startParticle[index].gameObject.SetActive(true);
        startParticle[index].Play();
    }

    public void PlaySnake()
    {
        snakeAnim.SetTrigger("Start");
    }

    public void PlayConfetti(int count)
    {
        StartCoroutine(playConfettiIE(count));
    }

    public void PlayFirework(int count)
    {
        StartCoroutine(playFireworkIE(count));
    }

    IEnumerator playConfettiIE(int count)
    {
        for (int i = 0; i < count; i++)
        {
            // The integer Random.Range excludes its max, so x falls between -400 and 399 and y
            // between 730 and 1099.
            confetti.gameObject.transform.localPosition =
                new Vector3(Random.Range(-400, 400), Random.Range(730, 1100), 0);
            confetti.Play();
            yield return new WaitForSeconds(confetti.main.duration);
        }
    }

    IEnumerator playFireworkIE(int count)
    {
        for (int i = 0; i < count; i++)
        {
            firework.gameObject.transform.localPosition =
                new Vector3(Random.Range(-400, 400), Random.Range(730, 1100), 0);
            firework.Play();
            yield return new WaitForSeconds(firework.main.duration);
        }
    }

    public void PlayCounter()
    {
        // addedGem must hold a plain integer, or int.Parse throws. The tween counts a local copy
        // from the current gem count up to the sum over 3 seconds, writes each step to the label,
        // and then calls FixCurrency.
        int lastGem = int.Parse(endGameUI.addedGem.text);
        int currency = GameController.Instance.gameSceneManager.currentGem;
        var total = lastGem + currency;
        DOTween.To(() => currency, x => currency = x, total, 3.0f)
            .OnUpdate(() => { endGameUI.currencyItemTxt.text = currency.ToString(); })
            .OnComplete(() => endGameUI.FixCurrency());
    }

    public void PlayStar(int id)
    {
    }
}
