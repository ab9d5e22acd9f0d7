/*
 * Shows one of two preset strings on a text component, each with its own font, and swaps every
 * live instance when the shared static language flag changes. Start fills in missing fonts,
 * applies the current language and subscribes UpdateText to the static event. OnDestroy
 * unsubscribes, so destroyed instances are no longer called.
 */
using System;
using UnityEngine;
using UnityEngine.UI;

public class DualText : PersianText
{
    [Header("Dual Text English")]
    public string englishText;
    public Font englishFont;
    public TextAnchor englishAlignment;
    
    [Header("Dual Text Persian")]
    public string persianText;
    public Font persianFont;

    private static bool _isPersian = false;
    public static bool IsPersian {
        get {
            return _isPersian;
        }
        set {
            // The event fires only on an actual change, so assigning the same value again
            // refreshes no text.
            if(value != _isPersian) {
                _isPersian = value;
                if(OnLanguageChanged != null) {
                    OnLanguageChanged();
                }
            }
        }
    }
    private static Action OnLanguageChanged;
    public bool ChangeAlignment = true;

    protected override void Start() {
        base.Start();
        if(englishFont == null) {
            englishFont = font;
        }

        if(persianFont == null) {
            persianFont = font;
        }

        UpdateText();

        OnLanguageChanged += UpdateText;
    }

    public void UpdateText() {
        if(IsPersian) {
            if(ChangeAlignment) {
                // Mirrors the anchor by its enum name, so MiddleLeft becomes MiddleRight and
                // UpperRight becomes UpperLeft; center anchors match neither branch and keep
                // whatever alignment the component already has.
                if(englishAlignment.ToString().Contains("Left")) {
                    alignment = (TextAnchor) Enum.Parse(typeof(TextAnchor), englishAlignment.ToString().Replace("Left", "Right"));
                }
                else if(englishAlignment.ToString().Contains("Right")) {
                    alignment = (TextAnchor) Enum.Parse(typeof(TextAnchor), englishAlignment.ToString().Replace("Right", "Left"));
                }
            }
            text = persianText;
            font = persianFont;
        }
        else {
            text = englishText;
            font = englishFont;
            if(ChangeAlignment)
                alignment = englishAlignment;
        }
    }

    protected override void OnDestroy() {
        base.OnDestroy();
        OnLanguageChanged -= UpdateText;
    }
}
