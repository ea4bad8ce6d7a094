using System;
using System.Threading;
using UnityEngine;

/// <summary>
/// Yield instruction that runs a task on its own thread and waits until the task is over. An
/// exception in the task is logged and ends the wait.
/// </summary>
public class WaitForThreadedTask : CustomYieldInstruction
{
    private volatile bool isRunning;

    public override bool keepWaiting
    {
        get { return isRunning; }
    }

    public WaitForThreadedTask(Action task, System.Threading.ThreadPriority priority = System.Threading.ThreadPriority.Normal)
    {
        isRunning = true;
        // The frame loop waits for the task as for a reply in flight (engine stand-in).
        EngineLoop.BeginRequest();
        Thread thread = new Thread(() =>
        {
            try
            {
                task();
            }
            catch (Exception ex)
            {
                Logger.Error("Threaded task failed: " + ex);
            }
            finally
            {
                isRunning = false;
                EngineLoop.EndRequest();
            }
        });
        thread.IsBackground = true;
        thread.Priority = priority;
        thread.Start();
    }
}
