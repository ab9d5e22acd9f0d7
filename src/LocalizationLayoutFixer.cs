/*
 * Adjusts one UI Text for right-to-left languages. On Start it finds the Text, using the one on
 * the same GameObject if none is assigned. It then applies either an RTL font-size cap or an RTL
 * alignment, as chosen by fixMode.
 */
#region

using UnityEngine;
using UnityEngine.UI;

#endregion

public class LocalizationLayoutFixer : MonoBehaviour
{
    public enum FixMode
    {
        fixFontSize,
        fixAlignment
    }

    public Text Target;
    public FixMode fixMode;

    [Header("for RTL")] public int rtlBestFitMaxSize;
    public TextAnchor rtlAlignemnt;


    private void Start()
    {
        if (Target == null)
        {
            Target = GetComponent<Text>();
            if (Target == null)
            {
                Debug.LogError("target is null");
                return;
            }
        }

        fix();
    }

    /// <summary>
    /// Does nothing while the current language is left-to-right and never restores earlier values,
    /// so switching back to a left-to-right language leaves the RTL settings in place.
    /// </summary>
    public void fix()
    {
        if (Localize.GetProperties().rtl)
            switch (fixMode)
            {
                case FixMode.fixFontSize:
                    // Both the best-fit maximum and the plain font size are set, so the cap holds
                    // whether or not best fit is enabled.
                    Target.resizeTextMaxSize = rtlBestFitMaxSize;
                    Target.fontSize = rtlBestFitMaxSize;
                    break;
                case FixMode.fixAlignment:
                    Target.alignment = rtlAlignemnt;
                    break;
            }
    }
}
