/*
 * Plays a Unity Ads placement and records its outcome. UnityAdsConfig initializes the Monetization
 * SDK once an app key is set. WatchAdUnity's constructor checks that the SDK is initialized. If it
 * is, the constructor sends an ad_start event and hands ShowAd to a coroutine on the DialogManager
 * instance; if not, it marks itself failed at once. ShowAd waits for the placement to be ready,
 * shows it, and lets HandleShowResult set isDone and isSuccess when the ad ends. Each failure path
 * sets isDone with isSuccess false and sends its own tracking event.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.Monetization;

public class UnityAdsConfig : Singleton<UnityAdsConfig>
{
    public string AppKey = string.Empty;
    public string PlacementKey = string.Empty;


    public void ConfigureAds()
    {
        // An unsupported platform or an empty AppKey returns before Initialize, which leaves the
        // SDK uninitialized, so later WatchAdUnity objects take their not-initialized branch.
        if (!Monetization.isSupported)
        {
            Logger.Warn("Monetization not supported on this platform");
            return;
        }

        if (AppKey == string.Empty)
        {
            Logger.Warn("UnityAds: app_key not found, bailing");
            return;
        }

        Logger.Warn("UnityAds: starting configure: " + AppKey);
        Monetization.Initialize(AppKey, false);
    }
}

public class WatchAdUnity : WatchAdBase
{
    public WatchAdUnity(AdProvider provider)
    {
        Provider = provider;
        // The tournament key is the funnel name attached to every tracking event this object
        // sends.
        funnelName = Singleton<ApplicationManager>.Instance.Globals.TournamentKey;
        if (Monetization.isInitialized)
        {
            Singleton<ApplicationManager>.Instance.API.TRACKEVENT(
                "events", funnelName,
                "watch_ad_unity_cyi", "",
                "", "",
                "ad_start", "",
                "unity", Provider.Key,
                "", ""
            );

            Singleton<DialogManager>.Instance.StartCoroutine(ShowAd());
        }
        else
        {
            // Without an initialized SDK no coroutine starts, so the outcome set here is final.
            isDone = true;
            isSuccess = false;
            Singleton<ApplicationManager>.Instance.API.TRACKEVENT(
                "events", funnelName,
                "unity_ads_not_initialized", "",
                "", "",
                "ad_failed", "",
                "unity", Provider.Key,
                "", ""
            );
            Logger.Warn("UnityAds was not initialized");
        }
    }

    IEnumerator ShowAd()
    {
        Logger.Info("showing ad with placement " + Provider.ZoneId);
        var count = 0;
        var max = 5;

        // Readiness is checked up to five times, 0.25 s apart, at about 0, 0.25, 0.5, 0.75 and 1.0
        // s. If the fifth check fails, count reaches 5 and the coroutine gives up after about one
        // second.
        while (!Monetization.IsReady(Provider.ZoneId))
        {
            Logger.Warn("monetizaton is not ready for placement " + Provider.ZoneId);
            if (++count >= max)
            {
                isDone = true;
                isSuccess = false;
                Singleton<ApplicationManager>.Instance.API.TRACKEVENT(
                    "events", funnelName,
                    "monetization_is_ready_failed", "",
                    "", "",
                    "ad_not_available", "",
                    "unity", Provider.Key,
                    "", ""
                );
                Logger.Warn("monetization failed to get ready, bailing...");
                yield break;
            }

            yield return new WaitForSeconds(0.25f);
        }

        var showAdCallbacks = new ShowAdCallbacks
        {
            finishCallback = HandleShowResult
        };

        // The as cast yields null both when there is no content and when the content is not a
        // ShowAdPlacementContent, and both cases go to the failure branch.
        var ad = Monetization.GetPlacementContent(Provider.ZoneId) as ShowAdPlacementContent;
        if (ad != null)
        {
            ad.Show(showAdCallbacks);
        }
        else
        {
            isDone = true;
            isSuccess = false;
            Singleton<ApplicationManager>.Instance.API.TRACKEVENT(
                "events", funnelName,
                "ad_null_or_skipped", "",
                "", "",
                "ad_not_available", "",
                "unity", Provider.Key,
                "", "");
            Logger.Warn("ad was null or skipped");
        }
    }

    void HandleShowResult(UnityEngine.Monetization.ShowResult result)
    {
        if (result == ShowResult.Finished)
        {
            // success
            isDone = true;
            isSuccess = true;
            Singleton<ApplicationManager>.Instance.API.TRACKEVENT(
                "events", funnelName,
                "", "",
                "", "",
                "ad_complete", "",
                "unity", Provider.Key,
                "", ""
            );
        }
        else if (result == ShowResult.Skipped)
        {
            // A skipped ad is not a success, and only Finished sends ad_complete.
            isDone = true;
            isSuccess = false;
        }
        else if (result == ShowResult.Failed)
        {
            // A failed show ends the same way as a skipped one, with no tracking event.
            isDone = true;
            isSuccess = false;
        }
    }
}
