using UnityEngine;

/// <summary>
/// The scene's parent for dialogs: Dialog.Open clones dialogPrefab under it. It must be awake
/// before the first dialog opens.
/// </summary>
public class DialogContainer : MonoBehaviour
{
    public static DialogContainer Instance;

    public Dialog dialogPrefab;

    void Awake()
    {
        Instance = this;
    }
}
