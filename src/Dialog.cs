/*
 * Builds modal dialogs from a list of element descriptions: texts, titles and buttons. The static
 * Open helpers create the dialog prefab under the shared container. Init clones the matching child
 * prefab for each element in the order given. Buttons with autoClose get Close appended to their
 * action, which only starts the close animation; RemoveDialoge lowers StackCount and destroys the
 * object.
 */
using System;
using UnityEngine;
using UnityEngine.UI;

public class Dialog : MonoBehaviour
{
    [Header("References")]
    public DialogTextBehaviour dialogTextPrefab;
    public DialogTitleBehaviour dialogTitlePrefab;
    public DialogButtonBehaviour dialogButtonPrefab;
    public Animator dialogAnimator;

    [HideInInspector] public DialogElement[] elements;

    /// <summary>
    /// Counts open dialogs. Open raises it and RemoveDialoge lowers it, but Close does not.
    /// </summary>
    public static int StackCount = 0;

    public static DialogText GetTextElement(string text)
    {
        return new DialogText(text);
    }

    public static DialogTitle GetTitleElement(string text)
    {
        return new DialogTitle(text);
    }

    public static DialogButton GetButtonElement(string text, Action action = null, int spriteInd = 0, bool autoClose = true)
    {
        return new DialogButton(text, action, spriteInd, autoClose);
    }


    public static Dialog Open(params DialogElement[] elements)
    {
        var instance = Instantiate(DialogContainer.Instance.dialogPrefab, DialogContainer.Instance.transform, false);
        instance.Init(elements);
        StackCount++;
        return instance;
    }

    public static Dialog OpenDefault(string text, string closeText = null, Action closeAction = null)
    {
        closeText = closeText ?? Localize.Get("OK");
        return Open(
            GetTextElement(text),
            GetButtonElement(closeText, closeAction));
    }

    /// <summary>
    /// The close button is added before the action button, so it appears first.
    /// </summary>
    public static Dialog OpenDefaultWithAction(string text, string actionButtonText, Action action, string closeText = null)
    {
        closeText = closeText ?? Localize.Get("Close");
        return Open(
            GetTextElement(text),
            GetButtonElement(closeText),
            GetButtonElement(actionButtonText, action));
    }

    /// <summary>
    /// No uses sprite index 1 and comes before Yes. Both buttons close the dialog by default.
    /// </summary>
    public static Dialog OpenDefaultYesNo(string text, Action yesAction, Action noAction = null)
    {
        return Open(
            GetTextElement(text),
            GetButtonElement(Localize.Get("No"), noAction, 1),
            GetButtonElement(Localize.Get("Yes"), yesAction));
    }

    public void Init(DialogElement[] elements)
    {
        this.elements = elements;
        // Moves this dialog to the end of its siblings, which draws it in front of dialogs opened
        // earlier.
        this.transform.SetAsLastSibling();
        foreach (var element in elements)
        {
            DialogElementBehaviour behaviorInstance = null;
            if (element is DialogButton)
            {
                var button = element as DialogButton;
                // A missing action becomes an empty delegate, so Close can be appended and the
                // click handler can call it without a null check.
                button.action = button.action ?? (() => { });
                if (button.autoClose)
                {
                    button.action += Close;
                }
                // Each clone is placed under the prefab's own parent, so elements of one kind
                // gather in that group.
                behaviorInstance = Instantiate(dialogButtonPrefab, dialogButtonPrefab.transform.parent);
            }
            else if (element is DialogText)
            {
                behaviorInstance = Instantiate(dialogTextPrefab, dialogTextPrefab.transform.parent);
            }
            else if (element is DialogTitle)
            {
                behaviorInstance = Instantiate(dialogTitlePrefab, dialogTitlePrefab.transform.parent);
            }

            if (behaviorInstance != null)
            {
                behaviorInstance.gameObject.SetActive(true);
                behaviorInstance.Init(element);
            }
        }
        // Moves the button group to the end of its siblings, placing the buttons after the other
        // elements in layout and draw order.
        dialogButtonPrefab.transform.parent.SetAsLastSibling();
        dialogAnimator.SetTrigger("Open");
        AudioManager.PlayPopup();
    }

    public void Close()
    {
        dialogAnimator.SetTrigger("Close");
        AudioManager.PlayClickClose();
    }
    public void RemoveDialoge()
    {
        StackCount--;
        Destroy(this.gameObject);
    }

    /// <summary>
    /// Waits delaySeconds, then plays the same close animation as Close().
    /// </summary>
    public void Close(float delaySeconds)
    {
        StartCoroutine(Utils.DoDelayed(delaySeconds, Close));
    }
}

public class DialogElement
{

}

public class DialogButton : DialogElement
{
    public string text;
    public Action action;
    public bool autoClose;
    /// <summary>
    /// Selects the button background from DialogButtonBehaviour's sprite array.
    /// </summary>
    public int spriteIndex;

    public DialogButton(string text, Action action = null, int spriteInd = 0, bool autoClose = true)
    {
        this.text = text;
        this.action = action;
        this.autoClose = autoClose;
        spriteIndex = spriteInd;
    }
}
