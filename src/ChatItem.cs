/*
 * A chat entry the player can pick, holding either a text line or an emoji id. Tapping it shows
 * the chat on the local board for 3 seconds and sends the same content to the game.
 */
using Norvenex.GameMessage;
using UnityEngine;
using UnityEngine.UI;
using static Norvenex.GameMessage.ReserveChatMsg;

public class ChatItem : MonoBehaviour
{
    public Text chatText;
    string chatContent;
    public Image image;
    ReserveChatMsg.Type itemType;
    public void Init(string txt,ReserveChatMsg.Type type)
    {
        image.gameObject.SetActive(false);
        chatText.gameObject.SetActive(true);

        itemType = type;
        chatText.text = txt;
        chatContent = txt;
    }


    public void Init(int id, ReserveChatMsg.Type type)
    {
        image.gameObject.SetActive(true);
        chatText.gameObject.SetActive(false);

        itemType = type;
        image.sprite = ResourceManager.LoadEmoji(id);
        // The emoji is stored as the decimal text of its id, so SendChatMessage sends a string for
        // both overloads.
        chatContent = id.ToString();
    }

    public void SendChatMessage()
    {
        GameController.Instance.boardManager.ShowMyChat(chatContent, itemType,3f);
        GameController.Instance.SendMyChat(chatContent, itemType);
    }
}
