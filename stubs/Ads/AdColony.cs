// Stand-in for the AdColony SDK (namespace AdColony): plain stand-in, configuration completes but no interstitial is ever filled.
using System;
using System.Collections.Generic;
using UnityEngine;

namespace AdColony
{
    public class AppOptions
    {
    }

    public class AdOptions
    {
    }

    public class Zone
    {
    }

    public class InterstitialAd
    {
        public string Id;
        public string ZoneId;
        public bool Expired;
    }

    public static class Ads
    {
        public static event Action<List<Zone>> OnConfigurationCompleted;
        public static event Action<InterstitialAd> OnRequestInterstitial;
        public static event Action OnRequestInterstitialFailed;
        public static event Action<string> OnRequestInterstitialFailedWithZone;
        public static event Action<InterstitialAd> OnOpened;
        public static event Action<InterstitialAd> OnClosed;

        public static void Configure(string appId, AppOptions appOptions, params string[] zoneIds)
        {
            List<Zone> zones = new List<Zone>();
            if (zoneIds != null)
            {
                foreach (string id in zoneIds)
                    zones.Add(new Zone());
            }
            EngineLoop.Post(() =>
            {
                if (OnConfigurationCompleted != null)
                    OnConfigurationCompleted(zones);
            });
        }

        // No ad is ever filled: every request fails on the next frame.
        public static void RequestInterstitialAd(string zoneId, AdOptions adOptions)
        {
            EngineLoop.Post(() =>
            {
                if (OnRequestInterstitialFailed != null)
                    OnRequestInterstitialFailed();
                if (OnRequestInterstitialFailedWithZone != null)
                    OnRequestInterstitialFailedWithZone(zoneId);
            });
        }

        /// <summary>
        /// Does nothing and never raises OnOpened or OnClosed, unlike the SDK, which displays the
        /// ad and raises both.
        /// </summary>
        public static void ShowAd(InterstitialAd ad)
        {
        }
    }
}
