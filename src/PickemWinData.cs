/// <summary>
/// The pick'em part of a bonus win: its paytable, what the server picked, and the credits won.
/// </summary>
public class PickemWinData
{
    public PickemOutcome outcome;
    public PickemPaytable paytable;
    public long credits;
}
