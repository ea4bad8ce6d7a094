using System.Collections.Generic;

/// <summary>
/// The paytable of a pick'em round: how many choices there are and which prizes can be revealed.
/// </summary>
public class PickemPaytable
{
    public int choices;
    public string pickem_type;
    public string prize_type;
    public int replacement_count;
    public List<PickemPrize> prizes;
}
