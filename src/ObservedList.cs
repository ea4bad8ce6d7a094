using System;
using System.Collections.Generic;

/// <summary>
/// A List that raises Updated whenever an item is added or removed, or the list is cleared.
/// </summary>
public class ObservedList<T> : List<T>
{
    public event Action Updated = delegate { };

    public new void Add(T item)
    {
        base.Add(item);
        Updated();
    }

    public new bool Remove(T item)
    {
        bool removed = base.Remove(item);
        Updated();
        return removed;
    }

    public new void Clear()
    {
        base.Clear();
        Updated();
    }
}
