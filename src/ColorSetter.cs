/*
 * Keeps a named colour palette built from hex codes and applies one palette entry to a UI graphic,
 * a shadow or a trail. The static helpers convert between hex strings and Unity colours. Lookups
 * fall back to a default entry and then to white.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class ColorSetter : MonoBehaviour
{
    /// <summary>
    /// Built once at class load through CodeToColor, which reads only the first six hex digits. A
    /// trailing FF has no effect, and every entry is opaque.
    /// </summary>
    public static Dictionary<ColorPallete, Color> Pallete = new Dictionary<ColorPallete, Color>()
    {
        { ColorPallete.BGColor, CodeToColor("24525e") },
        { ColorPallete.UIText,  CodeToColor("F6D15EFF") },
        { ColorPallete.UITextDark,  CodeToColor("54311B") },
        { ColorPallete.UITextDisable,  CodeToColor("A37D06") },
        { ColorPallete.team0,   CodeToColor("00667f") },
        { ColorPallete.team1,   CodeToColor("116a00") },
        { ColorPallete.team2,   CodeToColor("6f0d7b") },
        { ColorPallete.team3,   CodeToColor("b9190b") },
        { ColorPallete.disabledPiece,   CodeToColor("C8C8C8FF") },
        { ColorPallete.notificationText,   CodeToColor("fdc51a") },
        { ColorPallete.team0light,   CodeToColor("56d0f5") },
        { ColorPallete.team1light,   CodeToColor("3eed80") },
        { ColorPallete.team2light,   CodeToColor("f15aff") },
        { ColorPallete.team3light,   CodeToColor("ff6c7b") },
        { ColorPallete.frameYellow,   CodeToColor("facc6d") },
        { ColorPallete.frameWhite,   CodeToColor("ffffff") }
    };

    public ColorPallete color;

    public Component target;

    /// <summary>
    /// Tries col first, then defaultColor, and returns white only when neither key is in the
    /// palette.
    /// </summary>
    public static Color GetColor(ColorPallete col, ColorPallete defaultColor = ColorPallete.BGColor)
    {
        if (Pallete.ContainsKey(col))
            return Pallete[col];
        else if (Pallete.ContainsKey(defaultColor))
            return Pallete[defaultColor];
        return Color.white;
    }

    public static ColorPallete GetColorSafe(int colorId, ColorPallete defaultColor = ColorPallete.BGColor)
    {
        try
        {
            return (ColorPallete)colorId;
        } catch
        {
            return defaultColor;
        }
    } 

/// <summary>
/// Parses two hex digits per channel and divides by 255. For example, "24525e" gives r = 36/255, g
/// = 82/255 and b = 94/255. A string shorter than six characters throws.
/// </summary>
public static Color CodeToColor(string rgbCode)
    {
        Color newCol = new Color();
        newCol.r = (int.Parse(rgbCode.Substring(0, 2), System.Globalization.NumberStyles.HexNumber)) / 255.0f;
        newCol.g = (int.Parse(rgbCode.Substring(2, 2), System.Globalization.NumberStyles.HexNumber)) / 255.0f;
        newCol.b = (int.Parse(rgbCode.Substring(4, 2), System.Globalization.NumberStyles.HexNumber)) / 255.0f;
        newCol.a = 1f;

        return newCol;
    }

    /// <summary>
    /// Reverses CodeToColor. Each channel is scaled to 0–255, rounded, clamped and written as two
    /// uppercase hex digits, so 1.2 becomes FF. Alpha is added unless hasAlpha is false.
    /// </summary>
    public static string ColorToCode(Color col, bool hasAlpha = true)
    {
        string colorCode = "";
        colorCode += (Mathf.Clamp(Mathf.RoundToInt(col.r * 255), 0, 255)).ToString("X2");
        colorCode += (Mathf.Clamp(Mathf.RoundToInt(col.g * 255), 0, 255)).ToString("X2");
        colorCode += (Mathf.Clamp(Mathf.RoundToInt(col.b * 255), 0, 255)).ToString("X2");
        if (hasAlpha)
            colorCode += (Mathf.Clamp(Mathf.RoundToInt(col.a * 255), 0, 255)).ToString("X2");
        return colorCode;
    }

    /// <summary>
    /// Builds the enum name from the index, so 2 looks up team2. An index with no matching name
    /// makes Enum.Parse throw. The light variant multiplies every channel by 2, alpha included.
    /// </summary>
    public static Color getTeamColor(int index, bool light = false)
    {
        if (!light)
        {
            return GetColor((ColorPallete)System.Enum.Parse(typeof(ColorPallete), "team" + index.ToString()), ColorPallete.team0);
        }
        else
        {
            return GetColor((ColorPallete)System.Enum.Parse(typeof(ColorPallete), "team" + index.ToString()), ColorPallete.team0) * 2;
        }


    }

    public void Refresh()
    {
        // With nothing assigned, the Graphic on the same object is used. If there is none, nothing
        // is coloured.
        if (target == null)
        {
            target = GetComponent<Graphic>();
            if (target == null) return;
        }

        if (target is Graphic)
        {
            ((Graphic)target).color = Pallete[color];
        }
        else if (target is Shadow)
        {
            ((Shadow)target).effectColor = Pallete[color];
        }
        else if (target is TrailRenderer)
        {
            // The trail keeps the palette hue and fades from half opacity at its start to full
            // transparency at its end.
            var tempColor = Pallete[color];
            tempColor.a = 0.5f;
            ((TrailRenderer)target).startColor = tempColor;
            tempColor.a = 0;
            ((TrailRenderer)target).endColor = tempColor;
        }
    }
}
