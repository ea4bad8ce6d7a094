/*
 * Holds one drop-down entry: shown text plus an extra data string.
 */
using UnityEngine;

public class DropDownItemModel 
{
    public string Value;
    public string AdditionalData;

    public DropDownItemModel(string Value, string Data)
    {
        this.Value = Value;
        this.AdditionalData = Data;
    }
}
