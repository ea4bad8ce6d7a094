/// <summary>
/// How the symbols of a SetsWrapper rule count: anywhere on the grid, or on adjacent reels from
/// the left.
/// </summary>
public enum SetsType
{
    scatter,
    leftToRight,
}
