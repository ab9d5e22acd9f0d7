/*
 * Shows a DialogButton: its spriteIndex picks the background and its text fills the label. A click
 * plays the open sound and then runs the element's action.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Events;

public class DialogButtonBehaviour : DialogElementBehaviour
{
    public Text textComponent;
    public Button buttonComponent;

    public Image buttonImage;
    public Sprite[] sprites;
      
    public override void Init(DialogElement elem)
    {
        DialogButton button = elem as DialogButton;
        buttonImage.sprite = sprites[button.spriteIndex];
        textComponent.text = button.text;
        buttonComponent.onClick.AddListener(delegate ()
        {
            AudioManager.PlayClickOpen();
            button.action();
        });
    }
}
