// Stand-in for the Tapsell ad SDK (TapsellSDK): the members src/ calls. It has no ad to give: every request is
// answered, on the next frame, with "no ad available".
using System;
using UnityEngine;

namespace TapsellSDK
{
    public enum PermissionHandlerMode { SHOW_ALWAYS }
    public class TapsellAd { }
    public class TapsellError { }
    public class TapsellAdFinishedResult { public bool completed, rewarded; }
    public class TapsellShowOptions
    {
        public const int ROTATION_UNLOCKED = 3;
        public bool backDisabled, immersiveMode, showDialog;
        public int rotationMode;
    }

    public static class Tapsell
    {
        public static void initialize(string key) { }
        public static void setPermissionHandlerConfig(PermissionHandlerMode mode) { }
        public static void requestAd(string zoneId, bool cached, Action<TapsellAd> onAdAvailable, Action<string> onNoAdAvailable,
            Action<TapsellError> onError, Action<string> onNoNetwork, Action<TapsellAd> onExpiring) =>
            EngineLoop.Post(() => onNoAdAvailable(zoneId));
        public static void setRewardListener(Action<TapsellAdFinishedResult> listener) { }
        /// <summary>No ad is ever given, so there is none to show.</summary>
        public static void showAd(TapsellAd ad, TapsellShowOptions options) { }
    }
}
