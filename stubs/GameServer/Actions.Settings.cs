// Stand-in for the game server's actions of the settings area: client logs with the bug report's upload URLs,
// tracking events, push tokens, incentive-link claims, and the admin calls (currency, timed bonuses, ad quotas).
using System.Text.Json.Nodes;

namespace GameServerStandIn;

public sealed partial class Actions
{
    private void RegisterSettings(Dictionary<string, ActionHandler> table)
    {
        table["mobile_log"] = MobileLog;
        table["track_event"] = TrackEvent;
        table["set_pn_token"] = SetPnToken;
        table["claim_incentive_key"] = ClaimIncentiveKey;
        table["add_currency"] = AddCurrency;
        table["remove_currency"] = RemoveCurrency;
        table["recalculate_daily_comp"] = RecalculateDailyComp;
        table["reset_timed_interval_bonus"] = ResetTimedIntervalBonus;
        table["reset_ad_quotas"] = (u, d) => ActionReply.Ok();
    }

    /// <summary>
    /// mobile_log {type, summary, uploads?}: kept; a log that names uploads (a bug report: photo.png, log.txt) gets
    /// one upload URL per file back here, in MOBILE_LOG_UPLOADS {upload_urls: {name: url}}.
    /// </summary>
    private ActionReply MobileLog(User user, JsonNode data)
    {
        var log = new MobileLog { UserId = user.Id, Summary = data?["summary"]?.DeepClone() };
        lock (state.MobileLogs)
        {
            state.MobileLogs.Add(log);
        }
        if (data?["uploads"] is not JsonArray uploads || uploads.Count == 0)
        {
            return ActionReply.Ok();
        }
        var urls = new JsonObject();
        lock (state.Uploads)
        {
            foreach (JsonNode u in uploads)
            {
                string name = (string)u ?? "";
                string path = state.NewUploadPath(name);
                log.UploadPaths[name] = path;
                urls[name] = state.BaseUrl + path;
            }
        }
        return ActionReply.Ok().Event("MOBILE_LOG_UPLOADS", new JsonObject { ["upload_urls"] = urls });
    }

    private ActionReply TrackEvent(User user, JsonNode data)
    {
        lock (state.TrackEvents)
        {
            state.TrackEvents.Add(data?.DeepClone());
        }
        return ActionReply.Ok();
    }

    private ActionReply SetPnToken(User user, JsonNode data)
    {
        string token = (string)data?["token"] ?? "";
        if (token.Length == 0)
        {
            return ActionReply.Failure();
        }
        lock (state.PushTokens)
        {
            state.PushTokens[user.Id] = token;
        }
        return ActionReply.Ok();
    }

    /// <summary>
    /// claim_incentive_key {incentive_key}: INCENTIVE_KEY {success, reason, claim_title, end_ts, rewards}. A key claims
    /// once per user ("duplicate_claim"), not after its end ("claim_after_link_ends"); an unknown key is "invalid_key".
    /// </summary>
    private ActionReply ClaimIncentiveKey(User user, JsonNode data)
    {
        string key = (string)data?["incentive_key"] ?? "";
        var answer = new JsonObject { ["success"] = false };
        Incentive inc;
        if (!state.Incentives().TryGetValue(key, out inc))
        {
            answer["reason"] = "invalid_key";
            return ActionReply.Ok().Event("INCENTIVE_KEY", answer);
        }
        answer["claim_title"] = inc.Title;
        answer["end_ts"] = inc.EndTs;
        if (inc.EndTs < GameState.Now())
        {
            answer["reason"] = "claim_after_link_ends";
            return ActionReply.Ok().Event("INCENTIVE_KEY", answer);
        }
        if (!state.Claim(user, inc))
        {
            answer["reason"] = "duplicate_claim";
            return ActionReply.Ok().Event("INCENTIVE_KEY", answer);
        }
        user.Credits += inc.Credits;
        answer["success"] = true;
        answer["reason"] = "";
        answer["rewards"] = new JsonArray { new JsonObject { ["currency_name"] = "credits", ["amount"] = inc.Credits } };
        return new ActionReply { UserChanged = true }.Event("INCENTIVE_KEY", answer);
    }

    /// <summary>add_currency {amount (a numeric string), currency_name, is_paid}: credits or hearts grow.</summary>
    private ActionReply AddCurrency(User user, JsonNode data)
    {
        return ChangeCurrency(user, data, 1);
    }

    /// <summary>remove_currency {amount, currency_name}: fails when the wallet holds less.</summary>
    private ActionReply RemoveCurrency(User user, JsonNode data)
    {
        return ChangeCurrency(user, data, -1);
    }

    private static ActionReply ChangeCurrency(User user, JsonNode data, int sign)
    {
        long amount = GameState.ReadLong(data?["amount"]);
        string currency = (string)data?["currency_name"] ?? "";
        if (amount <= 0)
        {
            return ActionReply.Failure();
        }
        long delta = sign * amount;
        switch (currency)
        {
            case "credits":
                if (user.Credits + delta < 0)
                {
                    return ActionReply.Failure();
                }
                user.Credits += delta;
                break;
            case "hearts":
                if (user.Hearts + delta < 0)
                {
                    return ActionReply.Failure();
                }
                user.Hearts += delta;
                break;
            default:
                return ActionReply.Failure();
        }
        return new ActionReply { UserChanged = true };
    }

    /// <summary>recalculate_daily_comp: the daily comp's state is sent again in game_user_changes.</summary>
    private ActionReply RecalculateDailyComp(User user, JsonNode data)
    {
        return new ActionReply { Changes = new JsonObject { ["timed_interval_bonus"] = state.TimedBonusesNode(user) } };
    }

    /// <summary>reset_timed_interval_bonus {bonus_name, consume_count}: the bonus is available now.</summary>
    private ActionReply ResetTimedIntervalBonus(User user, JsonNode data)
    {
        switch ((string)data?["bonus_name"] ?? "")
        {
            case "daily_comp":
                user.DailyWheelNext = GameState.CasinoNow();
                break;
            case "two_hour_bonus":
                user.TwoHourNext = GameState.CasinoNow();
                break;
            default:
                return ActionReply.Failure();
        }
        return new ActionReply { Changes = new JsonObject { ["timed_interval_bonus"] = state.TimedBonusesNode(user) } };
    }
}
