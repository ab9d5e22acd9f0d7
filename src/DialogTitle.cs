/// <summary>
/// The title of a dialog; shown by DialogTitleBehaviour.
/// </summary>
public class DialogTitle : DialogElement
{
    public string text;

    public DialogTitle(string text)
    {
        this.text = text;
    }
}
