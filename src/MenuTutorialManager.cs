/*
 * Runs the menu tutorial by darkening UI elements and placing a hand prefab. Init dims the main
 * menu and puts a hand under the online container, and SetMMTut does the same for the MM tables
 * under a parent the caller passes in. Each step reports its number to analytics. The txt array
 * needs at least three entries, with indices 0 and 1 used by the main stage and 2 by the tables
 * stage.
 */
using UnityEngine;
using UnityEngine.UI;

public class MenuTutorialManager : MonoBehaviour
{

    public Image[] dimMainImages;
    public Image[] dimMMImages;
    public Text[] txt;
    public GameObject upMidContainer;
    public GameObject hand;
    public Transform onlineContainer;
    public void Init()
    {
        SetDimMain();
        handInstantiate(onlineContainer);
        AnalyticsHandler.MenuTutorial(1);
    }
    void handInstantiate(Transform handParent)
    {
        // Each call adds a new hand at local position (200, -80), and none of the shown methods
        // removes it.
        GameObject currentHand = GameObject.Instantiate(hand, handParent);
        currentHand.transform.localPosition = new Vector2(200, -80);
    }
    public void SetMMTut(Transform handParent)
    {
        SetDimMMTables();
        handInstantiate(handParent);
    }

    [ContextMenu("SetDim")]
    public void SetDimMain()
    {
        upMidContainer.SetActive(false);
        for (int i = 0; i < dimMainImages.Length; i++)
        {
            // The three-argument Color constructor sets alpha to 1, so any transparency is lost.
            // Repeated calls keep halving, so a red channel of 1.0 becomes 0.5, then 0.25.
            dimMainImages[i].color = new Color(dimMainImages[i].color.r/2, dimMainImages[i].color.g / 2, dimMainImages[i].color.b / 2);
        }
        txt[0].color = new Color(txt[0].color.r / 2, txt[0].color.g / 2, txt[0].color.b / 2);
        txt[1].color = new Color(txt[1].color.r / 2, txt[1].color.g / 2, txt[1].color.b / 2);
    }
    [ContextMenu("SetDimMM")]
    public void SetDimMMTables()
    {
        for (int i = 0; i < dimMMImages.Length; i++)
        {
            dimMMImages[i].color = new Color(dimMMImages[i].color.r / 2, dimMMImages[i].color.g / 2, dimMMImages[i].color.b / 2);
        }
        txt[2].color = new Color(txt[2].color.r / 2, txt[2].color.g / 2, txt[2].color.b / 2);
        AnalyticsHandler.MenuTutorial(2);
    }

    [ContextMenu("RESETSetDim")]
    public void ResetDim()
    {
        for (int i = 0; i < dimMainImages.Length; i++)
        {
            // Resetting writes white rather than the colours held before dimming, so non-white
            // originals are not restored.
            dimMainImages[i].color = Color.white;
        }
        txt[0].color = Color.white;
        txt[1].color = Color.white;
    }
    [ContextMenu("RESETSetDimMM")]
    public void ResetDimMM()
    {
        for (int i = 0; i < dimMMImages.Length; i++)
        {
            dimMMImages[i].color = Color.white;
        }
        txt[2].color = Color.white;
    }
}
