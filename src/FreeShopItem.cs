/*
 * Holds the button of a free shop entry for other code to wire up.
 */
using UnityEngine;
using UnityEngine.UI;

public class FreeShopItem : MonoBehaviour
{
    public Button btn;
}
