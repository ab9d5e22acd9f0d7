/*
 * Drives a popup for another player that shows their name and avatar, offers to send them a friend
 * request and toggles whether their chat is enabled. InitAddFriendBox fills the view and sets the
 * add button from the local friends list. It also makes sure the game scene manager's shared
 * chatEnables dictionary has an entry for this user, so SetMuteState and SetMute can index it.
 * AddFriendBox plays the open or close animation and fades a shared background tint. AddFriend
 * sends a request, and OnAddFriendResult reports the outcome with toasts.
 */
using UnityEngine;
using UnityEngine.UI;
using DG.Tweening;
using Newtonsoft.Json;
using Firebase.Analytics;
using RALVORIAStandalone.Core.ClientMessage;
using GameAnalyticsSDK;
using Norvenex.MetaMessage;

public class AddFriendData : MonoBehaviour
{
    public Animator addFriend;
    public Text displayname;
    public Image avatar;
    public Button addFrriendBtn;
    public Button muteBtn;
    public Image addIcon;
    public Image tickIcon;
    public Image line;
    public Text addfriendDes;
    public Text muteChatDes;
    [HideInInspector]
    public Norvenex.Entity.UserDataEsencial userData;

    public void InitAddFriendBox(PlayerInfo playerInfo)
    {
        displayname.text = playerInfo.userData.displayName;
        avatar.sprite = null;
        avatar.sprite = ResourceManager.LoadAvatar(playerInfo.userData.avatarId);
        userData = playerInfo.userData;

        line.gameObject.SetActive(false);

        var friends = Norvenex.Entity.FriendsManager.getFreinds(UserDataManager.getMyUserData());
        // Friendship is matched by display name ignoring case, not by id: a friend named "abc"
        // matches a player named "ABC".
        var isFriend = friends.data.Find(ud => ud.displayName.ToLower() == playerInfo.userData.displayName?.ToLower()) != null;
        if (isFriend)
            SetAddIcon(false);
        else
            SetAddIcon(true);

        // The entry is keyed by the user data object and starts at true (chat enabled). It must
        // exist before SetMuteState, because the dictionary indexer throws on a missing key.
        if (GameController.Instance.gameSceneManager.chatEnables.ContainsKey(playerInfo.userData))
        {
            SetMuteState();
            return;
        }
        GameController.Instance.gameSceneManager.chatEnables.Add(playerInfo.userData, true);
        SetMuteState();
    }

    /// <summary>
    /// True means not yet a friend: the plus icon shows and the button is clickable. False shows
    /// the tick and disables the button.
    /// </summary>
    void SetAddIcon(bool stat)
    {
        tickIcon.gameObject.SetActive(!stat);
        addIcon.gameObject.SetActive(stat);
        addFrriendBtn.interactable = stat;
    }

    void SetMuteState()
    {
        // The line is shown only while chat is disabled for this user, and the label switches
        // between two texts to match.
        line.gameObject.SetActive(!GameController.Instance.gameSceneManager.chatEnables[userData]);
        muteChatDes.text = GameController.Instance.gameSceneManager.chatEnables[userData] ? "غیرفعال کردن چت" : "فعال کردن چت";
    }

    public void SetMute()
    {
        var chatEnables = GameController.Instance.gameSceneManager.chatEnables;
        // This relies on InitAddFriendBox having registered userData first.
        chatEnables[userData] = !chatEnables[userData];
        SetMuteState();
    }

    public void OpenBox(PlayerInfo pInfo)
    {
        InitAddFriendBox(pInfo);
        AddFriendBox(true);
    }

    public void AddFriendBox(bool open)
    {
        var im = GameController.Instance.gameSceneManager.bgTintImage;
        if (open)
        {
            addFriend.gameObject.SetActive(open);
            addFriend.SetTrigger("Open");
            // The tint fades to alpha 0.7 over 0.5 seconds and is activated when the tween starts.
            DOTween
            .ToAlpha(() => im.color, x => im.color = x, 0.7f, 0.5f)
            .OnStart(() => im.gameObject.SetActive(true));
        }
        else
        {
            addFriend.SetTrigger("Close");
            DOTween
            .ToAlpha(() => im.color, x => im.color = x, 0, 0.5f)
            .OnComplete(() => {
                im.gameObject.SetActive(false);
                addFriend.gameObject.SetActive(open);
            });
        }


    }

    public void AddFriend()
    {
        // OnAddFriendResult clears the loading overlay on every outcome.
        OverlayCanvas.setLoading(true);

        PwfApi.Instance.sendAddFreindRequest(userData.id, true, OnAddFriendResult);
    }

    void OnAddFriendResult(RPCError er, BooleanRPCResult msg) {
        OverlayCanvas.setLoading(false);

        // An RPC error and a server refusal (res false) are handled separately, and each shows a
        // localized message.
        if (er != null)
        {
            OverlayCanvas.instance.ToastLittleMsg(Localize.Get(er.message), 2.0f);
            return;
        }

        if (msg.res)
        {
            AnalyticsHandler.AddFriend("game_play");
            // The player's name replaces the "#" in the success text.
            var text = "# به لیست دوستان شما اضافه شد".Replace("#", userData.displayName);
            OverlayCanvas.instance.ToastLittleMsg(text, 3.0f);
            SetAddIcon(false);
        }
        else
        {
            OverlayCanvas.instance.ToastLittleMsg(Localize.Get(msg.msg), 3.0f);
        }
    }
}
