// Stand-in for the Firebase Unity SDK (Firebase, Firebase.Analytics, Firebase.RemoteConfig with its static legacy
// API, Firebase.Messaging): the members src/ calls. Analytics and messaging do nothing; remote
// config holds the defaults it is given, and its fetch fails as no Firebase server is reachable here.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Threading.Tasks;

namespace Firebase
{
    public enum DependencyStatus { Available, UnavailableOther }

    public sealed class FirebaseApp
    {
        /// <summary>The desktop SDK needs no Google Play services, so its dependencies are available.</summary>
        public static DependencyStatus CheckDependencies() => DependencyStatus.Available;
    }
}

namespace Firebase.Analytics
{
    public class Parameter
    {
        public Parameter(string key, string value) { }
        public Parameter(string key, long value) { }
    }

    public static class FirebaseAnalytics
    {
        public const string EventEcommercePurchase = "ecommerce_purchase", EventLogin = "login", EventSignUp = "sign_up",
            EventSpendVirtualCurrency = "spend_virtual_currency", EventTutorialBegin = "tutorial_begin", EventTutorialComplete = "tutorial_complete";
        public const string ParameterCurrency = "currency", ParameterItemId = "item_id", ParameterPrice = "price",
            ParameterValue = "value", ParameterVirtualCurrencyName = "virtual_currency_name";

        static readonly string instanceId = Guid.NewGuid().ToString("N");

        public static void LogEvent(string name) { }
        public static void LogEvent(string name, params Parameter[] parameters) { }
        public static void SetUserId(string userId) { }
        public static void SetUserProperty(string name, string property) { }
        public static Task<string> GetAnalyticsInstanceIdAsync() => Task.FromResult(instanceId);
    }
}

namespace Firebase.RemoteConfig
{
    public enum LastFetchStatus { Success, Failure, Pending }
    public enum FetchFailureReason { Invalid, Throttled, Error }

    public class ConfigInfo
    {
        public DateTime FetchTime { get; internal set; }
        public LastFetchStatus LastFetchStatus { get; internal set; } = LastFetchStatus.Pending;
        public FetchFailureReason LastFetchFailureReason { get; internal set; } = FetchFailureReason.Invalid;
        public DateTime ThrottledEndTime { get; internal set; }
    }

    public struct ConfigValue
    {
        readonly string value;
        internal ConfigValue(string value) { this.value = value; }
        public string StringValue => value ?? "";
        public bool BooleanValue => Array.IndexOf(new[] { "1", "true", "t", "yes", "y", "on" }, StringValue.ToLowerInvariant()) >= 0;
    }

    public static class FirebaseRemoteConfig
    {
        static readonly Dictionary<string, string> defaults = new Dictionary<string, string>();
        public static ConfigInfo Info { get; } = new ConfigInfo();

        public static void SetDefaults(IDictionary<string, object> defaultsMap)
        {
            foreach (var d in defaultsMap) defaults[d.Key] = Convert.ToString(d.Value, CultureInfo.InvariantCulture);
        }
        /// <summary>No Firebase server is reachable: the fetch ends failed, with Error, and nothing is fetched.</summary>
        public static Task FetchAsync(TimeSpan cacheExpiration)
        {
            Info.LastFetchStatus = LastFetchStatus.Failure;
            Info.LastFetchFailureReason = FetchFailureReason.Error;
            return Task.CompletedTask;
        }
        /// <summary>Nothing was fetched, so there is nothing to activate.</summary>
        public static bool ActivateFetched() => false;
        public static ConfigValue GetValue(string key) => new ConfigValue(defaults.TryGetValue(key, out var v) ? v : null);
    }
}

namespace Firebase.Messaging
{
    public static class FirebaseMessaging
    {
        public static Task SubscribeAsync(string topic) => Task.CompletedTask;
        public static Task UnsubscribeAsync(string topic) => Task.CompletedTask;
    }
}
