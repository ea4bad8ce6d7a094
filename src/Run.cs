using System;
using System.Collections;
using UnityEngine;

/// <summary>
/// Timers and coroutines that need no MonoBehaviour of their own. They run on one hidden,
/// persistent host object, so they outlive the object that started them until Abort.
/// </summary>
public class Run
{
    public bool isDone;
    public bool abort;

    private Coroutine routine;

    private class RunHost : MonoBehaviour
    {
    }

    private static RunHost host;

    private static RunHost Host
    {
        get
        {
            if (host == null)
            {
                GameObject go = new GameObject("RunHost");
                UnityEngine.Object.DontDestroyOnLoad(go);
                host = go.AddComponent<RunHost>();
            }
            return host;
        }
    }

    /// <summary>
    /// Calls action after initialDelay seconds, then every interval seconds until aborted.
    /// </summary>
    public static Run Every(float initialDelay, float interval, Action action)
    {
        Run run = new Run();
        run.start(run.every(initialDelay, interval, action));
        return run;
    }

    /// <summary>
    /// Calls action once, delay seconds from now.
    /// </summary>
    public static Run After(float delay, Action action)
    {
        Run run = new Run();
        run.start(run.after(delay, action));
        return run;
    }

    public static Run Coroutine(IEnumerator coroutine)
    {
        Run run = new Run();
        run.start(run.wrap(coroutine));
        return run;
    }

    public void Abort()
    {
        abort = true;
        if (routine != null && host != null)
        {
            host.StopCoroutine(routine);
        }
        routine = null;
        isDone = true;
    }

    private void start(IEnumerator e)
    {
        routine = Host.StartCoroutine(e);
    }

    private IEnumerator every(float initialDelay, float interval, Action action)
    {
        if (initialDelay > 0f)
        {
            yield return new WaitForSeconds(initialDelay);
        }
        while (!abort)
        {
            action();
            if (interval > 0f)
            {
                yield return new WaitForSeconds(interval);
            }
            else
            {
                yield return null;
            }
        }
        isDone = true;
    }

    private IEnumerator after(float delay, Action action)
    {
        if (delay > 0f)
        {
            yield return new WaitForSeconds(delay);
        }
        if (!abort)
        {
            action();
        }
        isDone = true;
    }

    private IEnumerator wrap(IEnumerator coroutine)
    {
        while (!abort && coroutine.MoveNext())
        {
            yield return coroutine.Current;
        }
        isDone = true;
    }
}
