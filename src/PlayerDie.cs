/*
 * Adds touch handling, a question-mark marker, highlight tints and an Animator driven by trigger
 * hashes to GenericDie. A private State tracks where the die sits, so repeated calls do not replay
 * the same animation. turnId lets a new turn replay the ready-to-roll trigger even when the state
 * already matches. Touching selects the die and asks GameController to roll, unless a landing is
 * still running.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using Norvenex.Entity;
using System;

public class PlayerDie : GenericDie
{
    public BoxCollider2D boxCollider;
    public GameObject questionMarkObj;
    public SpriteRenderer qMarkSpr;

    public SpriteRenderer[] highlights;
    public Animator dieAnimator;
    public string[] triggers;
    /// <summary>
    /// Filled in Awake. Indices must follow the Inspector order of triggers; StartRolling uses
    /// index 7, so at least eight names are needed.
    /// </summary>
    [HideInInspector] public int[] triggerHashes;

    State state;


    void Awake()
    {
        triggerHashes = new int[triggers.Length];
        for (int i = 0; i < triggers.Length; i++)
        {
            triggerHashes[i] = Animator.StringToHash(triggers[i]);
        }
    }
    private enum State
    {
        InBase = 0,
        WToRol = 1,
        WToPlay = 2,
        UnPlayable = 3,
        Played = 4
    }
    /// <summary>
    /// Fires the trigger with the select sound and finishes after one frame, so callers can yield
    /// on it.
    /// </summary>
    public IEnumerator StompDie()
    {
        AudioManager.PlayDieSelect();
        dieAnimator.SetTrigger(triggerHashes[4]);
        yield return null;
    }
    /// <summary>
    /// Calls ReadyMyPlayerDiceToRoll for turnId and finishes one frame later.
    /// </summary>
    public IEnumerator setWToPlay(int turnId)
    {
        ReadyMyPlayerDiceToRoll(turnId);
        yield return null;
    }

    /// <summary>
    /// Same 0 to 3 mapping as SetDiceColor: the marker gets the base shade and the highlights get
    /// the 1 and 2 shades. Other indices change nothing.
    /// </summary>
    private void SetQMarkColor(int teamIndex)
    {

        switch (teamIndex)
        {

            case 0:
                qMarkSpr.color = red;
                SethighlightColor(red1, red2);
                break;
            case 1:
                qMarkSpr.color = green;
                SethighlightColor(green1, green2);
                break;
            case 2:
                qMarkSpr.color = blue;
                SethighlightColor(blue1, blue2);
                break;
            case 3:
                qMarkSpr.color = yellow;
                SethighlightColor(yellow1, yellow2);
                break;

        };
    }

    public override void SetDiceColor(int teamIndex)
    {
        base.SetDiceColor(teamIndex);
        SetQMarkColor(teamIndex);
    }
    /// <summary>
    /// Needs at least two highlight renderers.
    /// </summary>
    void SethighlightColor(Color cl1, Color cl2)
    {
        highlights[0].color = cl1;
        highlights[1].color = cl2;
    }
    /// <summary>
    /// Starts at -1, so any real turn id differs from it.
    /// </summary>
    private int turnId = -1;
    /// <summary>
    /// Ignored without a logic target or while rolling is set by a landing. Otherwise it selects
    /// this die by diceIndex, then requests the roll, in that order.
    /// </summary>
    public void OnTouched()
    {
        UnityEngine.Debug.Log("OnTouched");
        if (target == null) return;
        Debug.Log("OnTouched " + target.state+" "+rolling+" "+target);
        if (rolling) return;
        GameController.Instance.OnDieSelect(diceIndex);
        GameController.Instance.RollDie();
    }
   
    public void WtoSelect()
    {

        dieAnimator.SetTrigger(triggerHashes[3]);
    }
    public void ShakeStomp()
    {
        StartCoroutine(Utils.Shake(transform, 0.3f, 0.1f));
    }

    public void ReadyToRoll()
    {
        GameController.Instance.SetTouchPlace(true);
        dieAnimator.SetTrigger(triggerHashes[1]);
    }
    /// <summary>
    /// Moves to WToPlay as soon as rolling starts, hides the question mark and turns off the touch
    /// place that ReadyToRoll turned on.
    /// </summary>
    public override void StartRolling()
    {
        state = State.WToPlay;
        dieAnimator.SetTrigger(triggerHashes[7]);
        base.StartRolling();
        questionMarkObj.SetActive(false);
        GameController.Instance.SetTouchPlace(false);
    }

    /// <summary>
    /// When the logic's current role is not this die's owner, the die is sent back to base first.
    /// WToPlay and UnPlayable are mirrored into the local state; other states leave it as is. The
    /// landing itself runs in GenericDie.
    /// </summary>
    public override void StopRotating(int val, Norvenex.GameLogic.GameLogic.Dice.State pstate, float waitTime = 1, System.Action onEnd = null)
    {
        Debug.Log("StopRottating");

        if (target.logic.currentRole != ownerPlayerId)
        {
            BackDieToBase();
        }
        if (pstate == Norvenex.GameLogic.GameLogic.Dice.State.WToPlay)
        {
            state = State.WToPlay;
        }
        if (pstate == Norvenex.GameLogic.GameLogic.Dice.State.UnPlayable)
        {
            state = State.UnPlayable;

        }
        base.StopRotating(val, pstate, waitTime, onEnd);
    }
    public override void setValueWithouAnimation(int val = 1)
    {
        base.setValueWithouAnimation(val);
    }

    /// <summary>
    /// Fires the return trigger only when the die is not already InBase, so calling it twice
    /// animates once.
    /// </summary>
    public void BackDieToBase()
    {
        if (state != State.InBase)
        {
            dieAnimator.SetTrigger(triggerHashes[5]);
        }

        state = State.InBase;

    }
    /// <summary>
    /// Fires trigger 0 unless the die is already waiting for this same turn. Two calls with turn 5
    /// animate once, and a later call with turn 6 animates again.
    /// </summary>
    public void ReadyMyPlayerDiceToRoll(int turnId)
    {
        if (state != State.WToRol || turnId != this.turnId)
        {
            dieAnimator.SetTrigger(triggerHashes[0]);
        }
        this.turnId = turnId;
        state = State.WToRol;
    }

    /// <summary>
    /// The parameter shadows the field, so the field is written through this. WToPlay fires the
    /// ready-to-play trigger, UnPlayable returns the die to base, and other states do nothing.
    /// </summary>
    public void setReadyToPlay(Norvenex.GameLogic.GameLogic.Dice.State state)
    {
        Debug.Log("setReadyToPlay " + state);
        if (state == Norvenex.GameLogic.GameLogic.Dice.State.WToPlay)
        {
            dieAnimator.SetTrigger(triggerHashes[2]);
            this.state = State.WToPlay;
        }
        if (state == Norvenex.GameLogic.GameLogic.Dice.State.UnPlayable)
        {
            BackDieToBase();
            this.state = State.InBase;

        }
    }

}
