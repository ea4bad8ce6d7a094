/*
 * Loads and shows an ad through FBAudienceConfig's events. The constructor subscribes adLoaded,
 * adFail and adClose before requesting the load. A successful load triggers ShowAd, and either a
 * failure or a close sets isDone and isSuccess and unsubscribes all three handlers.
 */
using UnityEngine;

public class WatchAdFbAudience : WatchAdBase
{
    public WatchAdFbAudience(AdProvider provider, string adType)
    {
        Provider = provider;
        funnelName = Singleton<ApplicationManager>.Instance.Globals.TournamentKey;
        // The handlers are attached before LoadAd so that a result raised during the load still
        // reaches this object.
        setupCallbacks();

        Logger.Warn(string.Format("loading ad with zoneid: {0} adtype: {1}", Provider.ZoneId, adType));
        Singleton<FBAudienceConfig>.Instance.LoadAd(Provider.ZoneId, adType);
    }

    private void setupCallbacks()
    {
        Singleton<FBAudienceConfig>.Instance.adDidLoad += adLoaded;
        Singleton<FBAudienceConfig>.Instance.adFailWithError += adFail;
        Singleton<FBAudienceConfig>.Instance.adClose += adClose;
    }

    private void releaseCallbacks()
    {
        Singleton<FBAudienceConfig>.Instance.adDidLoad -= adLoaded;
        Singleton<FBAudienceConfig>.Instance.adFailWithError -= adFail;
        Singleton<FBAudienceConfig>.Instance.adClose -= adClose;
    }

    void adLoaded()
    {
        Logger.Warn("ad loaded showing ad");
        Singleton<ApplicationManager>.Instance.API.TRACKEVENT(
            "events", funnelName,
            "watch_ad_fbaudience_cyi", "",
            "", "",
            "ad_start", "",
            "fbaudience", Provider.Key,
            "", ""
        );

        // No outcome is set here; isDone waits for a close or a failure.
        Singleton<FBAudienceConfig>.Instance.ShowAd();
    }

    void adFail(string error)
    {
        Logger.Warn("ad failed to load " + error);
        Singleton<ApplicationManager>.Instance.API.TRACKEVENT(
            "events", funnelName,
            "watch_ad_fbaudience_fail", error,
            "", "",
            "ad_failed", "",
            "fbaudience", Provider.Key,
            "", ""
        );

        isDone = true;
        isSuccess = false;
        releaseCallbacks();
    }

    void adClose()
    {
        Logger.Warn("ad was closed ");
        Singleton<ApplicationManager>.Instance.API.TRACKEVENT(
            "events", funnelName,
            "", "",
            "", "",
            "ad_complete", "",
            "fbaudience", Provider.Key,
            "", ""
        );

        isDone = true;
        // Any close after loading counts as success, without checking how much of the ad was
        // watched.
        isSuccess = true;
        releaseCallbacks();
    }

    ~WatchAdFbAudience()
    {
        // The finalizer removes the handlers too. Removing a delegate that is not attached leaves
        // the event unchanged, so a second release after adFail or adClose does nothing.
        releaseCallbacks();
    }
}
