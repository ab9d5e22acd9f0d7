/*
 * Keeps a mute setting in PlayerPrefs under isMute, where 1 means muted, and mirrors it on an
 * image sprite and in AudioManager; Awake reapplies the stored value and Toggle flips it.
 */
using UnityEngine;
using UnityEngine.UI;

public class MuteHandler : MonoBehaviour
{
    public Image targetImage;
    public Sprite normalSprite;
    public Sprite muteSprite;

    private void Awake()
    {
        setMute(PlayerPrefs.GetInt("isMute") == 1);
    }

    public void Toggle()
    {
        setMute(PlayerPrefs.GetInt("isMute") != 1);
    }

    void setMute(bool state)
    {
        if (state)
        {
            PlayerPrefs.SetInt("isMute", 1);
        }
        else
        {
            PlayerPrefs.SetInt("isMute", 0);
        }

        PlayerPrefs.Save();
        targetImage.sprite = state ? muteSprite : normalSprite;
        AudioManager.SetMute(state);
    }
}
