// Stand-in for the GameAnalytics SDK (GameAnalyticsSDK) and Unity Analytics (UnityEngine.Analytics): the members
// src/ calls. Each records what it is given.
using System.Collections.Generic;

namespace GameAnalyticsSDK
{
    public enum GAResourceFlowType { Undefined = 0, Source = 1, Sink = 2 }

    public static class GameAnalytics
    {
        public static bool Initialized { get; private set; }
        public static string CustomId { get; private set; }
        public static string CustomDimension01 { get; private set; }
        /// <summary>The design event ids sent, in order.</summary>
        public static readonly List<string> DesignEvents = new List<string>();
        /// <summary>The resource events sent, in order.</summary>
        public static readonly List<(GAResourceFlowType flowType, string currency, float amount, string itemType, string itemId)> ResourceEvents =
            new List<(GAResourceFlowType, string, float, string, string)>();

        public static void Initialize() => Initialized = true;
        public static void SetCustomId(string customId) => CustomId = customId;
        public static void SetCustomDimension01(string dimension) => CustomDimension01 = dimension;
        public static void NewDesignEvent(string eventName) => DesignEvents.Add(eventName);
        public static void NewResourceEvent(GAResourceFlowType flowType, string currency, float amount, string itemType, string itemId) =>
            ResourceEvents.Add((flowType, currency, amount, itemType, itemId));
    }
}

namespace UnityEngine.Analytics
{
    public static class Analytics
    {
        public static string UserId { get; private set; }
        /// <summary>The custom events sent, in order, with their data (null when none).</summary>
        public static readonly List<(string name, IDictionary<string, object> data)> CustomEvents = new List<(string, IDictionary<string, object>)>();

        public static void SetUserId(string userId) => UserId = userId;
        public static void CustomEvent(string customEventName) => CustomEvents.Add((customEventName, null));
        public static void CustomEvent(string customEventName, IDictionary<string, object> eventData) => CustomEvents.Add((customEventName, eventData));
    }
}
