// Stand-in for the Cafe Bazaar in-app billing plugin (BazaarPlugin): the members src/ calls. Answers come as events
// on the next frame. No store app is on this device: billing is unsupported and every purchase and consume fails
// with "Billing service unavailable on device.", unless a test sets BazaarIAB.testPays itself.
using System;
using System.Collections.Generic;
using UnityEngine;

namespace BazaarPlugin
{
    public class BazaarPurchase
    {
        public string ProductId { get; set; }
        public string DeveloperPayload { get; set; }
        public string PurchaseToken { get; set; }
    }
    public class BazaarSkuInfo { }

    public static class IABEventManager
    {
        public static event Action billingSupportedEvent;
        public static event Action<string> billingNotSupportedEvent;
        public static event Action<List<BazaarPurchase>, List<BazaarSkuInfo>> queryInventorySucceededEvent;
        public static event Action<string> queryInventoryFailedEvent;
        public static event Action<List<BazaarSkuInfo>> querySkuDetailsSucceededEvent;
        public static event Action<string> querySkuDetailsFailedEvent;
        public static event Action<List<BazaarPurchase>> queryPurchasesSucceededEvent;
        public static event Action<string> queryPurchasesFailedEvent;
        public static event Action<BazaarPurchase> purchaseSucceededEvent;
        public static event Action<string> purchaseFailedEvent;
        public static event Action<BazaarPurchase> consumePurchaseSucceededEvent;
        public static event Action<string> consumePurchaseFailedEvent;

        internal static void Billing(string error) { if (error == null) billingSupportedEvent?.Invoke(); else billingNotSupportedEvent?.Invoke(error); }
        internal static void Purchase(BazaarPurchase p, string error) { if (p != null) purchaseSucceededEvent?.Invoke(p); else purchaseFailedEvent?.Invoke(error); }
        internal static void Consume(BazaarPurchase p, string error) { if (p != null) consumePurchaseSucceededEvent?.Invoke(p); else consumePurchaseFailedEvent?.Invoke(error); }
    }

    public static class BazaarIAB
    {
        const string Unavailable = "Billing service unavailable on device.";
        /// <summary>A test's own store: tells whether the purchase of a sku is paid. Unset (nothing in src sets it),
        /// billing is unavailable on the device.</summary>
        public static Func<string, bool> testPays;
        /// <summary>The store's record of paid purchases not yet consumed; an in-process server verifies tokens here.</summary>
        public static readonly List<BazaarPurchase> owned = new List<BazaarPurchase>();

        public static void init(string publicKey) => EngineLoop.Post(() => IABEventManager.Billing(testPays == null ? Unavailable : null));

        public static void purchaseProduct(string sku, string developerPayload) => EngineLoop.Post(() =>
        {
            if (testPays == null) { IABEventManager.Purchase(null, Unavailable); return; }
            if (!testPays(sku)) { IABEventManager.Purchase(null, "User canceled."); return; }
            var p = new BazaarPurchase { ProductId = sku, DeveloperPayload = developerPayload, PurchaseToken = Guid.NewGuid().ToString("N") };
            owned.Add(p);
            IABEventManager.Purchase(p, null);
        });

        public static void consumeProduct(string sku) => EngineLoop.Post(() =>
        {
            var p = owned.Find(x => x.ProductId == sku);
            if (p != null) owned.Remove(p);
            IABEventManager.Consume(p, testPays == null ? Unavailable : "Item not owned.");
        });
    }
}
