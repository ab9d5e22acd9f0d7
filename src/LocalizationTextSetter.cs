/*
 * Each time the component is enabled, replaces a Text's content with its localized value, using
 * the text found at first enable as the key.
 */
#region

#endregion

using UnityEngine;
using UnityEngine.UI;

public class LocalizationTextSetter : MonoBehaviour
{
    public Text target;
    private string mainText;

    private void OnEnable()
    {
        if (target == null)
        {
            target = GetComponent<Text>();
            if (target == null)
                return;
        }

        // The key is cached on first enable, so later enables translate the key again instead of
        // the already translated text.
        if (mainText == null)
        {
            if (target is PersianText) mainText = ((PersianText)target).RawText;
            else mainText = target.text;
        }

        target.text = Localize.Get(mainText ?? "");
    }
}
