using System;
using System.Threading.Tasks;
using Firebase;
using Firebase.RemoteConfig;
using Firebase.Analytics;
using System.Collections.Generic;
using UnityEngine;

public class RemoteConfigManager : MonoBehaviour
{
    /// <summary>
    /// Resources path that no member here reads; the defaults used are the ones built in
    /// SetDefaultRemoteConf.
    /// </summary>
    private const string path = "RCDefaults/view_items_default";


    /// <summary>
    /// Defaults are set before the fetch so lookups have values even when the fetch fails. Failures
    /// are logged, never rethrown, so callers cannot tell a failed fetch from a successful one.
    /// </summary>
    public async Task Init()
    {
        try
        {
            SetDefaultRemoteConf();
            await FetchDataAsync();
        }
        catch (Exception e)
        {
            Debug.LogWarning(e);
        }
    }
        
    private async void GetToken()
    {
        Debug.Log("Getting instance id");
        string id = await FirebaseAnalytics.GetAnalyticsInstanceIdAsync();
        Debug.Log("Instance ID (Analytics): " + id);
    }
    
    void SetDefaultRemoteConf()
    {
        var defaults = new Dictionary<string, object>();
        defaults.Add("Segment", "default");
        defaults.Add("NewYear", false);
        defaults.Add("VideoAdAvailable", true);

        // here is the initialization call that sets the values in Firebase only if they haven't already been set
        FirebaseRemoteConfig.SetDefaults(defaults);
    }
        
    /// <summary>
    /// Returns null when Firebase dependencies are unavailable; awaiting that null throws, and Init
    /// catches and logs it.
    /// </summary>
    public Task FetchDataAsync()
    {
        // FetchAsync only fetches new data if the current data is older than the provided
        // timespan.  Otherwise it assumes the data is "recent enough", and does nothing.
        // By default the timespan is 12 hours, and for production apps, this is a good number.
        // For this example though, it's set to a timespan of zero, so that changes in the console
        // will always show up immediately.
        Debug.Log("Fetching data...");
        if (FirebaseApp.CheckDependencies() != DependencyStatus.Available)
        {
            return null;
        }
            
        // Zero cache age means every call asks the server instead of reusing data that is still
        // fresh.
        Task fetchTask =
            FirebaseRemoteConfig.FetchAsync(TimeSpan.Zero);
        // ContinueWith runs FetchComplete even when the fetch faults or is cancelled, and it may
        // run off the Unity main thread.
        return fetchTask.ContinueWith(FetchComplete);
    }

    void FetchComplete(Task fetchTask)
    {
        if (fetchTask.IsCanceled) {
            Debug.Log("Fetch canceled.");
        } else if (fetchTask.IsFaulted) {
            Debug.Log("Fetch encountered an error: " + fetchTask.Exception);
        } else if (fetchTask.IsCompleted) {
            Debug.Log("Fetch completed successfully!");
        }

        // The branch is chosen by LastFetchStatus, not by the task state logged above.
        var info = FirebaseRemoteConfig.Info;
        switch (info.LastFetchStatus)
        {
            case LastFetchStatus.Success:
                // Fetched values only become visible to GetValue after activation, so SetRCData
                // must come after this call.
                FirebaseRemoteConfig.ActivateFetched();
                Debug.Log(String.Format("Remote data loaded and ready (last fetch time {0}).",
                    info.FetchTime));
                SetRCData();
                break;
            case LastFetchStatus.Failure:
                // Failure reasons other than Error and Throttled are not logged.
                switch (info.LastFetchFailureReason)
                {
                    case FetchFailureReason.Error:
                        Debug.Log("Fetch failed for unknown reason");
                        break;
                    case FetchFailureReason.Throttled:
                        Debug.Log("Fetch throttled until " + info.ThrottledEndTime);
                        break;
                }
                break;
            case LastFetchStatus.Pending:
                Debug.Log("Latest Fetch call still pending.");
                break;
        }
    }

    void SetRCData()
    {
        Debug.Log("config_segment: " + FirebaseRemoteConfig.GetValue("Segment").StringValue);
    }
    
}
