// Stand-in for the game server's state: users (by token), the lobby and machines from data/lobby.json, the
// machines' math files, the session payload, and the spin engine (seeded Random over the served reel strips).
using System.Text.Json.Nodes;

namespace GameServerStandIn;

/// <summary>One player as the server keeps it.</summary>
public sealed partial class User
{
    public long Id;
    public string Token;
    public string ConnectionKey = "";
    public string ReferralCode;
    public int JoinMonth;
    public int JoinYear;
    public string UserType = "basic";
    public string FirstName = "";
    public string LastName = "";
    public string Email = "";
    public long Credits = 25000;
    public long Hearts = 5;
    public long Xp;
    public long LastWager = 100;
    public long MaxWager = 1000;
    public string Room = "";
    public long DailyCompNext;
    public long TwoHourBonusNext;
}

/// <summary>A machine's base game, read from its math file (games.game[] entry with basic_info.base_game).</summary>
public sealed class MachineMath
{
    public string Key;
    public string GameName;
    public int Bet;
    public int Reels;
    public int Rows;
    public string[] Symbols;
    public HashSet<int> Wilds = new HashSet<int>();
    public int[][] Strips;
    public List<KeyValuePair<string, int[]>> Paylines = new List<KeyValuePair<string, int[]>>();
    // (symbol index, kind) -> credits at basic_info.bet
    public Dictionary<(int, int), long> Pays = new Dictionary<(int, int), long>();
}

public sealed partial class GameState
{
    private readonly Random rng;
    private readonly Dictionary<string, User> usersByToken = new Dictionary<string, User>();
    private readonly Dictionary<long, User> usersById = new Dictionary<long, User>();
    private long nextUserId = 1001;

    public readonly JsonArray MachinesNode;
    public readonly JsonArray LobbyLayoutNode;
    public readonly Dictionary<string, long[]> WagerSets = new Dictionary<string, long[]>();
    public readonly Dictionary<string, MachineMath> Machines = new Dictionary<string, MachineMath>(StringComparer.OrdinalIgnoreCase);

    public GameState(string dataDir, int seed)
    {
        rng = new Random(seed);
        JsonNode lobby = JsonNode.Parse(File.ReadAllText(Path.Combine(dataDir, "lobby.json")));
        MachinesNode = lobby["machines"].AsArray();
        LobbyLayoutNode = lobby["lobby_layout"].AsArray();
        foreach (KeyValuePair<string, JsonNode> set in lobby["wager_sets"].AsObject())
        {
            WagerSets[set.Key] = set.Value.AsArray().Select(w => ReadLong(w)).ToArray();
        }
        foreach (JsonNode m in MachinesNode)
        {
            string key = (string)m["key"];
            // The client asks for MACHINE_DATA_URL + key + "/" + math_asset, all lower-cased.
            string file = Path.Combine(dataDir, "machines", key.ToLowerInvariant(), ((string)m["math_asset"]).ToLowerInvariant());
            Machines[key] = LoadMath(key, JsonNode.Parse(File.ReadAllText(file)));
        }
        LoadAccounts(dataDir);
    }

    public static long Now()
    {
        return DateTimeOffset.UtcNow.ToUnixTimeSeconds();
    }

    public static long ReadLong(JsonNode n)
    {
        if (n is JsonValue v)
        {
            if (v.TryGetValue(out long l)) return l;
            if (v.TryGetValue(out double d)) return (long)d;
            if (v.TryGetValue(out string s) && long.TryParse(s, out l)) return l;
        }
        return 0;
    }

    private static MachineMath LoadMath(string key, JsonNode root)
    {
        JsonNode game = root["games"]["game"].AsArray().First(g => (bool?)g["basic_info"]["base_game"] == true);
        var m = new MachineMath
        {
            Key = key,
            GameName = (string)game["basic_info"]["name"],
            Bet = (int)ReadLong(game["basic_info"]["bet"]),
            Reels = (int)ReadLong(game["grid_size"][0]),
            Rows = (int)ReadLong(game["grid_size"][1]),
            Symbols = game["symbols"].AsArray().Select(s => (string)s).ToArray(),
            Strips = game["reel_strips"].AsArray().Select(s => s.AsArray().Select(x => (int)ReadLong(x)).ToArray()).ToArray(),
        };
        foreach (JsonNode w in game["basic_info"]["wilds"].AsArray())
        {
            m.Wilds.Add(Array.IndexOf(m.Symbols, (string)w));
        }
        foreach (KeyValuePair<string, JsonNode> line in game["paylines"].AsObject())
        {
            m.Paylines.Add(new KeyValuePair<string, int[]>(line.Key, line.Value.AsArray().Select(r => (int)ReadLong(r)).ToArray()));
        }
        foreach (JsonNode p in game["paytable"].AsArray())
        {
            m.Pays[((int)ReadLong(p["symbol"]), (int)ReadLong(p["kind"]))] = ReadLong(p["credits"]);
        }
        return m;
    }

    #region Users

    private string RandomString(int size, string alphabet)
    {
        char[] c = new char[size];
        for (int i = 0; i < size; i++)
        {
            c[i] = alphabet[rng.Next(alphabet.Length)];
        }
        return new string(c);
    }

    private User NewUser(string token)
    {
        DateTime now = DateTime.UtcNow;
        var u = new User
        {
            Id = nextUserId++,
            Token = token,
            ReferralCode = RandomString(8, "ABCDEFGHJKLMNPQRSTUVWXYZ23456789"),
            JoinMonth = now.Month,
            JoinYear = now.Year,
            DailyCompNext = Now() + 3600,
            TwoHourBonusNext = Now() + 7200,
        };
        usersByToken[token] = u;
        usersById[u.Id] = u;
        return u;
    }

    /// <summary>The user a token names; an unknown token (e.g. stored by an earlier server process) gets a new user.</summary>
    public User UserFor(string token)
    {
        if (string.IsNullOrEmpty(token))
        {
            token = "anon-" + Guid.NewGuid().ToString("N");
        }
        User u;
        if (!usersByToken.TryGetValue(token, out u))
        {
            u = NewUser(token);
            Console.WriteLine($"  new user {u.Id} for an unknown token");
        }
        return u;
    }

    public User UserById(long id)
    {
        User u;
        usersById.TryGetValue(id, out u);
        return u;
    }

    /// <summary>issue_token: a new basic user each time.</summary>
    public JsonObject IssueToken()
    {
        User u = NewUser(Guid.NewGuid().ToString("N"));
        u.FtueStep = FtueIndex(Tutorial);
        return new JsonObject
        {
            ["data"] = new JsonObject { ["token"] = u.Token, ["userId"] = u.Id, ["emailAddress"] = u.Email }
        };
    }

    #endregion

    #region Session

    public static long LevelXp(long level)
    {
        return 500 * level * (level - 1);
    }

    public static long Level(long xp)
    {
        long level = 1;
        while (LevelXp(level + 1) <= xp)
        {
            level++;
        }
        return level;
    }

    public static JsonObject Wallet(User u)
    {
        return new JsonObject { ["credits"] = u.Credits, ["hearts"] = u.Hearts };
    }

    public static JsonObject Experience(User u)
    {
        long level = Level(u.Xp);
        return new JsonObject
        {
            ["current_xp"] = u.Xp,
            ["current_level"] = new JsonObject { ["level"] = level, ["xp"] = LevelXp(level) },
            ["next_level"] = new JsonObject { ["level"] = level + 1, ["xp"] = LevelXp(level + 1) },
        };
    }

    /// <summary>
    /// The user-state blocks that both INIT_SESSION and GAME_USER_CHANGES apply: wallet, experience, friend requests,
    /// notifications, gifting, tournaments, timed bonuses, boosts, w2e, ad placements. The ftue block is added by AddFtue.
    /// </summary>
    public JsonObject UserState(User u)
    {
        return new JsonObject
        {
            ["wallet"] = Wallet(u),
            ["experience"] = Experience(u),
            ["friend_requests"] = new JsonObject { ["last_seen"] = 0, ["recent_requests"] = new JsonArray() },
            ["notifications"] = new JsonObject { ["last_seen"] = 0, ["notifications"] = new JsonArray() },
            ["gifting"] = new JsonObject
            {
                ["hearts"] = new JsonObject { ["count"] = 5, ["used_count"] = 0, ["exchange_states"] = new JsonArray() }
            },
            ["tournaments"] = new JsonObject(),
            ["timed_interval_bonuses"] = new JsonObject
            {
                ["daily_comp"] = TimedBonus("daily_comp", u.DailyCompNext),
                ["two_hour_bonus"] = TimedBonus("two_hour_bonus", u.TwoHourBonusNext),
            },
            ["boosts"] = new JsonObject(),
            ["w2e"] = new JsonObject { ["views_allowed"] = 0, ["views_consumed"] = 0, ["visible"] = false },
            ["ad_placements"] = new JsonObject(),
        };
    }

    /// <summary>data.game_user_changes: the partial update of what changed (wallet, experience), read at its top level.</summary>
    public JsonObject UserChanges(User u)
    {
        var changes = new JsonObject
        {
            ["wallet"] = Wallet(u),
            ["experience"] = Experience(u),
        };
        AddFtue(u, changes);
        return changes;
    }

    /// <summary>init_session: everything ApplicationManager._initSession and its handlers read from data.session.</summary>
    public JsonObject InitSession(string token)
    {
        User u = UserFor(token);
        u.ConnectionKey = RandomString(16, "abcdefghijklmnopqrstuvwxyz0123456789");
        u.Room = "";
        var session = new JsonObject
        {
            ["user_id"] = u.Id,
            ["join_month"] = u.JoinMonth,
            ["join_year"] = u.JoinYear,
            ["referral_code"] = u.ReferralCode,
            ["referral_code_used"] = false,
            ["user_type"] = u.UserType,
            ["first_name"] = u.FirstName,
            // Read with Convert.ToInt64((String)node): numeric strings.
            ["max_wager_amount"] = u.MaxWager.ToString(),
            ["last_wagered_amount"] = u.LastWager.ToString(),
            ["shared_assets"] = new JsonObject { ["asset_bundle_common"] = new JsonObject { ["default"] = "c0aa0c0aa0c0aa0c0aa0c0aa0c0aa0c0" } },
            ["connection_key"] = u.ConnectionKey,
            ["machines"] = MachinesNode.DeepClone(),
            ["lobby_layout"] = LobbyLayoutNode.DeepClone(),
            ["quests"] = new JsonArray(),
            ["quest_exchanges"] = new JsonArray(),
            ["iap"] = new JsonArray
            {
                Pack("buy_page", "coins_pack_1", "coins_pack_2", "coins_pack_3"),
                Pack("ooc", "coins_ooc_1"),
                Pack("starter", "starter_pack_1"),
            },
        };
        foreach (KeyValuePair<string, JsonNode> block in UserState(u).ToList())
        {
            session[block.Key] = block.Value.DeepClone();
        }
        AddFtue(u, session);
        return new JsonObject { ["data"] = new JsonObject { ["current_time"] = Now(), ["session"] = session } };
    }

    private static JsonObject TimedBonus(string name, long nextAvailable)
    {
        return new JsonObject { ["name"] = name, ["next_available"] = nextAvailable, ["accepts_left"] = 1, ["accepted_interval"] = false };
    }

    private static JsonObject Pack(string type, params string[] storeKeys)
    {
        var packages = new JsonArray();
        foreach (string k in storeKeys)
        {
            packages.Add(new JsonObject { ["store_key"] = k });
        }
        return new JsonObject { ["type"] = type, ["packages"] = packages };
    }

    /// <summary>The USER_PROFILE payload (fields at the top level, as ApplicationManager._userProfile reads them).</summary>
    public JsonObject Profile(User viewer, long subjectId)
    {
        User s = UserById(subjectId);
        long id = s != null ? s.Id : subjectId;
        string first = s != null ? s.FirstName : "";
        string last = s != null ? s.LastName : "";
        string display = (first + " " + last).Trim();
        if (display.Length == 0)
        {
            display = "Player " + id;
        }
        return new JsonObject
        {
            ["user_id"] = id,
            ["relationship"] = s == viewer ? "self" : "none",
            ["can_send_gift"] = false,
            ["user_profile"] = new JsonObject
            {
                ["user_id"] = id,
                ["first_name"] = first,
                ["last_name"] = last,
                ["display_name"] = display,
                ["photo"] = "",
                ["gender"] = "",
                ["birth_day"] = "",
                ["birth_month"] = "",
                ["birth_year"] = "",
                ["country"] = "",
                ["description"] = "",
                ["joined_month"] = s != null ? s.JoinMonth : 0,
                ["joined_year"] = s != null ? s.JoinYear : 0,
                ["level"] = s != null ? Level(s.Xp) : 1,
            },
            ["friends"] = new JsonArray(),
        };
    }

    #endregion

    #region Spin

    /// <summary>
    /// Draws one stop per reel, reads the window (row y of reel r shows strip[(stop + y) % length], row 0 on top),
    /// and pays each payline's left-to-right run of one symbol (wilds stand in for it; a run of wilds alone pays
    /// as the wild when that pays more). Credits are at basic_info.bet; the payout is credits * wager / bet.
    /// </summary>
    public JsonObject Spin(MachineMath m, long wager, out long payout)
    {
        int[] stops = new int[m.Reels];
        int[][] window = new int[m.Reels][];
        for (int r = 0; r < m.Reels; r++)
        {
            int[] strip = m.Strips[r];
            stops[r] = rng.Next(strip.Length);
            window[r] = new int[m.Rows];
            for (int y = 0; y < m.Rows; y++)
            {
                window[r][y] = strip[(stops[r] + y) % strip.Length];
            }
        }

        var wins = new JsonArray();
        long totalCredits = 0;
        foreach (KeyValuePair<string, int[]> line in m.Paylines)
        {
            int[] symbols = new int[line.Value.Length];
            for (int r = 0; r < symbols.Length; r++)
            {
                symbols[r] = window[r][line.Value[r]];
            }

            int bestSymbol = -1, bestCount = 0;
            long bestCredits = 0;

            // A run of wilds paid as the wild itself.
            int wildRun = 0;
            while (wildRun < symbols.Length && m.Wilds.Contains(symbols[wildRun]))
            {
                wildRun++;
            }
            if (wildRun > 0 && m.Pays.TryGetValue((symbols[0], wildRun), out long wildCredits))
            {
                bestSymbol = symbols[0];
                bestCount = wildRun;
                bestCredits = wildCredits;
            }

            // The first other symbol, with wilds standing in for it.
            if (wildRun < symbols.Length)
            {
                int symbol = symbols[wildRun];
                int count = wildRun;
                while (count < symbols.Length && (symbols[count] == symbol || m.Wilds.Contains(symbols[count])))
                {
                    count++;
                }
                if (m.Pays.TryGetValue((symbol, count), out long credits) && credits > bestCredits)
                {
                    bestSymbol = symbol;
                    bestCount = count;
                    bestCredits = credits;
                }
            }

            if (bestCredits > 0)
            {
                totalCredits += bestCredits;
                wins.Add(new JsonObject
                {
                    ["type"] = "payline_left",
                    ["line"] = line.Key,
                    ["symbol"] = m.Symbols[bestSymbol],
                    ["count"] = bestCount,
                    ["credits"] = bestCredits,
                    ["paytable"] = new JsonObject
                    {
                        ["prize_type"] = "prize_credits",
                        ["combination_type"] = "payline_left",
                        ["symbol"] = bestSymbol,
                        ["kind"] = bestCount,
                        ["credits"] = bestCredits,
                    },
                });
            }
        }

        payout = totalCredits * wager / m.Bet;
        var labels = new JsonArray();
        if (payout >= 25 * wager)
        {
            labels.Add("mega_win");
        }
        else if (payout >= 10 * wager)
        {
            labels.Add("big_win");
        }

        var stopsNode = new JsonArray();
        foreach (int s in stops)
        {
            stopsNode.Add(s);
        }
        return new JsonObject
        {
            ["machine"] = m.Key,
            ["game_name"] = m.GameName,
            ["wager"] = wager,
            ["payout"] = payout,
            ["labels"] = labels,
            ["engine"] = new JsonObject
            {
                ["grid_size"] = new JsonArray(m.Reels, m.Rows),
                ["stops"] = stopsNode,
                ["anticipations"] = new JsonArray(),
                ["wins"] = wins,
            },
        };
    }

    #endregion
}
