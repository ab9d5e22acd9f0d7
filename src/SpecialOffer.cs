using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Uses ShopItem's setup and purchase flow and adds a percentage text.
/// </summary>
public class SpecialOffer : ShopItem
{
    public Text offPercentage;
    // Start is called before the first frame update
    void Start()
    {
        
    }

    // Update is called once per frame
    void Update()
    {
        
    }
}
