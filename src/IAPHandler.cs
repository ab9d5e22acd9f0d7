/*
 * Provides a lazily created in-app purchase handler that persists across scene loads. Its base
 * methods report purchase and consume as unavailable and hand back the caller's default price tag.
 * Results come back through callbacks rather than return values, so subclasses can answer
 * asynchronously. Instance builds the object on first access and calls init before returning it.
 */
using UnityEngine;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;

public class IAPHandler : MonoBehaviour
{
    static IAPHandler _instance;
    public string Market { get; protected set; }
    public bool IsToman { get; protected set; }

    public IAPHandler()
    {
        this.Market = "base";
        this.IsToman = false;
    }

    public static IAPHandler Instance
    {
        get
        {
            // First access creates a GameObject kept across scene loads and attaches a
            // MyketIAPHandler to it, so later calls reuse that component while it exists.
            if (_instance == null)
            {
                var parent = new GameObject(nameof(IAPHandler));
                DontDestroyOnLoad(parent);
                _instance = parent.AddComponent<MyketIAPHandler>();
                _instance.init();
            }
            return _instance;
        }
    }

    protected void logDebug(string msg, params object[] args)
    {
        // With no format arguments the message goes to Debug.Log unformatted, so braces in msg are
        // not parsed as placeholders.
        if (args == null || args.Length == 0)
        {
            Debug.Log(this.GetType().Name + ": " + msg);
        }
        else
        {
            Debug.LogFormat(this.GetType().Name + ": " + msg, args);
        }
    }

    protected virtual void init()
    {
        Market = "base";
        IsToman = false;

        logDebug("Initializing");
    }

    /// <summary>
    /// The base behaviour calls onResult synchronously with a localized error and a null response.
    /// </summary>
    public virtual void PurchaseItem(string sku, JObject metaData, Action<IAPError, PurchaseResponse> onResult)
    {
        logDebug("Purchasing {0}", sku);

        onResult(IAPError.Create(Localize.Get("In-App Purchase is not available on this platform")), null);
    }

    public virtual void ConsumeItem(string sku, JObject metaData, Action<IAPError> onResult)
    {
        logDebug("Consuming {0}", sku);

        onResult(IAPError.Create(Localize.Get("In-App Purchase is not available on this platform")));
    }

    public virtual void GetPriceTag(string sku, string defaultTag, Action<string> onResult)
    {
        logDebug("Getting price tag for {0} with defaultTag {1}", sku, defaultTag);

        onResult(defaultTag);
    }

    public class PurchaseResponse
    {
        public string market;
        public string token;
        public JObject meta;
    }

    public class IAPError
    {
        public string message;

        public static IAPError Create(string message)
        {
            return new IAPError() { message = message };
        }

        public override string ToString()
        {
            return message;
        }
    }
}
