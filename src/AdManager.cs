using System.Collections;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// The global ad routine: plays one ad for the current tournament's ad placement, trying the
/// placement's networks in order until one completes. LastAdStatus tells the caller whether an ad
/// was watched.
/// </summary>
public class AdManager : Singleton<AdManager>
{
    public bool LastAdStatus = false;

    /// <summary>
    /// Yield on it; it ends with LastAdStatus set. Without placement data or providers no ad plays
    /// and LastAdStatus is false.
    /// </summary>
    public IEnumerator ShowAd()
    {
        LastAdStatus = false;

        string placementKey = string.Empty;
        TournamentData tournament = Singleton<ApplicationManager>.Instance.User.Tournament;
        TournamentInfo info = tournament != null ? tournament.GetTournamentInfo(Singleton<ApplicationManager>.Instance.Globals.TournamentKey) : null;
        if (info != null)
        {
            placementKey = info.AdPlacementKey;
        }

        AdPlacementData adData = Singleton<ApplicationManager>.Instance.User.AdData;
        List<AdProvider> providers = null;
        if (adData == null || !adData.Placements.TryGetValue(placementKey, out providers))
        {
            Logger.Warn("AdManager: no ad providers for placement " + placementKey);
            yield break;
        }

        foreach (AdProvider provider in providers)
        {
            WatchAdBase watch = CreateWatchAd(provider);
            if (watch == null)
            {
                continue;
            }

            yield return watch;
            Logger.Info("AdManager: " + provider.Key + " finished, success: " + watch.isSuccess);
            if (watch.isSuccess)
            {
                LastAdStatus = true;
                yield break;
            }
        }
    }

    /// <summary>
    /// An unknown network key is logged and skipped.
    /// </summary>
    private WatchAdBase CreateWatchAd(AdProvider provider)
    {
        switch (provider.Key)
        {
            case "adcolony":
                return new WatchAdColony(provider);
            case "unity":
                return new WatchAdUnity(provider);
            case "vungle":
                return new WatchAdVungle(provider);
            case "admob":
                return new WatchAdMob(provider);
            case "applovin":
                return new WatchAdApplovin(provider);
            case "chartboost":
                return new WatchAdChartboost(provider);
            case "fbaudience":
                return new WatchAdFbAudience(provider, provider.AdType);
            default:
                Logger.Warn("AdManager: unknown ad provider " + provider.Key);
                return null;
        }
    }
}
