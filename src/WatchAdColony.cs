/*
 * The constructor settles the outcome. When an ad is available for the zone it tracks ad_start,
 * subscribes adClosed to Ads.OnClosed and shows the current ad, leaving isDone false until that
 * handler runs. Otherwise it marks the attempt done and failed at once.
 */
using AdColony;

/// <summary>
/// One AdColony attempt: shows the ad already loaded for the provider's zone, or fails at once
/// when there is none.
/// </summary>
public class WatchAdColony : WatchAdBase
{
    public WatchAdColony(AdProvider provider)
    {
        Provider = provider;
        funnelName = Singleton<ApplicationManager>.Instance.Globals.TournamentKey;
        if (Singleton<AdColonyConfig>.Instance.isAdAvailable(Provider.ZoneId))
        {
            Singleton<ApplicationManager>.Instance.API.TRACKEVENT("events", funnelName, "watch_ad_adcolony_cyi", "", "", "", "ad_start", "", "adcolony", Provider.Key, "", "");
            Ads.OnClosed += adClosed;
            Ads.ShowAd(Singleton<AdColonyConfig>.Instance.GetCurrentAd());
        }
        else
        {
            isDone = true;
            isSuccess = false;
            Singleton<ApplicationManager>.Instance.API.TRACKEVENT("events", funnelName, "adcolony_ad_not_loaded", "", "", "", "ad_not_available", "", "adcolony", Provider.Key, "", "");
            Logger.Warn("adcolony ad is not loaded/available for zone " + Provider.ZoneId);
        }
    }

    private void adClosed(InterstitialAd ad)
    {
        // Unsubscribes first, so each attempt handles one close. Any close counts as success,
        // since the handler does not check which ad closed.
        Ads.OnClosed -= adClosed;
        isDone = true;
        isSuccess = true;
        Singleton<ApplicationManager>.Instance.API.TRACKEVENT("events", funnelName, "", "", "", "", "ad_complete", "", "adcolony", Provider.Key, "", "");
    }
}
