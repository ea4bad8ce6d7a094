using System.Collections.Generic;

/// <summary>
/// A tumble step: the multiplier for the next wins, the stops each reel tumbles to, and the wins
/// of the tumbled grid.
/// </summary>
public class MutationWinData
{
    public int multiplier = 1;
    public int[][] mutated_stops;
    public List<SlotWinData> wins;
}
