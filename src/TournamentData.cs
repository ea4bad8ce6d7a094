/*
 * Tracks the player's tournaments by key from session snapshots or updates and answers queries
 * about them. UpdateData builds a new TournamentInfo for each key in the payload, and that
 * constructor parses state, scores, tokens, times and the machine. The query methods filter this
 * map by machine, key or state, and TournamentInfo itself tells whether a contest has expired or
 * still has tokens to play.
 */
using System.Linq;
using CommonExtensions;
using Pathfinding.Serialization.JsonFx;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Built from an event payload straight away, since the constructor runs UpdateData.
/// </summary>
public class TournamentData
{
    /// <summary>
    /// Keys not present in a later payload stay in the map, because entries are only ever added or
    /// replaced.
    /// </summary>
    Dictionary<string, TournamentInfo> Tournaments = new Dictionary<string, TournamentInfo>();

    public TournamentData(object o, System.EventArgs i, bool setOrUpdate = true)
    {
        UpdateData(o, i, setOrUpdate);
    }

    public void UpdateData(object o, System.EventArgs i, bool setOrUpdate = true)
    {
        JSONNode data = ((EventQueueArgs)i).Item.data;
        JSONNode tournamentsNode = null;
        // true reads the full session snapshot at data.session.tournaments, false reads an
        // update's top-level tournaments object.
        if (setOrUpdate)
        {
            tournamentsNode = data["data"]["session"]["tournaments"];
        }
        else
        {
            tournamentsNode = data["tournaments"];
        }
        if (tournamentsNode != null && tournamentsNode.AsObject != null)
        {
            foreach (KeyValuePair<string, JSONNode> kvp in tournamentsNode.AsObject)
            {
                string key = kvp.Key;
                JSONNode value = kvp.Value;
                // A new TournamentInfo replaces any existing entry, so references held to the old
                // object stop getting updates.
                Tournaments[key] = new TournamentInfo(value);
                Logger.Warn(string.Format("Tournament Key: {0} Rank: {1} Score: {2} PeriodicTokens: {3} EventTokens: {4} NextRefresh: {5} End: {6}", key, Tournaments[key].LastRank, Tournaments[key].CurrentScore, Tournaments[key].PeriodicTokens, Tournaments[key].EventTokens, Tournaments[key].NextPeriodicTokenRefresh.ToUnixTime(), Tournaments[key].ContestEnd.ToUnixTime()));
            }
        }
    }

    /// <summary>
    /// With no machine passed, it checks ApplicationManager.Instance.CurrentRoom instead.
    /// </summary>
    public bool isTournamentMachine(Machine m = null)
    {
        foreach (KeyValuePair<string, TournamentInfo> kvp in Tournaments)
        {
            if (kvp.Value.Machine == (m == null ? ApplicationManager.Instance.CurrentRoom : m))
            {
                return true;
            }
        }
        return false;
    }

    /// <summary>
    /// Returns null for an unknown key, because TryGetValue leaves the default of a reference type.
    /// </summary>
    public TournamentInfo GetTournamentInfo(string tournamentKey)
    {
        var ti = default(TournamentInfo);
        Tournaments.TryGetValue(tournamentKey, out ti);
        return ti;
    }

    public List<TournamentInfo> GetTournamentsWithState(TournamentInfo.CURRENT_STATE s)
    {
        var o = new List<TournamentInfo>();
        foreach (KeyValuePair<string, TournamentInfo> kvp in Tournaments)
        {
            if (kvp.Value.CurrentState == s)
            {
                o.Add(kvp.Value);
            }
        }
        // Newest contest first, ordered by ContestStart descending.
        return o.OrderByDescending(t => t.ContestStart).ToList();
    }
}

public class TournamentInfo
{
    public enum CURRENT_STATE
    {
        PRE_CONTEST,
        CONTEST_ACTIVE,
        POST_CONTEST
    }
    public string TournamentKey = string.Empty;
    public CURRENT_STATE CurrentState = default(CURRENT_STATE);
    public long CurrentScore = default(long);
    public long LastRank = default(long);
    public long PeriodicTokens = default(long);
    public long EventTokens = default(long);
    public System.DateTime NextPeriodicTokenRefresh = default(System.DateTime);
    public string AdPlacementKey = string.Empty;
    public System.DateTime ContestStart = default(System.DateTime);
    public System.DateTime ContestEnd = default(System.DateTime);
    public Machine Machine = Machines.Invalid;
    public bool ResultsFinalized = default(bool);
    public bool IsWinner = default(bool);
    public bool ShowCongratulations = default(bool);

    /// <summary>
    /// Parses one tournament node; all times arrive as Unix timestamps and are converted to
    /// DateTime.
    /// </summary>
    public TournamentInfo(JSONNode data)
    {
        TournamentKey = data["tournament_key"].sanitizeJSON();
        switch (data["current_state"].sanitizeJSON())
        {
            case "pre_contest":
                CurrentState = CURRENT_STATE.PRE_CONTEST;
                break;
            case "contest_active":
                CurrentState = CURRENT_STATE.CONTEST_ACTIVE;
                break;
            case "post_contest":
                CurrentState = CURRENT_STATE.POST_CONTEST;
                break;
            // An unknown state string leaves CurrentState at its default, which is PRE_CONTEST as
            // the first enum member.
            default:
                break;
        }
        CurrentScore = data["current_score"].AsInt64;
        LastRank = data["last_rank"].AsInt64;
        PeriodicTokens = data["periodic_tokens"].AsInt64;
        EventTokens = data["event_tokens"].AsInt64;
        NextPeriodicTokenRefresh = data["next_periodic_token_refresh"].AsInt64.FromUnixTime();
        AdPlacementKey = data["ad_placement_key"].sanitizeJSON();
        ContestStart = data["contest_start"].AsInt64.FromUnixTime();
        ContestEnd = data["contest_end"].AsInt64.FromUnixTime();
        Machine = Constants.AllMachines.GetMachine(data["machine_key"].sanitizeJSON(), false);
        ResultsFinalized = data["results_finalized"].AsBool;
        IsWinner = data["is_winner"].AsBool;
        ShowCongratulations = data["show_congrats"].AsBool;

        Logger.Info("AdColony: " + AdPlacementKey + " added to Zone list");
        // The placement key is added to the shared AdColonyConfig.Instance.Zones list only once,
        // however many times a tournament is parsed.
        if (!AdColonyConfig.Instance.Zones.Contains(AdPlacementKey))
        {
            AdColonyConfig.Instance.Zones.Add(AdPlacementKey);
        }
    }

    /// <summary>
    /// For example, 0 periodic plus 2 event tokens, an active contest and a time before ContestEnd
    /// gives true.
    /// </summary>
    public bool HasTokens()
    {
        return (PeriodicTokens + EventTokens) > 0 && !Expired() && CurrentState == CURRENT_STATE.CONTEST_ACTIVE;
    }

    /// <summary>
    /// Expired from the exact moment Constants.GetWhiskyTime() reaches ContestEnd.
    /// </summary>
    public bool Expired()
    {
        return Constants.GetWhiskyTime() >= ContestEnd ? true : false;
    }
}
