using Pathfinding.Serialization.JsonFx;
using CommonExtensions;

/// <summary>
/// One ad network entry of an ad placement: Key names the network ("unity", "vungle", "admob",
/// "applovin", "chartboost", "fbaudience"), ZoneId is the network's placement or zone id and
/// AdType "interstitial" or "rewarded".
/// </summary>
public class AdProvider
{
    public string Key = string.Empty;
    public string ZoneId = string.Empty;
    public string AdType = string.Empty;

    public AdProvider(JSONNode provider)
    {
        Key = provider["key"].sanitizeJSON() ?? string.Empty;
        ZoneId = provider["zone_id"].sanitizeJSON() ?? string.Empty;
        AdType = provider["ad_type"].sanitizeJSON() ?? string.Empty;
    }
}
