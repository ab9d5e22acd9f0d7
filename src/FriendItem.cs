/*
 * Shows one friend in the friend list and tracks whether that friend is picked for an invitation.
 * Init draws the avatar and name, subscribes to the user's change events so later updates redraw
 * them, and asks for the profile; OnDestroy removes that subscription. SetStatus shows the
 * statusObjs entry for the state and adjusts the colours and the invite button. SelectFriend and
 * SetSelectState derive that state from PWFManager's selected list.
 */
using RALVORIAStandalone.Core.ClientMessage;
using Norvenex.Entity;
using Norvenex.MetaMessage;
using RalbeZa;
using UnityEngine;
using UnityEngine.UI;

public class FriendItem : MonoBehaviour
{
    [System.Serializable]
    public class FriendItemData
    {
        public FriendStatus friendStatus;
        public Image avatar;
        public Text displayName;
        public Image Frame;
        public Image avatarBack;
        public GameObject[] statusObjs;
        public Image onlineStatus;
        public Button inviteBtn;
    }
    public PWFManager pWFManager;
    [HideInInspector] public UserDataEsencial userData;
    public FriendItemData friendItemData;
    /// <summary>
    /// Hex colour codes are parsed once per item; the dim and yellow values form the default look,
    /// and white with avatarBColor forms the selected look.
    /// </summary>
    Color dimColor = ColorSetter.CodeToColor("C8C8C8");
    Color avatarBColor = ColorSetter.CodeToColor("059674");
    Color avatarBColordim = ColorSetter.CodeToColor("9A9A9A");
    Color yellowTextCl = ColorSetter.CodeToColor("F3BC22");
    Color onlineColor = ColorSetter.CodeToColor("00ee78");
    Color offlineColor = ColorSetter.CodeToColor("6e6f82");

    public void Init(UserDataEsencial userData, PWFManager pwf)
    {
        friendItemData.avatar.sprite = ResourceManager.LoadAvatar(userData.avatarId);
        friendItemData.displayName.text = userData.displayName;
        this.userData = userData;
        this.pWFManager = pwf;
        SetStatus(FriendStatus.ReadyToInvite);
        // Subscribed after the fields are set; OnDestroy unsubscribes through the stored userData.
        userData.changeHandler += OnChangeUserData;
        
        // The ten-day argument is TimeSpan(10, 0, 0, 0), which stands for days, hours, minutes and
        // seconds.
        RalbeZa.RalbeZa.Instance.getUserProfile2(userData.id, new System.TimeSpan(10, 0, 0, 0));
    }

    private void SetStatusConnection(bool isOnline)
    {
        friendItemData.onlineStatus.color = isOnline ? onlineColor : offlineColor;
        // Online friends move to the top of their parent's ordering.
        if(isOnline)
            transform.SetAsFirstSibling();
    }

    public void OnDestroy()
    {
        if (userData != null)
        {
            userData.changeHandler -= OnChangeUserData;
        }
    }

    public void OnChangeUserData(UserDataEsencial userData, System.EventArgs args)
    {
        friendItemData.avatar.sprite = ResourceManager.LoadAvatar(userData.avatarId);
        friendItemData.displayName.text = userData.displayName;
    }
    public void SetBackgroundColor()
    {

    }
    public void SetSelectState(bool isSelectable)
    {
        // An already-selected friend stays in ReadyToRefuse whatever isSelectable says, so it can
        // still be unselected.
        if (PWFManager.Instance.selectedFriends.Contains(userData))
        {
            SetStatus(FriendItem.FriendStatus.ReadyToRefuse);
        }
        else if (isSelectable)
        {
            SetStatus(FriendItem.FriendStatus.ReadyToInvite);
        }
        else
        {
            SetStatus(FriendItem.FriendStatus.UnInvitable);
        }
    }

    public void SetStatus(FriendStatus fStatus)
    {
        friendItemData.friendStatus = fStatus;
        SetOffStatus();
        // Every state starts from the default colours; only ReadyToRefuse switches to the selected
        // colours.
        SetColor(true);
        // The enum order must match statusObjs: ReadyToInvite 0, ReadyToRefuse 1, ReadyToRemove 2,
        // UnInvitable 3.
        friendItemData.statusObjs[(int)fStatus].SetActive(true);

        // Only ReadyToInvite and UnInvitable touch the invite button; ReadyToRefuse and
        // ReadyToRemove keep its current interactable state.
        if (fStatus == FriendStatus.ReadyToInvite)
        {
            friendItemData.inviteBtn.interactable = true;
        }
        else if (fStatus == FriendStatus.ReadyToRefuse)
        {
            SetColor(false);
        }
        else if (fStatus == FriendStatus.ReadyToRemove)
        {

        }
        else if (fStatus == FriendStatus.UnInvitable)
        {

            friendItemData.inviteBtn.interactable = false;
        }
    }
    private void SetOffStatus()
    {
        foreach (var obj in friendItemData.statusObjs)
        {
            obj.SetActive(false);
        }
    }
    private void SetColor(bool defaultCol)
    {
        if (defaultCol)
        {
            friendItemData.displayName.color = yellowTextCl;
            friendItemData.avatarBack.color = avatarBColordim;
            friendItemData.Frame.color = dimColor;
        }
        else
        {
            friendItemData.displayName.color = Color.white;
            friendItemData.avatarBack.color = avatarBColor;
            friendItemData.Frame.color = Color.white;
        }
    }
    public enum FriendStatus
    {
        ReadyToInvite,
        ReadyToRefuse,
        ReadyToRemove,
        UnInvitable
    }
    public void RemoveFriend()
    {
        Dialog.OpenDefaultYesNo(Localize.Get("Are you sure to remove this user?"), () =>
        {
            // Sent with false after the user confirms removal; success only reports analytics, and
            // a refusal shows the localized server message.
            PwfApi.Instance.sendAddFreindRequest(userData.id, false, (er, msg) =>
            {
                if (er != null)
                {
                    Dialog.OpenDefault(Localize.Get(er.message));
                    return;
                }

                if (msg.res)
                {
                    AnalyticsHandler.RemoveFriend();
                }
                else
                {
                    Dialog.OpenDefault(Localize.Get(msg.msg));
                }
            });
        });

    }
    public void SelectFriend()
    {
        if (PWFManager.Instance.selectedFriends.Contains(userData))
        {
            pWFManager.unSelectFreind(userData);
            SetStatus(FriendStatus.ReadyToInvite);
        }
        else
        {
            // selectFreind can turn the selection down, and in that case the row keeps its current
            // state.
            if (pWFManager.selectFreind(userData))
                SetStatus(FriendStatus.ReadyToRefuse);
        }
    }
}
