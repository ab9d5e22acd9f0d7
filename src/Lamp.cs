/*
 * Lamp indicator with a tinted image and a highlight that can be switched on or off.
 */
using UnityEngine;
using UnityEngine.UI;

public class Lamp : MonoBehaviour
{
    public Image highlight;
    public Image lampImg;


    public void SetColor(Color cl)
    {
        highlight.color = cl;
        lampImg.color = cl;
    }


    /// <summary>
    /// Only the highlight is toggled; the lamp image stays visible.
    /// </summary>
    public void Turn(bool on)
    {
        highlight.gameObject.SetActive(on);
    }

}
