/*
 * Builds a chat panel with one tab per chat-package catalog item, fills a shared content area with
 * the selected pack's phrases or emoji, and covers it with a purchase lock when a priced pack
 * isn't owned. Init must run first: it loads each pack, registers its tab, title and message type,
 * and selects the first tab added. SelectTab clears and refills the content, then LockPack wires
 * the buy button to the pack shown. BuyItem removes the lock once the server callback reports no
 * error.
 */
using System.Collections.Generic;
using Norvenex.Entity;
using static Norvenex.Entity.Catalog;
using Norvenex.GameMessage;
using UnityEngine;
using UnityEngine.UI;

public class ChatManager : MonoBehaviour
{
    private Dictionary<BuyableItemR, ChatTab> chattabs = new Dictionary<BuyableItemR, ChatTab>();
    private Dictionary<BuyableItemR, string> chatTitles = new Dictionary<BuyableItemR, string>();
    /// <summary>
    /// Keyed by package id rather than by catalog item, unlike the other maps; SelectTab reads it
    /// through item.item.pid.
    /// </summary>
    private Dictionary<int, ReserveChatMsg.Type> chatTypes = new Dictionary<int, ReserveChatMsg.Type>();
    /// <summary>
    /// Only text packs get an entry, so emoji packs must never reach InitChatItems.
    /// </summary>
    private Dictionary<BuyableItemR, List<string>> chatPacks = new Dictionary<BuyableItemR, List<string>>();
    [Header("Tab Control")]
    public Transform tabContainer;

    public Transform pagesContainer;

    public ChatTab tabPrefab;

    public Transform contentContainer;
    [Header("Chat")]
    public ChatItem chatItemPrefab;
    private ChatTab currentTab;
    public GameObject unavailable;
    public Text pricePack;
    public Button buyButton;
    public ScrollRect chatScroll;
    public Text tittleLock;
    
    private List<BuyableItemR> chatPacksItems;
    private const int teamChatpack = 3;
    /// <summary>
    /// Set by LockPack to the price of the last locked pack; BuyItem reports this value to
    /// analytics.
    /// </summary>
    private int price;
    private Color? priceColor;
    
    public void Init()
    {
        chatPacksItems =
            CatalogManager.GetCatalog().buyableItems.FindAll(x => x.item.btype == BuyableItem.Type.ChatPackage);
        foreach (var packItem in chatPacksItems)
        {
            // Lets Init run again without duplicates, since chattabs.Add and chatPacks.Add would
            // throw on a repeated key.
            if (!chattabs.ContainsKey(packItem))
            {
                //if player dose not have team, do not show teamchat on chatpanel
                if(GameController.Instance.gameLogic.myPlayer.teamId == -1 && packItem.item.pid == teamChatpack)
                    continue;
                
                List<string> packData = ResourceManager.LoadChatPackage(packItem.item.pid);
                // Package layout: entry 0 is a marker, entry 1 the title, and for text packs the
                // rest are phrases.
                if (packData[0] == "isEmoji")
                {
                    AddTab(packData[1], packItem);
                    chatTitles[packItem] = packData[1];
                    chatTypes[packItem.item.pid] = ReserveChatMsg.Type.Emoji;
                }
                else
                {
                    AddTab(packData[1], packItem);
                    chatTitles[packItem] = packData[1];
                    // Drops marker and title so only phrases remain, e.g. a list of five entries
                    // leaves three.
                    packData.RemoveRange(0,2);
                    chatPacks.Add(packItem,packData);
                    chatTypes[packItem.item.pid] = ReserveChatMsg.Type.ReserveChat;
                }

                // Only the first pack added is selected; later packs just get tabs.
                if (currentTab == null)
                    SelectTab(packItem);
            }
        }
        // Runs after the synchronous SelectTab above, once the first pack's items exist.
        StartCoroutine(Utils.DoDelayed(0.2f,()=>
        {
            chatScroll.verticalNormalizedPosition  = 1;
            chatScroll.verticalNormalizedPosition += 0.1f;
        } ));
    }

    void AddTab(string title,BuyableItemR item)
    {
        var newTab = Instantiate<ChatTab>(tabPrefab, tabContainer);
        newTab.Init(title, false, item);

        chattabs.Add(item, newTab);

        // The delegate captures item, so each tab reselects its own pack.
        newTab.tabButton.onClick.AddListener(delegate { SelectTab(item); });
    }

    private void InitChatItems(List<string> chatItems,BuyableItemR item)
    {
        unavailable.SetActive(false);
        // Unity destroys these at the end of the frame, so the old children still exist while the
        // new ones are added.
        foreach (Transform itemTransform in contentContainer)
        {
            Destroy(itemTransform.gameObject);
        }
        foreach (var chat in chatItems)
        {
            var newItem = Instantiate<ChatItem>(chatItemPrefab, contentContainer);
            newItem.Init(chat, ReserveChatMsg.Type.ReserveChat);
        }

        // Free packs (price 0) are never locked, owned or not.
        if (UserDataManager.getMyUserData().HasItem(item.itemId) == false && item.price > 0)
        {
            LockPack(item);
        }
    }
    
    private void InitEmojiItems(BuyableItemR item)
    {
        unavailable.SetActive(false);
        foreach (Transform itemTransform in contentContainer)
        {
            Destroy(itemTransform.gameObject);
        }
        // Emoji are made by index, 1 through 27, whatever the package file holds beyond its marker
        // and title.
        for (int i = 1; i <= 27; i++)
        {
            var newItem = Instantiate<ChatItem>(chatItemPrefab, contentContainer);
            newItem.Init(i, ReserveChatMsg.Type.Emoji);
        }
        if (UserDataManager.getMyUserData().HasItem(item.itemId) == false && item.price > 0)
        {
            LockPack(item);
        }
    }

    public void SelectTab(BuyableItemR item)
    {
        currentTab = chattabs[item];
        foreach (var t in chattabs.Values)
        {
            t.ChangeStatus(t.packId ==  item);
        }
        
        if (chatTypes[item.item.pid] == ReserveChatMsg.Type.Emoji)
        {
            InitEmojiItems(item);
            chatScroll.verticalNormalizedPosition = 1;
        }
        else
        {
            InitChatItems(chatPacks[item], item);
            chatScroll.verticalNormalizedPosition = 1;
        }
    }

    public void LockPack(BuyableItemR item)
    {
        unavailable.SetActive(true);
        // Last sibling so the lock draws over the items just created.
        unavailable.transform.SetAsLastSibling();
        pricePack.text = item.price.ToString();

        tittleLock.text = chatTitles[item];

        price = item.price;
        // The label's own colour, kept before the first red, comes back for a pack the player can
        // pay.
        if (priceColor == null)
            priceColor = pricePack.color;
        // E.g. price 50 with 30 gems turns the label red; with 60 gems the stored colour returns.
        if (item.price > UserDataManager.getMyUserData().gem)
        {
            pricePack.color = Color.red;
        }
        else
        {
            pricePack.color = priceColor.Value;
        }

        // Clears listeners from earlier locks so a tap buys only the pack now shown.
        buyButton.onClick.RemoveAllListeners();
        buyButton.onClick.AddListener(delegate
        {
            // Level is checked before gems; only the confirm callback of the yes/no dialog calls
            // BuyItem.
            if (UserDataManager.getMyUserData().level >= item.minLevel)
            {
                if (UserDataManager.getMyUserData().gem >= item.price)
                {
                    Dialog.OpenDefaultYesNo(
                        "آیا مایلید با مصرف count الماس بسته چت انتخابی را تهیه کنید؟".Replace("count",
                            item.price + ""), () => BuyItem(item));
                }
                else
                {
                    Dialog.OpenDefault("الماس کافی ندارید!", Localize.Get("Close"));
                    return;
                }
            }
            else
            {
                Dialog.OpenDefault("هنوز بازیکن حرفه ای نشده اید", Localize.Get("Close"));
                return;
            }
        });
    }

    public void BuyItem(BuyableItemR item)
    {
        // The loading overlay stays until the server callback, which clears it on success and on
        // error.
        OverlayCanvas.setLoading(true);
        RalbeZa.RalbeZa.Instance.buyItem(item.itemId, (er, result) =>
        {
            OverlayCanvas.setLoading(false);
            if (er == null)
            {
                unavailable.SetActive(false);
                // Only the overlay and the tab's lock state change; the items already shown stay
                // in place.
                chattabs[item].ChangeLockState(false);
                
                // Uses the price field stored by LockPack rather than item.price.
                AnalyticsHandler.SetResource(GameAnalyticsSDK.GAResourceFlowType.Sink, price, "ChatPack", item.itemId.ToString());
                AnalyticsHandler.BuyChatPack(item.itemId);
                AnalyticsHandler.SpentGems(price, AnalyticsHandler.SpentGemsChannel.chat_pack);
            }
            else
            {
                Dialog.OpenDefault(er.message, null);
            }
        });
    }
}
