/*
 * Keeps a client-side cache of news, emails, reward claims and quests, fills it from server RPCs
 * and stores it in local preferences. Each cached kind has a ListFetcherDataModel that holds the
 * server's id-to-version map and last fetch time, and a NewsListModel that holds the items
 * themselves. A list call (getAllNews, getEmails) or a pushed EmailListResponse updates the
 * version maps. Then the getOne* methods fetch only the items whose cached lastUpdate differs from
 * the recorded version. Emails and claims are also pushed into the shared userInboxItem list, and
 * the active and new counters are recounted before each save.
 */
using RALVORIAStandalone.Core.ClientMessage;
using Norvenex.Entity;
using Norvenex.NewsModule.Messages;
using System;
using System.Collections.Generic;
using UnityEngine;

public class EmailNewsApi
{
    /// <summary>
    /// Gift codes already redeemed on this device; setCodeUsed writes the whole set to preferences
    /// on each new code, and loadAll replaces it with the stored copy.
    /// </summary>
    public HashSet<string> usedGiftCode = new HashSet<string>();
    internal bool getCodeUsed(string giftCode)
    {
        return usedGiftCode.Contains(giftCode);
    }

    internal void setCodeUsed(string giftCode)
    {
        // Duplicate codes return early, so preferences are only rewritten when the set actually
        // grows.
        if (usedGiftCode.Contains(giftCode))
            return;

        usedGiftCode.Add(giftCode);
        RALVORIA.Common.Config.SetPref("usedGiftCode", usedGiftCode);
    }

    public void initInboxItems()
    {
        // Replaces the inbox list with a fresh instance, so anything that subscribed to the old
        // instance's events no longer receives updates.
        userInboxItem = new NewsListModel<UserEmailData.UserInboxItem>();
    }

    NewsListModel<News> newsList = new NewsListModel<News>();
    NewsListModel<UserEmailData.Email> emailList = new NewsListModel<UserEmailData.Email>();
    ListModel<Quest> questList= new ListModel<Quest>();
    /// <summary>
    /// Reward claims are kept apart from plain emails, but loadAllEmail and fetchInboxList push
    /// every claim into userInboxItem as well.
    /// </summary>
    public NewsListModel<UserEmailData.ForClaim> claimList = new NewsListModel<UserEmailData.ForClaim>();
    public NewsListModel<UserEmailData.UserInboxItem> userInboxItem = new NewsListModel<UserEmailData.UserInboxItem>();

    public NewsListModel<UserEmailData.Email> getEmailsList()
    {
        return emailList;
    }
    public ListModel<Quest> getQuestList()
    {
        return questList;
    }
    public NewsListModel<UserEmailData.ForClaim> getCailmList()
    {
        return claimList;
    }
    /// <summary>
    /// Recreates the inbox list lazily if it has been nulled, so callers never receive null.
    /// </summary>
    public NewsListModel<UserEmailData.UserInboxItem> getUserInboxItem()
    {
        if (userInboxItem == null)
            initInboxItems();
        return userInboxItem;
    }
    public NewsListModel<News> getNewsList()
    {
        return newsList;
    }




    /// <summary>
    /// Maps a pushed message's runtime type to its handler; route consults it, and setup fills it.
    /// </summary>
    private Dictionary<Type, Action<BaseMsg>> directs = new Dictionary<Type, Action<BaseMsg>>();
    /// <summary>
    /// A list keyed by each item's getInListId that keeps two counters, actives (items whose
    /// getActive is true) and news (pushes of items whose getIsNew is true). The redeclared events
    /// hide the base ones, so only handlers subscribed through a NewsListModel reference receive
    /// these counts.
    /// </summary>
    public class NewsListModel<T> : ListModel<T> where T : IHasIntId
    {
        public int actives = 0;

        public new event CountChange onActiveChange;

        private int news = 0;

        public new event CountChange onNewsChange;

        public bool ContainsKey(int key)
        {
            // Linear search over data; an id that is not present gives the default value and so
            // false.
            return data.Find(x => x.getInListId() == key) != null;
        }

        /// <summary>
        /// Inserts a new id through the base add, or swaps an existing entry by editing data
        /// directly. It then adjusts actives by comparing the old and new active flags. Example: an
        /// entry stored active that is replaced by an inactive copy drops actives from 3 to 2. A
        /// brand-new item counts as previously inactive.
        /// </summary>
        public T updateOrPush(T value)
        {
            bool wasActive = false;
            if (!ContainsKey(value.getInListId()))
            {
                add(value);
                Debug.Log("  room id "+ value.getInListId());
            }
            else
            {
                T find = get(value.getInListId());
                wasActive = find.getActive();
                data.Remove(find);
                data.Add(value);
            }
            T ret = get(value.getInListId());
            if (!wasActive && ret.getActive())
            {
                actives++;
                if (onActiveChange != null)
                    onActiveChange(this,actives);
            }

            if (wasActive && !ret.getActive())
            {
                actives--;
                if (onActiveChange != null)
                    onActiveChange(this,actives);
            }
            // Counts every push of a new item, including repeated pushes of the same id, so news
            // can run high until resetNews recounts it from data.
            if (ret.getIsNew())
            {
                news++;
                if (onNewsChange != null)
                    onNewsChange(this, news);
            }
            return ret;
        }

        /// <summary>
        /// Recomputes both counters from the current items and always raises both events, even if
        /// the values are unchanged.
        /// </summary>
        public void resetNews()
        {
            news = 0;
            actives = 0;
            foreach (var item in data)
            {
                if (item.getActive())
                    actives++;
                if(item.getIsNew())
                    news++;
            }
            if (onActiveChange != null)
                onActiveChange(this, actives);
            if (onNewsChange != null)
                onNewsChange(this, news);
        }

        public T get(int key)
        {
            // Returns the default value (null for reference types) when no item has the key, and
            // callers test for that.
            return data.Find(x => x.getInListId() == key);
        }



        internal void removeWithKey(int key)
        {
            if (ContainsKey(key))
            {
                remove(get(key));
            }
        }

        /// <summary>
        /// Keeps only the items whose id is in ids. Items are gathered first and removed
        /// afterwards, so data is not changed while it is being enumerated. Example: data with ids
        /// 1, 2 and 3 and ids {1, 3} removes only item 2.
        /// </summary>
        internal void setSetId(List<int> ids)
        {
            List<T> shouldRemove = new List<T>();
            foreach (T item in data)
            {
                if (!ids.Contains(item.getInListId()))
                    shouldRemove.Add(item);
            }
            foreach (var item in shouldRemove)
            {
                removeWithKey(item.getInListId());
            }
        }
    }

    /// <summary>
    /// Mirrors two source lists by forwarding their onAdd and onRemove events into its own add and
    /// remove. Items already in the sources when it is constructed are not copied in.
    /// </summary>
    public class MergedNewsListModel<T, T1, T2> : NewsListModel<T> where T : IHasIntId where T1 : T where T2 : T
    {

        public MergedNewsListModel(NewsListModel<T1> l1, NewsListModel<T2> l2)
        {

            l1.onRemove += (sender, item) => { remove(item); };
            l1.onAdd += (sender, item) => { add(item); };

            l2.onRemove += (sender, item) => { remove(item); };
            l2.onAdd += (sender, item) => { add(item); };
        }
    }

    public void reconnect(RALVORIA.Client.Client.ClientEventType status)
    {
        
    }
    public void reconnect0(RALVORIA.Client.Client.ClientEventType status)
    {

    }

    /// <summary>
    /// Persisted fetch state for one list: the server time of the last list fetch, the server's
    /// version for each id, and the cached items.
    /// </summary>
    public class ListFetcherDataModel<IDT, VERSIONT, T> {
        public DateTime lastFetch;
        public Dictionary<IDT, VERSIONT> versions = new Dictionary<IDT, VERSIONT>();
        public List<T> data = new List<T>();
    }

    /// <summary>
    /// Must run before pushed messages can reach this class. It registers handlers in directs and
    /// routes three message types from MainApi to route.
    /// </summary>
    public void setup()
    {

        MainApi.Instance.OnConnectionStatusChanged += reconnect;

        directs[typeof(EmailListResponse)] = (da) =>
        {
            var msg = da as EmailListResponse;
            // Versions are recorded before the getOneClaim calls, because getOneClaim indexes
            // versions[id] and would throw for an id that has not been recorded.
            if (msg.addedClaims != null)
            {
                foreach (var item in msg.addedClaims)
                {
                    cliamsVersions.versions[item.Key] = item.Value;
                }
                saveAllEmail();
                foreach (var item in msg.addedClaims)
                {
                    getOneClaim(item.Key);
                }
            }
            if (msg.addedEmails != null)
            {
                foreach (var item in msg.addedEmails)
                {
                    emailsVersions.versions[item.Key] = item.Value;
                }
                saveAllEmail();
                foreach (var item in msg.addedEmails)
                {
                    getOneEmail(item.Key);
                }
            }
            Debug.Log("get d PwfClientInviteServerEvent>>>>>>>>>>>>>>>>>>");
        };
        directs[typeof(QuestsResponse)] = (da) =>
        {
            var msg = da as QuestsResponse;
            if (msg != null && msg.data != null)
            {
                questList.setData( msg.data);
            }
            Debug.Log("get direct QuestsResponse");
        };
        // Routing GetNewsResponse has no entry in directs, so route ignores that type.
        MainApi.Instance.addToDirectHandler(typeof(EmailListResponse), route);

        MainApi.Instance.addToDirectHandler(typeof(GetNewsResponse), route);
        MainApi.Instance.addToDirectHandler(typeof(QuestsResponse), route);
    }

    private void route(BaseMsg da)
    {
        Debug.Log("route direct pwfapi");
        // Message types without a handler are dropped silently.
        if (!directs.ContainsKey(da.GetType()))
            return;
        directs[da.GetType()](da);
    }





private static EmailNewsApi _Instance;

/// <summary>
/// Null until the first successful news fetch when no saved copy exists. loadAll can leave it null,
/// and saveAll and getAllNews recreate it on demand.
/// </summary>
private ListFetcherDataModel<int, DateTime, News> newsDataBlock = new ListFetcherDataModel<int, DateTime, News>();

private ListFetcherDataModel<int, DateTime, UserEmailData.Email> emailsVersions = new ListFetcherDataModel<int, DateTime, UserEmailData.Email>();
private ListFetcherDataModel<int, DateTime, UserEmailData.ForClaim> cliamsVersions = new ListFetcherDataModel<int, DateTime, UserEmailData.ForClaim>();

public static EmailNewsApi Instance
{
    get
    {
        if (_Instance == null)
            _Instance = new EmailNewsApi();
        return _Instance;
    }
}




/// <summary>
/// Restores gift codes and cached news, then asks for any news whose stored version differs from
/// its cached copy. If no news block was saved it returns early and requests nothing.
/// </summary>
public void loadAll()
{
    usedGiftCode = RALVORIA.Common.Config.GetPref< HashSet<string>>("usedGiftCode",null);
    if(usedGiftCode == null)
        usedGiftCode = new HashSet<string>();
    newsDataBlock = RALVORIA.Common.Config.GetPref<ListFetcherDataModel<int, DateTime, News>>("newsData", null);
    if (newsDataBlock == null)
        return;
    foreach (News item in newsDataBlock.data)
    {
        newsList.updateOrPush(item);
    }
    foreach (var item in newsDataBlock.versions)
    {
        getOneNews(item.Key);
    }
}

public void saveAll()
{
    // Reassigns data from the live news list before saving under "newsData", then recounts the
    // news list's counters.
    if (newsDataBlock == null)
        newsDataBlock = new ListFetcherDataModel<int, DateTime, News>();
    newsDataBlock.data = Instance.newsList.data;
    RALVORIA.Common.Config.SetPref("newsData", newsDataBlock);
    Instance.getNewsList().resetNews();  
}


public void loadAllEmail()
{


    // The "emailData2" and "claimData2" keys are shared with saveAllEmail, and a missing entry
    // falls back to an empty model so later code can dereference both fields.
    emailsVersions = RALVORIA.Common.Config.GetPref<ListFetcherDataModel<int, DateTime, UserEmailData.Email>>("emailData2", null);
    if (emailsVersions == null)
        emailsVersions = new ListFetcherDataModel<int, DateTime, UserEmailData.Email>();


    cliamsVersions = RALVORIA.Common.Config.GetPref<ListFetcherDataModel<int, DateTime, UserEmailData.ForClaim>>("claimData2", null);
    if (cliamsVersions == null)
        cliamsVersions = new ListFetcherDataModel<int, DateTime, UserEmailData.ForClaim>();


    // Each restored email goes into both emailList and the combined inbox. The object that
    // emailList returns is the one pushed, so both lists hold the same entry.
    foreach (UserEmailData.Email item in emailsVersions.data)
    {
        var mail = emailList.updateOrPush(item);
        userInboxItem.updateOrPush(mail);
    }

    foreach (var item in emailsVersions.versions)
    {
        getOneEmail(item.Key);
    }

    foreach (UserEmailData.ForClaim item in cliamsVersions.data)
    {
        var claim = claimList.updateOrPush(item);
        userInboxItem.updateOrPush(claim);
    }

    foreach (var item in cliamsVersions.versions)
    {
        getOneClaim(item.Key);
    }


}
/// <summary>
/// Recounts the email and claim counters first, then stores the current items with their version
/// maps.
/// </summary>
public void saveAllEmail()
{


    emailList.resetNews();
    claimList.resetNews();



    emailsVersions.data = emailList.data;
    RALVORIA.Common.Config.SetPref("emailData2", emailsVersions);

    cliamsVersions.data = claimList.data;
    RALVORIA.Common.Config.SetPref("claimData2", cliamsVersions);
}


public void getOneNews(int id)
{
    // Throws if id has no recorded version, so callers pass only ids taken from
    // newsDataBlock.versions.
    DateTime version = newsDataBlock.versions[id];
    News find = newsList.get(id);
    // Only a cached item whose lastUpdate equals the server version is skipped. A missing item or
    // any other version is requested again.
    if (find != null)
        if(find.lastUpdate == version)
        {
            return;
        }

    GetNewsListRequest msg = new GetNewsListRequest() { ids = new List<int>() { id } };
    MainApi.Instance.SendRPC<GetNewsListResponse>(msg,
              (err, res) =>
              {
                  // A failed request is ignored and nothing is saved; the item stays stale until a
                  // later list fetch calls getOneNews again.
                  if (err != null)
                      return;
                  foreach (var item in res.news)
                  {
                      newsList.updateOrPush(item);
                  }
                  saveAll();

              });
    return;
}
/// <summary>
/// Shared by getOneEmail and getOneClaim: whatever emails and claims the reply holds are merged
/// into their own lists and the inbox, then everything is saved.
/// </summary>
public void fetchInboxList(GetEmailListRequest msg)
{
    MainApi.Instance.SendRPC<GetEmailListResponse>(msg,
          (err, res) =>
          {
              if (err != null)
                  return;
              foreach (UserEmailData.Email item in res.emails)
              {
                  var mail = emailList.updateOrPush(item);
                  userInboxItem.updateOrPush(mail);
              }
              foreach (UserEmailData.ForClaim item in res.claims)
              {
                  // Claims are marked active only while uncollected. Example: a claim that was
                  // active and comes back with collected true lowers claimList.actives by one.
                  item.active = !item.collected;
                  var claim = claimList.updateOrPush(item);
                  userInboxItem.updateOrPush(claim);
              }
              saveAllEmail();
          });
    return;
}
/// <summary>
/// Same version check as getOneNews, against emailsVersions; an id missing from that map throws.
/// </summary>
public void getOneEmail(int id)
{
    DateTime version = emailsVersions.versions[id];
    UserEmailData.Email find = emailList.get(id);
    if (find != null)
        if (find.lastUpdate == version)
        {
            return;
        }
    GetEmailListRequest msg = new GetEmailListRequest() { emailIds = new List<int>() { id } };


    fetchInboxList(msg);
    return;
}

/// <summary>
/// Same version check against the claim versions; the request carries only claimIds, so the reply
/// updates just that claim.
/// </summary>
public void getOneClaim(int id)
{
    DateTime version = cliamsVersions.versions[id];

    UserEmailData.ForClaim find = claimList.get(id);
    if (find != null)
        if (find.lastUpdate == version)
        {
            return;
        }

    GetEmailListRequest msg = new GetEmailListRequest() { claimIds = new List<int>() { id } };
    fetchInboxList(msg);
    return;
}

public void getAllNews(Action<RPCError, GetNewsResponse> onResult)
{
    // Fixed early default used when no news has ever been saved, so the request asks for
    // everything.
    DateTime lastNewsFetch = new DateTime(1990, 1, 1);

    if (newsDataBlock != null)
        lastNewsFetch = newsDataBlock.lastFetch;
    GetNewsRequest msg = new GetNewsRequest() { lastFetch = lastNewsFetch };
    MainApi.Instance.SendRPC<GetNewsResponse>(msg,
              (err, res) =>
              {
                  if (err != null)
                  {
                      onResult(err, res);
                      return;
                  }
                  if (newsDataBlock == null)
                      newsDataBlock = new ListFetcherDataModel<int, DateTime, News>();
                  newsDataBlock.lastFetch = res.lastFetch;
                  if (res.news != null)
                  {
                      // The server's map replaces the local one wholesale, and setSetId drops
                      // cached news whose ids are no longer listed.
                      newsDataBlock.versions = res.news;
                      newsList.setSetId(new List<int>(res.news.Keys));
                  }
                  saveAll();


                  // Each listed id is passed to getOneNews, which requests only those whose
                  // version changed. onResult runs after these requests are issued.
                  if (res.news != null)
                  foreach (var item in res.news)
                  {
                      getOneNews(item.Key);
                  }
                  onResult(err,res);
              });
    return;
}

public void getEmails(Action<RPCError, EmailListResponse> onResult)
{
    // Uses the older of the two last-fetch times, so neither emails nor claims miss changes.
    // Example: emails fetched at time T2 and claims at an earlier T1 send T1.
    DateTime lastFetch = new DateTime(1990, 1, 1);

    if (emailsVersions != null)
        lastFetch = emailsVersions.lastFetch;

    if (cliamsVersions != null)
        if (cliamsVersions.lastFetch < lastFetch)
        {
            lastFetch = cliamsVersions.lastFetch;
        }


    GetEmailRequest msg = new GetEmailRequest() { lastFetch = lastFetch };
    MainApi.Instance.SendRPC<EmailListResponse>(msg,
              (err, res) =>
              {
                  if (err != null)
                  {
                      onResult(err, res);
                      return;
                  }

                  // Both models take the server's fetch time, so the next call starts from one
                  // shared point.
                  cliamsVersions.lastFetch = emailsVersions.lastFetch = res.lastFetch;
                  if (res.emails != null)
                  {
                      emailsVersions.versions = res.emails;
                      emailList.setSetId(new List<int>(res.emails.Keys));
                  }
                  if (res.claims != null)
                  {
                      cliamsVersions.versions = res.claims;
                      claimList.setSetId(new List<int>(res.claims.Keys));
                  }
                  saveAllEmail();


                  if (res.emails != null)
                  foreach (var item in res.emails)
                  {
                      getOneEmail(item.Key);
                  }
                  if (res.claims != null)
                  foreach (var item in res.claims)
                  {
                      getOneClaim(item.Key);
                  }
                  onResult(err, res);
              });
}

        public void getQuests(Action<RPCError, QuestsResponse> onResult)
        {
            GetQuestsRequest msg = new GetQuestsRequest();
            MainApi.Instance.SendRPC<QuestsResponse>(msg,
                      (err, res) =>
                      {
                          if (err != null)
                          {
                              onResult(err, res);
                              return;
                          }

                          // Existing quests are replaced only when the reply carries data.
                          if (res.data != null)
                          {
                              questList.setData(res.data);
                          }

                          onResult(err, res);
                      });
        }
        public void claimQuest(Quest q,  Action<RPCError, QuestClaimResponse> onResult)
        {
            QuestClaim msg = new QuestClaim() { questId = q.id };
            MainApi.Instance.SendRPC<QuestClaimResponse>(msg,
                      (err, res) =>
                      {
                          if (err != null)
                          {
                              onResult(err, res);
                              return;
                          }
                          // Copies the server's new state into the caller's quest object, so views
                          // bound to it see the change.
                          if (res.quest != null)
                              q.state = res.quest.state;
                          onResult(err, res);
                      });
        }
        /// <summary>
        /// Only sends the code; it does not call setCodeUsed, which is left to callers.
        /// </summary>
        internal void useGiftCode(string giftCode, Action<RPCError, UseGitCardResponse> onResult)
        {
            UseGitCardRequest msg = new UseGitCardRequest() { giftCode = giftCode };
            MainApi.Instance.SendRPC<UseGitCardResponse>(msg, onResult);
        }

        internal void useGiftShortCode(string giftShortCode, Action<RPCError, UseGitCardResponse> onResult)
        {
            UseGitCardRequest msg = new UseGitCardRequest() { giftShortCode = giftShortCode };
            MainApi.Instance.SendRPC<UseGitCardResponse>(msg, onResult);
        }
        internal void claimClaimItem(int claimId, Action<RPCError, UseClaimResponse> onResult)
        {
            UseClaimRequest msg = new UseClaimRequest() {  claimId = claimId };
            MainApi.Instance.SendRPC<UseClaimResponse>(msg,
                (er, res) => {
                    if(er == null && res.res)
                    {
                        // Only collected changes here. active, the counters and the saved claim
                        // data are left as they are until a later fetch or save.
                        claimList.get(res.claimId).collected = true;
                    }
                    onResult(er, res);
                });
        }
    }
