/*
 * Shows a DialogText element's text. Dialog.Init pairs this view only with DialogText elements.
 */
using UnityEngine;
using UnityEngine.UI;

public class DialogTextBehaviour : DialogElementBehaviour
{
    public Text textComponent;

    public override void Init(DialogElement elem)
    {
        DialogText dialogText = elem as DialogText;
        textComponent.text = dialogText.text;
    }
}
