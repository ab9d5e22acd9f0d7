// Stand-in for UnityEngine.UI: Graphic/MaskableGraphic, Text, Image, Selectable, Button, InputField,
// ScrollRect, Shadow/Outline. Nothing is drawn: the components hold their state, Text lays out with
// TextGenerator, a Button click runs onClick, InputField raises its events as Unity's does.
using System;
using UnityEngine.Events;
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
    public abstract class Graphic : UIBehaviour
    {
        static readonly Material defaultGraphicMaterial = new Material { name = "Default UI Material" };
        Material m_Material;
        public virtual Color color { get; set; } = Color.white;
        public bool raycastTarget = true;
        public RectTransform rectTransform => transform as RectTransform;
        public virtual Material defaultMaterial => defaultGraphicMaterial;
        public virtual Material material { get => m_Material ?? defaultMaterial; set => m_Material = value; }
    }

    public abstract class MaskableGraphic : Graphic { public bool maskable = true; }

    public class Text : MaskableGraphic
    {
        string m_Text = "";
        public Font font;
        public int fontSize = 14;
        public FontStyle fontStyle;
        public float lineSpacing = 1;
        public bool supportRichText = true;
        public TextAnchor alignment;
        public bool resizeTextForBestFit;
        public int resizeTextMinSize = 10, resizeTextMaxSize = 40;
        public HorizontalWrapMode horizontalOverflow;
        public VerticalWrapMode verticalOverflow;
        public virtual string text { get => m_Text; set => m_Text = value ?? ""; }
        public virtual void CalculateLayoutInputVertical() { }
        public TextGenerationSettings GetGenerationSettings(Vector2 extents) => new TextGenerationSettings
        {
            font = font, color = color, fontSize = fontSize, fontStyle = fontStyle, lineSpacing = lineSpacing,
            richText = supportRichText, scaleFactor = 1, textAnchor = alignment, resizeTextForBestFit = resizeTextForBestFit,
            resizeTextMinSize = resizeTextMinSize, resizeTextMaxSize = resizeTextMaxSize,
            horizontalOverflow = horizontalOverflow, verticalOverflow = verticalOverflow,
            generationExtents = extents, pivot = rectTransform.pivot,
        };
    }

    public class Image : MaskableGraphic
    {
        public enum Type { Simple, Sliced, Tiled, Filled }
        Sprite m_OverrideSprite;
        float m_FillAmount = 1;
        public Sprite sprite;
        public Sprite overrideSprite { get => m_OverrideSprite ?? sprite; set => m_OverrideSprite = value; }
        public Type type;
        public bool preserveAspect;
        public float fillAmount { get => m_FillAmount; set => m_FillAmount = Mathf.Clamp01(value); }
    }

    public class Selectable : UIBehaviour
    {
        public bool interactable = true;
        public Graphic targetGraphic;
        public virtual bool IsInteractable() => interactable;
    }

    public class Button : Selectable, IPointerClickHandler
    {
        [Serializable] public class ButtonClickedEvent : UnityEvent { }
        public ButtonClickedEvent onClick { get; set; } = new ButtonClickedEvent();
        public virtual void OnPointerClick(PointerEventData eventData)
        {
            if (eventData.button == PointerEventData.InputButton.Left && IsActive() && IsInteractable()) onClick.Invoke();
        }
    }

    public class InputField : Selectable
    {
        [Serializable] public class OnChangeEvent : UnityEvent<string> { }
        public enum LineType { SingleLine, MultiLineSubmit, MultiLineNewline }
        string m_Text = "";
        public Text textComponent;
        public int characterLimit;
        public LineType lineType;
        public OnChangeEvent onValueChanged { get; set; } = new OnChangeEvent();
        public bool isFocused { get; private set; }
        // As Unity's: setting the text by code raises onValueChanged (not onEndEdit) after the line type and the
        // character limit apply, and the label shows it.
        public string text
        {
            get => m_Text;
            set
            {
                if (m_Text == value) return;
                value = (value ?? "").Replace("\0", "");
                if (lineType == LineType.SingleLine) value = value.Replace("\n", "").Replace("\t", "");
                m_Text = characterLimit > 0 && value.Length > characterLimit ? value.Substring(0, characterLimit) : value;
                onValueChanged.Invoke(m_Text);
                if (textComponent != null) textComponent.text = m_Text;
            }
        }
        public void ActivateInputField() => isFocused = true;
    }

    public class ScrollRect : UIBehaviour
    {
        public RectTransform content, viewport;
        public bool horizontal = true, vertical = true;
        public Vector2 normalizedPosition;
        public float horizontalNormalizedPosition { get => normalizedPosition.x; set => normalizedPosition.x = value; }
        public float verticalNormalizedPosition { get => normalizedPosition.y; set => normalizedPosition.y = value; }
    }

    public abstract class BaseMeshEffect : UIBehaviour { }
    public class Shadow : BaseMeshEffect
    {
        public Color effectColor = new Color(0f, 0f, 0f, 0.5f);
        public Vector2 effectDistance = new Vector2(1f, -1f);
        public bool useGraphicAlpha = true;
    }
    public class Outline : Shadow { }
}
