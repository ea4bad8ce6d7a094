// Stand-in for DOTween (Demigiant): tweeners that move a value through a getter/setter (plain values, punch/shake curves, paths).
using System;
using System.Collections.Generic;
using UnityEngine;
using DG.Tweening.Core;
using DG.Tweening.Plugins.Options;

namespace DG.Tweening
{
    internal abstract class ValueMath<T>
    {
        public abstract T Add(T a, T b);
        public abstract T Sub(T a, T b);
        public abstract T Lerp(T start, T change, float e);
        public virtual T Snap(T v) { return v; }
    }

    internal static class ValueMaths
    {
        public static readonly ValueMath<float> Float = new FloatMath();
        public static readonly ValueMath<Vector2> Vector2 = new Vector2Math();
        public static readonly ValueMath<Vector3> Vector3 = new Vector3Math();
        public static readonly ValueMath<Color> Color = new ColorMath();

        sealed class FloatMath : ValueMath<float>
        {
            public override float Add(float a, float b) { return a + b; }
            public override float Sub(float a, float b) { return a - b; }
            public override float Lerp(float s, float c, float e) { return s + c * e; }
            public override float Snap(float v) { return (float)Math.Round(v); }
        }

        sealed class Vector2Math : ValueMath<UnityEngine.Vector2>
        {
            public override UnityEngine.Vector2 Add(UnityEngine.Vector2 a, UnityEngine.Vector2 b) { return a + b; }
            public override UnityEngine.Vector2 Sub(UnityEngine.Vector2 a, UnityEngine.Vector2 b) { return a - b; }
            public override UnityEngine.Vector2 Lerp(UnityEngine.Vector2 s, UnityEngine.Vector2 c, float e) { return s + c * e; }
            public override UnityEngine.Vector2 Snap(UnityEngine.Vector2 v) { return new UnityEngine.Vector2((float)Math.Round(v.x), (float)Math.Round(v.y)); }
        }

        sealed class Vector3Math : ValueMath<UnityEngine.Vector3>
        {
            public override UnityEngine.Vector3 Add(UnityEngine.Vector3 a, UnityEngine.Vector3 b) { return a + b; }
            public override UnityEngine.Vector3 Sub(UnityEngine.Vector3 a, UnityEngine.Vector3 b) { return a - b; }
            public override UnityEngine.Vector3 Lerp(UnityEngine.Vector3 s, UnityEngine.Vector3 c, float e) { return s + c * e; }
            public override UnityEngine.Vector3 Snap(UnityEngine.Vector3 v) { return new UnityEngine.Vector3((float)Math.Round(v.x), (float)Math.Round(v.y), (float)Math.Round(v.z)); }
        }

        sealed class ColorMath : ValueMath<UnityEngine.Color>
        {
            public override UnityEngine.Color Add(UnityEngine.Color a, UnityEngine.Color b) { return a + b; }
            public override UnityEngine.Color Sub(UnityEngine.Color a, UnityEngine.Color b) { return a - b; }
            public override UnityEngine.Color Lerp(UnityEngine.Color s, UnityEngine.Color c, float e) { return s + c * e; }
        }
    }

    /// <summary>Base of the getter/setter tweeners: the setter is skipped once the target is gone.</summary>
    internal abstract class SetterTweener<T> : Tweener
    {
        protected readonly DOGetter<T> getter;
        protected readonly DOSetter<T> setter;

        protected SetterTweener(DOGetter<T> getter, DOSetter<T> setter, float duration)
        {
            this.getter = getter;
            this.setter = setter;
            this.duration = duration > 0f ? duration : 0f;
        }

        protected T Get()
        {
            if (dead || TargetDestroyed || getter == null) { dead = true; return default(T); }
            try
            {
                return getter();
            }
            catch (Exception e)
            {
                Stop(e);
                return default(T);
            }
        }

        protected void Set(T v)
        {
            if (dead) return;
            if (TargetDestroyed) { dead = true; return; }
            try
            {
                setter(v);
            }
            catch (Exception e)
            {
                Stop(e);
            }
        }

        void Stop(Exception e)
        {
            dead = true;
            Debug.LogWarning("DOTween: a tween's target failed (" + e.GetType().Name + ": " + e.Message + "); the tween stops");
        }
    }

    /// <summary>From the start value (read at startup) to the end value.</summary>
    internal sealed class ValueTweener<T> : SetterTweener<T>
    {
        readonly ValueMath<T> math;
        readonly bool hasStart;
        T endInput, start, originalStart, change;
        internal bool snapping;
        internal Func<T, T, T> adjustChange;   // (start, change) -> change, e.g. the short way round for rotations

        internal ValueTweener(DOGetter<T> getter, DOSetter<T> setter, T endValue, float duration, ValueMath<T> math)
            : base(getter, setter, duration)
        {
            this.math = math;
            endInput = endValue;
        }

        // Virtual tween: from a given start value (no getter).
        internal ValueTweener(DOSetter<T> setter, T startValue, T endValue, float duration, ValueMath<T> math)
            : base(null, setter, duration)
        {
            this.math = math;
            endInput = endValue;
            start = startValue;
            hasStart = true;
        }

        internal override void Startup()
        {
            if (!hasStart) start = Get();
            originalStart = start;
            ComputeChange();
        }

        void ComputeChange()
        {
            T end = isRelative ? math.Add(start, endInput) : endInput;
            change = math.Sub(end, start);
            if (adjustChange != null) change = adjustChange(start, change);
        }

        internal override void ApplySegment(int loopIndex, float toPos, bool forward, bool callbacks)
        {
            T v = math.Lerp(start, change, EasedAt(loopIndex, toPos));
            Set(snapping ? math.Snap(v) : v);
        }

        internal override void NextLoop()
        {
            if (loopType == LoopType.Incremental) start = math.Add(start, change);
        }

        internal override void RewindValues()
        {
            if (!startupDone) return;
            start = originalStart;
            base.RewindValues();
        }

        internal override void ChangeEnd(object newEndValue, bool snapStartValue)
        {
            endInput = newEndValue is T ? (T)newEndValue : (T)Convert.ChangeType(newEndValue, typeof(T), System.Globalization.CultureInfo.InvariantCulture);
            if (!startupDone) return;
            if (snapStartValue && !hasStart) start = Get();
            originalStart = start;
            ComputeChange();
        }
    }

    /// <summary>Around the start value: start + offset(eased time), back at start at the end (punch, shake).</summary>
    internal sealed class OffsetTweener : SetterTweener<Vector3>
    {
        readonly Func<float, Vector3> offset;
        Vector3 start;

        internal OffsetTweener(DOGetter<Vector3> getter, DOSetter<Vector3> setter, float duration, Func<float, Vector3> offset)
            : base(getter, setter, duration)
        {
            this.offset = offset;
            easeType = Ease.Linear;
        }

        internal override void Startup() { start = Get(); }

        internal override void ApplySegment(int loopIndex, float toPos, bool forward, bool callbacks)
        {
            Set(start + offset(EasedAt(loopIndex, toPos)));
        }

        internal override void ChangeEnd(object newEndValue, bool snapStartValue) { }

        // Punch: swings towards the punch and back, `vibrato` times, dying out; elasticity scales the swing past the start.
        internal static Func<float, Vector3> Punch(Vector3 punch, int vibrato, float elasticity)
        {
            // DOTween builds a punch from a set of precomputed points; this stub uses one smooth
            // curve, sin(u·π·n)·(1−u). With vibrato 2 that gives an offset of 0.75·punch at u =
            // 0.25 and −0.25·elasticity·punch at u = 0.75.
            int n = Math.Max(1, vibrato);
            return u =>
            {
                if (u >= 1f) return Vector3.zero;
                float s = (float)Math.Sin(u * Math.PI * n) * (1f - u);
                if (s < 0f) s *= elasticity;
                return punch * s;
            };
        }

        // Shake: random offsets within strength, about vibrato per second, joined by straight lines, ending at zero.
        internal static Func<float, Vector3> Shake(float duration, Vector3 strength, int vibrato, float randomness, bool fadeOut)
        {
            int n = Math.Max(2, (int)Math.Round(vibrato * Math.Max(duration, 0.01f)));
            Vector3[] keys = new Vector3[n + 1];
            // DOTween treats randomness as an angle in degrees for each new shake direction. Here
            // it only blends each axis from a strict alternation toward an independent random
            // value in −1..1. At 0 the keys swing between −strength and +strength, times the fade.
            // At 180 they are fully random.
            float spread = Mathf.Clamp(randomness, 0f, 180f) / 180f;
            for (int i = 1; i < n; i++)
            {
                float sign = (i & 1) == 0 ? 1f : -1f;
                float fade = fadeOut ? 1f - (float)i / n : 1f;
                keys[i] = new Vector3(
                    strength.x * fade * Mathf.Lerp(sign, UnityEngine.Random.Range(-1f, 1f), spread),
                    strength.y * fade * Mathf.Lerp(sign, UnityEngine.Random.Range(-1f, 1f), spread),
                    strength.z * fade * Mathf.Lerp(sign, UnityEngine.Random.Range(-1f, 1f), spread));
            }
            return u =>
            {
                float f = Mathf.Clamp01(u) * n;
                int i = Math.Min((int)f, n - 1);
                return keys[i] + (keys[i + 1] - keys[i]) * (f - i);
            };
        }
    }

    /// <summary>Along straight lines from the current position through the waypoints, at even speed.</summary>
    internal sealed class PathTweener : SetterTweener<Vector3>
    {
        /// <summary>
        /// DOTween can also tween along curved paths and turn the target to face along the path;
        /// this stub only knows straight segments and sets the position alone.
        /// </summary>
        readonly Vector3[] waypoints;
        internal PathOptions options;
        Vector3[] points;
        float[] lengths;
        float total;

        internal PathTweener(DOGetter<Vector3> getter, DOSetter<Vector3> setter, Vector3[] waypoints, float duration)
            : base(getter, setter, duration)
        {
            this.waypoints = waypoints ?? new Vector3[0];
        }

        internal override void Startup()
        {
            List<Vector3> p = new List<Vector3>();
            p.Add(Get());
            p.AddRange(waypoints);
            if (options.isClosedPath) p.Add(p[0]);
            points = p.ToArray();
            lengths = new float[points.Length];
            total = 0f;
            for (int i = 1; i < points.Length; i++)
            {
                total += (points[i] - points[i - 1]).magnitude;
                lengths[i] = total;
            }
        }

        internal override void ApplySegment(int loopIndex, float toPos, bool forward, bool callbacks)
        {
            if (points.Length == 1 || total <= 0f)
            {
                Set(points[points.Length - 1]);
                return;
            }
            float d = Mathf.Clamp01(EasedAt(loopIndex, toPos)) * total;
            int i = 1;
            while (i < points.Length - 1 && lengths[i] < d) i++;
            float seg = lengths[i] - lengths[i - 1];
            float t = seg > 0f ? (d - lengths[i - 1]) / seg : 1f;
            Set(points[i - 1] + (points[i] - points[i - 1]) * t);
        }

        internal override void ChangeEnd(object newEndValue, bool snapStartValue) { }
    }
}
