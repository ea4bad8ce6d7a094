/*
 * Parses a watch-to-earn JSON block from an event queue item into view counts, a visibility flag,
 * ad provider parameters, reward definitions and pending grants. The constructor fills these
 * fields, passes the adcolony provider's key and zone to the AdColony config singleton, and then
 * starts a coroutine on the application manager that goes through the parsed grants. For each
 * grant that has rewards, the coroutine asks the API to accept it and shows an outro dialog, one
 * grant after another. Reward and grant parsing failures are logged and skipped, not thrown.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using Pathfinding.Serialization.JsonFx;
using CommonExtensions;

public class W2EData
{
    /// <summary>
    /// setOrUpdate picks the JSON path: true reads data.session.w2e under the item's data, false
    /// reads w2e at the top level. The cast means i must be an EventQueueArgs, or the constructor
    /// throws InvalidCastException.
    /// </summary>
    public W2EData(object o, EventArgs i, bool setOrUpdate = true)
    {
        JSONNode data = ((EventQueueArgs)i).Item.data;
        JSONNode data_w2e = null;
        if (setOrUpdate) data_w2e = data["data"]["session"]["w2e"];
        else data_w2e = data["w2e"];

        // When the block is absent, every field keeps its initial value: zero counts, false
        // visibility and empty collections.
        if (data_w2e != null)
        {
            Logger.Info("W2E Data: " + data_w2e.ToString());
            ViewsAllowed = data_w2e["views_allowed"].AsInt;
            ViewsConsumed = data_w2e["views_consumed"].AsInt;
            Visible = data_w2e["visible"].AsBool;

            //Ad Providers
            if (data_w2e["ad_providers"] != null)
            {
                JSONArray ad_providers = data_w2e["ad_providers"].AsArray;
                foreach (JSONNode ad_provider in ad_providers)
                {
                    string name = ad_provider["name"].sanitizeJSON();
                    if (ad_provider["params"] != null)
                    {
                        ProviderParams param = new ProviderParams(ad_provider["params"]);
                        // Providers are keyed by sanitized name, so a later entry with the same
                        // name overwrites an earlier one. Entries without params are not stored.
                        AdProviders[name] = param;

                        // Only the adcolony provider's key and zone go to AdColony.
                        if (name != "adcolony")
                            continue;

                        Logger.Warn("AdColony: " + param.ApiKey + " is the appKey");
                        Singleton<AdColonyConfig>.Instance.AppKey = param.ApiKey;

                        Logger.Warn("AdColony: " + param.ZoneId + " added to Zone list");
                        // The Contains check keeps the singleton's zone list free of duplicates
                        // when this data is parsed more than once.
                        if (!Singleton<AdColonyConfig>.Instance.Zones.Contains(param.ZoneId))
                            Singleton<AdColonyConfig>.Instance.Zones.Add(param.ZoneId);
                    }
                }
            }

            if (data_w2e["rewards"] != null)
            {
                JSONArray rewards = data_w2e["rewards"].AsArray;

                Rewards.Clear();
                foreach (JSONNode reward in rewards)
                {
                    W2EReward r = new W2EReward(reward);
                    Rewards.Add(r);
                }
            }

            int pending = 0;
            if (data_w2e["pending_grants"] != null)
            {
                JSONArray pending_grants = data_w2e["pending_grants"].AsArray;
                // pending counts every array entry, including grants that fail to parse and never
                // reach Grants, so the log can report more than Grants.Count.
                pending = pending_grants.Count;

                foreach (JSONNode grant in pending_grants)
                {
                    try
                    {
                        Grants.Add(new PendingGrants(grant));
                    }
                    catch (Exception e)
                    {
                        Logger.Warn(e.Message);
                        Logger.Warn("GrantData: " + (string)grant);
                    }
                }
                // The coroutine starts even for an empty array, in which case it yields once and
                // ends.
                Singleton<ApplicationManager>.Instance.StartCoroutine(ShowGrants(Grants));
            }

            Logger.Warn($"w2e views_consumed:{ViewsConsumed}, views_available: {ViewsAllowed}, visible: {Visible}, rewards: {Rewards.Count}, pendingGrants: {pending}");
        }
    }

    IEnumerator ShowGrants(List<PendingGrants> Grants)
    {
        Dictionary<string, string> dialogDict = new Dictionary<string, string>();
        int i = 0;

        foreach (PendingGrants grant in Grants)
        {
            long amount = 0;

            if (grant.Rewards != null && grant.Rewards.Count > 0)
            {
                Logger.Warn("Showing Grant: " + grant.Key);
                Singleton<ApplicationManager>.Instance.API.ACCEPTPENDINGW2EGRANT(grant.Key);

                // Only the first reward's amount appears in the dialog title.
                amount = grant.Rewards[0].Amount;
                dialogDict.Clear();
                dialogDict["title"] = Localization.GetFormattedNumber(amount);
                // i also counts skipped grants, so only the dialog for the last grant in the list
                // offers watch-ad. With three grants that all have rewards, the first two offer
                // accept and the third offers watch-ad. If the last grant has no rewards, every
                // dialog shown offers accept.
                if (i == Grants.Count - 1)
                {
                    dialogDict["show_watch_ad"] = (true).ToString();
                }
                else
                {
                    dialogDict["show_accept"] = (true).ToString();
                }

                WaitForDialogCompletion dlg = new WaitForDialogCompletion(DialogData.DIALOG.WATCH_TO_EARN_OUTRO, dialogDict);
                // The next grant is handled only after this yield resumes, so dialogs appear one
                // at a time.
                yield return dlg.Show();
                i++;
            }
            else
            {
                i++;
                continue;
            }
        }

        yield return null;
    }

    public int ViewsAllowed;
    public int ViewsConsumed;
    public bool Visible;
    public Dictionary<string, ProviderParams> AdProviders = new Dictionary<string, ProviderParams>();
    public List<W2EReward> Rewards = new List<W2EReward>();
    public List<PendingGrants> Grants = new List<PendingGrants>();

    public bool IsAdAvailable()
    {
        // With Visible true and 5 views allowed, 4 consumed gives true and 5 consumed gives false.
        if (Visible && ViewsAllowed > ViewsConsumed)
            return true;

        return false;
    }
}

public struct PendingGrants
{
    public PendingGrants(JSONNode grant)
    {
        Rewards = new List<W2EReward>();
        Key = grant["key"];
        Created = grant["create_milli_ts"].AsInt64.FromUnixTimeMs();
        var rewards = grant["rewards"].AsArray;
        foreach (JSONNode reward in rewards)
        {
            try
            {
                Rewards.Add(new W2EReward(reward));
            }
            catch (Exception e)
            {
                Logger.Warn("Failed adding reward " + reward.ToString());
                Logger.Warn(e.Message);
            }
        }
    }

    /// <summary>
    /// Key is the value sent to ACCEPTPENDINGW2EGRANT when the grant is shown.
    /// </summary>
    public string Key;
    public DateTime Created;
    public List<W2EReward> Rewards;
}

public struct ProviderParams
{
    public ProviderParams(JSONNode param)
    {
        ApiKey = param["app_key"];
        ZoneId = param["zone_id"];
    }

    public string ApiKey;
    public string ZoneId;
}

public struct W2EReward
{
    public W2EReward(JSONNode reward)
    {
        // Assigning default gives every field a value before the others are set. Currency starts
        // at NONE so that a failed parse leaves NONE.
        this = default(W2EReward);
        Currency = Constants.CURRENCY.NONE;

        Type = reward["type"].sanitizeJSON();
        Amount = reward["amount"].AsInt64;
        JSONNode currency = reward["currency_name"];
        // If ParseCurrency throws, the reward is still built with its type and amount, and
        // Currency stays NONE.
        try
        {
            Currency = Constants.ParseCurrency(currency);
        }
        catch (Exception e)
        {
            Logger.Warn(e.Message);
        }
    }

    public string Type;
    public Constants.CURRENCY Currency;
    public long Amount;
}
