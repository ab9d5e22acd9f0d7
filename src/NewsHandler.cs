/*
 * Mirrors the shared news list into a container. Start subscribes to the list's add and refresh
 * events and builds the initial items, and OnDestroy unsubscribes them. Each item is instantiated
 * from a prefab and gets the currency item's position as its gem target. The empty placeholder is
 * shown only while the list has no data.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using Norvenex.Entity;
using Norvenex;
using Norvenex.MetaMessage;
public class NewsHandler : MonoBehaviour
{
    public Transform newscontainer;
    public NewsItem newsItemPrefab;
    public NewsManagerUI newsmanagerUI;
    void Start()
    {
        Debug.Log("news managerUi start ");
        // OnDestroy removes these handlers again.
        EmailNewsApi.Instance.getNewsList().onAdd += AddItem;
        EmailNewsApi.Instance.getNewsList().onRefresh += RefreshList;

        RefreshList(EmailNewsApi.Instance.getNewsList());
    }
    void OnDestroy()
    {
        EmailNewsApi.Instance.getNewsList().onAdd -= AddItem;
        EmailNewsApi.Instance.getNewsList().onRefresh -= RefreshList;
    }
    void clearContainer(Transform t)
    {
        foreach (Transform child in t)
        {
            Destroy(child.gameObject);
        }
    }
    void AddItem(ListModel<News> sender  ,News item)
    {
        Debug.Log("AddItem news "+item.id);
        NewsItem currentItem = Instantiate(newsItemPrefab, newscontainer);
        currentItem.Init(item);
        currentItem.targetGem = newsmanagerUI.currencyItem.transform.position;
        // New items go to the top, so a refresh that adds the data in order leaves the last entry
        // first.
        currentItem.transform.SetAsFirstSibling();

        EmptyItem(sender.data.Count == 0);

        StartCoroutine(RefreshContainerLayout());
    }
    IEnumerator RefreshContainerLayout()
    {
        // Waits one frame, then deactivates and reactivates the container. Every added item starts
        // its own run of this.
        yield return null;

        
        newscontainer.gameObject.SetActive(false);
        newscontainer.gameObject.SetActive(true);
    }
    void RefreshList(ListModel<News> sender)
    {
        Debug.Log("Refreshnews "+sender.Count);
        // Destroy removes the old children only at the end of the frame, after the new items have
        // already been added.
        clearContainer(newscontainer);
        foreach (News item in sender.data)
        {
            AddItem(sender,item);
        }
        EmptyItem(sender.data.Count == 0);
    }
    public void EmptyItem(bool activate)
    {
        newsmanagerUI.EmptyItem.gameObject.SetActive(activate);
        newsmanagerUI.EmptyTxt.text = "در حال حاضر خبری وجود ندارد!";

    }
}
