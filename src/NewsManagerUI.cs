/*
 * Switches the news window between its tabs: id 0 shows news, 1 the inbox, and any other id the
 * about panel. Selecting the news or inbox tab marks every item as no longer new and clears the
 * active flag on items that can lapse. It then resets the lists' new-item state and saves before
 * updating the empty placeholder.
 */
using UnityEngine;
using UnityEngine.UI;
using Firebase.Analytics;

public class NewsManagerUI : MonoBehaviour
{
    NewsTab currentTab;

    public NewsTab[] newsTabs;
    public GameObject About;
    public GameObject EmptyItem;
    public Text EmptyTxt;

    public InboxHandler inboxHandler;
    public NewsHandler newsHandler;
    public GameObject currencyItem;

    private void OnDestroy()
    {
    }
    private void OnEnable()
    {
        if (currentTab != null)
        {
            SelectTab(currentTab.id);
            return;
        }
        // Without a remembered tab, enabling opens the news tab.
        SelectTab(0);
    }

    public void SelectTab(int id)
    {
        if (currentTab != null && currentTab.id == id) return;
        // id indexes newsTabs directly, so it must lie within the array.
        currentTab = newsTabs[id];

        foreach (var item in newsTabs)
        {
            item.ChangeStatus(item.id == id);
        }

        if (id == 0)
        {
            setDeactive();
            newsHandler.gameObject.SetActive(true);
            var newsItems = EmailNewsApi.Instance.getNewsList().data;
            for (int i = 0; i < newsItems.Count; i++)
            {
                var news = newsItems[i];
                news.isNew = false;
                // Only news whose dactiveLevel is Never keeps its active flag.
                if (news.dactiveLevel != Norvenex.Entity.News.DactiveLevel.Never)
                {
                    news.active = false;
                }
            }
            EmailNewsApi.Instance.getNewsList().resetNews();
            EmailNewsApi.Instance.saveAll();
            newsHandler.EmptyItem(newsItems.Count == 0);
        }
        else if (id == 1)
        {
            setDeactive();
            inboxHandler.gameObject.SetActive(true);

            var inboxItems = EmailNewsApi.Instance.getUserInboxItem().data;
            for (int i = 0; i < inboxItems.Count; i++)
            {
                var item = inboxItems[i];
                item.isNew = false;
                // Only items of the Email type lose their active flag, and other inbox items keep
                // it.
                if (item is Norvenex.Entity.UserEmailData.Email)
                {
                    item.active = false;
                }
            }

            EmailNewsApi.Instance.getEmailsList().resetNews();
            EmailNewsApi.Instance.claimList.resetNews();
            EmailNewsApi.Instance.saveAllEmail();
            inboxHandler.EmptyItem(inboxItems.Count == 0);
        }
        else
        {
            setDeactive();
            About.SetActive(true);
        }
    }
    /// <summary>
    /// Hides all three panels and the empty placeholder, so only the chosen tab's content shows
    /// afterwards.
    /// </summary>
    void setDeactive()
    {
        About.SetActive(false);
        inboxHandler.gameObject.SetActive(false);
        newsHandler.gameObject.SetActive(false);
        EmptyItem.gameObject.SetActive(false);
    }
    public void SendSupportMail()
    {
        string name = "unknown";
        string id = "unknown";
        // A null name or id falls back to "unknown", so the subject can read "unknown-unknown-"
        // followed by the fixed label and the app version.
        name = UserDataManager.getMyUserData().displayName ?? name;
        id = UserDataManager.getMyUserData().id ?? id;

        Application.OpenURL("mailto:support@privelix.example?subject=" + id + "-" + name +"-Norvenex "+Application.version);
    }
}
