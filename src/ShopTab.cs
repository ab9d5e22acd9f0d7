/*
 * Swaps a shop tab between its off and on visuals through ChangeStatus.
 */
using UnityEngine;
using UnityEngine.UI;

public class ShopTab : MonoBehaviour
{
    public int id;
    public GameObject offTab;
    public GameObject onTab;
    public Button tabButton;

    public void ChangeStatus(bool turnningOn)
    {
        // The two objects always end in opposite active states.
        offTab.SetActive(!turnningOn);
        onTab.SetActive(turnningOn);
    }
}
