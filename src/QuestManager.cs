/*
 * Shows a quest panel whose list comes from EmailNewsApi's quest list model, and builds one
 * QuestItem per quest under questsContainer each time that model reports a refresh. OpenPanel
 * plays the scale and fade tweens and calls Init only when the scale-in finishes; Init fetches the
 * list, subscribes to its refresh event and builds the items. One coroutine counts down to the
 * first quest's finish time in timeTxt. When that time passes, it asks the API for the quests
 * again. ClosePanel reverses the tweens and then deactivates the object.
 */
using System.Collections;
using System.Collections.Generic;
using System;
using UnityEngine;
using RALVORIAStandalone.Core.ClientMessage;
using Norvenex.NewsModule.Messages;
using Norvenex.NewsModule;
using UnityEngine.UI;
using DG.Tweening;
using Norvenex.Entity;
public class QuestManager : MonoBehaviour
{
    public Text timeTxt;
    private Coroutine timerCoroutine;
    public Transform questsContainer;
    public QuestItem questItemPrefab;
    public Image backPanel;
    private ListModel<Quest> questDatas;
    /// <summary>
    /// Keeps at most one countdown running. The previous coroutine is stopped before a new one
    /// starts, so repeated refreshes never leave several loops writing to timeTxt.
    /// </summary>
    void SetTimer(DateTime wtime)
    {
        if (this.timerCoroutine != null)
        {
            StopCoroutine(this.timerCoroutine);
            this.timerCoroutine = null;
        }
        this.timerCoroutine = StartCoroutine(this.timer(wtime));
    }
    void Init()
    {
        questDatas = EmailNewsApi.Instance.getQuestList();
        // Subscribed once whatever the list holds; OnDestroy removes this handler.
        questDatas.onRefresh -= onRefreshData;
        questDatas.onRefresh += onRefreshData;
        // With an empty list no timer starts and no items are built.
        if (questDatas.Count < 1)
        {
            return;
        }
        onRefreshData(questDatas);
    }

    void OnDestroy()
    {
        if (questDatas == null)
        {
            return;
        }
        questDatas.onRefresh -= onRefreshData;
    }
    /// <summary>
    /// The countdown always follows the quest at index 0. If the list is empty, the old timer keeps
    /// running, but the items are still cleared. Destroy takes effect at the end of the frame, so
    /// old and new items share the container until then.
    /// </summary>
    void onRefreshData(ListModel<Quest> questDatas)
    {
        if (questDatas.Count > 0)
            SetTimer(questDatas.get(0).finishTime);

        foreach (Transform child in questsContainer)
        {
            Destroy(child.gameObject);
        }

        for (int i = 0; i < questDatas.Count; i++)
        {
            print("Instantiate(questItemPrefab, questsContainer) " + i + "/" + questDatas.Count);
            Instantiate(questItemPrefab, questsContainer)
                .Init(questDatas.get(i));
            print("Instantiate(questItemPrefab, questsContainer)</> " + i + "/" + questDatas.Count);
        }
    }

    /// <summary>
    /// Rewrites the text every half second as hours:minutes:seconds. For example, 1 h 2 min 5 s
    /// left shows 01:02:05. The hh specifier is only the hours part of the span, so days are not
    /// shown. Once MainApi.CurrentUtc reaches endTime, the loop ends and quests are requested from
    /// the API again.
    /// </summary>
    public IEnumerator timer(DateTime endTime)
    {
        while (endTime > MainApi.CurrentUtc)
        {
            TimeSpan span = endTime.Subtract(MainApi.CurrentUtc);
            if (span.TotalSeconds < 0)
            {
                timeTxt.text = "";
                yield return null;
            }
            timeTxt.text = string.Format("{0:hh\\:mm\\:ss}", span);

            yield return new WaitForSeconds(.5f);
        }

        EmailNewsApi.Instance.getQuests((RPCError er, QuestsResponse data) =>
            {
                return;
            }
        );

    }

    /// <summary>
    /// The object is activated in the same call that starts the tweens, so they play on a visible
    /// panel. The quest list is loaded only in the scale-in OnComplete.
    /// </summary>
    public void OpenPanel()
    {
        MenuManager.Instance.LockBack = true;
        backPanel.DOFade(.7f, .5f).From(0);
        transform.DOScale(1, .4f).From(0).SetEase(Ease.OutBack).OnComplete(() =>
        {
            Init();
        });
        gameObject.SetActive(true);
    }

    /// <summary>
    /// Back navigation is unlocked at once, but the object is deactivated only after the 0.4 s
    /// scale-out completes.
    /// </summary>
    public void ClosePanel()
    {
        MenuManager.Instance.LockBack = false;

        backPanel.DOFade(0, .2f);
        transform.DOScale(0, .4f).SetEase(Ease.InBack).OnComplete(() =>
        {
            gameObject.SetActive(false);
        });
    }
    public struct InitData
    {
        public string title;
        public int maxActionNum;
        public int doneActionNum;
        public bool isClaimed;
        public int rewardsNum;

    }
}
