using System;
using System.Collections.Generic;
using System.Globalization;
using BestHTTP;
using Pathfinding.Serialization.JsonFx;
using UnityEngine;

/// <summary>
/// Text lookup from the loc.json game file named by the app config (Constants.LOC_DATA_PATH).
/// The file is an object of key to text; a key whose text differs for one item holds an object
/// {"one": ..., "other": ...}. A key with no text reads as the key itself.
/// </summary>
public class Localization : Singleton<Localization>
{
    /// <summary>
    /// Keys the code asks for by name; each reads the loc.json entry of the same name.
    /// </summary>
    public enum STRINGS
    {
        ALMOST_DONE,
        AUTO,
        AUTO_SPIN_DISABLED,
        FREE_SPINS_GOOD_LUCK,
        GOOD_LUCK,
        HOLD_FOR_AUTO_SPIN,
        INSUFFICIENT_CREDITS,
        PICK_A_BONUS,
        SPIN,
        STOP,
        TAP_TO_CANCEL
    }

    private static Dictionary<string, JSONNode> locData = new Dictionary<string, JSONNode>();

    public void DownloadLocData()
    {
        Logger.Info("Starting loc data download");
        HTTPRequest request = new HTTPRequest(new Uri(Constants.LOC_DATA_PATH), OnLocDataDownloaded);
        request.Send();
    }

    public void OnLocDataDownloaded(HTTPRequest request, HTTPResponse response)
    {
        if (response == null || !response.IsSuccess)
        {
            Logger.Warn("Loc data download failed");
            return;
        }

        try
        {
            JSONNode node = JSON.Parse(response.DataAsText);
            Dictionary<string, JSONNode> loaded = new Dictionary<string, JSONNode>();
            foreach (KeyValuePair<string, JSONNode> kv in node.AsObject)
            {
                loaded[kv.Key] = kv.Value;
            }
            locData = loaded;
            Logger.Info("Loc data loaded: " + locData.Count + " strings");
        }
        catch (Exception e)
        {
            Logger.Error("Loc JSON Decode Exception " + e.Message);
            return;
        }

        if (Singleton<ApplicationManager>.Instance && Singleton<ApplicationManager>.Instance.EvtQueue != null)
        {
            Singleton<ApplicationManager>.Instance.EvtQueue.Enqueue(new Event(this, Constants.EVENT_TYPE.LOCALIZATION_LOADED));
        }
    }

    public static bool hasLoc(string key)
    {
        return key != null && locData.ContainsKey(key);
    }

    /// <summary>
    /// The text for key. With plural set, an entry holding one/other forms gives the "one" form
    /// when singular is set and the "other" form when not.
    /// </summary>
    public static string GetLocString(string key, bool plural = false, bool singular = false)
    {
        JSONNode entry;
        if (key == null || !locData.TryGetValue(key, out entry) || entry == null)
        {
            return key;
        }
        if (entry is JSONClass)
        {
            return (plural && singular) ? entry["one"].Value : entry["other"].Value;
        }
        return entry.Value;
    }

    public static string GetLocString(STRINGS key)
    {
        return GetLocString(key.ToString());
    }

    /// <summary>
    /// Whole number with thousands separators, e.g. 1250000 gives "1,250,000".
    /// </summary>
    public static string GetFormattedNumber(long number)
    {
        return number.ToString("#,0", CultureInfo.InvariantCulture);
    }

    /// <summary>
    /// unit as is for exactly one, with "s" added otherwise: ("day", 2) gives "days".
    /// </summary>
    public static string SinglePlural(string unit, double count)
    {
        return count == 1 ? unit : unit + "s";
    }
}
