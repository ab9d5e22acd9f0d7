// Stand-in for UnityEngine.UI: Graphic/MaskableGraphic, Text, Image, Selectable, Button, InputField,
// ScrollRect, Shadow. Nothing is drawn: the components hold their state, Text lays out with
// TextGenerator, InputField raises its events as Unity's does.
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

    public abstract class MaskableGraphic : Graphic { }

    public class Text : MaskableGraphic
    {
        string m_Text = "";
        public Font font;
        public int fontSize = 14;
        public bool supportRichText = true;
        public TextAnchor alignment;
        public int resizeTextMaxSize = 40;
        public HorizontalWrapMode horizontalOverflow;
        public virtual string text { get => m_Text; set => m_Text = value ?? ""; }
        public virtual void CalculateLayoutInputVertical() { }
        public TextGenerationSettings GetGenerationSettings(Vector2 extents) => new TextGenerationSettings
        {
            fontSize = fontSize, richText = supportRichText, horizontalOverflow = horizontalOverflow, generationExtents = extents,
        };
    }

    public class Image : MaskableGraphic
    {
        Sprite m_OverrideSprite;
        float m_FillAmount = 1;
        public Sprite sprite;
        public Sprite overrideSprite { get => m_OverrideSprite ?? sprite; set => m_OverrideSprite = value; }
        public float fillAmount { get => m_FillAmount; set => m_FillAmount = Mathf.Clamp01(value); }
    }

    public class Selectable : UIBehaviour
    {
        public bool interactable = true;
        public Graphic targetGraphic;
        public Image image { get => targetGraphic as Image ?? GetComponent<Image>(); set => targetGraphic = value; }
    }

    public class Button : Selectable
    {
        [Serializable] public class ButtonClickedEvent : UnityEvent { }
        public ButtonClickedEvent onClick { get; set; } = new ButtonClickedEvent();
    }

    public class InputField : Selectable
    {
        [Serializable] public class OnChangeEvent : UnityEvent<string> { }
        public enum LineType { SingleLine }
        string m_Text = "";
        public LineType lineType;
        public OnChangeEvent onValueChanged { get; set; } = new OnChangeEvent();
        // As Unity's: setting the text by code raises onValueChanged (not onEndEdit), after a single-line field drops
        // line breaks and tabs.
        public string text
        {
            get => m_Text;
            set
            {
                if (m_Text == value) return;
                value = (value ?? "").Replace("\0", "");
                m_Text = lineType == LineType.SingleLine ? value.Replace("\n", "").Replace("\t", "") : value;
                onValueChanged.Invoke(m_Text);
            }
        }
        public void ActivateInputField() { }
    }

    public class ScrollRect : UIBehaviour
    {
        public Vector2 normalizedPosition;
        public float verticalNormalizedPosition { get => normalizedPosition.y; set => normalizedPosition.y = value; }
    }

    public abstract class BaseMeshEffect : UIBehaviour { }
    public class Shadow : BaseMeshEffect { public Color effectColor = new Color(0f, 0f, 0f, 0.5f); }
}
