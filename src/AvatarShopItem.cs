/*
 * A scroller cell for one avatar in the shop. SetData fills it from parallel arrays at one index.
 * OpenConfirmationDialog compares the price with the player's gems, then either offers BuyItem or
 * sends the player to shop tab 0. BuyItem and SelectAvatar call the server and show a dialog on an
 * error or a refusal. On success, EquipAvatar stores the new avatar id, resets and reloads the
 * shop scroller and refreshes the profile avatar.
 */
using UnityEngine;
using UnityEngine.UI;
using DG.Tweening;
using EnhancedUI.EnhancedScroller;
using Norvenex.Entity;
using Norvenex.MetaMessage;
using RALVORIAStandalone.Core.ClientMessage;
using Firebase.Analytics;
using GameAnalyticsSDK;

public class AvatarShopItem : EnhancedScrollerCellView
{
    public Text priceText;
    public Image avatarImage;
    public int price;
    public int id;
    public int pid;
    public Text[] badgeTxt;
    public GameObject[] badges;
    public GameObject[] Status;
    public GameObject backFrame;
    public ShopManager.AvaterState state;

    public void SetState(ShopManager.AvaterState stateAvatar)
    {

        foreach (var st in Status)
            st.SetActive(false);

        state = stateAvatar;
        // The enum value is used as an index into Status, so the array order must match
        // AvaterState.
        Status[(int)stateAvatar].SetActive(true);

        if (stateAvatar == ShopManager.AvaterState.Selected)
            backFrame.SetActive(true);
        else
            backFrame.SetActive(false);
    }

    public void SetData(EnhancedScrollerDemos.SuperSimpleDemo.Data avatarData, int index)
    {
        // Every array in avatarData is read at the same index, so index must be in range for all
        // of them.
        SetState(avatarData.avaterState[index]);
        priceText.text = avatarData.price[index].ToString();
        id = avatarData.id[index];
        pid = avatarData.pid[index];
        avatarImage.sprite = null;
        // The image is loaded by pid, while id is the shop item id sent to the server.
        avatarImage.sprite = ResourceManager.LoadAvatar(pid);
        price = avatarData.price[index];
    }

    public void UnloadImageAsset()
    {
        var s = avatarImage.sprite;
        if (s != null)
            Resources.UnloadAsset(s);
    }

    public void BuyItem()
    {
        OverlayCanvas.setLoading(true);
        RalbeZa.RalbeZa.Instance.buyItem(id, (RPCError er, BuyItemResponse result) =>
        {
            OverlayCanvas.setLoading(false);
            if (er != null)
            {
                Dialog.OpenDefault(er.message, null, null);
                return;
            }
            if (!result.res)
            {
                Dialog.OpenDefault(result.msg, null, null);
                return;
            }
            // The avatar is marked owned before equipping, because EquipAvatar then resets the
            // states and marks this item Selected.
            SetState(ShopManager.AvaterState.Selectable);

            AnalyticsHandler.SpentGems(price, AnalyticsHandler.SpentGemsChannel.avatar);
            AnalyticsHandler.BuyAvatar(id);
            EquipAvatar(result.targetId);
            AnalyticsHandler.SetResource(GAResourceFlowType.Sink, price, "Avatar", id.ToString());
        });
    }

    public void SelectAvatar()
    {
        OverlayCanvas.setLoading(true);
        RalbeZa.RalbeZa.Instance.useItem(id, (RPCError er, UseItemResponse result) =>
        {
            OverlayCanvas.setLoading(false);
            if (er != null)
            {
                Dialog.OpenDefault(er.message, null, null);
                return;
            }
            if (!result.res)
            {
                Dialog.OpenDefault(result.msg, null, null);
                return;
            }
            EquipAvatar(result.targetId);
        });
    }

    void EquipAvatar(int targetId)
    {
        // The server's targetId is resolved to the avatar pid, which becomes the user's avatarId.
        int avatarPid = BuyableItem.Manager.get(targetId).pid;
        MenuManager.Instance.shopManager.scrollerAvatars.ResetState();
        UserDataManager.getMyUserData().avatarId = avatarPid;
        MenuManager.Instance.shopManager.scrollerAvatars.ChangeDataState(id, ShopManager.AvaterState.Selected);
        MenuManager.Instance.shopManager.scrollerAvatars.scroller.ReloadData();
        MenuManager.Instance.shopManager.scrollerAvatars.scrollRect.verticalNormalizedPosition += 0.01f;

        MenuManager.Instance.menuProfile.SetAvatar();
        AnalyticsHandler.ChangeAvatar(id);
    }

    public void Shake()
    {
        Transform button = Status[0].GetComponentInChildren<Button>().transform;
        // Any running tween is paused and the rotation reset, so repeated shakes start upright and
        // do not add up.
        button.DOPause();
        button.rotation = Quaternion.identity;
        button.DOShakeRotation(0.5f, 10, 10, 90).OnComplete(() => { button.rotation = Quaternion.identity; });
    }



    public void OpenConfirmationDialog()
    {
        // If the price is 50 and the player has 30 gems, reqGem is 20 and the buy-gems prompt
        // opens. With 60 gems it is -10 and the purchase confirmation opens.
        int reqGem = price - (int)UserDataManager.getMyUserData().gem;
        if (reqGem <= 0)
            Dialog.OpenDefaultYesNo("آیا مایلید با مصرف count الماس آواتار انتخابی را تهیه کنید؟".Replace("count", price.ToString()), () => BuyItem(), null);
        else
            Dialog.OpenDefaultYesNo("شما به count الماس دیگر احتیاج دارید. آیا می‌خواهید الماس خریداری کنید؟".Replace("count", reqGem.ToString()), () => {MenuManager.Instance.shopManager.SelectTab(0); }, null);
    }
}
