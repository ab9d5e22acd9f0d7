// Stand-in for the GameAnalytics SDK (GameAnalyticsSDK) and Unity Analytics (UnityEngine.Analytics): the members
// src/ calls. Each does nothing.
using System.Collections.Generic;

namespace GameAnalyticsSDK
{
    public enum GAResourceFlowType { Undefined = 0, Source = 1, Sink = 2 }

    public static class GameAnalytics
    {
        /// <summary>
        /// Every member of this stub has an empty body, so no event is recorded or sent, unlike the
        /// GameAnalytics SDK, which sends events once initialized.
        /// </summary>
        public static void Initialize() { }
        public static void SetCustomId(string customId) { }
        public static void SetCustomDimension01(string dimension) { }
        public static void NewDesignEvent(string eventName) { }
        public static void NewResourceEvent(GAResourceFlowType flowType, string currency, float amount, string itemType, string itemId) { }
    }
}

namespace UnityEngine.Analytics
{
    public static class Analytics
    {
        public static void SetUserId(string userId) { }
        public static void CustomEvent(string customEventName) { }
        public static void CustomEvent(string customEventName, IDictionary<string, object> eventData) { }
    }
}
