/*
 * Shows one in-app gem pack in the shop and runs its purchase. Init fills the labels, pack image,
 * old price, special badge and bonus badge from an IAPProduct, and keeps the product for buy. buy
 * makes the store purchase through IAPHandler, has the server verify it through IAPApi, and only
 * then records analytics, animates the gems and consumes the store item. The user's
 * animationActive flag is held false while each request is outstanding.
 */
using System;
using GameAnalyticsSDK;
using static Norvenex.Entity.Catalog;
using Newtonsoft.Json.Linq;
using UnityEngine;
using UnityEngine.UI;
using RALVORIAStandalone.Core.ClientMessage;
using Norvenex.MetaMessage;

public class ShopItem : MonoBehaviour
{
    public string sku;
    public Text realGemNum;
    public Text realPriceText;
    public Text oldPriceText;

    public Sprite[] gemPack;
    public Image itemImage;
    public GameObject oldPriceContainer;

    public Image[] badges;
    int badgeInd;
    public Text moreOffTxt;
    public Text moreTxt;
    public Image badgeOff;

    public Effects.UIExtensions.UIShiny uIShiny;

    /// <summary>
    /// Set by Init and read by buy, so Init has to run before buy.
    /// </summary>
    IAPProduct data;

    [Obsolete]
    public void Init(IAPProduct iAPProduct)
    {
        data = iAPProduct;
        sku = iAPProduct.id;
        realGemNum.text = " # الماس".Replace("#", iAPProduct.realGem.ToString());
        realPriceText.text = " # تومان".Replace("#", iAPProduct.realPrice.ToString());
        itemImage.overrideSprite = gemPack[(int) iAPProduct.packtype];
        // The old price is shown only when the list price is above the price charged.
        if (iAPProduct.price > iAPProduct.realPrice)
        {
            oldPriceContainer.SetActive(true);
            oldPriceText.text = " # تومان ".Replace("#", iAPProduct.price.ToString());
        }
        else
        {
            oldPriceContainer.SetActive(false);
        }

        if (iAPProduct.isSpecial)
        {
            // Alternates badges by position: an even sibling index shows badge 0 and an odd one
            // shows badge 1.
            badgeInd = transform.GetSiblingIndex() % 2 == 0 ? 0 : 1;
            badges[badgeInd].gameObject.SetActive(true);
        }

        // When realGem differs from gem, the label switches to the base gem count and the badges
        // show the bonus. For gem 100 and realGem 120, the bonus is 20, the percentage is (20 /
        // 100) × 100 shown as "20%", and moreTxt reads "+20". The percentage is truncated toward
        // zero.
        if (iAPProduct.gem != iAPProduct.realGem)
        {
            int bonusGem = (int) (iAPProduct.realGem - iAPProduct.gem);
            realGemNum.text = " # الماس".Replace("#", iAPProduct.gem.ToString());
            badgeOff.gameObject.SetActive(true);
            moreOffTxt.text = (((int) (((float) bonusGem / iAPProduct.gem) * 100))) + "%";
            moreTxt.text = "+" + bonusGem;
            moreTxt.gameObject.SetActive(true);
        }

        // The integer overload excludes the upper bound, so the delay is 4, 5 or 6.
        uIShiny.loopDelay = UnityEngine.Random.RandomRange(4, 7);
        uIShiny.Play();
    }

    public void buy()
    {
        // An unavailable pack stops here, before any sound, loading overlay or store call.
        if (!data.isAvailable)
        {
            Dialog.OpenDefault("در حال حاضر این بسته غیر فعال است", "باشه", null);
            return;
        }

        AudioManager.PlayClickOpen();
        OverlayCanvas.setLoading(true);
        var param = new JObject();
        param.Add("userId", UserDataManager.getMyUserData().id);
        // animationActive stays false until the store callback, and again from just before the
        // server check until its reply.
        UserDataManager.getMyUserData().animationActive = false;
        IAPHandler.Instance.PurchaseItem(sku, param,
            delegate(IAPHandler.IAPError err, IAPHandler.PurchaseResponse purchase)
            {
                UserDataManager.getMyUserData().animationActive = true;
                Debug.Log("IAPHandler.Instance.PurchaseItem");
                Debug.Log("---" + err);
                OverlayCanvas.setLoading(false);
                if (err != null)
                {
                    // A null from Localize.Get becomes an empty dialog message.
                    Dialog.OpenDefault(Localize.Get(err.message) ?? "");
                    return;
                }

                OverlayCanvas.setLoading(true);

                // Stores the gem count under CurrentGem before the server check runs.
                PlayerPrefs.SetInt("CurrentGem", (int) UserDataManager.getMyUserData().gem);
                UserDataManager.getMyUserData().animationActive = false;
                IAPApi.Instance.SendIAPCheck(sku, purchase, delegate(RPCError err2, IAPVerifyResponse purchase2) 
                    {


                    UserDataManager.getMyUserData().animationActive = true;
                        OverlayCanvas.setLoading(false);

                        if (err2 != null)
                        {
                            Dialog.OpenDefault(Localize.Get(err2.message) ?? "");
                            return;
                        }

                        if (!purchase2.verified)
                        {
                            Dialog.OpenDefault(Localize.Get(purchase2.message));
                            return;
                        }

                        // A purchase the server has already credited is still consumed in the
                        // store, but no analytics or gem animation run for it.
                        if (purchase2.allreadyConsumed)
                        {
                            Dialog.OpenDefault(" الماس قبلا به شما داده شده است");
                            IAPHandler.Instance.ConsumeItem(sku, purchase.meta, consumeErr =>
                            {
                                if (consumeErr != null)
                                {
                                    Debug.LogError("" + consumeErr);
                                }
                            });
                            return;
                        }

                        // Analytics and the animation run only for a verified purchase that is not
                        // already consumed; addedCoin is cast to int for each call.
                        AnalyticsHandler.SetResource(GAResourceFlowType.Source, (int) purchase2.addedCoin, "IAP",
                            purchase2.sku.ToString());
                        AnalyticsHandler.EarnedGems((int) purchase2.addedCoin,
                            AnalyticsHandler.GemEarnChannel.in_app_purchase);
                        AnalyticsHandler.InAppPurchase(purchase2.sku, data.realPrice);
                        AnalyticsHandler.Purchase(purchase2.sku, data.realPrice, (int) purchase2.addedCoin);
                        // Gems spin from the origin to the shop's currency item. The callback
                        // triggers the coin change and shows the localized gem amount.
                        StartCoroutine(MenuManager.Instance.SpinGem(Vector3.zero,
                            MenuManager.Instance.shopManager.currencyItem.transform.position,
                            (int) purchase2.addedCoin,
                            () =>
                            {
                                UserDataManager.getMyUserData().triggerCoinChange(null);
                                Dialog.OpenDefault(Localize.Get("You got {0} gems", purchase2.addedCoin));

                            }
                        ));

                        // Consumption starts at once rather than after the animation, and a
                        // consume error is only logged.
                        IAPHandler.Instance.ConsumeItem(sku, purchase.meta, consumeErr =>
                        {
                            if (consumeErr != null)
                            {
                                Debug.LogError("" + consumeErr);
                            }
                        });
                    }
                );
            }
        );
    }

    /// <summary>
    /// Context-menu test that opens a 3000-gem dialog with a callback that starts a 3000-gem spin.
    /// </summary>
    [ContextMenu("Test1")]
    public void GetGem()
    {
        Dialog.OpenDefault(3000 + " الماس به شما داده شد", null, () =>
        {
            StartCoroutine(MenuManager.Instance.SpinGem(Vector3.zero, MenuManager.Instance.shopManager.currencyItem.transform.position,3000,null));
        });
    }

    void UpdatePriceTag()
    {
    }


    /// <summary>
    /// Context-menu test that calls GemSpinPurchase with 400.
    /// </summary>
    [ContextMenu("Test")]
    public void Test()
    {
        MenuManager.Instance.GemSpinPurchase(400);
    }
}
