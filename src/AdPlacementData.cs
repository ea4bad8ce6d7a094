using System;
using System.Collections.Generic;
using Pathfinding.Serialization.JsonFx;

/// <summary>
/// Which ad networks serve each ad placement, in the order they are tried, e.g.
/// "ad_placements": {"tournament": [{"key": "unity", "zone_id": "video", "ad_type": "rewarded"}]}.
/// </summary>
public class AdPlacementData
{
    public Dictionary<string, List<AdProvider>> Placements = new Dictionary<string, List<AdProvider>>();

    /// <summary>
    /// A full session set reads data.session.ad_placements, an update data.ad_placements.
    /// </summary>
    public AdPlacementData(object sender, EventArgs i, bool setOrUpdate = true)
    {
        JSONNode data = ((EventQueueArgs)i).Item.data;
        JSONNode placements = setOrUpdate ? data["data"]["session"]["ad_placements"] : data["ad_placements"];

        foreach (KeyValuePair<string, JSONNode> placement in placements.AsObject)
        {
            List<AdProvider> providers = new List<AdProvider>();
            foreach (JSONNode provider in placement.Value.AsArray)
            {
                providers.Add(new AdProvider(provider));
            }
            Placements[placement.Key] = providers;
            Logger.Info("Ad placement: " + placement.Key + " providers: " + providers.Count);
        }
    }
}
