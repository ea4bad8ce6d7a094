// Stand-in for the game server's machine features: the machines of data/lobby.machine.json (a feature machine and a
// tumble machine), each user's view of which machines are unlocked, the scatter features (free spins, pick'em) and
// tumbles of a spin, the level-up rewards, and a test hook that sets the next spin's stops.
using System.Text.Json.Nodes;

namespace GameServerStandIn;

/// <summary>A scatter paytable entry of a base game that starts a feature.</summary>
public sealed class ScatterFeature
{
    public int Symbol;
    public int Kind;
    /// <summary>"free_spins" (the feature game of that name is played) or "pick_game".</summary>
    public string Name;
    /// <summary>Free spins won, or picks of the pick'em.</summary>
    public int Count;
    /// <summary>The pick'em's prizes, credits at basic_info.bet.</summary>
    public long[] Prizes = new long[0];
}

public sealed partial class MachineMath
{
    public List<ScatterFeature> Scatters = new List<ScatterFeature>();
    /// <summary>Free spins games by name.</summary>
    public Dictionary<string, MachineMath> FeatureGames = new Dictionary<string, MachineMath>();
    /// <summary>A free spins game's grid per spin ([reels, rows]); null: its own grid every spin.</summary>
    public int[][] GridSizes;
    /// <summary>A tumble game's multiplier per tumble (the game's "mutations"); null: no tumbles.</summary>
    public int[] TumbleMultipliers;
}

public sealed partial class GameState
{
    /// <summary>Test hook: the stops of the next spin of any machine with that many reels.</summary>
    private int[] forcedStops;

    private const int MaxTumbles = 2;

    /// <summary>Adds the machines and lobby rows of data/lobby.machine.json to the lobby's.</summary>
    private void AddMachines(string dataDir)
    {
        string file = Path.Combine(dataDir, "lobby.machine.json");
        if (!File.Exists(file))
        {
            return;
        }
        JsonNode more = JsonNode.Parse(File.ReadAllText(file));
        foreach (JsonNode m in more["machines"].AsArray())
        {
            MachinesNode.Add(m.DeepClone());
        }
        foreach (JsonNode row in more["lobby_layout"].AsArray())
        {
            LobbyLayoutNode.Add(row.DeepClone());
        }
    }

    /// <summary>The level a machine's availability requires (its first "level" requirement), 1 without one.</summary>
    private static long RequiredLevel(JsonNode machine)
    {
        JsonNode req = machine["availability"]?["requirements"]?.AsArray().FirstOrDefault();
        return (string)req?["type"] == "level" ? Math.Max(1, ReadLong(req["value"])) : 1;
    }

    /// <summary>The machines as this user sees them: locked until the user reaches the required level.</summary>
    public JsonArray MachinesFor(User u)
    {
        JsonArray machines = MachinesNode.DeepClone().AsArray();
        long level = Level(u.Xp);
        foreach (JsonNode m in machines)
        {
            JsonObject av = m["availability"].AsObject();
            bool locked = RequiredLevel(m) > level;
            av["status"] = locked ? "locked" : "unlocked";
            if (!locked && av["unlock_type"] == null)
            {
                av["unlock_type"] = "organic";
            }
        }
        return machines;
    }

    /// <summary>The max wager a level allows.</summary>
    public static long MaxWagerFor(long level)
    {
        return level >= 3 ? 5000 : level >= 2 ? 2500 : 1000;
    }

    /// <summary>
    /// LEVEL_UP's data when the xp went over a level: the new level, and its rewards, given here: credits (1,000 per
    /// level), a higher max wager, and the machines that level unlocks. Null when no level was crossed.
    /// </summary>
    public JsonObject LevelUp(User u, long xpBefore)
    {
        long before = Level(xpBefore), after = Level(u.Xp);
        if (after <= before)
        {
            return null;
        }
        var rewards = new JsonArray();
        long coins = 1000 * after;
        u.Credits += coins;
        rewards.Add(new JsonObject { ["type"] = "currency", ["currency_name"] = "credits", ["amount"] = coins });
        if (MaxWagerFor(after) > u.MaxWager)
        {
            u.MaxWager = MaxWagerFor(after);
            rewards.Add(new JsonObject { ["type"] = "max_wager_unlock", ["wager"] = u.MaxWager });
        }
        foreach (JsonNode m in MachinesNode)
        {
            long required = RequiredLevel(m);
            if (required > before && required <= after)
            {
                rewards.Add(new JsonObject { ["type"] = "machine_unlock", ["machine_key"] = (string)m["key"] });
            }
        }
        return new JsonObject
        {
            ["new_level"] = new JsonObject { ["level"] = after, ["xp"] = LevelXp(after) },
            ["rewards"] = rewards,
        };
    }

    /// <summary>POST /control/spin {"stops": [...]}: the next spin stops there.</summary>
    public JsonObject ControlSpin(JsonNode body)
    {
        JsonArray stops = body?["stops"] as JsonArray;
        forcedStops = stops?.Select(s => (int)ReadLong(s)).ToArray();
        return new JsonObject { ["stops"] = forcedStops != null ? Ints(forcedStops) : null };
    }

    private int[] NextStops(MachineMath m)
    {
        int[] stops = forcedStops;
        forcedStops = null;
        if (stops != null && stops.Length == m.Reels)
        {
            return stops.Select((s, r) => ((s % m.Strips[r].Length) + m.Strips[r].Length) % m.Strips[r].Length).ToArray();
        }
        return RandomStops(m.Strips);
    }

    private int[] RandomStops(int[][] strips)
    {
        return strips.Select(strip => rng.Next(strip.Length)).ToArray();
    }

    #region Math file

    /// <summary>A machine's features from its math file: the base game's scatter entries, its free spins games, and
    /// its tumble multipliers.</summary>
    private static void LoadFeatures(MachineMath m, JsonNode root, JsonNode game)
    {
        foreach (JsonNode p in game["paytable"].AsArray())
        {
            string name = (string)p["prize_feature_name"];
            if ((string)p["combination_type"] != "payline_scatter" || name == null)
            {
                continue;
            }
            m.Scatters.Add(new ScatterFeature
            {
                Symbol = (int)ReadLong(p["symbol"]),
                Kind = (int)ReadLong(p["kind"]),
                Name = name,
                Count = (int)ReadLong(p["feature_count"] ?? p["choices"]),
                Prizes = (p["prizes"] as JsonArray ?? new JsonArray()).Select(x => ReadLong(x)).ToArray(),
            });
            JsonNode feature = root["games"]["game"].AsArray().FirstOrDefault(g => (string)g["basic_info"]["name"] == name);
            if (feature != null && !m.FeatureGames.ContainsKey(name))
            {
                m.FeatureGames[name] = LoadGame(m.Key, feature);
            }
        }
        m.TumbleMultipliers = (game["mutations"]?["multipliers"] as JsonArray)?.Select(x => (int)ReadLong(x)).ToArray();
    }

    private static MachineMath LoadGame(string key, JsonNode game)
    {
        var m = new MachineMath
        {
            Key = key,
            GameName = (string)game["basic_info"]["name"],
            Bet = (int)ReadLong(game["basic_info"]["bet"]),
            Reels = (int)ReadLong(game["grid_size"][0]),
            Rows = (int)ReadLong(game["grid_size"][1]),
            Symbols = game["symbols"].AsArray().Select(s => (string)s).ToArray(),
            Strips = game["reel_strips"].AsArray().Select(s => s.AsArray().Select(x => (int)ReadLong(x)).ToArray()).ToArray(),
            GridSizes = (game["grid_sizes"] as JsonArray)?.Select(g => g.AsArray().Select(x => (int)ReadLong(x)).ToArray()).ToArray(),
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
            if ((string)p["combination_type"] == "payline_left")
            {
                m.Pays[((int)ReadLong(p["symbol"]), (int)ReadLong(p["kind"]))] = ReadLong(p["credits"]);
            }
        }
        return m;
    }

    #endregion

    #region Features

    /// <summary>
    /// The spin's features after its payline wins: the first scatter feature the window holds enough of (free
    /// spins or a pick'em, added after the line wins), else the tumbles of a tumble game. Returns their credits.
    /// </summary>
    private long FeatureWins(MachineMath m, int[] stops, int[][] window, JsonArray wins)
    {
        foreach (ScatterFeature f in m.Scatters.OrderByDescending(f => f.Kind))
        {
            int count = window.Sum(reel => reel.Count(s => s == f.Symbol));
            if (count < f.Kind)
            {
                continue;
            }
            long credits;
            JsonObject win = ScatterWin(m, f, count);
            if (f.Name == "pick_game")
            {
                win["outcome"] = PickOutcome(f, out credits);
            }
            else
            {
                win["outcome"] = FreeSpins(m.FeatureGames[f.Name], f.Count, out credits);
            }
            wins.Add(win);
            return credits;
        }
        return m.TumbleMultipliers != null ? Tumbles(m, stops, wins) : 0;
    }

    private static JsonObject ScatterWin(MachineMath m, ScatterFeature f, int count)
    {
        return new JsonObject
        {
            ["type"] = "payline_scatter",
            ["line"] = "scatter",
            ["symbol"] = m.Symbols[f.Symbol],
            ["count"] = count,
            ["credits"] = 0,
            ["paytable"] = new JsonObject
            {
                ["prize_type"] = "prize_feature",
                ["combination_type"] = "payline_scatter",
                ["symbol"] = f.Symbol,
                ["kind"] = count,
                ["credits"] = 0,
                ["feature_name"] = f.Name,
                ["feature_count"] = f.Count,
                ["paylines"] = new JsonArray(),
            },
        };
    }

    /// <summary>The free spins, all played now: per spin its stops on the free spins game's strips, its grid, its
    /// payline wins.</summary>
    private JsonArray FreeSpins(MachineMath game, int spins, out long credits)
    {
        credits = 0;
        var outcomes = new JsonArray();
        for (int i = 0; i < spins; i++)
        {
            int rows = game.GridSizes != null && i < game.GridSizes.Length ? game.GridSizes[i][1] : game.Rows;
            int[] stops = RandomStops(game.Strips);
            var wins = new JsonArray();
            credits += PaylineWins(game, Window(game.Strips, stops, rows), wins);
            outcomes.Add(new JsonObject
            {
                ["stops"] = Ints(stops),
                ["grid_size"] = new JsonArray(game.Reels, rows),
                ["wins"] = wins,
            });
        }
        return outcomes;
    }

    /// <summary>The pick'em: the prizes in a drawn order; the first picks are won, the rest revealed.</summary>
    private JsonObject PickOutcome(ScatterFeature f, out long credits)
    {
        long[] order = f.Prizes.OrderBy(p => rng.Next()).ToArray();
        Func<long, JsonObject> prize = c => new JsonObject { ["name"] = "credits", ["credits"] = c };
        credits = order.Take(f.Count).Sum();
        return new JsonObject
        {
            ["credits"] = credits,
            ["count"] = f.Count,
            ["paytable"] = new JsonObject
            {
                ["prize_type"] = "prize_credits",
                ["pickem_type"] = "pick_game",
                ["choices"] = f.Count,
                ["replacement_count"] = 0,
                ["prizes"] = new JsonArray(f.Prizes.Select(p => (JsonNode)prize(p)).ToArray()),
            },
            ["prize"] = new JsonArray(order.Take(f.Count).Select(p => (JsonNode)prize(p)).ToArray()),
            ["reveals"] = new JsonArray(order.Skip(f.Count).Select(p => (JsonNode)prize(p)).ToArray()),
        };
    }

    /// <summary>
    /// Tumbles: the cells of each paying line's run go, the symbols above fall into the gaps and the strip above
    /// the window refills it; the new window's wins pay at the tumble's multiplier. Each tumble is a mutation win
    /// after the wins it removes, holding the new window (mutated_stops: per reel, the strip index of each row) and
    /// its wins, where the next tumble sits. At most MaxTumbles.
    /// </summary>
    private long Tumbles(MachineMath m, int[] stops, JsonArray wins)
    {
        long credits = 0;
        int[][] rows = stops.Select((s, r) => Enumerable.Range(0, m.Rows).Select(y => (s + y) % m.Strips[r].Length).ToArray()).ToArray();
        // Per reel, the strip index of the next symbol to fall in (the one just above the window).
        int[] above = stops.Select((s, r) => (s - 1 + m.Strips[r].Length) % m.Strips[r].Length).ToArray();
        JsonArray current = wins;
        for (int t = 0; t < MaxTumbles; t++)
        {
            var gone = new HashSet<(int, int)>();
            foreach (JsonNode win in current.Where(w => (string)w["type"] == "payline_left"))
            {
                int[] line = m.Paylines.First(l => l.Key == (string)win["line"]).Value;
                for (int r = 0; r < (int)win["count"]; r++)
                {
                    gone.Add((r, line[r]));
                }
            }
            if (gone.Count == 0)
            {
                break;
            }

            for (int r = 0; r < m.Reels; r++)
            {
                int[] stay = rows[r].Where((s, y) => !gone.Contains((r, y))).ToArray();
                int falling = m.Rows - stay.Length;
                int len = m.Strips[r].Length;
                int[] fresh = Enumerable.Range(0, falling).Select(k => (above[r] - falling + 1 + k + len) % len).ToArray();
                rows[r] = fresh.Concat(stay).ToArray();
                above[r] = (above[r] - falling + len) % len;
            }

            int multiplier = m.TumbleMultipliers[Math.Min(t, m.TumbleMultipliers.Length - 1)];
            int[][] window = rows.Select((idx, r) => idx.Select(i => m.Strips[r][i]).ToArray()).ToArray();
            var next = new JsonArray();
            credits += PaylineWins(m, window, next) * multiplier;
            current.Add(new JsonObject
            {
                ["type"] = "mutation",
                ["mutation"] = true,
                ["line"] = "",
                ["symbol"] = "",
                ["count"] = 0,
                ["credits"] = 0,
                ["multiplier"] = multiplier,
                ["mutated_stops"] = new JsonArray(rows.Select(idx => (JsonNode)Ints(idx)).ToArray()),
                ["paytable"] = new JsonObject
                {
                    ["prize_type"] = "prize_feature",
                    ["combination_type"] = "mutation",
                    ["symbol"] = 0,
                    ["kind"] = 0,
                    ["credits"] = 0,
                },
                ["wins"] = next,
            });
            current = next;
        }
        return credits;
    }

    #endregion
}
