/*
 * Keeps a list of inbox views in step with the shared user inbox model. Start subscribes to the
 * model's add, refresh and remove events and builds the list from its current data, and OnDestroy
 * unsubscribes. views maps each model item to its view so a removal can destroy the right one, and
 * every change updates the empty-inbox placeholder.
 */
using System.Collections;
using System.Collections.Generic;
using Norvenex.Entity;
using Norvenex.NewsModule.Messages;
using UnityEngine;

public class InboxHandler : MonoBehaviour
{
    public Transform       Inboxcontainer; // Assign in inspector
    public InboxItem       inboxItemPrefab; // Assign in inspector
    public NewsManagerUI   newsmanagerUI; // Assign in inspector

    private Dictionary<UserEmailData.UserInboxItem, InboxItem> views = new Dictionary<UserEmailData.UserInboxItem, InboxItem>();

    void Start()
    {
        Debug.Log("news managerUi Awake ");
        EmailNewsApi.Instance.getUserInboxItem().onAdd     += AddItem;
        EmailNewsApi.Instance.getUserInboxItem().onRefresh += RefreshList;
        EmailNewsApi.Instance.getUserInboxItem().onRemove += removeItem;
        RefreshList(EmailNewsApi.Instance.getUserInboxItem());
        StartCoroutine(RefreshContainerLayout());
    }

    void OnDestroy()
    {
        EmailNewsApi.Instance.getUserInboxItem().onAdd     -= AddItem;
        EmailNewsApi.Instance.getUserInboxItem().onRefresh -= RefreshList;
        EmailNewsApi.Instance.getUserInboxItem().onRemove -= removeItem;
    }

    /// <summary>
    /// Waits one frame, then turns the container off and on so its layout is rebuilt with the views
    /// created in Start.
    /// </summary>
    IEnumerator RefreshContainerLayout()
    {
        yield return null;
        Inboxcontainer.gameObject.SetActive(false);
        Inboxcontainer.gameObject.SetActive(true);
    }

    void clearContainer(Transform t)
    {
        // Destroy takes effect at the end of the frame, so the old children are still present
        // while RefreshList adds the new ones.
        foreach (Transform c in t) Destroy(c.gameObject);
    }
    

    private void AddItem(ListModel<UserEmailData.UserInboxItem> sender, UserEmailData.UserInboxItem item)
    {
        Debug.Log("AddEmail " + item.id);
        var itemView = Instantiate(inboxItemPrefab, Inboxcontainer);
        itemView.Init(item);
        if (newsmanagerUI != null) itemView.targetGem = newsmanagerUI.currencyItem.transform.position;
        // Each new view goes to the top of the list, so the item added last shows first.
        itemView.transform.SetAsFirstSibling();
        views[item] = itemView;
        EmptyItem(sender.data.Count == 0);
    }

    private void removeItem(ListModel<UserEmailData.UserInboxItem> sender, UserEmailData.UserInboxItem item)
    {
        Debug.Log("remove " + item.id);
        // An item with no view is only logged.
        if (views.ContainsKey(item))
        {
            Debug.Log("ContainsKey " + item.id);
            Destroy(views[item].gameObject);
            views.Remove(item);
        }
        else
        {
            Debug.Log("not ContainsKey " + item.id);
        }
        EmptyItem(sender.data.Count == 0);
    }

    private void RefreshList(ListModel<UserEmailData.UserInboxItem> sender)
    {
        Debug.Log("RefreshEmails " + sender.Count);
        clearContainer(Inboxcontainer);
        foreach (var item in sender.data)
        {
            AddItem(sender, item);
        }
        EmptyItem(sender.data.Count == 0);
    }

    public void EmptyItem(bool activate)
    {
        // activate shows the placeholder with its fixed message when the model has no items.
        newsmanagerUI.EmptyItem.gameObject.SetActive(activate);
        newsmanagerUI.EmptyTxt.text =  "در حال حاضر پیامی وجود ندارد!";
    }
    
    /// <summary>
    /// Editor context-menu action that adds an unbound view whose button plays the gem animation
    /// toward the currency item, for checking the effect by hand.
    /// </summary>
    [ContextMenu("test")]
    public void TestItem()
    {
        Debug.Log("AddEmail ");
        var inItem = Instantiate(inboxItemPrefab, Inboxcontainer);
        inItem.Collected(false);
        inItem.targetGem = newsmanagerUI.currencyItem.transform.position;
        inItem.button.onClick.AddListener(() =>
        {
            Debug.Log(">>>>>>>>>>>>>>>>>AddListner ");
            StartCoroutine(MenuManager.Instance.SpinGem(inItem.button.transform.position, inItem.targetGem, 300, null));
        });
        inItem.transform.SetAsFirstSibling();
    }
}
