/*
 * Wraps the Cafe Bazaar billing plugin behind the IAPHandler interface. init reads a key from a
 * JSON resource, subscribes to the plugin events and starts the plugin. PurchaseItem and
 * ConsumeItem queue their work in a coroutine that waits until a billing-supported or
 * billing-not-supported event clears the initializing flag. Each request stores a one-shot handler
 * in the shared callback field and then calls the plugin; the matching success or failure event
 * invokes that handler, which clears the field and reports to the caller. Query events only write
 * their results to the debug log.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using BazaarPlugin;
using Newtonsoft.Json.Linq;
using UnityEngine;

public class BazaarIAPHandler : IAPHandler {
    public class PurchaseErrorCode {
        public const string UserCancelled = "User canceled.";
        public const string BillingUnavailable = "Billing service unavailable on device.";

        /// <summary>
        /// Matches the plugin's error text exactly: "User canceled." yields the cancellation
        /// message, the billing-unavailable text yields the install hint, and any other text falls
        /// back to the generic purchase error.
        /// </summary>
        public static string GetMessage(string error) {
            switch (error) {
                case PurchaseErrorCode.UserCancelled:
                    return Localize.Get("Purchase is cancelled");
                case PurchaseErrorCode.BillingUnavailable:
                    return Localize.Get("Purchase is not available, please make sure you have the Cafe Bazaar app installed");
            }

            return Localize.Get("Purchase error");
        }
    }

    const string BILLING_RESPONSE_RESULT_ERROR = "";
    const string BILLING_RESPONSE_RESULT_ITEM_ALREADY_OWNED = "";
    const string BILLING_RESPONSE_RESULT_ITEM_NOT_OWNED = "";

    /// <summary>
    /// Starts true and is cleared by either the supported or the not-supported event, so queued
    /// actions run in both cases; nothing sets it back to true.
    /// </summary>
    bool initializing = true;

    /// <summary>
    /// Pending result handler shared by purchase and consume; the one stored last receives the next
    /// result event from either flow, and each handler sets the field to null before reporting.
    /// </summary>
    Action<string, BazaarPurchase> callback;


    protected override void init() {
        base.init();
        Market = "bazaar";
        IsToman = true;

        // The resource must exist and hold JSON with a "key" string; that value is what
        // BazaarIAB.init receives.
        var pubAsset = Resources.Load<TextAsset>("Conf/IAP/bazaar");
        var pubObject = JToken.Parse(pubAsset.text);
        string pub = (string) pubObject["key"];

        //Listen events
        IABEventManager.billingSupportedEvent += billingSupportedEvent;
        IABEventManager.billingNotSupportedEvent += billingNotSupportedEvent;
        IABEventManager.queryInventorySucceededEvent += queryInventorySucceededEvent;
        IABEventManager.queryInventoryFailedEvent += queryInventoryFailedEvent;
        IABEventManager.querySkuDetailsSucceededEvent += querySkuDetailsSucceededEvent;
        IABEventManager.querySkuDetailsFailedEvent += querySkuDetailsFailedEvent;
        IABEventManager.queryPurchasesSucceededEvent += queryPurchasesSucceededEvent;
        IABEventManager.queryPurchasesFailedEvent += queryPurchasesFailedEvent;
        IABEventManager.purchaseSucceededEvent += purchaseSucceededEvent;
        IABEventManager.purchaseFailedEvent += purchaseFailedEvent;
        IABEventManager.consumePurchaseSucceededEvent += consumePurchaseSucceededEvent;
        IABEventManager.consumePurchaseFailedEvent += consumePurchaseFailedEvent;

        // Handlers are attached before the plugin starts, so a supported or not-supported event
        // raised from here on reaches them.
        BazaarIAB.init(pub);
    }

    public override void PurchaseItem(string sku, JObject metaData, Action<IAPError, PurchaseResponse> onResult) {
        StartCoroutine(doAfterInit(() => {
            logDebug("Purchasing {0}", sku);
            // The caller's metaData object is modified: it gets a fresh 32-hex-digit id (format
            // "N"), and the whole object is serialized as the developer payload sent with the
            // purchase.
            metaData["__id"] = Guid.NewGuid().ToString("N");
            callback = (err, purchase) => {
                callback = null;

                if (err != null) {
                    onResult(IAPError.Create(PurchaseErrorCode.GetMessage(err)), null);
                    return;
                }

                // On success the response carries the market name, the payload returned on the
                // purchase and its purchase token.
                onResult(null, new PurchaseResponse {
                    market = Market,
                    meta = new JObject {
                        {"developerPayload", purchase.DeveloperPayload}
                    },
                    token = purchase.PurchaseToken
                });
            };
            BazaarIAB.purchaseProduct(sku, Newtonsoft.Json.JsonConvert.SerializeObject(metaData));
        }));
    }

    public override void ConsumeItem(string sku, JObject metaData, Action<IAPError> onResult) {
        StartCoroutine(doAfterInit(() => {
            logDebug("Consuming {0}", sku);
            // Consume errors are logged, but the caller always gets one fixed localized message;
            // on success the purchase object from the event is ignored.
            callback = (err, purchase) => {
                callback = null;
                if (err != null) {
                    logDebug("Consume Error -> {0}", err);
                    onResult(IAPError.Create(Localize.Get("Error in completing the purchase")));
                    return;
                }

                onResult(null);
            };

            BazaarIAB.consumeProduct(sku);
        }));
    }

    /// <summary>
    /// Polls once per frame until initialization ends, then runs the action; if it has already
    /// ended, the action runs inside the StartCoroutine call itself, before any yield.
    /// </summary>
    IEnumerator doAfterInit(Action action) {
        if (initializing) logDebug("Waiting for initialization");
        while (initializing) {
            yield return null;
        }

        action();
    }

    void billingSupportedEvent() {
        logDebug("billingSupportedEvent");
        initializing = false;
    }

    void billingNotSupportedEvent(string error) {
        logDebug("billingNotSupportedEvent: " + error);
        initializing = false;
    }

    /// <summary>
    /// Logs each owned purchase as JSON and each SKU via ToString; no state changes.
    /// </summary>
    void queryInventorySucceededEvent(List<BazaarPurchase> purchases, List<BazaarSkuInfo> skus) {
        logDebug("queryInventorySucceededEvent. total purchases: {0}, total skus: {1}", purchases.Count, skus.Count);
        for (int i = 0; i < purchases.Count; i++) {
            logDebug("<BazaarPurchase> " + JToken.FromObject(purchases[i]));
        }

        logDebug("-----------------------------");
        for (int i = 0; i < skus.Count; i++) {
            logDebug(skus[i].ToString());
        }
    }

    void queryInventoryFailedEvent(string error) {
        logDebug("queryInventoryFailedEvent: " + error);
    }

    void querySkuDetailsSucceededEvent(List<BazaarSkuInfo> skus) {
        logDebug("querySkuDetailsSucceededEvent. total skus: {0}", skus.Count);
        for (int i = 0; i < skus.Count; i++) {
            logDebug(skus[i].ToString());
        }
    }

    void querySkuDetailsFailedEvent(string error) {
        logDebug("querySkuDetailsFailedEvent: " + error);
    }

    void queryPurchasesSucceededEvent(List<BazaarPurchase> purchases) {
        logDebug("queryPurchasesSucceededEvent. total purchases: {0}", purchases.Count);
        for (int i = 0; i < purchases.Count; i++) {
            logDebug(purchases[i].ToString());
        }
    }

    void queryPurchasesFailedEvent(string error) {
        logDebug("queryPurchasesFailedEvent: " + error);
    }

    void purchaseSucceededEvent(BazaarPurchase purchase) {
        logDebug("purchaseSucceededEvent: " + JToken.FromObject(purchase));
        // Purchase and consume success events both dispatch through the same field, so whichever
        // handler is pending receives the event; with none pending the event is only logged.
        if (callback != null) callback(null, purchase);
    }

    void purchaseFailedEvent(string error) {
        logDebug("purchaseFailedEvent: " + error);
        // Failure events pass the raw error string, which purchase handlers turn into a message
        // through PurchaseErrorCode.GetMessage.
        if (callback != null) callback(error, null);
    }

    void consumePurchaseSucceededEvent(BazaarPurchase purchase) {
        logDebug("consumePurchaseSucceededEvent: " + JToken.FromObject(purchase));
        if (callback != null) callback(null, purchase);
    }

    void consumePurchaseFailedEvent(string error) {
        logDebug("consumePurchaseFailedEvent: " + error);
        if (callback != null) callback(error, null);
    }
}
