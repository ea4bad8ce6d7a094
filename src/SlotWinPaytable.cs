using System.Collections.Generic;

/// <summary>
/// The paytable entry that a server win was paid by (the "paytable" node of a win).
/// </summary>
public class SlotWinPaytable
{
    public string feature_name;
    public int symbol;
    public int kind;
    public string prizeType;
    public long credits;
    public string combinationType;
    public string combinationSubType;
    public int feature_count;
    public List<string> paylines;
    public int[] symbolArray;
}
