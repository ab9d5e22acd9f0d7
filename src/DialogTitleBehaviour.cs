/*
 * Shows a DialogTitle element's text. Dialog.Init pairs this view only with DialogTitle elements.
 */
using UnityEngine;
using UnityEngine.UI;

public class DialogTitleBehaviour : DialogElementBehaviour
{
    public Text textComponent;

    public override void Init(DialogElement elem)
    {
        DialogTitle title = elem as DialogTitle;
        textComponent.text = title.text;
    }
    
}
