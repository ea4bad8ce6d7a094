// Stand-in for DOTween (Demigiant): the chained settings (SetEase, SetLoops, OnComplete...), Sequence building and tween control.
using System;
using UnityEngine;

namespace DG.Tweening
{
    public static class TweenSettingsExtensions
    {
        public static T SetId<T>(this T t, object id) where T : Tween
        {
            if (t != null && t.active) t.id = id;
            return t;
        }

        public static T SetLoops<T>(this T t, int loops) where T : Tween
        {
            if (t == null || !t.active || t.startupDone) return t;
            t.loops = loops < 0 ? -1 : (loops == 0 ? 1 : loops);
            return t;
        }

        public static T SetLoops<T>(this T t, int loops, LoopType loopType) where T : Tween
        {
            if (t == null || !t.active || t.startupDone) return t;
            t.loops = loops < 0 ? -1 : (loops == 0 ? 1 : loops);
            t.loopType = loopType;
            return t;
        }

        public static T SetEase<T>(this T t, Ease ease) where T : Tween
        {
            if (t == null || !t.active) return t;
            t.easeType = ease;
            t.easeOvershootOrAmplitude = DOTween.defaultEaseOvershootOrAmplitude;
            t.easePeriod = DOTween.defaultEasePeriod;
            return t;
        }

        public static T SetDelay<T>(this T t, float delay) where T : Tween
        {
            if (t == null || !t.active || t.startupDone || t.IsNested) return t;
            t.delay = delay;
            t.elapsedDelay = 0f;
            t.delayComplete = delay <= 0f;
            return t;
        }

        public static T SetRelative<T>(this T t, bool isRelative = true) where T : Tween
        {
            if (t == null || !t.active || t.startupDone || t is Sequence) return t;
            t.isRelative = isRelative;
            return t;
        }

        public static T OnStart<T>(this T t, TweenCallback action) where T : Tween
        {
            if (t != null && t.active) t.onStart = action;
            return t;
        }

        public static T OnPlay<T>(this T t, TweenCallback action) where T : Tween
        {
            if (t != null && t.active) t.onPlay = action;
            return t;
        }

        public static T OnStepComplete<T>(this T t, TweenCallback action) where T : Tween
        {
            if (t != null && t.active) t.onStepComplete = action;
            return t;
        }

        public static T OnComplete<T>(this T t, TweenCallback action) where T : Tween
        {
            if (t != null && t.active) t.onComplete = action;
            return t;
        }

        // Path tweens: closePath joins the last waypoint back to the start.
        public static Tweener SetOptions(this Tweener t, bool closePath)
        {
            PathTweener p = t as PathTweener;
            if (p != null && p.active && !p.startupDone) p.options.isClosedPath = closePath;
            return t;
        }

        public static Sequence Append(this Sequence s, Tween t)
        {
            if (s == null || !s.active || s.startupDone) return s;
            return s.DoInsert(s.duration, t);
        }

        public static Sequence Insert(this Sequence s, float atPosition, Tween t)
        {
            if (s == null || !s.active || s.startupDone) return s;
            return s.DoInsert(atPosition, t);
        }

        public static Sequence AppendInterval(this Sequence s, float interval)
        {
            if (s == null || !s.active || s.startupDone) return s;
            return s.DoAppendInterval(interval);
        }

        public static Sequence AppendCallback(this Sequence s, TweenCallback callback)
        {
            if (s == null || !s.active || s.startupDone || callback == null) return s;
            return s.DoInsertCallback(s.duration, callback);
        }

        public static Sequence InsertCallback(this Sequence s, float atPosition, TweenCallback callback)
        {
            if (s == null || !s.active || s.startupDone || callback == null) return s;
            return s.DoInsertCallback(atPosition, callback);
        }
    }

    public static class TweenExtensions
    {
        public static T Play<T>(this T t) where T : Tween
        {
            if (t != null) t.DoPlay();
            return t;
        }

        public static T Pause<T>(this T t) where T : Tween
        {
            if (t != null) t.DoPause();
            return t;
        }

        public static void Complete(this Tween t, bool withCallbacks)
        {
            if (t != null) t.DoComplete(withCallbacks);
        }

        public static void Kill(this Tween t, bool complete = false)
        {
            if (t == null || !t.active) return;
            if (complete) t.DoComplete(false);
            t.DoKill();
        }

        public static bool IsActive(this Tween t)
        {
            return t != null && t.active;
        }

        /// <summary>In a coroutine: waits until the tween is complete or killed.</summary>
        public static CustomYieldInstruction WaitForCompletion(this Tween t)
        {
            // DOTween starts a coroutine on its own component and returns that; this stub instead
            // hands back a CustomYieldInstruction that Unity checks once per frame from the
            // caller's coroutine, and it stops waiting when the tween is killed or complete.
            return new WaitForTweenCompletion(t);
        }

        sealed class WaitForTweenCompletion : CustomYieldInstruction
        {
            readonly Tween tween;

            public WaitForTweenCompletion(Tween tween) { this.tween = tween; }

            public override bool keepWaiting
            {
                get { return tween != null && tween.active && !tween.isComplete; }
            }
        }
    }
}
