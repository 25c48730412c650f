// Stand-in for the AppLovin ad network (not the service): banners and interstitials are printed,
// not shown; a rewarded video is reported watched to the end to the listener object.
using UnityEngine;

public static class AppLovin
{
    private static string _listener;
    private static bool _rewardedLoaded;

    public static void SetSdkKey(string key)
    {
    }

    public static void InitializeSdk()
    {
        Debug.Log("AppLovin: SDK initialized");
    }

    public static void SetUnityAdListener(string gameObjectName)
    {
        _listener = gameObjectName;
    }

    public static void ShowAd()
    {
        Debug.Log("AppLovin: banner shown");
    }

    public static void HideAd()
    {
        Debug.Log("AppLovin: banner hidden");
    }

    public static void ShowInterstitial()
    {
        Debug.Log("AppLovin: interstitial shown");
    }

    public static void LoadRewardedInterstitial()
    {
        _rewardedLoaded = true;
    }

    public static bool IsIncentInterstitialReady()
    {
        return _rewardedLoaded;
    }

    public static void ShowRewardedInterstitial()
    {
        if (!_rewardedLoaded)
        {
            return;
        }
        _rewardedLoaded = false;
        Debug.Log("AppLovin: rewarded video watched to the end");
        GameObject.Find(_listener)?.SendMessage("onAppLovinEventReceived", "REWARDAPPROVEDINFO");
    }
}
