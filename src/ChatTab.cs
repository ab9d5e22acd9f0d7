/*
 * A chat pack tab that shows an on or off state and a lock icon.
 */
using static Norvenex.Entity.Catalog;
using UnityEngine;
using UnityEngine.UI;

public class ChatTab : MonoBehaviour
{
    public GameObject offTab;
    public GameObject onTab;
    public Text tittle;
    public BuyableItemR packId;
    public Button tabButton;
    public Image lockIcon;


    public void Init(string title,bool on, BuyableItemR item)
    {
        // A pack is locked only when it has a positive price and the player doesn't own it. A
        // price of 0 or less is never locked.
        var isLock = item.price > 0 && !UserDataManager.getMyUserData().HasItem(item.itemId);

        tittle.text = title;
        ChangeStatus(on);
        packId = item;
        ChangeLockState(isLock);

    }

    public void ChangeStatus(bool turnningOn)
    {
        offTab.SetActive(!turnningOn);
        onTab.SetActive(turnningOn);
    }

    public void ChangeLockState(bool isLock)
    {
        lockIcon.gameObject.SetActive(isLock);
    }
}
