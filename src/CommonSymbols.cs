using System.Collections.Generic;
using Pathfinding.Serialization.JsonFx;

/// <summary>
/// The display names of the machines' symbol codes, from the "symbols" object of common.json
/// (code -> name, e.g. "P1": "Pharaoh").
/// </summary>
public class CommonSymbols
{
    private Dictionary<string, string> commonNames = new Dictionary<string, string>();

    public CommonSymbols(JSONNode symbols)
    {
        if (symbols == null || symbols.AsObject == null)
        {
            Logger.Warn("CommonSymbols: no symbols in common data");
            return;
        }

        foreach (KeyValuePair<string, JSONNode> kvp in symbols.AsObject)
        {
            commonNames[kvp.Key] = kvp.Value;
        }
    }

    /// <summary>
    /// The display name of a symbol code; a code without one is shown as it is.
    /// </summary>
    public string getCommonName(string symbol)
    {
        if (string.IsNullOrEmpty(symbol))
        {
            return "";
        }

        string name;
        if (commonNames.TryGetValue(symbol, out name) && !string.IsNullOrEmpty(name))
        {
            return name;
        }
        return symbol;
    }
}
