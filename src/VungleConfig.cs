/*
 * Plays a Vungle placement and records its outcome. VungleConfig.ConfigureAds calls Vungle.init
 * and subscribes a handler that sets Configured once the SDK reports initialization. Until that
 * happens, WatchAdVungle's constructor marks itself failed at once. Once configured, the
 * constructor sends ad_start and starts ShowAd on the DialogManager instance. ShowAd requests the
 * placement, polls its availability, plays it, and attaches a finish handler that sets isDone and
 * isSuccess.
 */
using System.Collections;
using UnityEngine;

public class VungleConfig : Singleton<VungleConfig>
{
    private object _adlock = new object();
    private string CurrentAd;

    public string AppKey = string.Empty;
    public string PlacementKey = string.Empty;

    public bool Configured = false;


    public void ConfigureAds()
    {
        // Configured only becomes true inside the initialize handler, so calls after
        // initialization return here, while calls made before the SDK reports it go through again.
        if (Configured)
            return;

        CurrentAd = null;

        Logger.Warn("Vungle: Configure called for " + AppKey);
        Common.DebugLog("calling Vungle.init with appID=" + AppKey);
        Vungle.init(AppKey);

        Common.DebugLog("initializeEventHandlers");
        Vungle.onInitializeEvent += () =>
        {
            Configured = true;
            Common.DebugLog("SDK initialized");
        };
    }
}

public class WatchAdVungle : WatchAdBase
{
    public WatchAdVungle(AdProvider provider)
    {
        Provider = provider;
        funnelName = Singleton<ApplicationManager>.Instance.Globals.TournamentKey;
        if (Singleton<VungleConfig>.Instance.Configured)
        {
            Singleton<ApplicationManager>.Instance.API.TRACKEVENT(
                "events", funnelName,
                "watch_ad_vungle_cyi", "",
                "", "",
                "ad_start", "",
                "vungle", Provider.Key,
                "", ""
            );

            Singleton<DialogManager>.Instance.StartCoroutine(ShowAd());
        }
        else
        {
            isDone = true;
            isSuccess = false;
            Singleton<ApplicationManager>.Instance.API.TRACKEVENT(
                "events", funnelName,
                "vungle_ads_not_initialized", "",
                "", "",
                "ad_failed", "",
                "vungle", Provider.Key,
                "", ""
            );
            Logger.Warn("Vungle was not initialized");
        }
    }

    IEnumerator ShowAd()
    {
        Logger.Info("showing ad with placement " + Provider.ZoneId);
        var count = 0;
        var max = 5;

        // The load is requested before polling so the placement can become available during the
        // waits below.
        Vungle.loadAd(Provider.ZoneId);
        // Uses the same budget as the Unity path: five availability checks 0.25 s apart, giving up
        // about one second after the first.
        while (!Vungle.isAdvertAvailable(Provider.ZoneId))
        {
            Logger.Warn("vungle ad is not loaded/available for placement " + Provider.ZoneId);
            if (++count >= max)
            {
                isDone = true;
                isSuccess = false;
                Singleton<ApplicationManager>.Instance.API.TRACKEVENT(
                    "events", funnelName,
                    "vungle_ad_not_loaded", "",
                    "", "",
                    "ad_not_available", "",
                    "vungle", Provider.Key,
                    "", ""
                );
                Logger.Warn("monetization failed to get ready, bailing...");
                yield break;
            }

            yield return new WaitForSeconds(0.25f);
        }

        Vungle.playAd(Provider.ZoneId);

        // The finish handler is attached after playAd and removes itself once this placement
        // finishes, so earlier attempts' handlers do not run on later finishes.
        System.Action<string, AdFinishedEventArgs> onFinished = null;
        onFinished = (string s, AdFinishedEventArgs a) =>
        {
            // Finish events for other placements are ignored and leave the handler attached.
            if (s != Provider.ZoneId)
                return;
            Vungle.onAdFinishedEvent -= onFinished;
            isDone = true;
            // Success follows whether the view completed, while ad_complete is sent for any finish
            // of this placement.
            isSuccess = a.IsCompletedView;
            Singleton<ApplicationManager>.Instance.API.TRACKEVENT(
                "events", funnelName,
                "", "",
                "", "",
                "ad_complete", "",
                "vungle", Provider.Key,
                "", ""
            );
        };
        Vungle.onAdFinishedEvent += onFinished;

        // The coroutine ends after one frame, and the outcome arrives later through the handler.
        yield return null;
    }
}
