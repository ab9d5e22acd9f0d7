/*
 * Records a chat pack id and creates one chat item under the container for each entry in the given
 * list.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class ChatPage : MonoBehaviour
{
    public GameObject unavailable;
    public Text pricePack;
    public Button buyButton;
    public ChatItem chatItemPrefab;
    public Transform container;
    public int packId;

    public void Init(List<string> chats,int pId)
    {
        packId = pId;
        foreach (var item in chats)
        {
          Instantiate(chatItemPrefab,container);
        } 
    }
}
