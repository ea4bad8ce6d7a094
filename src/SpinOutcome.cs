using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// One precomputed spin of a feature (a free spin): its reel stops, its wins and, when the grid
/// changes, its grid size (reels x rows; zero when unchanged).
/// </summary>
public class SpinOutcome
{
    public List<SlotWinData> wins;
    public int[] stops;
    public Vector2 gridSize = Vector2.zero;
}
