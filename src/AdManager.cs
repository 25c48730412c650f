using MoreMountains.Tools;
using UnityEngine;

/// <summary>
/// The game's side of the ad network: banner, interstitial and rewarded video. A rewarded video
/// watched to the end sets IsAdRewarded until ResetAdStatus.
/// </summary>
public class AdManager : Singleton<AdManager>
{
    public bool IsAdRewarded { get; private set; }

    void Start()
    {
        AppLovin.SetUnityAdListener(gameObject.name);
        RequestRewardVideo();
    }

    public void ShowBanner()
    {
        AppLovin.ShowAd();
    }

    public void DestroyBanner()
    {
        AppLovin.HideAd();
    }

    public void ShowInterstialAd()
    {
        AppLovin.ShowInterstitial();
    }

    public void RequestRewardVideo()
    {
        AppLovin.LoadRewardedInterstitial();
    }

    public void RequestAndShowRewardVideo()
    {
        if (!AppLovin.IsIncentInterstitialReady())
        {
            RequestRewardVideo();
        }
        AppLovin.ShowRewardedInterstitial();
    }

    public void ResetAdStatus()
    {
        IsAdRewarded = false;
    }

    void onAppLovinEventReceived(string adEvent)
    {
        print("AppLovin event " + adEvent);
        if (adEvent == "REWARDAPPROVEDINFO")
        {
            IsAdRewarded = true;
        }
    }
}
