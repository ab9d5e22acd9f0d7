/*
 * Runs the shop screen with three tabs: shop, avatar and free. Start clears the gem-pack container
 * and rebuilds it from the catalog, two items per row. OnEnable hides the down leaf and selects
 * tab 0. SelectTab marks the chosen ShopTab and shows its panel through Init, and OnDisable shows
 * the down leaf again.
 */
using System;
using System.Collections.Generic;
using EnhancedScrollerDemos.SuperSimpleDemo;
using static Norvenex.Entity.Catalog;
using UnityEngine;

public class ShopManager : MonoBehaviour
{
    public enum AvaterState
    {
        Selected,
        Selectable,
        Purchasable,
        Locked
    }

    public ShopItem shopItem;
    [HideInInspector] public List<ShopItem> shopItems;

    [HideInInspector] public List<FreeShopItem> freeShopItems;
    public FreeShopItem freeGift;
    public Transform ShopItemsContainer;
    FreeShopItem giftItem;

    public Transform ShopInside;
    public Transform AvatarInside;
    public GameObject FreeShopInside;

    public RectTransform shopObjectPrefab;
    
    bool freeShopOpened = false;
    /// <summary>
    /// The last selected tab. It survives disabling, so re-enabling while tab 0 is current skips
    /// Init.
    /// </summary>
    ShopTab currentTab;
    public ShopTab[] lbTAbs;
    public FreeGemMenu freegemMenu;
    public CurrencyItem currencyItem;

    const float heightShopItem = 650;

    public ScrollerHandler scrollerAvatars;
    public List<AvatarData> avatarDatas;
    
    void OnEnable()
    {
        MenuManager.Instance.downLeaf.SetActive(false);
        SelectTab(0);
    }

    void OnDisable()
    {
        MenuManager.Instance.downLeaf.SetActive(true);
    }



    public void SelectTab(int id)
    {
        // The lookup uses id as an array index, while this check compares against the tab's own id
        // field.
        if (currentTab != null && currentTab.id == id)
        {
            return;
        }

        currentTab = lbTAbs[id];

        foreach (var tab in lbTAbs)
        {
            tab.ChangeStatus(tab.id == id);
        }

        Init(id);
    }

    [Obsolete]
    void Start()
    {
        // Empties the list and destroys the container's children first, so the rebuild does not
        // stack on old items. Destroy takes effect at the end of the frame.
        shopItems.Clear();
        foreach (Transform child in ShopItemsContainer)
        {
            Destroy(child.gameObject);
        }

        var products = CatalogManager.GetCatalog().products;

        
        // row starts as the prefab but is replaced at i = 0, so items are placed only in
        // instantiated rows. Each even index opens a new row: five products fill rows holding
        // items 0–1, 2–3 and 4.
        var row = shopObjectPrefab;
        for (var i = 0; i < products.Count; i++)
        {
            if (i%2==0)
            {
                row = Instantiate<RectTransform>(shopObjectPrefab, ShopItemsContainer);
                row.sizeDelta = new Vector2(row.sizeDelta.x,heightShopItem);
            }
            Instantiate(shopItem, row).Init(products[i]);
        }
    }

    /// <summary>
    /// Any id other than 0, 1 or 2 leaves every panel as it was.
    /// </summary>
    public void Init(int id)
    {
        if (id == 0) //shop
        {
            AvatarInside.gameObject.SetActive(false);
            ShopInside.gameObject.SetActive(true);
            FreeShopInside.gameObject.SetActive(false);
        }
        else if (id == 1) //avatar
        {
            ShopInside.gameObject.SetActive(false);
            FreeShopInside.gameObject.SetActive(false);
            AvatarInside.gameObject.SetActive(true);
        }
        else if (id == 2) //Free
        {
            ShopInside.gameObject.SetActive(false);
            FreeShopInside.gameObject.SetActive(true);
            AvatarInside.gameObject.SetActive(false);
        }
    }
    

    public void BackShop()
    {
        MenuManager.Instance.PopMenu(gameObject);
    }
    
    [ContextMenu("Test")]
    public void InitTest()
    {
        // Lists 800 below the price of 10000, so Init hides the old price, while isSpecial shows a
        // badge.
        IAPProduct product = new IAPProduct()
        {
            realGem = 100, realPrice = 10000, packtype = IAPProduct.packageType.Big, id = "", price = 800,isSpecial = true
        };
        var item = Instantiate<ShopItem>(shopItem, ShopItemsContainer);
        item.Init(product);
        shopItems.Add(item);
    }
}
