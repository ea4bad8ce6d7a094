using System;
using System.Collections;
using System.Threading;
using UnityEngine;

/// <summary>
/// Coroutine helpers: one that reports the exception a coroutine throws, and one that runs work
/// on a worker thread while the caller yields.
/// </summary>
public static class CoroutineUtils
{
    /// <summary>
    /// Starts enumerator on owner. done gets the exception it threw, or null when it finished.
    /// </summary>
    public static Coroutine StartThrowingCoroutine(MonoBehaviour owner, IEnumerator enumerator, Action<Exception> done)
    {
        return owner.StartCoroutine(runThrowing(enumerator, done));
    }

    private static IEnumerator runThrowing(IEnumerator enumerator, Action<Exception> done)
    {
        while (true)
        {
            object current;
            try
            {
                if (!enumerator.MoveNext())
                {
                    break;
                }
                current = enumerator.Current;
            }
            catch (Exception ex)
            {
                done(ex);
                yield break;
            }
            yield return current;
        }
        done(null);
    }

    /// <summary>
    /// Runs action on a worker thread; the coroutine resumes once it has finished.
    /// </summary>
    public static IEnumerator DoThreaded(Action action)
    {
        yield return new WaitForThreadedTask(action, System.Threading.ThreadPriority.Normal);
    }
}
