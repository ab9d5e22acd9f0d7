/*
 * Fills the room list with one TableItem per catalog room at scene start, and points the tutorial
 * at the first room item for a user with no games played.
 */
using System.Collections.Generic;
using Norvenex.Entity;
using static Norvenex.Entity.Catalog;
using UnityEngine;

public class RoomListManager : MonoBehaviour
{
    public TableItem tableItemPerfab;
    public Transform tableItemContaner;

    void Start()
    {
        List<RoomData> rooms = CatalogManager.GetCatalog().rooms;


        foreach (RoomData room in rooms)
        {
            var tableItem = Instantiate(tableItemPerfab, tableItemContaner);
            tableItem.Init(room);
        }

        // Zero wins plus losses means no finished games; GetChild(0) needs at least one room.
        if (UserDataManager.getMyUserData().win + UserDataManager.getMyUserData().lose <= 0)
        {
            MenuManager.Instance.menuTutorialManager.SetMMTut(tableItemContaner.GetChild(0));
        }
        
    }
}
