using System.Collections.Generic;
using UnityEngine;
using Pathfinding.Serialization.JsonFx;

/// <summary>
/// One game of a machine's math file (games.game[index]): grid, symbols, reel strips, paylines,
/// paytable and basic info. A machine has a base game and may have feature games (free spins).
/// <code>
/// { "basic_info": { "name": "base01", "base_game": true, "bet": 50, "wilds": ["WD"],
///                   "bonus_substitute": { "SC": ["WD"] } },
///   "grid_size": [5, 3],
///   "symbols": ["Winbox", "SC", "WD", "A", ...],
///   "reel_strips": [[3, 4, 1, ...], ...],          symbol indexes, one strip per reel
///   "paylines": { "line1": [1, 1, 1, 1, 1], ... },   row per reel, or [reel, row] pairs
///   "paytable": [ { "prize_type": "prize_feature", "prize_feature_name": "free_spins",
///                   "symbol": 1, "kind": 3 }, ... ],
///   "mutations": { ... } }
/// </code>
/// </summary>
public class GameData
{
    public Vector2 Grid { get; private set; }
    public int[][] ReelStrips { get; private set; }
    public Dictionary<string, int[,]> PayLines { get; private set; }
    public GameDataBasicInfo BasicInfo { get; private set; }
    public string[] Symbols { get; private set; }
    public GameDataMutations Mutations { get; private set; }
    public GameDataPaytable[] Paytables { get; private set; }

    public GameData(JSONNode root, int index)
    {
        JSONNode game = root["games"]["game"][index];

        BasicInfo = new GameDataBasicInfo(game["basic_info"]);
        Grid = new Vector2(game["grid_size"][0].AsInt, game["grid_size"][1].AsInt);

        // Symbols
        JSONNode symbols = game["symbols"];
        Symbols = new string[symbols.Count];
        for (int i = 0; i < symbols.Count; i++)
        {
            Symbols[i] = symbols[i];
        }

        // Reel strips
        JSONNode strips = game["reel_strips"];
        ReelStrips = new int[strips.Count][];
        for (int i = 0; i < strips.Count; i++)
        {
            ReelStrips[i] = new int[strips[i].Count];
            for (int j = 0; j < strips[i].Count; j++)
            {
                ReelStrips[i][j] = strips[i][j].AsInt;
            }
        }

        // Paylines: [position, 0] is the reel, [position, 1] the row.
        PayLines = new Dictionary<string, int[,]>();
        foreach (KeyValuePair<string, JSONNode> line in game["paylines"].AsObject)
        {
            int numStops = line.Value.Count;
            int[,] stops = new int[numStops, 2];
            for (int j = 0; j < numStops; j++)
            {
                JSONNode stop = line.Value[j];
                if (stop.Count > 1)
                {
                    stops[j, 0] = stop[0].AsInt;
                    stops[j, 1] = stop[1].AsInt;
                }
                else
                {
                    stops[j, 0] = j;
                    stops[j, 1] = stop.AsInt;
                }
            }
            PayLines[line.Key] = stops;
        }

        // Paytable
        JSONNode paytable = game["paytable"];
        Paytables = new GameDataPaytable[paytable.Count];
        for (int i = 0; i < paytable.Count; i++)
        {
            Paytables[i] = new GameDataPaytable(paytable[i]);
        }

        if (game["mutations"] != null)
        {
            Mutations = new GameDataMutations(game["mutations"]);
        }
    }
}

/// <summary>
/// The "basic_info" of a game: the bet that paytable credits are counted in, the wild symbols and
/// the symbols each bonus symbol may be stood in for by.
/// </summary>
public class GameDataBasicInfo
{
    public int bet;
    public string[] wilds;
    public Dictionary<string, string[]> bonusSubstitute = new Dictionary<string, string[]>();

    public GameDataBasicInfo(JSONNode info)
    {
        bet = info["bet"].AsInt;
        wilds = toStrings(info["wilds"]);
        foreach (KeyValuePair<string, JSONNode> entry in info["bonus_substitute"].AsObject)
        {
            bonusSubstitute[entry.Key] = toStrings(entry.Value);
        }
    }

    private static string[] toStrings(JSONNode node)
    {
        string[] strings = new string[node.Count];
        for (int i = 0; i < node.Count; i++)
        {
            strings[i] = node[i];
        }
        return strings;
    }
}

/// <summary>
/// An entry of a game's "paytable": the symbol, how many of a kind, and what it pays (a prize
/// type, and a feature name for feature prizes).
/// </summary>
public class GameDataPaytable
{
    public string prize_type;
    public string prize_feature_name;
    public int kind;
    public int symbol;

    public GameDataPaytable(JSONNode entry)
    {
        prize_type = entry["prize_type"];
        prize_feature_name = entry["prize_feature_name"];
        kind = entry["kind"].AsInt;
        symbol = entry["symbol"].AsInt;
    }
}

/// <summary>
/// The "mutations" (tumble) settings of a game. The client takes every tumble from the spin's
/// outcome and reads nothing from here.
/// </summary>
public class GameDataMutations
{
    public GameDataMutations(JSONNode mutations)
    {
    }
}
