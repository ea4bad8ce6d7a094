// Stand-in for the game server's state of the bonus area, from data/bonus.json: the timed bonuses (daily wheel,
// two-hour gift, starter-pack drip), hearts (gifting credits, hearts sent between friends, the heart machines and
// their locks), the store's catalogue and payments, boosts, and watch-to-earn. Times the client compares with its
// clock are in casino time (Unix seconds of UTC-10), as Constants.GetWhiskyTime reads them.
using System.Text.Json.Nodes;

namespace GameServerStandIn;

/// <summary>A pending watch-to-earn grant: coins waiting for the client to accept them.</summary>
public sealed class W2EGrant
{
    public string Key;
    public long Credits;
    public long CreatedMs;
}

public sealed partial class User
{
    /// <summary>Casino time at which each timed bonus is ready; 0 = ready now.</summary>
    public long DailyWheelNext;
    public long TwoHourNext;
    /// <summary>The starter-pack drip: accepts left (0 = none bought) and when the next is ready.</summary>
    public int StarterDripLeft;
    public long StarterDripCredits;
    public long StarterDripNext;
    /// <summary>Hearts the player may still send to friends, and how many were sent.</summary>
    public long GiftingCredits = -1;
    public long GiftingUsed;
    /// <summary>Heart machine exchange key -> casino time its lock ends.</summary>
    public readonly Dictionary<string, long> ExchangeLocks = new Dictionary<string, long>();
    /// <summary>Hearts this player received: (sender id, casino time).</summary>
    public readonly List<(long From, long At)> HeartsReceived = new List<(long, long)>();
    /// <summary>Hearts this player sent: (receiver id, casino time).</summary>
    public readonly List<(long To, long At)> HeartsSent = new List<(long, long)>();
    /// <summary>The player's friends (ids); the social area keeps the same list.</summary>
    /// <summary>Boost type (e.g. twohour_bonus_multiplier) -> casino time it ends.</summary>
    public readonly Dictionary<string, long> Boosts = new Dictionary<string, long>();
    public int W2EViewsConsumed;
    public readonly List<W2EGrant> W2EGrants = new List<W2EGrant>();
}

/// <summary>One heart machine exchange: its key, machine, price in hearts and lock.</summary>
public sealed class HeartExchangeDef
{
    public string Key;
    public string Machine;
    public long Hearts;
    public long LockSeconds;
    public bool Unlocked;
}

public sealed partial class GameState
{
    private JsonNode bonusData;
    private readonly List<HeartExchangeDef> heartExchanges = new List<HeartExchangeDef>();
    /// <summary>Heart machine key -> its symbol_conversion (what each symbol on the reels pays).</summary>
    private readonly Dictionary<string, JsonArray> symbolConversions = new Dictionary<string, JsonArray>(StringComparer.OrdinalIgnoreCase);
    private int nextBonusKey = 1;

    /// <summary>Casino time now: Unix seconds of UTC-10 hours.</summary>
    public static long CasinoNow()
    {
        return Now() - 10 * 3600;
    }

    /// <summary>Reads data/bonus.json and adds the heart machines (with their math) to the machine list.</summary>
    private void LoadBonus(string dataDir)
    {
        bonusData = JsonNode.Parse(File.ReadAllText(Path.Combine(dataDir, "bonus.json")));
        foreach (JsonNode e in bonusData["heart_exchanges"].AsArray())
        {
            heartExchanges.Add(new HeartExchangeDef
            {
                Key = (string)e["exchange_key"],
                Machine = (string)e["machine"],
                Hearts = ReadLong(e["hearts"]),
                LockSeconds = ReadLong(e["lock_seconds"]),
                Unlocked = (bool?)e["unlocked"] == true,
            });
        }
        foreach (JsonNode m in bonusData["heart_machines"].AsArray())
        {
            string key = (string)m["key"];
            symbolConversions[key] = m["symbol_conversion"].AsArray();
            var entry = m.DeepClone().AsObject();
            entry.Remove("symbol_conversion");
            MachinesNode.Add(entry);
            string file = Path.Combine(dataDir, "machines", key.ToLowerInvariant(), ((string)m["math_asset"]).ToLowerInvariant());
            Machines[key] = LoadMath(key, JsonNode.Parse(File.ReadAllText(file)));
        }
    }

    private string NewBonusKey(string prefix)
    {
        return prefix + "-" + nextBonusKey++;
    }

    #region Session blocks

    private static JsonObject TimedBonusNode(string name, long next, int acceptsLeft)
    {
        return new JsonObject { ["name"] = name, ["next_available"] = next, ["accepts_left"] = acceptsLeft, ["accepted_interval"] = next > CasinoNow() };
    }

    /// <summary>timed_interval_bonuses (session) / timed_interval_bonus (update): the daily wheel, the two-hour gift and, once bought, the starter-pack drip.</summary>
    public JsonObject TimedBonusesNode(User u)
    {
        var node = new JsonObject
        {
            ["daily_comp"] = TimedBonusNode("daily_comp", u.DailyWheelNext, 1),
            ["two_hour_bonus"] = TimedBonusNode("two_hour_bonus", u.TwoHourNext, 1),
        };
        if (u.StarterDripLeft > 0)
        {
            node["starter_pack_drip"] = TimedBonusNode("starter_pack_drip", u.StarterDripNext, u.StarterDripLeft);
        }
        return node;
    }

    private long GiftingCount(User u)
    {
        if (u.GiftingCredits < 0)
        {
            u.GiftingCredits = ReadLong(bonusData["gifting_credits"]);
        }
        return u.GiftingCredits;
    }

    /// <summary>gifting: per gift type the hearts left to send, those sent, and the heart machines' locks.</summary>
    public JsonObject GiftingNode(User u)
    {
        var states = new JsonArray();
        foreach (KeyValuePair<string, long> l in u.ExchangeLocks)
        {
            states.Add(new JsonObject { ["exchange_key"] = l.Key, ["locked_until"] = l.Value });
        }
        return new JsonObject
        {
            ["hearts"] = new JsonObject { ["count"] = GiftingCount(u), ["used_count"] = u.GiftingUsed, ["exchange_states"] = states }
        };
    }

    /// <summary>boosts: type -> { end_ts } for the boosts still running.</summary>
    public JsonObject BoostsNode(User u)
    {
        var node = new JsonObject();
        foreach (KeyValuePair<string, long> b in u.Boosts)
        {
            if (b.Value > CasinoNow())
            {
                node[b.Key] = new JsonObject { ["end_ts"] = b.Value };
            }
        }
        return node;
    }

    private static JsonArray CreditsReward(long amount)
    {
        return new JsonArray { new JsonObject { ["type"] = "currency", ["currency_name"] = "credits", ["amount"] = amount } };
    }

    /// <summary>w2e: the views allowed and used, the ad providers with their keys and zones, the reward and the grants waiting to be accepted.</summary>
    public JsonObject W2ENode(User u)
    {
        JsonNode w = bonusData["w2e"];
        var grants = new JsonArray();
        foreach (W2EGrant g in u.W2EGrants)
        {
            grants.Add(new JsonObject { ["key"] = g.Key, ["create_milli_ts"] = g.CreatedMs, ["rewards"] = CreditsReward(g.Credits) });
        }
        return new JsonObject
        {
            ["views_allowed"] = ReadLong(w["views_allowed"]),
            ["views_consumed"] = u.W2EViewsConsumed,
            ["visible"] = (bool?)w["visible"] == true,
            ["ad_providers"] = w["ad_providers"].DeepClone(),
            ["rewards"] = CreditsReward(ReadLong(w["reward_credits"])),
            ["pending_grants"] = grants,
        };
    }

    /// <summary>Tests, /control/w2e_grant and the ad network's report: a watched ad's reward, waiting for the client to accept it.</summary>
    public W2EGrant AddW2EGrant(User u, long credits)
    {
        var g = new W2EGrant { Key = NewBonusKey("w2e"), Credits = credits, CreatedMs = DateTimeOffset.UtcNow.ToUnixTimeMilliseconds() };
        u.W2EGrants.Add(g);
        u.W2EViewsConsumed++;
        return g;
    }

    /// <summary>iap: the store's packs of the catalogue, each package by its store key.</summary>
    public JsonArray IapNode()
    {
        var packs = new JsonArray();
        foreach (JsonNode pack in bonusData["store"].AsArray())
        {
            var packages = new JsonArray();
            foreach (JsonNode p in pack["packages"].AsArray())
            {
                packages.Add(new JsonObject { ["store_key"] = (string)p["store_key"] });
            }
            packs.Add(new JsonObject { ["type"] = (string)pack["type"], ["packages"] = packages });
        }
        return packs;
    }

    /// <summary>The bonus area's blocks of game_user_changes (read at their top level).</summary>
    public void BonusChanges(User u, JsonObject changes)
    {
        changes["timed_interval_bonus"] = TimedBonusesNode(u);
        changes["gifting"] = GiftingNode(u);
        changes["boosts"] = BoostsNode(u);
        changes["w2e"] = W2ENode(u);
    }

    #endregion

    #region Timed bonuses

    /// <summary>daily_comp: the wheel lands on a random slice, which pays its coins; ready again a day later.</summary>
    public JsonObject AcceptDailyWheel(User u)
    {
        JsonNode cfg = bonusData["daily_comp"];
        JsonArray amounts = cfg["slices"].AsArray();
        var slices = new JsonArray();
        foreach (JsonNode a in amounts)
        {
            slices.Add(new JsonObject { ["rewards"] = CreditsReward(ReadLong(a)) });
        }
        int selected = rng.Next(amounts.Count);
        long credits = ReadLong(amounts[selected]);
        u.Credits += credits;
        u.DailyWheelNext = CasinoNow() + ReadLong(cfg["interval"]);
        return new JsonObject { ["key"] = NewBonusKey("wheel"), ["type"] = "daily_comp", ["slices"] = slices, ["selected_slice"] = selected };
    }

    /// <summary>
    /// two_hour_bonus: coins, a heart and a gifting credit; ready again two hours later. With a running two-hour
    /// multiplier boost the coins go through a multiplier wheel (a spin_wheel reward whose outcome has the same key):
    /// the player gets the coins times the slice's multiplier. wheel is that outcome, or null.
    /// </summary>
    public JsonArray AcceptTwoHourBonus(User u, out JsonObject wheel)
    {
        JsonNode cfg = bonusData["two_hour_bonus"];
        long credits = ReadLong(cfg["credits"]);
        long hearts = ReadLong(cfg["hearts"]);
        long gifting = ReadLong(cfg["gifting_credits"]);
        var rewards = new JsonArray
        {
            new JsonObject { ["type"] = "currency", ["currency_name"] = "credits", ["amount"] = credits },
            new JsonObject { ["type"] = "currency", ["currency_name"] = "hearts", ["amount"] = hearts },
            new JsonObject { ["type"] = "gifting_credits", ["gift_type"] = "hearts", ["amount"] = gifting },
        };
        wheel = null;
        long multiplier = 1;
        long end;
        if (u.Boosts.TryGetValue("twohour_bonus_multiplier", out end) && end > CasinoNow())
        {
            JsonArray multipliers = cfg["multipliers"].AsArray();
            var slices = new JsonArray();
            foreach (JsonNode m in multipliers)
            {
                slices.Add(new JsonObject { ["client_data"] = new JsonObject { ["multiplier"] = ReadLong(m) } });
            }
            int selected = rng.Next(multipliers.Count);
            multiplier = ReadLong(multipliers[selected]);
            string key = NewBonusKey("wheel");
            wheel = new JsonObject { ["key"] = key, ["type"] = "reward_multiplier", ["base_multiplier"] = credits, ["slices"] = slices, ["selected_slice"] = selected };
            rewards.Add(new JsonObject { ["type"] = "spin_wheel", ["wheel_key"] = key });
        }
        u.Credits += credits * multiplier;
        u.Hearts += hearts;
        GiftingCount(u);
        u.GiftingCredits += gifting;
        u.TwoHourNext = CasinoNow() + ReadLong(cfg["interval"]);
        return rewards;
    }

    /// <summary>starter_pack_drip: the day's coins of a bought starter pack; one accept fewer left.</summary>
    public JsonArray AcceptStarterDrip(User u)
    {
        u.Credits += u.StarterDripCredits;
        u.StarterDripLeft--;
        u.StarterDripNext = CasinoNow() + ReadLong(bonusData["starter_pack_drip"]["interval"]);
        return CreditsReward(u.StarterDripCredits);
    }

    /// <summary>Whether the named bonus is the player's and ready.</summary>
    public bool BonusReady(User u, string name)
    {
        long now = CasinoNow();
        switch (name)
        {
            case "daily_comp": return u.DailyWheelNext <= now;
            case "two_hour_bonus": return u.TwoHourNext <= now;
            case "starter_pack_drip": return u.StarterDripLeft > 0 && u.StarterDripNext <= now;
        }
        return false;
    }

    #endregion

    #region Hearts

    public JsonObject HeartFriendNode(User viewer, User s)
    {
        string name = (s.FirstName + " " + s.LastName).Trim();
        return new JsonObject
        {
            ["user_id"] = s.Id,
            ["display_name"] = name.Length > 0 ? name : "Player " + s.Id,
            ["photo"] = "",
            ["relationship"] = viewer.Friends.Contains(s.Id) ? "friends" : "none",
            ["level"] = Level(s.Xp),
        };
    }

    /// <summary>Casino time at which the current gifting day (casino midnight) began.</summary>
    private static long DayStart()
    {
        long now = CasinoNow();
        return now - now % 86400;
    }

    /// <summary>GIFTING_LOBBY: the heart machines (price, lock, unlocked) and who sent hearts today and yesterday.</summary>
    public JsonObject GiftLobby(User u)
    {
        var exchanges = new JsonArray();
        foreach (HeartExchangeDef e in heartExchanges)
        {
            long lockedUntil;
            u.ExchangeLocks.TryGetValue(e.Key, out lockedUntil);
            // The heart machine's tile, served as the machine tiles' are (machine_asset_url + key + "/tile.png").
            string tile = BaseUrl + "machines/" + e.Machine + "/tile.png";
            exchanges.Add(new JsonObject
            {
                ["exchange_key"] = e.Key,
                ["locked_until"] = lockedUntil,
                ["unlocked"] = e.Unlocked,
                ["lobby_photo"] = new JsonObject { ["low"] = tile, ["med"] = tile, ["high"] = tile },
                ["currency_input"] = new JsonObject { ["hearts"] = e.Hearts },
            });
        }
        long today = DayStart();
        var current = new JsonArray();
        var previous = new JsonArray();
        foreach ((long from, long at) in u.HeartsReceived)
        {
            User s = UserById(from);
            if (s == null)
            {
                continue;
            }
            if (at >= today)
            {
                current.Add(HeartFriendNode(u, s));
            }
            else if (at >= today - 86400)
            {
                previous.Add(HeartFriendNode(u, s));
            }
        }
        return new JsonObject { ["gift_type"] = "hearts", ["exchanges"] = exchanges, ["current_interval_senders"] = current, ["previous_interval_senders"] = previous };
    }

    /// <summary>
    /// use_gift_exchange: takes the exchange's hearts, spins its heart machine (one stop per reel on the served
    /// strips) and pays every symbol on the reels by the machine's symbol_conversion; the exchange then stays locked.
    /// Null when the exchange is unknown, not unlocked, locked, or the player has too few hearts.
    /// </summary>
    public JsonObject UseGiftExchange(User u, string exchangeKey)
    {
        HeartExchangeDef e = heartExchanges.FirstOrDefault(x => x.Key == exchangeKey);
        long lockedUntil;
        if (e == null || !e.Unlocked || u.Hearts < e.Hearts
            || (u.ExchangeLocks.TryGetValue(e.Key, out lockedUntil) && lockedUntil > CasinoNow()))
        {
            return null;
        }
        MachineMath m = Machines[e.Machine];
        JsonArray conversion = symbolConversions[e.Machine];

        var stops = new JsonArray();
        var matrix = new JsonArray();
        long credits = 0, hearts = 0, xp = 0;
        for (int r = 0; r < m.Reels; r++)
        {
            int[] strip = m.Strips[r];
            int stop = rng.Next(strip.Length);
            stops.Add(stop);
            var column = new JsonArray();
            for (int y = 0; y < m.Rows; y++)
            {
                int symbol = strip[(stop + y) % strip.Length];
                column.Add(symbol);
                JsonNode conv = conversion.FirstOrDefault(c => (string)c["symbol"] == m.Symbols[symbol]);
                if (conv == null)
                {
                    continue;
                }
                foreach (JsonNode reward in conv["rewards"].AsArray())
                {
                    long amount = ReadLong(reward["amount"]);
                    if ((string)reward["type"] == "experience")
                    {
                        xp += amount;
                    }
                    else if ((string)reward["currency_name"] == "hearts")
                    {
                        hearts += amount;
                    }
                    else
                    {
                        credits += amount;
                    }
                }
            }
            matrix.Add(column);
        }

        u.Hearts += hearts - e.Hearts;
        u.Credits += credits;
        u.Xp += xp;
        u.ExchangeLocks[e.Key] = CasinoNow() + e.LockSeconds;
        return new JsonObject
        {
            ["gift_type"] = "hearts",
            ["exchange_key"] = e.Key,
            ["machine"] = e.Machine,
            ["outcome"] = new JsonObject { ["engine"] = new JsonObject { ["grid_size"] = new JsonArray(m.Reels, m.Rows), ["stops"] = stops, ["symbol_matrix"] = matrix } },
            ["symbol_conversion"] = conversion.DeepClone(),
            ["rewards"] = new JsonObject { ["credits"] = credits, ["hearts"] = hearts, ["experience"] = xp },
            ["locked_until"] = u.ExchangeLocks[e.Key],
        };
    }

    /// <summary>The player's friends in id order, with the ids of those already sent a heart today.</summary>
    public List<User> HeartFriends(User u, out List<long> alreadySent)
    {
        long today = DayStart();
        alreadySent = u.HeartsSent.Where(s => s.At >= today).Select(s => s.To).Distinct().ToList();
        return u.Friends.OrderBy(id => id).Select(UserById).Where(f => f != null).ToList();
    }

    /// <summary>
    /// A heart can go to another player not yet sent one today, for one gifting credit: a friend (the hearts-to-friends
    /// step) or any other player (the recent-winner dialog, which asks the profile's can_send_gift first).
    /// </summary>
    public bool CanSendGift(User viewer, User s)
    {
        long today = DayStart();
        return s != null && s != viewer && !viewer.HeartsSent.Any(h => h.To == s.Id && h.At >= today) && GiftingCount(viewer) > 0;
    }

    /// <summary>send_user_to_user_gift: one heart, as CanSendGift allows; it counts toward the quest's hearts task (the quest completes with the next spin, where QuestSpin checks).</summary>
    public bool SendHeart(User u, long toId)
    {
        User to = UserById(toId);
        if (!CanSendGift(u, to))
        {
            return false;
        }
        long now = CasinoNow();
        u.GiftingCredits--;
        u.GiftingUsed++;
        u.HeartsSent.Add((toId, now));
        to.Hearts++;
        to.HeartsReceived.Add((u.Id, now));
        QuestState q = QuestFor(u);
        foreach (QuestTaskState t in q.Tasks.Where(t => t.Type == "qt_earn_user_gifts_gift_sending_enabled" && t.Progress < t.Required && now >= q.Start))
        {
            t.Progress++;
            u.QuestsChanged = true;
        }
        return true;
    }

    #endregion

    #region Store

    /// <summary>
    /// process_payment: the receipt's payload names the product (as a store's signed payload does); the package's
    /// coins are paid, a starter pack also starts its drip, a boost pack starts or extends its boost. Null when the
    /// receipt names no product of the catalogue.
    /// </summary>
    public JsonObject ProcessPayment(User u, string receipt)
    {
        string productId = null, transactionId = null;
        try
        {
            JsonNode r = JsonNode.Parse(receipt);
            transactionId = (string)r["TransactionID"];
            productId = (string)JsonNode.Parse((string)r["Payload"])?["productId"];
        }
        catch (Exception)
        {
        }
        JsonNode package = bonusData["store"].AsArray().SelectMany(p => p["packages"].AsArray()).FirstOrDefault(p => (string)p["store_key"] == productId);
        if (package == null)
        {
            return null;
        }
        u.Credits += ReadLong(package["credits"]);
        if (package["drip"] != null)
        {
            u.StarterDripCredits = ReadLong(package["drip"]["credits"]);
            u.StarterDripLeft = (int)ReadLong(package["drip"]["accepts"]);
            u.StarterDripNext = CasinoNow();
        }
        if (package["boost"] != null)
        {
            string boost = (string)package["boost"];
            long end;
            u.Boosts.TryGetValue(boost, out end);
            u.Boosts[boost] = Math.Max(end, CasinoNow()) + ReadLong(package["days"]) * 86400;
        }
        return new JsonObject { ["product_id"] = productId, ["transaction_id"] = transactionId, ["credits"] = ReadLong(package["credits"]) };
    }

    /// <summary>accept_pending_w2e_grant: the grant's coins are paid once.</summary>
    public W2EGrant AcceptW2EGrant(User u, string key)
    {
        W2EGrant g = u.W2EGrants.FirstOrDefault(x => x.Key == key);
        if (g != null)
        {
            u.W2EGrants.Remove(g);
            u.Credits += g.Credits;
        }
        return g;
    }

    #endregion
}
