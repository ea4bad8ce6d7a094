/// <summary>
/// One pick of a pick game, in the order the server made them.
/// </summary>
public class PickemGamePick
{
    public long credits;
}
