/// <summary>
/// A line of body text in a dialog; shown by DialogTextBehaviour.
/// </summary>
public class DialogText : DialogElement
{
    public string text;

    public DialogText(string text)
    {
        this.text = text;
    }
}
