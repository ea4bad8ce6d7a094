// Stand-in for Unity's yield instructions (Coroutine, WaitForSeconds, WaitForEndOfFrame, CustomYieldInstruction,
// WaitUntil, WaitWhile, WaitForSecondsRealtime, AsyncOperation, AssetBundleRequest); EngineLoop runs them.
using System;
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine
{
    /// <summary>
    /// Yield instruction types for coroutines; the CustomYieldInstruction ones keep a coroutine
    /// waiting for as long as MoveNext, which returns keepWaiting, gives true.
    /// </summary>
    public class YieldInstruction { }

    public sealed class Coroutine : YieldInstruction
    {
        internal MonoBehaviour m_Owner;
        internal readonly Stack<IEnumerator> m_Stack = new Stack<IEnumerator>();
        internal bool m_Done;
        internal int m_Wait;             // EngineLoop.Wait* kind
        internal int m_ReadyFrame;       // not resumed before this frame
        internal double m_ResumeAt;      // WaitForSeconds: game time
        internal object m_WaitingOn;     // Coroutine or AsyncOperation
        internal List<Coroutine> m_Waiters;

        internal Coroutine() { }
    }

    public sealed class WaitForSeconds : YieldInstruction
    {
        internal float m_Seconds;
        public WaitForSeconds(float seconds) { m_Seconds = seconds; }
    }

    public sealed class WaitForEndOfFrame : YieldInstruction { }

    // Unity's design: the coroutine runs it as a nested IEnumerator that waits while keepWaiting is true.
    public abstract class CustomYieldInstruction : IEnumerator
    {
        public abstract bool keepWaiting { get; }
        public object Current { get { return null; } }
        public bool MoveNext() { return keepWaiting; }
        public virtual void Reset() { }
    }

    // Real time is the game's unscaled clock here.
    public class WaitForSecondsRealtime : CustomYieldInstruction
    {
        float m_WaitUntilTime = -1f;
        public float waitTime { get; set; }

        public WaitForSecondsRealtime(float time) { waitTime = time; }

        public override bool keepWaiting
        {
            get
            {
                if (m_WaitUntilTime < 0f) m_WaitUntilTime = Time.realtimeSinceStartup + waitTime;
                bool wait = Time.realtimeSinceStartup < m_WaitUntilTime - 1e-5f;
                if (!wait) m_WaitUntilTime = -1f;
                return wait;
            }
        }
    }

    public sealed class WaitUntil : CustomYieldInstruction
    {
        readonly Func<bool> m_Predicate;
        public WaitUntil(Func<bool> predicate) { m_Predicate = predicate; }
        public override bool keepWaiting { get { return !m_Predicate(); } }
    }

    public sealed class WaitWhile : CustomYieldInstruction
    {
        readonly Func<bool> m_Predicate;
        public WaitWhile(Func<bool> predicate) { m_Predicate = predicate; }
        public override bool keepWaiting { get { return m_Predicate(); } }
    }

    /// <summary>
    /// Unlike Unity's AsyncOperation, this one has no progress, priority or completed event, only
    /// isDone, which becomes true when Complete runs.
    /// </summary>
    public class AsyncOperation : YieldInstruction
    {
        bool m_IsDone;

        public AsyncOperation() { }

        public bool isDone { get { return m_IsDone; } }
        public bool allowSceneActivation { get; set; } = true;

        internal void Complete()
        {
            m_IsDone = true;
        }
    }

    public class AssetBundleRequest : AsyncOperation
    {
        internal Object m_Asset;
        public Object asset { get { return m_Asset; } }
    }
}
