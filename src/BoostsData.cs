using System;
using System.Collections.Generic;
using Pathfinding.Serialization.JsonFx;
using CommonExtensions;

/// <summary>
/// The user's purchased boosts, keyed by type, e.g.
/// "boosts": {"twohour_bonus_multiplier": {"end_ts": 1700000000}}. A boost counts while its end
/// time is still ahead in casino time.
/// </summary>
public class BoostsData
{
    public enum BOOST_TYPE
    {
        TWOHOUR_BONUS_MULTIPLIER,
        TOURNAMENT_NO_ADS
    }

    public class BoostInfo
    {
        public BOOST_TYPE Type;
        public DateTime EndTimestamp;

        public BoostInfo(BOOST_TYPE type, JSONNode boost)
        {
            Type = type;
            EndTimestamp = boost["end_ts"].AsInt64.FromUnixTime();
        }
    }

    public Dictionary<BOOST_TYPE, BoostInfo> Boosts = new Dictionary<BOOST_TYPE, BoostInfo>();

    public BoostsData()
    {
    }

    /// <summary>
    /// A full session set reads data.session.boosts, an update data.boosts. A boost whose type is
    /// not known is logged and skipped.
    /// </summary>
    public BoostsData(object sender, EventArgs i, bool setOrUpdate = true)
    {
        JSONNode data = ((EventQueueArgs)i).Item.data;
        JSONNode boosts = setOrUpdate ? data["data"]["session"]["boosts"] : data["boosts"];

        foreach (KeyValuePair<string, JSONNode> item in boosts.AsObject)
        {
            try
            {
                BOOST_TYPE type = (BOOST_TYPE)Enum.Parse(typeof(BOOST_TYPE), item.Key, true);
                Boosts[type] = new BoostInfo(type, item.Value);
                Logger.Info("Boost: " + type + " ends " + Boosts[type].EndTimestamp);
            }
            catch (Exception e)
            {
                Logger.Warn("Boost " + item.Key + " not handled");
                Logger.Warn(e.Message);
            }
        }
    }

    public bool isBoostAvailable(BOOST_TYPE type)
    {
        return Boosts.ContainsKey(type) && Boosts[type].EndTimestamp > Constants.GetWhiskyTime();
    }
}
