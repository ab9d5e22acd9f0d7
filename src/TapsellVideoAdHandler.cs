/*
 * Rewarded video ads through the Tapsell SDK. RequestAd keeps one loaded ad in _ad and answers
 * once, either when the ad arrives or when the timeout passes. Play shows that ad and reports the
 * outcome through a one-shot callback, clearing _ad so each ad is shown only once.
 */
using System;
using UnityEngine;
using TapsellSDK;

public class TapsellVideoAdHandler : BaseVideoAdHandler
{
    public const string key = "YOUR_TAPSELL_KEY";
    public const string zoneId = "YOUR_TAPSELL_ZONE_ID";
    public const string nativeBannerZoneId = "YOUR_TAPSELL_NATIVE_BANNER_ZONE_ID";

    private TapsellAd _ad;

    /// <summary>
    /// Held only between Play and the reward listener; invokeCallback clears it so each result is
    /// reported once.
    /// </summary>
    private Action<bool, string> _callback;

    private void invokeCallback(bool isSuccess, string errorMsg)
    {
        if (_callback != null)
        {
            _callback(isSuccess, errorMsg);
            _callback = null;
        }
        else
        {
            print("Tapsell callback is null");
        }
    }

    public override void Init()
    {
        Tapsell.initialize(key);
        Tapsell.setPermissionHandlerConfig(PermissionHandlerMode.SHOW_ALWAYS);
    }

    public override void RequestAd(float timeout, Action<bool> onResult)
    {
        // A cached ad answers true at once, with no new request.
        if (_ad != null)
        {
            onResult(true);
            return;
        }
        // The error callbacks and the timeout below may both answer; only the first answer is passed on.
        Action<bool> answer = onResult;
        onResult = hasAd => { answer?.Invoke(hasAd); answer = null; };
        // The success delegate only stores the ad; the polling coroutine below reports it.
        Tapsell.requestAd(zoneId, false, delegate (TapsellAd ad)
        {
            _ad = ad;
        }, delegate (string msg)
        {
            onResult(false);
        }, delegate (TapsellError err)
        {
            onResult(false);
        },
        delegate (string msg) { onResult(false); },
            (ad) =>
            {
                // An expired ad is dropped only while it is still the cached one.
                if (ad == _ad)
                    _ad = null;
            }
        );

        // Example: a 5-second timeout at unscaled time 100 expires after 105; unscaled time is not
        // affected by Time.timeScale.
        float expire = Time.unscaledTime + timeout;
        StartCoroutine(Utils.DoAfterCondition(() =>
        {
            // Answers true if an ad arrived and false if time ran out.
            onResult(_ad != null);
        }, () =>
        {
            return Time.unscaledTime > expire || _ad != null;
        }));
    }

    public override void Play(Action<bool, string> onResult)
    {
        if (_ad == null)
        {
            onResult(false, Localize.Get("Something went wrong, please try again"));
            return;
        }
        _callback = onResult;
        // The listener is set before showAd so the outcome of this showing is caught.
        Tapsell.setRewardListener((finishedResult) =>
        {
            _ad = null;
            // A non-rewarded result fails before completion is checked, and each case has its own
            // message.
            if (!finishedResult.rewarded)
            {
                Debug.LogError("Tapsell ad type was not rewarded");
                invokeCallback(false, Localize.Get("Something went wrong, please try again"));
                return;
            }
            if (!finishedResult.completed)
            {
                Debug.LogError("Tapsell ad type was not completed");
                invokeCallback(false, Localize.Get("You should watch video till the end to get reward"));
                return;
            }
            Debug.Log("Tapsell ad show completed");
            invokeCallback(true, null);
        });

        print("Tapsell play > going to show ad");
        Tapsell.showAd(_ad, new TapsellShowOptions
        {
            backDisabled = true,
            rotationMode = TapsellShowOptions.ROTATION_UNLOCKED,
            immersiveMode = false,
            showDialog = true
        });
    }
}
