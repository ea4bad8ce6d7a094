using System;
using UnityEngine;

/// <summary>
/// Yield instruction that hands a done callback to starter and waits until it is called; the
/// value passed to it is Result.
/// </summary>
public class WaitForCallback<T> : CustomYieldInstruction
{
    private volatile bool done;

    public T Result { get; private set; }

    public override bool keepWaiting
    {
        get { return !done; }
    }

    public WaitForCallback(Action<Action<T>> starter)
    {
        starter((T result) =>
        {
            Result = result;
            done = true;
        });
    }
}
