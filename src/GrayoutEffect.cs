using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Greys out the UI graphics of this object and its children while GrayOut is true, and gives
/// them back the colours they had when it is set to false.
/// </summary>
public class GrayoutEffect : MonoBehaviour
{
    Graphic[] graphics;
    Color[] colors;
    bool grayOut;

    public bool GrayOut
    {
        get { return grayOut; }
        set
        {
            if (grayOut == value)
            {
                return;
            }
            grayOut = value;
            if (value)
            {
                graphics = GetComponentsInChildren<Graphic>(true);
                colors = new Color[graphics.Length];
                for (int i = 0; i < graphics.Length; i++)
                {
                    Color c = colors[i] = graphics[i].color;
                    // Luminance with the usual weights, alpha kept.
                    float l = 0.299f * c.r + 0.587f * c.g + 0.114f * c.b;
                    graphics[i].color = new Color(l, l, l, c.a);
                }
            }
            else
            {
                for (int i = 0; i < graphics.Length; i++)
                {
                    graphics[i].color = colors[i];
                }
            }
        }
    }
}
