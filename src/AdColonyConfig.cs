using System.Collections.Generic;
using UnityEngine;
using AdColony;

/// <summary>
/// Holds the AdColony app key and zones (filled from the W2E and tournament data) and the last ad
/// AdColony returned. Configured turns true only once the SDK reports its configuration done.
/// </summary>
public class AdColonyConfig : Singleton<AdColonyConfig>
{
    public string AppKey = string.Empty;
    public List<string> Zones = new List<string>();
    public bool Configured = false;

    private InterstitialAd CurrentAd;

    public void ConfigureAds()
    {
        // Cleared by a migration, so the new session configures again.
        if (Configured)
            return;

        if (AppKey == string.Empty)
        {
            Logger.Warn("AdColony: app_key not found, bailing");
            return;
        }

        CurrentAd = null;

        // Removed first so a repeated configure keeps one handler each.
        Ads.OnConfigurationCompleted -= configurationCompleted;
        Ads.OnConfigurationCompleted += configurationCompleted;
        Ads.OnRequestInterstitial -= requestInterstitial;
        Ads.OnRequestInterstitial += requestInterstitial;

        Logger.Warn("AdColony: Configure called for " + AppKey + " with " + Zones.Count + " zones");
        Ads.Configure(AppKey, null, Zones.ToArray());
    }

    private void configurationCompleted(List<Zone> zones)
    {
        Logger.Info("AdColonyConfig Configured=true");
        Configured = true;
    }

    private void requestInterstitial(InterstitialAd ad)
    {
        Logger.Info("AdColony: ad ready for zone " + ad.ZoneId);
        CurrentAd = ad;
    }

    /// <summary>
    /// The answer comes later through Ads.OnRequestInterstitial; before configuration nothing is
    /// requested.
    /// </summary>
    public void RequestAd(string zone)
    {
        if (!Configured)
        {
            Logger.Warn("AdColony: not configured, no ad requested for zone " + zone);
            return;
        }

        Logger.Info("AdColony: requesting ad for zone " + zone);
        Ads.RequestInterstitialAd(zone, null);
    }

    /// <summary>
    /// True while the last ad returned is for this zone and has not expired.
    /// </summary>
    public bool isAdAvailable(string zone)
    {
        return CurrentAd != null && CurrentAd.ZoneId == zone && !CurrentAd.Expired;
    }

    public InterstitialAd GetCurrentAd()
    {
        return CurrentAd;
    }

    private void OnDestroy()
    {
        // The SDK's static events would otherwise still point at this destroyed object.
        Ads.OnConfigurationCompleted -= configurationCompleted;
        Ads.OnRequestInterstitial -= requestInterstitial;
        base.OnDestroy();
    }
}
