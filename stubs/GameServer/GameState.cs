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
    /// <summary>GameState.Told: the state that the latest session's connection was last sent or made itself.</summary>
    public string Told = "";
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
}

/// <summary>A machine's base game, read from its math file (games.game[] entry with basic_info.base_game).</summary>
public sealed partial class MachineMath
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
        AddMachines(dataDir);
        foreach (KeyValuePair<string, JsonNode> set in lobby["wager_sets"].AsObject())
        {
            WagerSets[set.Key] = set.Value.AsArray().Select(w => ReadLong(w)).ToArray();
        }
        foreach (JsonNode m in MachinesNode)
        {
            string key = (string)m["key"];
            // The client asks for MACHINE_DATA_URL + key + "/" + math_asset, all lower-cased.
            string file = Path.Combine(dataDir, "machines", key.ToLowerInvariant(), ((string)m["math_asset"]).ToLowerInvariant());
            // A machine served without a math file shows in the lobby but cannot be entered.
            if (File.Exists(file))
            {
                Machines[key] = LoadMath(key, JsonNode.Parse(File.ReadAllText(file)));
            }
        }
        LoadBonus(dataDir);
        LoadSocial(dataDir);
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
        MachineMath m = LoadGame(key, game);
        LoadFeatures(m, root, game);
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
        return new JsonObject { ["credits"] = u.Credits, ["hearts"] = u.Hearts, ["quest_ticket_01"] = u.QuestTickets };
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
            ["friend_requests"] = FriendRequestsBlock(u),
            ["notifications"] = NotificationsBlock(u),
            ["gifting"] = GiftingNode(u),
            ["tournaments"] = TournamentsNode(u),
            ["timed_interval_bonuses"] = TimedBonusesNode(u),
            ["boosts"] = BoostsNode(u),
            ["w2e"] = W2ENode(u),
            ["ad_placements"] = new JsonObject(),
        };
    }

    /// <summary>data.game_user_changes: the partial update (wallet, experience, the bonus area's blocks), read at its top level.</summary>
    public JsonObject UserChanges(User u)
    {
        var changes = new JsonObject
        {
            ["wallet"] = Wallet(u),
            ["experience"] = Experience(u),
        };
        BonusChanges(u, changes);
        SocialChanges(u, changes);
        AddFtue(u, changes);
        return changes;
    }

    /// <summary>
    /// The wallet, experience and bonus blocks of game_user_changes, as text. User.Told keeps them as the user's
    /// connection (the latest session's) last got them or changed them by its own actions; when they differ, or friend
    /// requests and notifications wait (SocialChanged), the user changed elsewhere (another player, a test hook).
    /// </summary>
    public string Told(User u)
    {
        var blocks = new JsonObject { ["wallet"] = Wallet(u), ["experience"] = Experience(u) };
        BonusChanges(u, blocks);
        return blocks.ToJsonString();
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
            ["referral_code_used"] = u.ReferralCodeUsed,
            ["user_type"] = u.UserType,
            ["first_name"] = u.FirstName,
            // Read with Convert.ToInt64((String)node): numeric strings.
            ["max_wager_amount"] = u.MaxWager.ToString(),
            ["last_wagered_amount"] = u.LastWager.ToString(),
            ["shared_assets"] = new JsonObject { ["asset_bundle_common"] = new JsonObject { ["default"] = "c0aa0c0aa0c0aa0c0aa0c0aa0c0aa0c0" } },
            ["connection_key"] = u.ConnectionKey,
            ["machines"] = MachinesFor(u),
            ["lobby_layout"] = LobbyLayoutNode.DeepClone(),
            ["quests"] = QuestsNode(u),
            ["quest_exchanges"] = new JsonArray(),
            ["iap"] = IapNode(),
        };
        foreach (KeyValuePair<string, JsonNode> block in UserState(u).ToList())
        {
            session[block.Key] = block.Value.DeepClone();
        }
        AddFtue(u, session);
        u.Told = Told(u);
        u.SocialChanged = false;
        return new JsonObject { ["data"] = new JsonObject { ["current_time"] = Now(), ["session"] = session } };
    }

    /// <summary>The USER_PROFILE payload (fields at the top level, as ApplicationManager._userProfile reads them).</summary>
    public JsonObject Profile(User viewer, User s)
    {
        var profile = new JsonObject { ["user_id"] = s.Id };
        ProfileFields(s, profile);
        profile["joined_month"] = s.JoinMonth;
        profile["joined_year"] = s.JoinYear;
        profile["level"] = Level(s.Xp);
        return new JsonObject
        {
            ["user_id"] = s.Id,
            ["relationship"] = Relationship(viewer, s),
            ["can_send_gift"] = CanSendGift(viewer, s),
            ["user_profile"] = profile,
            ["friends"] = FriendList(viewer, FriendsOf(s)),
        };
    }

    #endregion

    #region Spin

    /// <summary>
    /// One spin of the machine's base game: the stops (drawn, or the ones a test set), the payline wins of the window,
    /// then the machine's features (GameState.Machine.cs: scatter free spins and pick'em, tumbles). Credits are at
    /// basic_info.bet; the payout is credits * wager / bet.
    /// </summary>
    public JsonObject Spin(MachineMath m, long wager, out long payout)
    {
        int[] stops = NextStops(m);
        int[][] window = Window(m.Strips, stops, m.Rows);
        var wins = new JsonArray();
        long totalCredits = PaylineWins(m, window, wins);
        totalCredits += FeatureWins(m, stops, window, wins);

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
                ["stops"] = Ints(stops),
                ["anticipations"] = new JsonArray(),
                ["wins"] = wins,
            },
        };
    }

    /// <summary>The window: row y of reel r shows strip[(stop + y) % length], row 0 on top.</summary>
    public static int[][] Window(int[][] strips, int[] stops, int rows)
    {
        int[][] window = new int[stops.Length][];
        for (int r = 0; r < stops.Length; r++)
        {
            int[] strip = strips[r];
            window[r] = new int[rows];
            for (int y = 0; y < rows; y++)
            {
                window[r][y] = strip[(stops[r] + y) % strip.Length];
            }
        }
        return window;
    }

    /// <summary>
    /// Pays each payline's left-to-right run of one symbol (wilds stand in for it; a run of wilds alone pays as the
    /// wild when that pays more); lines over rows the window does not show are skipped. Adds a payline_left win per
    /// paying line to wins and returns the credits.
    /// </summary>
    public static long PaylineWins(MachineMath m, int[][] window, JsonArray wins)
    {
        long totalCredits = 0;
        foreach (KeyValuePair<string, int[]> line in m.Paylines)
        {
            if (line.Value.Any(row => row >= window[0].Length))
            {
                continue;
            }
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
        return totalCredits;
    }

    public static JsonArray Ints(IEnumerable<int> values)
    {
        var array = new JsonArray();
        foreach (int v in values)
        {
            array.Add(v);
        }
        return array;
    }

    #endregion
}
