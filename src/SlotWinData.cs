/*
 * Holds one reported win as plain public fields. ToString writes a one-line summary for logs: it
 * prints the paytable fields only when paytable is not null (it starts as an empty
 * SlotWinPaytable) and gives outcomes only as a count. coords, symbolArray, mutations and
 * pickemWinData never appear in it.
 */
using System.Collections.Generic;
using System.Text;

/// <summary>
/// One win of a spin as the server reported it (an entry of engine.wins), handed to SlotWins for
/// display.
/// </summary>
public class SlotWinData
{
    public string type;
    public string line;
    public string symbol;
    public int count;
    public long credits;
    public int[,] coords;
    public int[] symbolArray;
    public bool isBonusGame = false;

    public SlotWinPaytable paytable = new SlotWinPaytable();
    public MutationWinData mutations;
    public PickemWinData pickemWinData;
    public List<SpinOutcome> outcomes;

    public override string ToString()
    {
        StringBuilder sb = new StringBuilder();
        sb.Append("type=").Append(type);
        sb.Append(" line=").Append(line);
        sb.Append(" symbol=").Append(symbol);
        sb.Append(" count=").Append(count);
        sb.Append(" credits=").Append(credits);
        sb.Append(" isBonusGame=").Append(isBonusGame);
        if (paytable != null)
        {
            sb.Append(" paytable.symbol=").Append(paytable.symbol);
            sb.Append(" paytable.kind=").Append(paytable.kind);
            sb.Append(" paytable.credits=").Append(paytable.credits);
            sb.Append(" paytable.feature_name=").Append(paytable.feature_name);
        }
        if (outcomes != null)
        {
            sb.Append(" outcomes=").Append(outcomes.Count);
        }
        return sb.ToString();
    }
}
