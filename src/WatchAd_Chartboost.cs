/*
 * ChartboostConfig creates the Chartboost SDK once and copies the result of its didInitialize
 * callback into Configured. WatchAdChartboost runs a single interstitial or rewarded video per
 * instance and fails at once if Configured is false. Otherwise a coroutine on DialogManager caches
 * the ad for the provider's ZoneId as a Chartboost location and subscribes this instance to the
 * SDK's static events for both formats. The cache handler of each format shows that format at the
 * same location. A load failure, a rewarded completion or an interstitial close sets the inherited
 * isDone and isSuccess flags, sends a tracking event and unsubscribes the handlers. The remaining
 * handlers only log.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using ChartboostSDK;

public class ChartboostConfig : Singleton<ChartboostConfig>
{
    /// <summary>
    /// Copies the flag passed to didInitialize, so a failed initialization leaves it false and a
    /// later ConfigureAds call creates the SDK again.
    /// </summary>
    public bool Configured = false;
    public string AppKey = "appid";
    public string PlacementKey = string.Empty;
    public string TestAds = "false";
    public string appId = "";
    public string appSignature = "";

    public void ConfigureAds()
    {
        if (this.Configured)
            return;

        // Assigned here, overriding any value set on the fields, right before they are passed to
        // CreateWithAppId.
        appId = "YOUR_CHARTBOOST_APP_ID";
        appSignature = "YOUR_CHARTBOOST_APP_SIGNATURE";
        Chartboost.CreateWithAppId(appId, appSignature);
        Chartboost.didInitialize += didInitialize;
    }

    private void didInitialize(bool b)
    {
        Common.DebugLog("didInitialize now b=" + b);
        this.Configured = b;
    }

    private void OnDestroy()
    {
        // Detaches from the static SDK event before the base singleton teardown runs.
        Chartboost.didInitialize -= didInitialize;
        base.OnDestroy();
    }
}

public class WatchAdChartboost : WatchAdBase
{
    public WatchAdChartboost(AdProvider provider)
    {
        Provider = provider;

        funnelName = Singleton<ApplicationManager>.Instance.Globals.TournamentKey;

        // With no configured SDK, the else branch reports the attempt done and failed without
        // caching anything.
        if (Singleton<ChartboostConfig>.Instance.Configured)
        {
            Singleton<ApplicationManager>.Instance.API.TRACKEVENT("events", funnelName, "watch_ad_chartboost_cyi", "", "", "", "ad_start", "", "chartboost", Provider.Key, "", "");
            Singleton<DialogManager>.Instance.StartCoroutine(ShowAd());
        }
        else
        {
            isDone = true;
            isSuccess = false;
            Singleton<ApplicationManager>.Instance.API.TRACKEVENT("events", funnelName, "chartboost_ads_not_initialized", "", "", "", "ad_failed", "", "chartboost", Provider.Key, "", "");
            Logger.Warn("Chartboost was not initialized");
        }
    }

    ~WatchAdChartboost()
    {
        this.removeListeners();
    }

    private IEnumerator ShowAd()
    {
        Logger.Info("chartboost cache and show ad with zoneid=" + Provider.ZoneId + " adType=" + Provider.AdType);
        
        // Only the exact string "interstitial" selects interstitial caching; any other AdType,
        // including null, caches a rewarded video.
        if (Provider.AdType == "interstitial")
        {
            Common.DebugLog("calling Chartboost.cacheInterstitial(CBLocation.locationFromName(" + Provider.ZoneId + "))");
            Chartboost.cacheInterstitial(CBLocation.locationFromName(Provider.ZoneId));
        }
        else
        {
            Common.DebugLog("calling Chartboost.cacheRewardedVideo(CBLocation.locationFromName(" + Provider.ZoneId + "))");
            Chartboost.cacheRewardedVideo(CBLocation.locationFromName(Provider.ZoneId));
        }
        
        // Both the cache call and this subscription run before the coroutine's single yield.
        addListeners();

        yield return null;
    }

    /// <summary>
    /// All thirteen handlers for both formats are subscribed whatever AdType is, so this instance
    /// receives events from either format.
    /// </summary>
    private void addListeners()
    {
        Chartboost.didFailToLoadInterstitial += didFailToLoadInterstitial;
        Chartboost.didDismissInterstitial += didDismissInterstitial;
        Chartboost.didCloseInterstitial += didCloseInterstitial;
        Chartboost.didClickInterstitial += didClickInterstitial;
        Chartboost.didCacheInterstitial += didCacheInterstitial;
        Chartboost.didDisplayInterstitial += didDisplayInterstitial;
        Chartboost.didFailToLoadRewardedVideo += didFailToLoadRewardedVideo;
        Chartboost.didDismissRewardedVideo += didDismissRewardedVideo;
        Chartboost.didCloseRewardedVideo += didCloseRewardedVideo;
        Chartboost.didClickRewardedVideo += didClickRewardedVideo;
        Chartboost.didCacheRewardedVideo += didCacheRewardedVideo;
        Chartboost.didCompleteRewardedVideo += didCompleteRewardedVideo;
        Chartboost.didDisplayRewardedVideo += didDisplayRewardedVideo;
    }

    private void removeListeners()
    {
        Chartboost.didFailToLoadInterstitial -= didFailToLoadInterstitial;
        Chartboost.didDismissInterstitial -= didDismissInterstitial;
        Chartboost.didCloseInterstitial -= didCloseInterstitial;
        Chartboost.didClickInterstitial -= didClickInterstitial;
        Chartboost.didCacheInterstitial -= didCacheInterstitial;
        Chartboost.didDisplayInterstitial -= didDisplayInterstitial;
        Chartboost.didFailToLoadRewardedVideo -= didFailToLoadRewardedVideo;
        Chartboost.didDismissRewardedVideo -= didDismissRewardedVideo;
        Chartboost.didCloseRewardedVideo -= didCloseRewardedVideo;
        Chartboost.didClickRewardedVideo -= didClickRewardedVideo;
        Chartboost.didCacheRewardedVideo -= didCacheRewardedVideo;
        Chartboost.didCompleteRewardedVideo -= didCompleteRewardedVideo;
        Chartboost.didDisplayRewardedVideo -= didDisplayRewardedVideo;
    }

    //Rewarded Video
    private void didFailToLoadRewardedVideo(CBLocation loc, CBImpressionError err)
    {
        Common.DebugLog("loc=" + loc + " err=" + err);
        Logger.Warn("Chartboost ad is not loaded/available for placement " + Provider.ZoneId);

        this.isDone = true;
        this.isSuccess = false;
        Singleton<ApplicationManager>.Instance.API.TRACKEVENT("events", funnelName, "chartboost_ad_not_loaded", "", "", "", "ad_not_available", "", "chartboost", Provider.Key, "", "");
        Logger.Warn("chartboost monetization failed to get rewarded video ad, bailing...");
        // Unsubscribing keeps later events from overwriting the flags set just above.
        this.removeListeners();
    }

    private void didDismissRewardedVideo(CBLocation loc)
    {
        Common.DebugLog("loc=" + loc);
    }

    private void didCloseRewardedVideo(CBLocation loc)
    {
        Common.DebugLog("loc=" + loc);
    }

    private void didClickRewardedVideo(CBLocation loc)
    {
        Common.DebugLog("loc=" + loc);
    }

    /// <summary>
    /// Caching success starts the display, so loading and showing run as one step without any
    /// caller input.
    /// </summary>
    private void didCacheRewardedVideo(CBLocation loc)
    {
        Common.DebugLog("loc=" + loc);
        // Shows at the location built from Provider.ZoneId, not at the loc reported by the event.
        Chartboost.showRewardedVideo(CBLocation.locationFromName(Provider.ZoneId));
    }

    private void shouldDisplayRewardedVideo(CBLocation loc, bool b)
    {
        Common.DebugLog("loc=" + loc + " b=" + b);
    }

    /// <summary>
    /// Completion is where a rewarded video counts as success; the int argument is only logged.
    /// </summary>
    private void didCompleteRewardedVideo(CBLocation loc, int i)
    {
        Common.DebugLog("loc=" + loc + " i=" + i);
		Logger.Warn("Chartboost ad was displayed for zoneId=" + Provider.ZoneId);

		this.isDone = true;
		this.isSuccess = true;
		Singleton<ApplicationManager>.Instance.API.TRACKEVENT("events", funnelName, "", "", "", "", "ad_complete", "", "chartboost", Provider.Key, "", "");
        this.removeListeners();
    }

    private void didDisplayRewardedVideo(CBLocation loc)
    {
        Common.DebugLog("loc=" + loc);
    }

    //Interstitial
    private void didFailToLoadInterstitial(CBLocation loc, CBImpressionError err)
    {
        Common.DebugLog("loc=" + loc + " err=" + err);
        Logger.Warn("Chartboost ad is not loaded/available for placement " + Provider.ZoneId);
        
        // A failed interstitial load ends the attempt the same way a failed rewarded load does,
        // with the same tracking event.
        this.isDone = true;
        this.isSuccess = false;
        Singleton<ApplicationManager>.Instance.API.TRACKEVENT("events", funnelName, "chartboost_ad_not_loaded", "", "", "", "ad_not_available", "", "chartboost", Provider.Key, "", "");
        Logger.Warn("chartboost monetization failed to get ad, bailing...");
        this.removeListeners();
    }

    private void didDismissInterstitial(CBLocation loc)
    {
        Common.DebugLog("loc=" + loc);
    }

    private void didClickInterstitial(CBLocation loc)
    {
        Common.DebugLog("loc=" + loc);
    }

    private void didCacheInterstitial(CBLocation loc)
    {
        Common.DebugLog("loc=" + loc);
        // As with rewarded video, the interstitial is shown as soon as the SDK reports it cached.
        Chartboost.showInterstitial(CBLocation.locationFromName(Provider.ZoneId));
    }

    private void shouldDisplayInterstitial(CBLocation loc, bool b)
    {
        Common.DebugLog("loc=" + loc + " b=" + b);
    }

    /// <summary>
    /// For interstitials, the close event is where success is recorded; dismiss and click only log.
    /// </summary>
    private void didCloseInterstitial(CBLocation loc)
    {
        Common.DebugLog("loc=" + loc);
		Logger.Warn("Chartboost ad was displayed for zoneId=" + Provider.ZoneId);

		this.isDone = true;
		this.isSuccess = true;
		Singleton<ApplicationManager>.Instance.API.TRACKEVENT("events", funnelName, "", "", "", "", "ad_complete", "", "chartboost", Provider.Key, "", "");
		// Removing every listener here also drops the rewarded-video handlers subscribed alongside
		// the interstitial ones.
		this.removeListeners();
    }

    private void didDisplayInterstitial(CBLocation loc)
    {
        Common.DebugLog("loc=" + loc);
    }

}
