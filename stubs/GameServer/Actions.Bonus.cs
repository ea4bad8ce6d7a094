// Stand-in for the game server's actions of the bonus area: timed bonuses, hearts (heart machines, gifting to
// friends), payments and watch-to-earn grants. Each answer carries game_user_changes with the user's new state.
using System.Text.Json.Nodes;

namespace GameServerStandIn;

public sealed partial class Actions
{
    private void RegisterBonus(Dictionary<string, ActionHandler> table)
    {
        // The empty batch (SENDEMPTYBATCH, e.g. when a bonus countdown ends) asks for the user's current state.
        table[""] = (u, d) => new ActionReply { UserChanged = true };
        table["accept_timed_interval_bonus"] = AcceptTimedIntervalBonus;
        table["get_gift_lobby"] = (u, d) => ActionReply.Ok().Event("GIFTING_LOBBY", state.GiftLobby(u));
        table["use_gift_exchange"] = UseGiftExchange;
        table["get_gifting_friends"] = GetGiftingFriends;
        table["send_user_to_user_gift"] = SendUserToUserGift;
        table["process_payment"] = ProcessPayment;
        table["accept_pending_w2e_grant"] = AcceptPendingW2EGrant;
    }

    /// <summary>
    /// accept_timed_interval_bonus {bonus_name} (keyed): the daily wheel answers WHEEL_SPIN_OUTCOME; the two-hour
    /// gift and the starter-pack drip answer TIMED_INTERVAL_BONUS_ACCEPT with accepted_rewards (the two-hour gift's
    /// multiplier wheel comes as a WHEEL_SPIN_OUTCOME beside it). A bonus not ready fails, with the user's state.
    /// </summary>
    private ActionReply AcceptTimedIntervalBonus(User user, JsonNode data)
    {
        string name = (string)data?["bonus_name"] ?? "";
        if (!state.BonusReady(user, name))
        {
            return new ActionReply { Result = "failure", UserChanged = true };
        }
        var reply = new ActionReply { UserChanged = true };
        switch (name)
        {
            case "daily_comp":
                return reply.Event("WHEEL_SPIN_OUTCOME", state.AcceptDailyWheel(user));
            case "two_hour_bonus":
                JsonObject wheel;
                JsonArray rewards = state.AcceptTwoHourBonus(user, out wheel);
                if (wheel != null)
                {
                    reply.Event("WHEEL_SPIN_OUTCOME", wheel);
                }
                return reply.Event("TIMED_INTERVAL_BONUS_ACCEPT", new JsonObject { ["bonus_name"] = name, ["accepted_rewards"] = rewards });
            default:
                return reply.Event("TIMED_INTERVAL_BONUS_ACCEPT", new JsonObject { ["bonus_name"] = name, ["accepted_rewards"] = state.AcceptStarterDrip(user) });
        }
    }

    /// <summary>use_gift_exchange {gift_type, exchange_key}: GIFT_EXCHANGE with the heart machine's spin, or failure.</summary>
    private ActionReply UseGiftExchange(User user, JsonNode data)
    {
        JsonObject spin = state.UseGiftExchange(user, (string)data?["exchange_key"] ?? "");
        if (spin == null)
        {
            return new ActionReply { Result = "failure", UserChanged = true };
        }
        return new ActionReply { UserChanged = true }.Event("GIFT_EXCHANGE", spin);
    }

    /// <summary>get_gifting_friends {gift_type, start, count}: a page of friends, next_start (-1 at the end) and who was sent a heart today.</summary>
    private ActionReply GetGiftingFriends(User user, JsonNode data)
    {
        int start = (int)GameState.ReadLong(data?["start"]);
        int count = (int)GameState.ReadLong(data?["count"]);
        List<long> alreadySent;
        List<User> friends = state.HeartFriends(user, out alreadySent);
        var page = new JsonArray();
        foreach (User f in friends.Skip(start).Take(count))
        {
            page.Add(state.HeartFriendNode(user, f));
        }
        var sent = new JsonArray();
        foreach (long id in alreadySent)
        {
            sent.Add(new JsonObject { ["user_id"] = id });
        }
        int next = start + page.Count;
        return ActionReply.Ok().Event("GIFTING_FRIENDS", new JsonObject
        {
            ["gift_type"] = "hearts",
            ["friends"] = page,
            ["next_start"] = next < friends.Count ? next : -1,
            ["already_sent"] = sent,
        });
    }

    /// <summary>send_user_to_user_gift {gift_type, to_uid}: one action per player sent a heart; each takes a gifting credit.</summary>
    private ActionReply SendUserToUserGift(User user, JsonNode data)
    {
        bool sent = state.SendHeart(user, GameState.ReadLong(data?["to_uid"]));
        return new ActionReply { Result = sent ? "success" : "failure", UserChanged = true };
    }

    /// <summary>process_payment {payload, funnel_key}: PROCESSED_PAYMENT once the purchase is paid out, or failure for an unknown product.</summary>
    private ActionReply ProcessPayment(User user, JsonNode data)
    {
        JsonObject paid = state.ProcessPayment(user, (string)data?["payload"] ?? "");
        if (paid == null)
        {
            return ActionReply.Failure();
        }
        return new ActionReply { UserChanged = true }.Event("PROCESSED_PAYMENT", paid);
    }

    /// <summary>accept_pending_w2e_grant {w2e_grant_key}: the grant's coins, once.</summary>
    private ActionReply AcceptPendingW2EGrant(User user, JsonNode data)
    {
        W2EGrant g = state.AcceptW2EGrant(user, (string)data?["w2e_grant_key"] ?? "");
        if (g == null)
        {
            return ActionReply.Failure();
        }
        return new ActionReply { UserChanged = true }.Event("ACCEPT_PENDING_W2E_GRANT", new JsonObject { ["w2e_grant_key"] = g.Key, ["credits"] = g.Credits });
    }
}
