/*
 * Holds game-wide settings for interstitial ad timing, the in-game banner and the debug window,
 * starting from fixed local values and, on non-Amazon builds, overwriting them from Firebase
 * Remote Config. Start sets the local values, then InitializeFirebase checks Firebase dependencies
 * asynchronously. Only when they are available does it register matching defaults and call
 * FetchData, which requests a fetch and hands the finished task to FetchComplete. FetchComplete
 * activates fetched values, logs the outcome, and copies each remote value into its property only
 * when the value did not come from the defaults, so the properties can change some time after
 * Start returns.
 */
using System.Collections.Generic;
using UnityEngine;
using MoreMountains.InventoryEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using MoreMountains.Tools;
using Firebase;
using Firebase.RemoteConfig;

using System;
using System.Threading.Tasks;
using Firebase.Analytics;

public class GameManager : MoreMountains.Tools.PersistentSingleton<GameManager>
{

    public bool IsAuthenticated;
    /// <summary>
    /// Static and false here, so InitializeFirebase goes ahead unless this is set true before Start
    /// runs; when true, Remote Config is never contacted and the properties keep Start's values.
    /// </summary>
    public static bool IsAmazonBuild = false;

    public long InterstialAdTime { get; set; }
    public bool DisableBannerInGame { get; set; }
    public bool EnableDebugWindow { get; set; }

    /// <summary>
    /// Remote Config keys, used both to register defaults and to read values back, so renaming only
    /// one side would leave a property stuck at its local value.
    /// </summary>
    const string STRInterstialAdTime = "InterstialAdTime";
    const string STRDisableBannerInGame = "DisableBannerInGame";
    const string STREnableDebugWindow = "EnableDebugWindow";

    /// <summary>
    /// Reads as not available until the dependency check's continuation overwrites it.
    /// </summary>
    DependencyStatus dependencyStatus = DependencyStatus.UnavailableOther;
    // Start is called before the first frame update
    void Start()
    {
        // Set before any Firebase work, so these hold when Firebase is skipped or fails; they
        // match the defaults registered later.
        InterstialAdTime = 45;
        DisableBannerInGame = false;
        EnableDebugWindow = false;

        InitializeFirebase();

        AppLovin.SetSdkKey("YOUR_APPLOVIN_SDK_KEY");
        AppLovin.InitializeSdk();
    }

    void InitializeFirebase()
    {
        if (IsAmazonBuild)
        {
            return; 
        }

        Dictionary<string, object> defaults = new Dictionary<string, object>();

        print("Initializing Firebase");

        FirebaseApp.CheckAndFixDependenciesAsync().ContinueWith(task =>
        {
            dependencyStatus = task.Result;
            if (dependencyStatus == DependencyStatus.Available)
            {
                // Defaults mirror Start's values, so a key absent on the server reports
                // DefaultValue as its source and FetchComplete leaves that property unchanged.
                defaults.Add(STRInterstialAdTime, 45);
                defaults.Add(STRDisableBannerInGame, false);
                defaults.Add(STREnableDebugWindow, false);

                FirebaseRemoteConfig.SetDefaults(defaults);


                FetchData();

            }
            else
            {
                print("Could not resolve all Firebase dependencies: " + dependencyStatus);
                // Firebase Unity SDK is not safe to use here.
            }
        });
    }
    

    private void FetchData()
    {
        print("Fetching data...");
        // A zero cache age asks for fresh values on every call, which is one way to reach the
        // Throttled failure reason handled below.
        Task fetchTask = FirebaseRemoteConfig.FetchAsync(TimeSpan.Zero);

        fetchTask.ContinueWith(FetchComplete);
    }

    void FetchComplete(Task fetchTask)
    {
        // Activation comes before the status checks, so values fetched earlier become active even
        // when this fetch was canceled or failed.
        FirebaseRemoteConfig.ActivateFetched();
        if (fetchTask.IsCanceled)
        {
            print("Fetch canceled.");
        }
        else if (fetchTask.IsFaulted)
        {
            print("Fetch encountered an error.");
        }
        else if (fetchTask.IsCompleted)
        {
            print("Fetch completed successfully!");
        }

        var info = FirebaseRemoteConfig.Info;
        // Only logs; the property updates below run whatever the status.
        switch (info.LastFetchStatus)
        {
            case LastFetchStatus.Success:
                FirebaseRemoteConfig.ActivateFetched();
              
                    print(String.Format("Remote data loaded and ready (last fetch time {0}).",
                           info.FetchTime));                
                break;
            case LastFetchStatus.Failure:
                switch (info.LastFetchFailureReason)
                {
                    case FetchFailureReason.Error:
                        print("Fetch failed for unknown reason");
                        break;
                    case FetchFailureReason.Throttled:
                        print("Fetch throttled until " + info.ThrottledEndTime);
                        break;
                }
                break;
            case LastFetchStatus.Pending:
                print("Latest Fetch call still pending.");
                break;
        }


        var iAdTimeValue = FirebaseRemoteConfig.GetValue(STRInterstialAdTime);
        // Only server-provided values override: if the server sends 60, Source is not DefaultValue
        // and the property becomes 60; if the key is missing, it stays 45.
        if (iAdTimeValue.Source == ValueSource.DefaultValue)
        {
            print("interstialAdTime Default adnetwork source");
        }
        else
        {
            // If the value cannot convert to a long, the catch logs it and the property keeps its
            // previous value.
            try
            {
                InterstialAdTime = iAdTimeValue.LongValue;
            }
            catch
            {
                print("ERROR Firebase interstialAdTime RemoteConfig");

            }


        }


        // Same pattern as above: the property changes only for a server-provided value that
        // converts to a bool.
        var bannerValue = FirebaseRemoteConfig.GetValue(STRDisableBannerInGame);
        if (bannerValue.Source == ValueSource.DefaultValue)
        {
            print("disableBannerInGame Default adnetwork source");
        }
        else
        {
            try
            {
                DisableBannerInGame = bannerValue.BooleanValue;
            }
            catch
            {
                print("ERROR Firebase disableBannerInGame RemoteConfig");

            }


        }

        // Same pattern again; a failed conversion leaves EnableDebugWindow as it was.
        var debugWinValue = FirebaseRemoteConfig.GetValue(STREnableDebugWindow);
        if (debugWinValue.Source == ValueSource.DefaultValue)
        {
            print("enableDebugWindow Default adnetwork source");
        }
        else
        {
            try
            {
                EnableDebugWindow = debugWinValue.BooleanValue;
            }
            catch
            {
                print("ERROR Firebase enableDebugWindow RemoteConfig");

            }


        }

    }


}
