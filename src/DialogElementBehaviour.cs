/*
 * Base view class. Dialog.Init calls Init on each element view it clones.
 */
using UnityEngine;
using UnityEngine.UI;

public class DialogElementBehaviour : MonoBehaviour
{
    public virtual void Init(DialogElement elem) { }
}
