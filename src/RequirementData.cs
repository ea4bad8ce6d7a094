/*
 * Holds one unlock requirement read from JSON and formats it into a localized unlock message.
 */
using UnityEngine;
using TMPro;
using Pathfinding.Serialization.JsonFx;


public struct RequirementData
{
    string type;
    string value;
    string op;

    public RequirementData(JSONNode req)
    {
        // Only the first element of the requirement array is read.
        req = req[0];
        type = (string)req["type"];
        value = (string)req["value"];
        op = (string)req["op"];
    }

    public void export() { Logger.Info(string.Format("Level: {0} Value: {1} OP: {2}", type, value, op)); }

    public string GetUnlockString()
    {
        // The value is inserted into the localized UNLOCK_AT_LEVEL text.
        return string.Format( Localization.GetLocString("UNLOCK_AT_LEVEL"), value );
    }
}
