// Part of the Unity engine stand-in: runs coroutines (null, WaitForSeconds, WaitForEndOfFrame, nested IEnumerator and
// CustomYieldInstruction, Coroutine, AsyncOperation), on the frame loop.
using System;
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine
{
    public static partial class EngineLoop
    {
        const int WaitNone = -1, WaitFrame = 0, WaitSeconds = 1, WaitEndOfFrame = 2, WaitCoroutine = 3, WaitAsync = 4;
        static readonly List<Coroutine> s_Coroutines = new List<Coroutine>();
        static bool s_InEndOfFrame;

        internal static Coroutine StartCoroutine(MonoBehaviour mb, IEnumerator routine)
        {
            if (mb.m_Destroyed || !mb.gameObject.activeInHierarchy)
            {
                Debug.LogError("Coroutine couldn't be started because the the game object '" + mb.name + "' is inactive!");
                return null;
            }
            var c = new Coroutine { m_Owner = mb, m_Wait = WaitNone };
            c.m_Stack.Push(routine);
            s_Coroutines.Add(c);
            mb.m_CoroutineCount++;
            Advance(c);
            return c;
        }

        // Runs the coroutine until its next wait (or its end).
        static void Advance(Coroutine c)
        {
            while (!c.m_Done)
            {
                if (c.m_Stack.Count == 0) { End(c, true); return; }
                var top = c.m_Stack.Peek();
                bool moved;
                try { moved = top.MoveNext(); }
                catch (Exception e)
                {
                    Debug.LogException(e, c.m_Owner);
                    End(c, true);
                    return;
                }
                if (c.m_Done) return;
                if (!moved) { c.m_Stack.Pop(); continue; }
                object y = top.Current;
                if (y is IEnumerator nested) { c.m_Stack.Push(nested); continue; }
                c.m_ReadyFrame = s_FrameCount + 1;
                switch (y)
                {
                    case WaitForSeconds w:
                        c.m_Wait = WaitSeconds;
                        c.m_ResumeAt = s_Time + w.m_Seconds;
                        return;
                    case WaitForEndOfFrame _:
                        c.m_Wait = WaitEndOfFrame;
                        c.m_ReadyFrame = s_InEndOfFrame ? s_FrameCount + 1 : s_FrameCount;
                        return;
                    case Coroutine other:
                        if (other.m_Done) { c.m_Wait = WaitFrame; return; }
                        c.m_Wait = WaitCoroutine;
                        c.m_WaitingOn = other;
                        (other.m_Waiters ?? (other.m_Waiters = new List<Coroutine>())).Add(c);
                        return;
                    case AsyncOperation op:
                        c.m_Wait = WaitAsync;
                        c.m_WaitingOn = op;
                        return;
                    // Any instruction not matched above, WaitForFixedUpdate included, waits only
                    // one frame here, whereas Unity resumes WaitForFixedUpdate after the next
                    // physics step.
                    default:   // null, a number, any other yield instruction: the next frame
                        c.m_Wait = WaitFrame;
                        return;
                }
            }
        }

        // finished: waiters go on at once; stopped: waiters go on next frame.
        static void End(Coroutine c, bool finished)
        {
            if (c.m_Done) return;
            c.m_Done = true;
            c.m_Stack.Clear();
            c.m_Owner.m_CoroutineCount--;
            var waiters = c.m_Waiters;
            c.m_Waiters = null;
            if (waiters == null) return;
            foreach (var w in waiters)
            {
                if (w.m_Done || w.m_Wait != WaitCoroutine || w.m_WaitingOn != c) continue;
                w.m_WaitingOn = null;
                if (finished) { w.m_Wait = WaitNone; Advance(w); }
                else { w.m_Wait = WaitFrame; w.m_ReadyFrame = s_FrameCount + 1; }
            }
        }

        internal static void StopCoroutines(MonoBehaviour mb, Func<Coroutine, bool> match)
        {
            if (mb.m_CoroutineCount <= 0) return;
            foreach (var c in s_Coroutines.ToArray())
                if (!c.m_Done && c.m_Owner == (object)mb && match(c)) End(c, false);
        }

        static void RunCoroutines(bool endOfFrame)
        {
            s_InEndOfFrame = endOfFrame;
            try
            {
                foreach (var c in s_Coroutines.ToArray())
                {
                    if (c.m_Done) continue;
                    bool ready = false;
                    if (endOfFrame) ready = c.m_Wait == WaitEndOfFrame && c.m_ReadyFrame <= s_FrameCount;
                    else if (s_FrameCount >= c.m_ReadyFrame)
                    {
                        switch (c.m_Wait)
                        {
                            case WaitFrame: ready = true; break;
                            case WaitSeconds: ready = s_Time >= c.m_ResumeAt - 1e-6; break;
                            case WaitAsync: ready = ((AsyncOperation)c.m_WaitingOn).isDone; break;
                        }
                    }
                    if (!ready) continue;
                    c.m_WaitingOn = null;
                    c.m_Wait = WaitNone;
                    Advance(c);
                }
                s_Coroutines.RemoveAll(c => c.m_Done);
            }
            finally
            {
                s_InEndOfFrame = false;
            }
        }
    }
}
