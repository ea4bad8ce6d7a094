using UnityEngine;
using GoogleMobileAds.Api;

/// <summary>
/// One-time Google Mobile Ads setup; Configured turns true only in the SDK's initialization
/// callback, not when ConfigureAds returns. WatchAdMob fails at once until then.
/// </summary>
public class AdMobConfig : Singleton<AdMobConfig>
{
    public bool Configured = false;

    public void ConfigureAds()
    {
        if (Configured)
            return;

        Logger.Warn("AdMob: Configure called");
        MobileAds.Initialize(initStatus =>
        {
            Logger.Info("AdMobConfig Configured=true");
            Configured = true;
        });
    }
}
