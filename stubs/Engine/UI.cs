// Stand-in for UnityEngine.UI: Graphic/MaskableGraphic, Text, Image, Selectable, Button, InputField,
// ScrollRect, Shadow. Nothing is drawn: the components hold their state, Text lays out with
// TextGenerator.
using System;
using UnityEngine.Events;
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
    public abstract class Graphic : UIBehaviour
    {
        public virtual Color color { get; set; } = Color.white;
        public bool raycastTarget = true;
        public RectTransform rectTransform => transform as RectTransform;
        public Material material;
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
        public virtual string text { get => m_Text; set => m_Text = value ?? ""; }
        public virtual void CalculateLayoutInputVertical() { }
        public TextGenerationSettings GetGenerationSettings(Vector2 extents) => new TextGenerationSettings
        {
            fontSize = fontSize, richText = supportRichText, generationExtents = extents,
        };
    }

    public class Image : MaskableGraphic
    {
        float m_FillAmount = 1;
        public Sprite sprite;
        public Sprite overrideSprite;
        public float fillAmount { get => m_FillAmount; set => m_FillAmount = Mathf.Clamp01(value); }
    }

    public class Selectable : UIBehaviour
    {
        public bool interactable = true;
        /// <summary>
        /// Here this is the Image on the same object. Unity's image is the settable target graphic.
        /// </summary>
        public Image image => GetComponent<Image>();
    }

    public class Button : Selectable
    {
        [Serializable] public class ButtonClickedEvent : UnityEvent { }
        public ButtonClickedEvent onClick { get; set; } = new ButtonClickedEvent();
    }

    public class InputField : Selectable
    {
        string m_Text = "";
        /// <summary>
        /// The setter only stores the text. Unity's also applies the character limit and raises
        /// onValueChanged.
        /// </summary>
        public string text { get => m_Text; set => m_Text = value ?? ""; }
        public void ActivateInputField() { }
    }

    public class ScrollRect : UIBehaviour
    {
        /// <summary>
        /// A plain stored field here. In Unity this is computed from and applied to the content's
        /// position.
        /// </summary>
        public Vector2 normalizedPosition;
        public float verticalNormalizedPosition { get => normalizedPosition.y; set => normalizedPosition.y = value; }
    }

    public abstract class BaseMeshEffect : UIBehaviour { }
    public class Shadow : BaseMeshEffect { public Color effectColor = new Color(0f, 0f, 0f, 0.5f); }
}
