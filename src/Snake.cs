/*
 * Wraps one snake's Spine skeleton and Animator. Teleporter.InitSnake sets its texture and
 * snakeLength, and the methods fire the Idle, Close and Bite triggers, with coroutine forms that
 * add sounds and waits.
 */
using Spine.Unity;
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class Snake : MonoBehaviour
{
    public Animator SnakeAnimator;
    public AnimationClip biteAnimation;
    public AnimationClip closeAnimation;

    public Transform headPos;
    public Transform tailPos;

    public MeshRenderer snakeMesh;

    [HideInInspector()] public float snakeLength;

    public Material[] snakeMaterials;
    public SkeletonAnimator skeletonAnimator;
    public Material originalMaterial;

    /// <summary>
    /// Teleporter.InitSnake calls this on each freshly instantiated snake.
    /// </summary>
    public void SetSnakeTexture(int index)
    {
        if (snakeMaterials != null)
            skeletonAnimator.CustomMaterialOverride.Add(originalMaterial, snakeMaterials[index]);
    }

    public void UpdateSnakeTexture(int index)
    {
        if (snakeMaterials != null)
            Utils.UpdateValue(skeletonAnimator.CustomMaterialOverride, originalMaterial, snakeMaterials[index]);
    }

    public void RunIdle()
    {
        SnakeAnimator.SetTrigger("Idle");
    }

    public IEnumerator RunPlayerClose()
    {
        yield return null;
        AudioManager.PlaySnakePass();
        SnakeAnimator.SetTrigger("Close");
        yield return null;
    }

    public void RunBite()
    {
        SnakeAnimator.SetTrigger("Bite");
    }

    public IEnumerator SnakeBiteCoroutine()
    {
        RunBite();

        // Range(0, 2) returns 0 or 1, so either of the two bite sounds can play.
        switch (UnityEngine.Random.Range(0, 2))
        {
            case 0: AudioManager.PlaySnake1(); break;
            case 1: AudioManager.PlaySnake2(); break;
        }

        // Callers that yield on this coroutine resume after the full bite clip.
        yield return new WaitForSeconds(biteAnimation.length);
    }
}
