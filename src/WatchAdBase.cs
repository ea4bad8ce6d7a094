/*
 * A yield instruction that holds a coroutine until isDone is set to true.
 */
using UnityEngine;

public class WatchAdBase : CustomYieldInstruction  {

    public bool isDone = false;
    public bool isSuccess = false;
    public string funnelName;
    public AdProvider Provider;

    public override bool keepWaiting
    {
        get
        {
            return !isDone;
        }
    }
}
