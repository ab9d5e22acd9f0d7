/*
 * Drives a friendly-match screen with two tabs: a friend list where up to three friends can be
 * picked and invited, and a list of incoming invitations. Start subscribes to list models for
 * friends, blocked users, a filtered friend list and invite processes, and OnDestroy unsubscribes
 * the same handlers. Each model's add, remove and refresh events create or destroy row views,
 * which are kept in dictionaries keyed by the data object so that rows are reused. Selecting or
 * unselecting a friend updates selectedFriends and then reruns the selectability and invite-button
 * updates. An edit toggle switches friend rows between invite and remove states, and the search
 * and block pop-ups are pushed onto and popped from the shared menu stack.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using DG.Tweening;
using RALVORIAStandalone.Core.ClientMessage;
using Norvenex.Entity;
using RalbeZa;

public class PWFManager : MonoBehaviour
{
    /// <summary>
    /// Set in Awake so other components can reach this screen; it holds whichever instance woke
    /// last.
    /// </summary>
    public static PWFManager Instance;
    #region publicFields
    public PWFManager.PWFTab[] pwfTabs;
    public Button editButton;
    public Text tipTxt;
    public Button inviteBtn;
    public GrayoutEffect btnGrayOut;
    public InputField inputField;
    public Transform friendListContainer;
    public Transform searchFriendsContainer;
    public FriendItem friendItemPrefab;
    public Transform invitesContainer;
    public InviteItem inviteItemPrefab;
    public FriendlyMatchMaking friendlyMM;
    public RectTransform insideTransform;
    public Text searchTopTxt;
    public Text inviteInfoTxt;
    public Text entryTxt;
    public GameObject topBarObj;
    public FriendSearchItem searchItemPrefab;
    public Animator searchBoxAnim;
    public Image searchBG;
    public Animator blockBoxAnim;
    public Image blockBG;
    public GameObject bottomInv;
    public GameObject bottomBlock;
    public Image editIconOn;
    public Image editIconOff;
    /// <summary>
    /// Edit button widths that SetEdit tweens to: the normal width in invite mode and the large
    /// width in edit mode, where the return text is shown.
    /// </summary>
    const float normalEditWidth = 85f;
    const float largeEditWidth = 200f;
    public Text returnTxt;
    public Transform blockListContainer;
    public BlockUserItem blockItemPrefab;
    public Text entryInviteTxt;
    public Text prizeTxt;
    public Text infoMatch;

    #endregion
    #region privateFileds
    [HideInInspector]
    public List<UserDataEsencial> selectedFriends = new List<UserDataEsencial>();
    /// <summary>
    /// One FriendItem per friend, so repeated refreshes reuse rows instead of stacking duplicates.
    /// </summary>
    private Dictionary<UserDataEsencial, FriendItem> views = new Dictionary<UserDataEsencial, FriendItem>();
    private Dictionary<UserDataEsencial, BlockUserItem> blockedViews = new Dictionary<UserDataEsencial, BlockUserItem>();
    [HideInInspector]
    ListModel<UserDataEsencial> friendsModel;
    ListModel<UserDataEsencial> blockedModel;
    /// <summary>
    /// Makes GetFriendList build the board only on its first call.
    /// </summary>
    private bool isFirst = true;
    /// <summary>
    /// One InviteItem per invite process, reused and reinitialised when the same process is added
    /// again.
    /// </summary>
    private Dictionary<PwfProccess, InviteItem> inviteViews = new Dictionary<PwfProccess, InviteItem>();
    [HideInInspector]
    PwfApi.PwfProccessModel proccessList;
    PWFTab currentTab;
    FilterdListModel<UserDataEsencial> filterdList;
    bool editToggle;
    /// <summary>
    /// Last selectability pushed to the friend rows, so changeselectable runs only when the value
    /// flips; it starts false, so the first check with fewer than three selected pushes true.
    /// </summary>
    bool oldIsSelectable;

    #endregion

    void Awake()
    {
        Instance = this;
    }

    void Start()
    {
        entryTxt.text = CatalogManager.GetCatalog().pwfRoom.match.enterFee.ToString();
        proccessList = PwfApi.Instance.getProccessList();
        friendsModel = FriendsManager.getFreinds(UserDataManager.getMyUserData());
        blockedModel = FriendsManager.getBlocks(UserDataManager.getMyUserData());
        filterdList = FriendsManager.getFreindsByFilter(UserDataManager.getMyUserData(), inputField.text);
        // Handlers are attached before the explicit refresh calls below, so later changes are
        // tracked and the data already loaded is drawn once by those calls.
        filterdList.onAdd += filteredOnAdd;
        filterdList.onRefresh += filteredOnRefresh;

        friendsModel.onRemove += friendOnRemove;
        friendsModel.onAdd += friendOnAdd;
        friendsModel.onRefresh += friendOnRefresh;
        SetDownInfo();
        friendOnRefresh(friendsModel);

        blockedModel.onRemove += onUnBlockUser;
        blockedModel.onAdd += onBlockUser;
        blockedModel.onRefresh += blockOnRefresh;
        blockOnRefresh(blockedModel);

        // get invites 
        proccessList.onAdd += onAddProccess;
        proccessList.onRemove += onRemove;
        proccessList.onRefresh += createInviteItems;

        createInviteItems(proccessList);
    }

    private void ResetFriedItemStatus()
    {
        selectedFriends.Clear();
        foreach (var item in views.Values.ToList())
        {
            if (item.friendItemData.friendStatus != FriendItem.FriendStatus.ReadyToInvite)
            {
                item.SetStatus(FriendItem.FriendStatus.ReadyToInvite);
            }
        }
        SetInviteButtonStatus();
    }
    /// <summary>
    /// Runs each time the screen is shown: it clears any previous selection, picks a tab and forces
    /// invite mode.
    /// </summary>
    void OnEnable()
    {
        ResetFriedItemStatus();
        if (currentTab != null)
        {
            SelectTab(currentTab.tabId);
        }
        else
        {

            // With no tab chosen yet, opens the invitations tab (1) if invite processes exist,
            // otherwise the friends tab (0).
            if (PwfApi.Instance.getProccessList().Count > 0)
            SelectTab(1);
            else
            SelectTab(0);
        }
        // editToggle is forced true so SetEdit(true) runs and enters invite mode; SetEdit then
        // sets it back to false for the next press.
        editToggle = true;
        EditToggle();
    }

    /// <summary>
    /// Reselecting the current tab does nothing. The id is used directly as an index into pwfTabs,
    /// so each tab's tabId must match its position; id 0 loads friends and any other id loads
    /// invitations.
    /// </summary>
    public void SelectTab(int id)
    {
        if (currentTab != null && currentTab.tabId == id)
            return;

        currentTab = pwfTabs[id];
        foreach (var item in pwfTabs)
        {
            item.ChangeStatus(item.tabId == id);
        }
        if (id == 0)
        {
            GetFriendList();
        }
        else
        {
            GetInvitations();
        }
    }

    /// <summary>
    /// With nothing selected the button is disabled and grayed, the fee panel is hidden and the tip
    /// is shown; any selection reverses all four.
    /// </summary>
    public void SetInviteButtonStatus()
    {
        inviteBtn.interactable = selectedFriends.Count > 0;
        btnGrayOut.GrayOut = (selectedFriends.Count <= 0);
        entryTxt.gameObject.transform.parent.gameObject.SetActive(selectedFriends.Count > 0);
        tipTxt.gameObject.SetActive(selectedFriends.Count <= 0);
        // The first # becomes the selected count plus one for the local player, so two selected
        // friends give 3; the second # becomes the catalog prize.
        infoMatch.text = "بازی # نفره - ".Replace("#", (selectedFriends.Count + 1).ToString()) +
           "جایزه برنده #".Replace("#", CatalogManager.GetCatalog().pwfRoom.match.prize.ToString());
    }



    /// <summary>
    /// The first call creates rows for every friend; later calls only reapply the text filter and
    /// the button state.
    /// </summary>
    private void GetFriendList()
    {

        if (isFirst)
        {
            ResetFriendListBoard();
        }
        isFirst = false;
        InitFriendUserProfiles();
    }

    #region Invite Menu handler
    /// <summary>
    /// Creates a row only for an unseen process, but every call reinitialises the row with the
    /// owner's profile, fetched by ownerId with a two-day TimeSpan argument.
    /// </summary>
    InviteItem createOrReUseProccess(PwfProccess item)
    {
        InviteItem view;
        if (!inviteViews.ContainsKey(item))
        {
            view = Instantiate(inviteItemPrefab, invitesContainer);
        }
        else
        {
            view = inviteViews[item];
        }
        UserDataEsencial owner = RalbeZa.RalbeZa.Instance.getUserProfile2(item.ownerId, new System.TimeSpan(2, 0, 0, 0));
        view.Init(owner, item, friendlyMM);
        inviteViews[item] = view;
        return view;
    }

    /// <summary>
    /// Destroy is wrapped in an empty catch so the dictionary entry is removed even if destroying
    /// the row throws.
    /// </summary>
    void destroyInviteItem(PwfProccess item)
    {
        if (inviteViews.ContainsKey(item))
        {
            Debug.Log("inviteViews.ContainsKey(item) ");
            try
            {
                Destroy(inviteViews[item].gameObject);
            }
            catch
            {
            }
            inviteViews.Remove(item);
        }
    }
    /// <summary>
    /// Removes exactly the handlers added in Start so the shared models stop calling into this
    /// destroyed object.
    /// </summary>
    private void OnDestroy()
    {
        proccessList.onAdd -= onAddProccess;
        proccessList.onRemove -= onRemove;
        proccessList.onRefresh -= createInviteItems;

        friendsModel.onRemove -= friendOnRemove;
        friendsModel.onAdd -= friendOnAdd;
        friendsModel.onRefresh -= friendOnRefresh;

        blockedModel.onRemove -= onUnBlockUser;
        blockedModel.onAdd -= onBlockUser;
        blockedModel.onRefresh -= blockOnRefresh;

        filterdList.onAdd -= filteredOnAdd;
        filterdList.onRefresh -= filteredOnRefresh;
    }

    /// <summary>
    /// Errors are shown in a dialog. If the server reports an active process, the matchmaking menu
    /// is pushed and initialised with it instead of staying on the list.
    /// </summary>
    private void GetInvitations()
    {
        PwfApi.Instance.getInvitesListRequst2((er, res, activeProccess) =>
        {
            if (er != null)
            {
                Dialog.OpenDefault(er.message);
                return;
            }

            if (activeProccess != null)
            {
                MenuManager.Instance.PushMenu(friendlyMM.gameObject);
                friendlyMM.Init(activeProccess);
            }
                
        });
    }

    public void onRemove(ListModel<PwfProccess> sender, PwfProccess item)
    {
        destroyInviteItem(item);
        updateInviteInfoTxt(sender);
    }
    /// <summary>
    /// Chooses between two fixed texts only by whether the model holds any processes.
    /// </summary>
    public void updateInviteInfoTxt(ListModel<PwfProccess> sender)
    {
        if (sender.Count > 0)
        {
            inviteInfoTxt.text = "بازیکنان زیر شما را به بازی دوستانه دعوت کرده اند";
        }
        else
        {
            inviteInfoTxt.text = "هیچ بازیکنی شما را به بازی دوستانه دعوت نکرده است";
        }
    }
    /// <summary>
    /// Fills the bottom labels by replacing # with the catalog entry fee and the prize.
    /// </summary>
    void SetDownInfo()
    {
        entryInviteTxt.text = $"ورودی بازی # ".Replace("#", CatalogManager.GetCatalog().pwfRoom.match.enterFee.ToString());
        prizeTxt.text = $"جایزه برنده  # ".Replace("#", CatalogManager.GetCatalog().pwfRoom.match.prize.ToString());

    }

    public void onAddProccess(ListModel<PwfProccess> sender, PwfProccess item)
    {
        updateInviteInfoTxt(sender);
        createOrReUseProccess(item);
    }

    /// <summary>
    /// Full refresh: every process goes through onAddProccess, whose reuse means rows that already
    /// exist are reinitialised rather than duplicated.
    /// </summary>
    public void createInviteItems(ListModel<PwfProccess> sender) // all
    {
        updateInviteInfoTxt(sender);
        if (sender.data != null)
        {
            foreach (var pwfProc in sender.data)
            {
                onAddProccess(sender, pwfProc);
            }
        }
    }
    #endregion

    /// <summary>
    /// An equal balance is enough: a fee of 10 with 10 gems passes. When short, it opens a yes/no
    /// dialog whose yes pushes the shop, and returns false at once without waiting for the answer.
    /// </summary>
    public bool checkEntryFee()
    {
        if (UserDataManager.getMyUserData().gem >= CatalogManager.GetCatalog().pwfRoom.match.enterFee)
        {
            return true;

        }
        else
        {
            Dialog.OpenDefaultYesNo("الماس کافی نداری میخوای بریم فروشگاه؟", () =>
            {
                MenuManager.Instance.PushMenu(MenuManager.Instance.shop);
            });
            return false;
        }
    }

    /// <summary>
    /// Blocks repeated taps for one second, then enables and un-grays the button whatever the
    /// selection is at that time.
    /// </summary>
    IEnumerator offInviteBtn()
    {
        inviteBtn.interactable = false;
        yield return new WaitForSeconds(1);
        inviteBtn.interactable = true;
        btnGrayOut.GrayOut = false;
    }
    public void sendInvitation()
    {
        // check for entry fee
        if (!checkEntryFee())
            return;
        StartCoroutine(offInviteBtn());
        // Sends the ids of the selected friends with an empty string as the first argument; on
        // success it opens the matchmaking menu with the returned process.
        PwfApi.Instance.sendPwfCreateMatchRequest("", selectedFriends.Select(d => d.id).ToList(), (er, proccess) =>
        {
            if (er != null)
            {
                Dialog.OpenDefault(er.message);
                return;
            }
            MenuManager.Instance.PushMenu(friendlyMM.gameObject);
            friendlyMM.Init(proccess);
        });
    }

    #region Find In Friend, Search And Block Menu handler
    /// <summary>
    /// Empty input is ignored. Matching uses ToLower on both sides, so case does not matter. There
    /// are three outcomes: an existing friend is shown locally, the player's own name only sets a
    /// message, and anything else goes to the server search.
    /// </summary>
    public void FindByDisplayName()
    {
        if (string.IsNullOrEmpty(inputField.text))
            return;
        RemoveSearchItems();
        var searchedName = inputField.text.ToLower();
        var friend = FriendsManager.getFreinds(UserDataManager.getMyUserData()).data.Find(ud => ud.displayName.ToLower() == searchedName);
        if (friend != null)
        {
            searchTopTxt.text= Localize.Get("Player already is in your friend list");
            // Passes status 1 as a raw int instead of the default ReadyToInvite.
            AddToSearch(friend, 1);
        }
        else if (UserDataManager.getMyUserData().displayName.ToLower() == searchedName)
        {
            searchTopTxt.text = Localize.Get("میخوای خودتو به لیست دوستات اضافه کنی؟");
        }
        else
        {
            // The loading overlay stays up for the request and is cleared first in the callback,
            // before the error check.
            OverlayCanvas.setLoading(true);
            PwfApi.Instance.searchUserListByNameRequst(inputField.text, (er, res) =>
            {
                OverlayCanvas.setLoading(false);
                searchTopTxt.text = Localize.Get("Users are Found");
                if (!(er == null))
                {
                    Dialog.OpenDefault(Localize.Get(er.message));
                    return;
                }
                if (res.users == null || res.users.Count <= 0)
                {
                    searchTopTxt.text = Localize.Get("Not match found");
                    return;
                }
                foreach (var item in res.users)
                {
                    // Each result is registered with UserDataManager before its row is created.
                    UserDataManager.addUser(item, true);
                    AddToSearch(item);
                }
            });

        }
    }
    /// <summary>
    /// ContextMenu lets this run from the inspector. Destroy is deferred to the end of the frame,
    /// so iterating the container's children while destroying them is fine.
    /// </summary>
    [ContextMenu("remove")]
    public void RemoveSearchItems()
    {
        foreach (Transform item in searchFriendsContainer)
        {
            Destroy(item.gameObject);
        }
    }

    void AddToSearch(UserDataEsencial userData, int status = (int)FriendItem.FriendStatus.ReadyToInvite)
    {
        var searchedItem = Instantiate(searchItemPrefab, searchFriendsContainer);
        searchedItem.Init(userData);
        searchedItem.SetStatus(status);
    }




    /// <summary>
    /// The parent is used only when a row is created; an existing row keeps its place and is not
    /// reinitialised.
    /// </summary>
    FriendItem createOrReuse(UserDataEsencial item, Transform parent)
    {
        FriendItem view;
        if (!views.ContainsKey(item))
        {
            view = Instantiate(friendItemPrefab, parent);
            view.Init(item, this);
            views[item] = view;
        }
        return views[item];

    }

    BlockUserItem createOrReuseBlockedUser(UserDataEsencial item, Transform parent)
    {
        BlockUserItem view;
        if (!blockedViews.ContainsKey(item))
        {
            view = Instantiate(blockItemPrefab, parent);
            view.Init(item);

            blockedViews[item] = view;
        }
        return blockedViews[item];

    }

    /// <summary>
    /// A new row is selectable only while fewer than three friends are selected.
    /// </summary>
    void friendOnAdd(ListModel<UserDataEsencial> sender, UserDataEsencial user)
    {
        this.createOrReuse(user, friendListContainer).SetSelectState(selectedFriends.Count < 3);
    }
    void friendOnRemove(ListModel<UserDataEsencial> sender, UserDataEsencial user)
    {
        Debug.Log("onRemove T ");
        remove(user);
    }

    void onUnBlockUser(ListModel<UserDataEsencial> sender, UserDataEsencial user)
    {
        Debug.Log("onUnblock T ");
        unblock(user);
    }

    void onBlockUser(ListModel<UserDataEsencial> sender, UserDataEsencial user)
    {
        createOrReuseBlockedUser(user, blockListContainer);
    }

    /// <summary>
    /// Adds or reuses a row for every friend in the model; a null data list is ignored.
    /// </summary>
    void friendOnRefresh(ListModel<UserDataEsencial> sender)
    {
        Debug.Log("dataModel.onRefresh");
        if (sender.data != null)
        {
            foreach (var item in sender.data)
            {
                friendOnAdd(sender, item);
            }
        }
    }
    void blockOnRefresh(ListModel<UserDataEsencial> sender)
    {
        Debug.Log("dataModel.onRefresh block");
        if (sender.data != null)
        {
            foreach (var item in sender.data)
            {
                onBlockUser(sender, item);
            }
        }
    }

    /// <summary>
    /// These rows are created fresh in the search container and are not stored in views, so
    /// changeselectable and remove do not reach them.
    /// </summary>
    void filteredOnAdd(ListModel<UserDataEsencial> sender, UserDataEsencial item)
    {
        Debug.Log("filteredOnAdd");
        var view = Instantiate(friendItemPrefab, searchFriendsContainer);
        view.Init(item, this);
        view.SetSelectState(this.selectedFriends.Count < 3);
    }
    void filteredOnRefresh(ListModel<UserDataEsencial> sender)
    {
        // The children are copied with ToList before any are destroyed, and then the rows are
        // rebuilt from the filtered data.
        foreach (var item in searchFriendsContainer.Cast<Transform>().ToList())
        {
            Destroy(item.gameObject);
        }
        Debug.Log("filteredOnRefresh");
        foreach (var item in sender.data)
        {
            filteredOnAdd(sender, item);
        }
    }

    /// <summary>
    /// The filter keeps friends whose display name starts with the current input text, ignoring
    /// case, so "al" matches "Ali".
    /// </summary>
    void LocalSearch(string st)
    {
        filterdList.setFilter(ud => ud.displayName.ToLower().StartsWith(inputField.text.ToLower()));
    }
    private void InitFriendUserProfiles()
    {

        if (!string.IsNullOrEmpty(inputField.text))
        {
            LocalSearch(inputField.text);
        }
        SetInviteButtonStatus();
    }

    /// <summary>
    /// Besides destroying the row, this also drops the user from selectedFriends so an invite
    /// cannot include a removed friend.
    /// </summary>
    void remove(UserDataEsencial item)
    {
        if (views.ContainsKey(item))
        {
            try
            {
                Destroy(views[item].gameObject);
            }
            catch
            {
            }
            views.Remove(item);
            selectedFriends.Remove(item);
        }
    }

    void unblock(UserDataEsencial item)
    {
        if (blockedViews.ContainsKey(item))
        {
            try
            {
                Destroy(blockedViews[item].gameObject);
            }
            catch
            {
            }
            blockedViews.Remove(item);

        }
    }

    /// <summary>
    /// Makes sure every friend has a visible row with selectability based on the current count,
    /// then syncs the shared selectable state.
    /// </summary>
    public void ReturnToSearch()
    {
        foreach (var item in FriendsManager.getFreinds(UserDataManager.getMyUserData()).data)
        {
            var view = createOrReuse(item, friendListContainer);
            view.SetSelectState(selectedFriends.Count < 3);
            view.gameObject.SetActive(true);
        }
        ChangeFriendsItemState();
    }
    /// <summary>
    /// Switches every friend row to the remove state used in edit mode.
    /// </summary>
    public void EditFriendList()
    {
        foreach (var item in FriendsManager.getFreinds(UserDataManager.getMyUserData()).data)
        {
            createOrReuse(item, friendListContainer).SetStatus(FriendItem.FriendStatus.ReadyToRemove);
        }
    }
    /// <summary>
    /// editToggle holds the mode the next press enters: true gives invite mode and false gives edit
    /// mode, and SetEdit flips it each time.
    /// </summary>
    public void EditToggle()
    {
        SetEdit(editToggle);
    }
    void SetEdit(bool status)
    {
        // edit button
        if (status)
        {
            editToggle = false;
            setBottomOff();
            bottomInv.SetActive(true);
            ReturnToSearch();
            SetInviteButtonStatus();
            editIconOff.gameObject.SetActive(true);
            editIconOn.gameObject.SetActive(false);
            // Shrinks only the x axis of the button's sizeDelta to 85 over 0.5 seconds and hides
            // the return text as it starts; the other branch grows it to 200 and shows the text on
            // completion.
            DOTween.ToAxis(() => editButton.image.rectTransform.sizeDelta, x => editButton.image.rectTransform.sizeDelta = x, normalEditWidth, 0.5f)
                .OnStart(() => returnTxt.gameObject.SetActive(false));


        }
        else
        {
            editToggle = true;
            setBottomOff();
            bottomBlock.SetActive(true);
            EditFriendList();
            editIconOff.gameObject.SetActive(false);
            editIconOn.gameObject.SetActive(true);
            DOTween.ToAxis(() => editButton.image.rectTransform.sizeDelta, x => editButton.image.rectTransform.sizeDelta = x, largeEditWidth, 0.5f)
               .OnComplete(() => returnTxt.gameObject.SetActive(true));
        }
    }
    /// <summary>
    /// Hides both bottom bars so only the one for the new mode is shown afterwards.
    /// </summary>
    void setBottomOff()
    {
        bottomBlock.SetActive(false);
        bottomInv.SetActive(false);
    }





    private void ResetFriendListBoard()
    {
        foreach (var item in FriendsManager.getFreinds(UserDataManager.getMyUserData()).data)
        {
            createOrReuse(item, friendListContainer).SetSelectState(selectedFriends.Count < 3);
        }
    }


    void SetSelectedItemsTop()
    {
        foreach (Transform item in friendListContainer)
        {
        }

    }




    /// <summary>
    /// The threshold is three: going from two to three selected flips this to false and disables
    /// selection on every tracked row, and dropping back to two enables it again.
    /// </summary>
    public void ChangeFriendsItemState()
    {
        bool isSelectable = selectedFriends.Count < 3;
        if (isSelectable != oldIsSelectable)
        {
            changeselectable(isSelectable);
        }
        oldIsSelectable = isSelectable;
    }

    public void changeselectable(bool isSelectable)
    {
        foreach (var item in views)
        {
            item.Value.SetSelectState(isSelectable);
        }

    }



    /// <summary>
    /// At three selected it returns false and changes nothing. It does not check for an existing
    /// entry, so callers decide whether a user is already selected.
    /// </summary>
    public bool selectFreind(UserDataEsencial item)
    {
        if (selectedFriends.Count >= 3)
        {
            return false;
        }
        else
        {
            this.selectedFriends.Add(item);
            ChangeFriendsItemState();
            this.SetInviteButtonStatus();
            return true;
        }
    }

    /// <summary>
    /// List.Remove drops only the first matching entry; the result is true even if the user was not
    /// in the list.
    /// </summary>
    public bool unSelectFreind(UserDataEsencial item)
    {

        this.selectedFriends.Remove(item);
        ChangeFriendsItemState();
        this.SetInviteButtonStatus();
        return true;
    }
    #endregion


    #region SearchBlockBox

    /// <summary>
    /// The background tint starts after a half-second delay, while the box is pushed onto the
    /// shared menu stack, activated, brought to the front and sent the Open trigger at once.
    /// </summary>
    public void OpenBox(Animator animObj, Image BG)
    {
        StartCoroutine(Utils.DoAfterTime(0.5f, () =>
        {
            StartCoroutine(Utils.TintCoroutine(BG, true, 0.6f));

        }));
        Stack<GameObject> stack = MenuManager.Instance.stack;
        stack.Push(animObj.gameObject);
        stack.Peek().SetActive(true);
        stack.Peek().transform.SetAsLastSibling();
        animObj.SetTrigger("Open");
        AudioManager.PlayPopup();
    }

    /// <summary>
    /// Waits for the length of the clip playing on layer 0 when the Close trigger is set, then
    /// hides the box. Pop removes the top of the stack, which is expected to be the box pushed by
    /// OpenBox.
    /// </summary>
    private IEnumerator CloseBoxCoroutine(Animator animObj, Image BG)
    {
        StartCoroutine(Utils.TintCoroutine(BG, false, 0.3f));
        var stack = MenuManager.Instance.stack;
        animObj.SetTrigger("Close");
        yield return new WaitForSeconds(animObj.GetCurrentAnimatorClipInfo(0)[0].clip.length);
        animObj.gameObject.SetActive(false);
        stack.Pop();
    }

    public void CloseSearchBox()
    {
        StartCoroutine(CloseBoxCoroutine(searchBoxAnim, searchBG));
    }

    public void OpenSearchBox()
    {
        OpenBox(searchBoxAnim, searchBG);
    }

    public void CloseBlockBox()
    {
        StartCoroutine(CloseBoxCoroutine(blockBoxAnim, blockBG));
    }

    public void OpenBlockBox()
    {
        OpenBox(blockBoxAnim, blockBG);
    }
    #endregion

    #region tab
    /// <summary>
    /// tabId must equal this tab's index in pwfTabs because SelectTab indexes the array by id.
    /// </summary>
    [System.Serializable]
    public class PWFTab
    {
        public int tabId;
        public GameObject offTab;
        public GameObject onTab;
        public Button tabButton;
        public GameObject boardContainer;

        /// <summary>
        /// Shows the on graphic and the board when turned on, and only the off graphic otherwise.
        /// </summary>
        public void ChangeStatus(bool turnningOn)
        {
            offTab.SetActive(!turnningOn);
            onTab.SetActive(turnningOn);
            boardContainer.SetActive(turnningOn);
        }
    }
    #endregion

}
