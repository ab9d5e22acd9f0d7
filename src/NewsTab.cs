/*
 * Swaps a tab between its off and on display objects, keeping exactly one active; true shows
 * onTab.
 */
using UnityEngine;
using UnityEngine.UI;

public class NewsTab : MonoBehaviour
{
    public int id;

    public GameObject offTab;
    public GameObject onTab;
    public Button tabButton;

    public void ChangeStatus(bool turnningOn)
    {
        offTab.SetActive(!turnningOn);
        onTab.SetActive(turnningOn);
    }
}
