/*
 * Fills a prize celebration panel with its title and prize amount, applies a Spine skin, and wires
 * the button to the caller's action.
 */
using DG.Tweening;
using Spine.Unity;
using System;
using UnityEngine;
using UnityEngine.UI;

public class CelebrationManager : MonoBehaviour
{
    public Text title;
    public Button button;
    public Text prizeTxt;
    public SkeletonAnimator skeleton;
   [HideInInspector] public int prize;

    public void Init(string titlemsg, Action action, int prize, string skin)
    {
        this.prize = prize;
        title.text = titlemsg;
        prizeTxt.text = prize.ToString();

        // This empty 0.2 second tween works as a timer, so the skin is set after that delay.
        DOTween.To(x => { }, 0, 1, .2f).OnComplete(() =>
        {
             skeleton.skeleton.SetSkin(skin);
        });

        // Clearing the listeners first stops repeated Init calls from stacking several actions on
        // one button.
        button.onClick.RemoveAllListeners();
        button.onClick.AddListener(() => action());
    }
}
