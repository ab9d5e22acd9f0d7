/*
 * Exposes Inspector-assigned button, text and image arrays on one component.
 */
using UnityEngine;
using UnityEngine.UI;

public class ReferenceHelper : MonoBehaviour
{
    public Button[] buttons;
    public Text[] texts;
    public Image[] images;
}
