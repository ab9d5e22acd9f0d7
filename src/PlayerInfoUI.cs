/*
 * Drives one player's HUD panel: role-coloured sprites, turn highlight, clock and timer ring,
 * warning marks, dice, coop badge and chat bubble. Init must run first, since most methods read
 * data, and it also zeroes this role's entry in boardManager.playersToken, which SetInfoActive
 * reads and TokenItem.Collect writes. SetInfoActive swaps between the active-turn look and the
 * idle look, and ForbidPlayer's isUnplayable flag cuts it short after the timer fill reset. A
 * warning passes through UpdateWarnings, then warningAnimation, then a scale-in and finally
 * jollyEffectWarning.
 */
using DG.Tweening;
using LZ4;
using Norvenex.Entity;
using Norvenex.GameLogic;
using Norvenex.GameMessage;
using Spine.Unity;
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine.Events;
using UnityEngine;
using UnityEngine.UI;

public class PlayerInfoUI : MonoBehaviour
{
    /// <summary>
    /// Selects the die set: 2 means oppDie and anything else means dieSingle; SetSingleDice sets it
    /// to 1.
    /// </summary>
    private int diceNumber = 2;

    public PlayerInfo data;

    [HideInInspector()] public float upScaleFactor = 1.1f;
    /// <summary>
    /// Indexed by data.role, like borderColors, timerSprites, tokenCardColors and clockMaterials,
    /// so each of these needs an entry for every role in play.
    /// </summary>
    [HideInInspector()] public Color[] colors = { ColorSetter.CodeToColor("b10800"), ColorSetter.CodeToColor("359300"), ColorSetter.CodeToColor("055999"), ColorSetter.CodeToColor("d85b00") };
    /// <summary>
    /// -1 means no team: the coop badge and the dim badge are only touched when this differs from
    /// -1.
    /// </summary>
    private int teamIndex = -1;

    [Header("Properties")]
    public Image borderImage;

    public Image avatarBack;
    public Image avatar;
    public Image ringMyAvater;
    public Image card;
    public Text username;
    public Sprite[] borderColors;
    public ChatBubble chatBubble;
    public Image timerIndicator;

    public Sprite[] tokenCardColors;
    public Image tokenCard;
    public Text tokenCount;
    public Sprite[] timerSprites;
    public Image[] xWarningImage;
    public GameObject warningContainer;
    public GameObject clockContainer;
    public GameObject tokenContainer;
    public GameObject DimtokenCardOpp;

    public DateTime reconnectionTimeStamp;
    public Transform tokenPlace;
    public OpponentDie[] oppDie;
    public OpponentDie[] dieSingle;

    public Image coopContainer;
    public Image coopIconIm;
    public Sprite[] coopIcons;
    public GameObject oppDieContainer;
    const float smallCardHeight = 280;
    const float bigCardHeight = 315;

    public Material[] clockMaterials;
    public Material originalMaterial;
    public SkeletonAnimator skeletonAnimator;
    public MeshRenderer meshRenderer;
    public Animator clockAnimator;
    const float timerTime = 10.543f;
    private bool animatingWarning = false;

    public Animator timerAnimator;

    public Image dimImageContainer;
    public Image dimBadgeContainer;
    public Image dimImage;
    public Image dimImageToken;
    public Material grayMaterial;
    public Image forbiddenObj;


    /// <summary>
    /// Pending close timer of the chat bubble; ShowChat stops it so an older message's timer cannot
    /// close a newer bubble early.
    /// </summary>
    Coroutine chatCoroutine;
    /// <summary>
    /// Name passed to the chat bubble; changeName leaves it empty on the local user's own panel, so
    /// that bubble shows no sender.
    /// </summary>
    string displayName;


    public OpponentDie[] getActiveDiece()
    {
        if (diceNumber == 2)
            return oppDie;
        return dieSingle;
    }

    public virtual void Init(PlayerInfo info, bool isOnline = false, float maxTime = 15000, int teamIndex = -1)
    {
        data = info;
        this.teamIndex = teamIndex;
        // Zeroed before the SetInfoActive(false) call below, so on that first call the opponent
        // token dim card is left alone because the count is not above 0.
        GameController.Instance.boardManager.playersToken[data.role] = 0;

        if (skeletonAnimator != null)
            skeletonAnimator.CustomMaterialOverride[originalMaterial] = clockMaterials[data.role];

        borderImage.sprite = borderColors[data.role];
        username.text = info.userData.displayName;
        SetInfoActive(false);

        if (timerIndicator != null)
            timerIndicator.sprite = timerSprites[data.role];

        if (!data.isCurrentUser)
        {
            foreach (OpponentDie die in oppDie)
                die.SetDiceColor(data.role);

            foreach (OpponentDie die in dieSingle)
                die.SetDiceColor(data.role);
        }

        if (tokenCard != null)
            tokenCard.sprite = tokenCardColors[data.role];

        // Subscribes to name changes; nothing here unsubscribes, so the handler lives as long as
        // userData does. The chat bubble's name is set now, for chat before any change comes.
        info.userData.changeHandler += changeName;
        changeName(info.userData, EventArgs.Empty);

        avatar.sprite = ResourceManager.LoadAvatar(info.userData.avatarId);

        if (teamIndex != -1)
        {
            coopContainer.gameObject.SetActive(true);

            // Icon 0 marks a teammate (this panel is the local player's, or its team matches the
            // local player's teamId), icon 1 an opposing team.
            if (data.isCurrentUser || GameController.Instance.gameLogic.myPlayer.teamId == teamIndex)
                coopIconIm.sprite = coopIcons[0];
            else
                coopIconIm.sprite = coopIcons[1];

            coopContainer.color = colors[data.role];
        }
    }

    public void SetSingleDice()
    {
        diceNumber = 1;

        foreach (OpponentDie die in oppDie)
            die.gameObject.SetActive(false);

        foreach (OpponentDie die in dieSingle)
            die.gameObject.SetActive(true);
    }

    public void SetInfoActive(bool activate)
    {
        // The reset happens before the unplayable check, so even a forbidden panel shows a full
        // timer ring.
        timerIndicator.fillAmount = 1;
        if (data.isUnplayable)
            return;

        // The token dim card is only toggled for opponents holding tokens, and it is hidden while
        // their turn is active.
        if (!data.isCurrentUser && GameController.Instance.boardManager.playersToken[data.role] > 0)
            DimtokenCardOpp.gameObject.SetActive(!activate);
        dimImageContainer.gameObject.SetActive(!activate);
        if (teamIndex != -1)
            dimBadgeContainer.gameObject.SetActive(!activate);

        if (activate)
        {
            var turnSeconds = GameController.Instance.gameLogic.maxTurnTime / 1000;
            // For maxTurnTime 15000, turnSeconds is 15 and the speed is 10.543 / 15 ≈ 0.703.
            clockAnimator.speed = timerTime / turnSeconds;

            ChangePlayerCardSize(bigCardHeight);
            clockContainer.SetActive(true);
            clockAnimator.SetTrigger("Start15Sec");
            avatarBack.color = colors[data.role];

            // Active panels grow to 1.1 times their size; the idle branch puts the scale back to
            // 1.
            transform.localScale = upScaleFactor * Vector3.one;
            if (!data.isCurrentUser)
            {
                warningContainer.SetActive(true);
                TurnOppDieOn(activate);
                jollyEffect();
            }
            else //TIMER
            {
                // Local player: enabling timerAnimator lets UpdateTimer drive its Pulse value
                // during the turn.
                AudioManager.StopTimer();
                timerAnimator.enabled = true;
            }
        }
        else
        {
            clockAnimator.SetTrigger("Stop15Sec");
            clockContainer.SetActive(false);
            ChangePlayerCardSize(smallCardHeight);
            avatarBack.color = changeColor(colors[data.role]);

            transform.localScale = Vector3.one;

            SetWarnningDefault();
            if (!data.isCurrentUser)
            {
                warningContainer.SetActive(false);

                TurnOppDieOn(activate);
            }
            else //TIMER
            {
                Debug.Log("TimerOff");
                timerAnimator.enabled = false;
                AudioManager.StopTimer();
            }
        }
    }

    private void ChangePlayerCardSize(float height)
    {
        // The local player's card keeps its size; opponent cards change height only, and their
        // width is kept.
        if (!data.isCurrentUser)
        {
            card.rectTransform.sizeDelta = new Vector2(card.rectTransform.sizeDelta.x, height);
            borderImage.rectTransform.sizeDelta = new Vector2(borderImage.rectTransform.sizeDelta.x, height);
        }
    }

    public void ChangeObjsColor(Color cl)
    {
        card.color = cl;
        avatar.color = cl;
        timerIndicator.color = cl;

        borderImage.color = cl;
        // The ring is tinted only on the local player's panel when there is no team, judged by
        // data.teamIndex rather than the teamIndex field.
        if (data.isCurrentUser && data.teamIndex == -1)
            ringMyAvater.color = cl;
    }

    public void TurnOppDieOn(bool on)
    {
        oppDieContainer.SetActive(on);
    }

    public void UpdateTimer(int spendTime, int totalTime, bool haveAction)
    {
        // The fill falls from 1 toward 0 as time is spent: 5000 of 15000 leaves 0.667. The
        // division is in float, so a zero totalTime does not throw.
        if (haveAction)
            timerIndicator.fillAmount = 1f - ((float)spendTime / totalTime);

        if (data.isCurrentUser)
        {
            if (haveAction)
                timerAnimator.SetFloat("Pulse", timerIndicator.fillAmount);
            else
                timerAnimator.enabled = false;
        }
    }

    /// <summary>
    /// Looks up the clock_1 slot, gives it this role's clock material on first use, then sets its
    /// _FillPhase to 0.2 when dimming or to 0 otherwise.
    /// </summary>
    void dimClock(bool isDimming)
    {
        Spine.Slot slotToReplace = skeletonAnimator.Skeleton.FindSlot("clock_1");
        if (!skeletonAnimator.CustomSlotMaterials.ContainsKey(slotToReplace))
            skeletonAnimator.CustomSlotMaterials[slotToReplace] = clockMaterials[data.role];

        if (isDimming)
            skeletonAnimator.CustomSlotMaterials[slotToReplace].SetFloat("_FillPhase", .2f);
        else
            skeletonAnimator.CustomSlotMaterials[slotToReplace].SetFloat("_FillPhase", 0);
    }

    /// <summary>
    /// Editor action that ungrays the panel and turns it on. isUnplayable keeps its value, so on a
    /// forbidden panel SetInfoActive(true) still stops after the fill reset.
    /// </summary>
    [ContextMenu("Gray")]
    public void Grayy()
    {
        GrayCard(false);
        forbiddenObj.gameObject.SetActive(false);
        forbiddenObj.material = null;
        SetInfoActive(true);
        dimImageContainer.gameObject.SetActive(false);
        dimBadgeContainer.gameObject.SetActive(false);
    }

    public void GrayCard(bool graying)
    {
        Material mat;
        if (graying)
            mat = grayMaterial;
        else
            mat = null;

        // Covers every active Graphic below this object, since GetComponentsInChildren skips
        // inactive ones by default; a null material restores each Graphic's default.
        foreach (var item in this.GetComponentsInChildren<Graphic>())
        {
            item.material = mat;
        }
    }

    /// <summary>
    /// Grays or restores the card. While isUnplayable is set, SetInfoActive returns early after
    /// resetting the fill.
    /// </summary>
    public void ForbidPlayer(bool yes)
    {
        GrayCard(yes);
        forbiddenObj.gameObject.SetActive(yes);
        forbiddenObj.material = null;
        // isUnplayable is written last. Forbidding still runs the full idle switch, while lifting
        // a forbid calls SetInfoActive(true) with the flag still set, so only the fill resets.
        SetInfoActive(!yes);
        dimImageContainer.gameObject.SetActive(!yes);
        if (teamIndex != -1)
            dimBadgeContainer.gameObject.SetActive(!yes);
        data.isUnplayable = yes;
    }

    /// <summary>
    /// Takes the warnings left (its caller passes remain_warnings) and turns them into the count
    /// of penalty images to colour; for 3 images and 2 warnings left it passes 1.
    /// </summary>
    public void UpdateWarnings(int penalties)
    {
        // warningInd must be between 1 and the image count, because warningAnimation indexes the
        // image at warningInd - 1.
        int warningInd = xWarningImage.Length - penalties;
        StartCoroutine(warningAnimation(warningInd));
    }

    public void SetWarnningDefault()
    {
        foreach (var item in xWarningImage)
        {
            item.transform.localScale = Vector3.one;
        }
    }

    /// <summary>
    /// Halves each colour channel and forces alpha to 1, so for example (0.8, 0.4, 0.2) becomes
    /// (0.4, 0.2, 0.1).
    /// </summary>
    Color changeColor(Color clr)
    {
        clr = clr / 2;
        clr.a = 1;
        return clr;
    }

    IEnumerator warningAnimation(int warnings)
    {
        if (warnings > 3)
            yield return null;

        // The target scale is read before the newest mark is set to 10 × 10, so ScaleItem shrinks
        // it back to its normal size over 0.3.
        var scale = xWarningImage[warnings - 1].transform.localScale;
        Vector3 scaleSmall = new Vector3(10, 10, 1);

        for (int i = 0; i < warnings; i++)
        {
            xWarningImage[i].color = new Color(Color.red.r, Color.red.g, Color.red.b, 1);
        }
        xWarningImage[warnings - 1].transform.localScale = scaleSmall;

        // For warnings 2, marks 0 and 1 turn opaque red and mark 1 pops in; once the scale-in
        // finishes, the buzz and the wobble start in their own coroutine.
        yield return StartCoroutine(Utils.ScaleItem(xWarningImage[warnings - 1].transform, scale, 0.3f, () => { StartCoroutine(jollyEffectWarning(warnings)); }, false));
    }

    IEnumerator jollyEffectWarning(int warnings)
    {
        AudioManager.PlayTimeOutBuzz();
        yield return StartCoroutine(Utils.JollyEffect(xWarningImage[warnings - 1].transform, .5f));
        animatingWarning = false;
    }

    public void jollyEffect()
    {
        StartCoroutine(Utils.JollyEffect(transform, .5f));
    }

    public void changeName(UserDataEsencial sender, EventArgs args)
    {
        username.text = sender.displayName;
        displayName = sender.id == UserDataManager.getMyUserData().id ? string.Empty : sender.displayName;
    }

    public void ShowChat(string txt, ReserveChatMsg.Type chatType, float wTime)
    {
        // A player missing from chatEnables counts as allowed; only an explicit false mutes them.
        if (GameController.Instance.gameSceneManager.chatEnables.ContainsKey(data.userData)
            && GameController.Instance.gameSceneManager.chatEnables[data.userData] == false)
            return;

        if (chatCoroutine != null)
            StopCoroutine(chatCoroutine);

        chatBubble.gameObject.SetActive(false);

        if (chatType == ReserveChatMsg.Type.Emoji)
            chatBubble.SetEmoji(int.Parse(txt));
        else
            chatBubble.SetTxt(txt, displayName);

        chatBubble.gameObject.SetActive(true);
        // After wTime the bubble's animator gets Close; the kept handle lets the next message
        // cancel this.
        chatCoroutine = StartCoroutine(Utils.DoAfterTime(wTime, () => { chatBubble.chatAnimator.SetTrigger("Close"); }));
    }

    [ContextMenu("SendChat")]
    public void SendTestChat()
    {
        chatBubble.SetEmoji(1);
        chatBubble.gameObject.SetActive(true);
    }

    public void OpenAddFriendData()
    {
        // The add-friend box opens only when the local user's tutorialState is 1.
        if (UserDataManager.getMyUserData().tutorialState == 1)
            GameController.Instance.gameSceneManager.addFriendData.OpenBox(data);
    }
}
