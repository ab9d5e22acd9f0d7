/*
 * Shows a chat bubble as either text or an emoji image. Each setter makes its own child visible
 * and hides the other one, and Off hides the whole bubble.
 */
using UnityEngine;
using UnityEngine.UI;

public class ChatBubble : MonoBehaviour
{
    public Animator chatAnimator;
    public PersianText chatTxt;
    public Image emoji;

    public void SetTxt(string txt,string userId)
    {
        emoji.gameObject.SetActive(false);
        chatTxt.gameObject.SetActive(true);

        chatTxt.text = string.Empty;

        // A null or empty userId gives no prefix. Otherwise the id and a colon go in front, so
        // "u1" and "hi" give "u1:hi".
        var part = string.IsNullOrEmpty(userId) ? string.Empty : userId + ":";
   
        chatTxt.text = part + txt;
    }

    public void SetEmoji(int id)
    {
        emoji.gameObject.SetActive(true);
        chatTxt.gameObject.SetActive(false);
        emoji.sprite = null;
        emoji.sprite = ResourceManager.LoadEmoji(id);
    }

    public void Off()
    {
        transform.gameObject.SetActive(false);
    }

    public void PlaySound()
    {
    }
}
