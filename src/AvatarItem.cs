/*
 * A shop avatar item that holds an id and a price, shows the price as text and unloads its sprite
 * asset whenever it is disabled.
 */
using UnityEngine;
using UnityEngine.UI;
using DG.Tweening;

public class AvatarItem : MonoBehaviour
{
	public Image avatarIm;
	public int itemId;
	public int price;
    public Text priceText;
    
    private ShopManager.AvaterState state;
    private bool imageLoaded;

    private void OnDisable() {
        UnloadImageAsset();
    }

    public void UpdateUI() {
        priceText.text = price + "";
    }

    public void UnloadImageAsset() {
        var s = avatarIm.sprite;
        if (s != null)
            Resources.UnloadAsset(s);
        imageLoaded = false;
    }
}
