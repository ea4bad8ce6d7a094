using System.Collections.Generic;

/// <summary>
/// The server's outcome of one pick'em round. Chained rounds hang off outcome; a round that awards
/// free spins carries them in spinOutcomes.
/// </summary>
public class PickemOutcome
{
    public PickemPaytable paytable;
    public List<PickemGamePick> picks;
    public List<PickemPrize> prizes;
    public List<PickemPrize> reveals;
    public PickemPrize prize;
    public long credits;
    public int count;
    public PickemOutcome outcome;
    public List<SpinOutcome> spinOutcomes;
}
