// Stand-in for DOTween (Demigiant): the DOTween/DOVirtual statics and the manager that moves root tweens on EngineLoop.Tick.
using System;
using System.Collections.Generic;
using UnityEngine;
using DG.Tweening.Core;

namespace DG.Tweening
{
    public interface IDOTweenInit
    {
        IDOTweenInit SetCapacity(int tweenersCapacity, int sequencesCapacity);
    }

    public static class DOTween
    {
        public static Ease defaultEaseType = Ease.OutQuad;
        public static float defaultEaseOvershootOrAmplitude = 1.70158f;
        public static float defaultEasePeriod = 0f;
        public static bool defaultAutoKill = true;

        sealed class Initializer : IDOTweenInit
        {
            /// <summary>
            /// Both capacities are ignored and the same object comes back; DOTween uses them to
            /// size its tweener and sequence pools.
            /// </summary>
            public IDOTweenInit SetCapacity(int tweenersCapacity, int sequencesCapacity) { return this; }
        }

        public static IDOTweenInit Init()
        {
            TweenManager.Hook();
            return new Initializer();
        }

        public static Sequence Sequence()
        {
            return TweenManager.Add(new Sequence());
        }

        // Virtual tween: the setter gets the values from startValue to endValue.
        public static Tweener To(DOSetter<float> setter, float startValue, float endValue, float duration)
        {
            return TweenManager.Add(new ValueTweener<float>(setter, startValue, endValue, duration, ValueMaths.Float));
        }

        public static Tweener To(DOGetter<float> getter, DOSetter<float> setter, float endValue, float duration)
        {
            return TweenManager.Add(new ValueTweener<float>(getter, setter, endValue, duration, ValueMaths.Float));
        }

        /// <summary>Kills the tweens whose id or target is targetOrId. Returns how many.</summary>
        public static int Kill(object targetOrId, bool complete = false)
        {
            int n = 0;
            foreach (Tween t in TweenManager.Matching(targetOrId))
            {
                if (complete) t.DoComplete(false);
                if (t.active) t.DoKill();
                n++;
            }
            return n;
        }

        public static bool IsTweening(object targetOrId, bool alsoCheckIfIsPlaying = false)
        {
            foreach (Tween t in TweenManager.Matching(targetOrId))
            {
                if (!alsoCheckIfIsPlaying || t.isPlaying) return true;
            }
            return false;
        }

        public static int CompleteAll(bool withCallbacks = false)
        {
            int n = 0;
            foreach (Tween t in TweenManager.Snapshot())
            {
                if (!t.active || t.isComplete || t.loops < 0) continue;
                t.DoComplete(withCallbacks);
                n++;
            }
            return n;
        }

        public static int PlayAll()
        {
            int n = 0;
            foreach (Tween t in TweenManager.Snapshot())
            {
                if (!t.active || t.isPlaying || t.isComplete) continue;
                t.DoPlay();
                n++;
            }
            return n;
        }

        public static int TotalPlayingTweens()
        {
            int n = 0;
            foreach (Tween t in TweenManager.Snapshot())
            {
                if (t.active && t.isPlaying) n++;
            }
            return n;
        }
    }

    public static class DOVirtual
    {
        /// <summary>Calls callback after delay seconds (unscaled time unless ignoreTimeScale is false).</summary>
        public static Tween DelayedCall(float delay, TweenCallback callback, bool ignoreTimeScale = true)
        {
            Sequence s = DOTween.Sequence();
            s.DoAppendInterval(delay);
            s.onStepComplete = callback;
            s.isIndependentUpdate = ignoreTimeScale;
            return s;
        }
    }

    /// <summary>The root tweens, moved once a frame from EngineLoop.Tick, in the order they were made.</summary>
    internal static class TweenManager
    {
        static readonly List<Tween> tweens = new List<Tween>();
        static bool hooked;
        static int lastFrame;

        internal static void Hook()
        {
            // Subscribed, Update sees every frame. A gap (or the count going back) means EngineLoop.Reset (tests)
            // dropped the Tick subscribers: the old tweens go with it.
            int f = Time.frameCount;
            if (hooked && (f < lastFrame || f > lastFrame + 1)) tweens.Clear();
            lastFrame = f;
            hooked = true;
            // Remove-then-add keeps exactly one subscription.
            EngineLoop.Tick -= Update;
            EngineLoop.Tick += Update;
        }

        internal static T Add<T>(T t) where T : Tween
        {
            Hook();
            t.isPlaying = true;
            t.pendingOnPlay = true;
            t.delayComplete = t.delay <= 0f;
            tweens.Add(t);
            return t;
        }

        internal static void Remove(Tween t)
        {
            tweens.Remove(t);
        }

        internal static List<Tween> Snapshot()
        {
            return new List<Tween>(tweens);
        }

        internal static List<Tween> Matching(object targetOrId)
        {
            List<Tween> list = new List<Tween>();
            if (targetOrId == null) return list;
            foreach (Tween t in tweens)
            {
                if (!t.active) continue;
                if (ReferenceEquals(t.target, targetOrId) || Equals(t.id, targetOrId)) list.Add(t);
            }
            return list;
        }

        static void Update()
        {
            lastFrame = Time.frameCount;
            foreach (Tween t in Snapshot())
            {
                if (!t.active || !t.isPlaying) continue;
                if (t.dead || t.TargetDestroyed)
                {
                    t.DoKill();
                    continue;
                }
                float dt = (t.isIndependentUpdate ? Time.unscaledDeltaTime : Time.deltaTime) * t.timeScale;
                t.UpdateRoot(dt);
                if (t.dead && t.active) t.DoKill();
            }
        }
    }
}
