using System.Collections.Generic;

/// <summary>
/// A prize that a pick can reveal.
/// </summary>
public class PickemPrize
{
    public string name;
    public long credits;
    public int count;
    public bool first;
    public bool visible;
}

/// <summary>
/// A prize made of several prizes, revealed together.
/// </summary>
public class PickemGroupPrize : PickemPrize
{
    public List<PickemPrize> prizes;
}
