/*
 * Plays a chest-opening sequence and then pops the gem reward into view. StartAction waits one
 * clip length before and after each step (the Start trigger, the open sound, the punch sound) and
 * then calls onEnd. Thump shows the gem count and icon at a blown-up scale and starts shrinking
 * them back.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Norvenex.Entity;
using UnityEngine;
using UnityEngine.UI;

public class RibbonChest : MonoBehaviour
{
    Vector3 normalScale = Vector3.one;
    Vector3 zoomedScale = new Vector3(10, 10, 1);
    public Text gemNum;
    public Image gem;
    public Animator animator;
    public AnimationClip animation;

    public IEnumerator StartAction(Action onEnd)
    {
        // Every wait uses the same clip length, so onEnd runs three clip lengths after the
        // coroutine starts; onEnd may be null.
        yield return new WaitForSeconds(animation.length);
        animator.SetTrigger("Start");
        AudioManager.PlayChestOpen();
        yield return new WaitForSeconds(animation.length);
        AudioManager.PlayPunchGem();
        yield return new WaitForSeconds(animation.length);
        onEnd?.Invoke();
    }

    public void Thump()
    {
        gemNum.gameObject.SetActive(true);
        gem.gameObject.SetActive(true);

        gemNum.transform.localScale = zoomedScale;
        // The icon starts at 6x on x and y against 10x for the text, and is scaled to half of
        // normalScale rather than to normalScale.
        gem.transform.localScale = zoomedScale*0.6f;

        StartCoroutine(Utils.ScaleItem(gemNum.transform, normalScale, 0.4f, () =>
            {
                StartCoroutine(Utils.JollyEffect(gemNum.transform, 0.3f,null,3));
            }
        ));
        StartCoroutine(Utils.ScaleItem(gem.transform, normalScale*0.5f, 0.4f, () =>
            {
                StartCoroutine(Utils.JollyEffect(gem.transform, 0.3f,null, 3)); 
            }
        ));
    }
    
}
