/*
 * Stores a notification on/off choice in PlayerPrefs under NotifOn with inverted values, 0 for on
 * and 1 for off, so a missing key reads as on; Awake applies the stored choice and Toggle flips
 * it.
 */
using UnityEngine;
using UnityEngine.UI;

public class NotifHandler : MonoBehaviour
{
    public Image targetImage;
    public Sprite normalSprite; // on
    public Sprite disableSprite; //off

    private void Awake()
    {
        NotifOn(PlayerPrefs.GetInt("NotifOn", 0) == 0); // default is true
    }

    public void Toggle()
    {
        // A stored 1, meaning off, gives true here, so the toggle switches notifications back on.
        NotifOn(PlayerPrefs.GetInt("NotifOn") != 0);
    }

    void NotifOn(bool state)
    {
        if (state)
        {
            PlayerPrefs.SetInt("NotifOn", 0);
        }
        else
        {
            PlayerPrefs.SetInt("NotifOn", 1);
        }

        PlayerPrefs.Save();
        targetImage.sprite = state ? normalSprite : disableSprite;
    }
}
