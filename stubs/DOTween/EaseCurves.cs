// Stand-in for DOTween (Demigiant): the ease curves, as functions of normalised time (0..1 -> 0..1, with overshoot where the curve has it).
using System;

namespace DG.Tweening.Plugins
{
    public static class EaseCurves
    {
        const float HalfPi = (float)(Math.PI / 2);
        const float Pi = (float)Math.PI;

        public static float Evaluate(Ease ease, float t, float overshootOrAmplitude, float period)
        {
            if (ease == Ease.Unset) ease = DOTween.defaultEaseType;
            if (ease == Ease.Unset) ease = Ease.OutQuad;
            float s = overshootOrAmplitude;
            switch (ease)
            {
                case Ease.Linear: return t;
                case Ease.InSine: return 1f - (float)Math.Cos(t * HalfPi);
                case Ease.OutSine: return (float)Math.Sin(t * HalfPi);
                case Ease.InOutSine: return -0.5f * ((float)Math.Cos(Pi * t) - 1f);
                case Ease.InQuad: return In(t, 2);
                case Ease.OutQuad: return Out(t, 2);
                case Ease.InOutQuad: return InOut(t, 2);
                case Ease.InCubic: return In(t, 3);
                case Ease.OutCubic: return Out(t, 3);
                case Ease.InOutCubic: return InOut(t, 3);
                case Ease.InQuart: return In(t, 4);
                case Ease.OutQuart: return Out(t, 4);
                case Ease.InOutQuart: return InOut(t, 4);
                case Ease.InQuint: return In(t, 5);
                case Ease.OutQuint: return Out(t, 5);
                case Ease.InOutQuint: return InOut(t, 5);
                case Ease.InExpo: return t <= 0f ? 0f : (float)Math.Pow(2, 10 * (t - 1));
                case Ease.OutExpo: return t >= 1f ? 1f : 1f - (float)Math.Pow(2, -10 * t);
                case Ease.InOutExpo:
                    if (t <= 0f) return 0f;
                    if (t >= 1f) return 1f;
                    return t < 0.5f ? 0.5f * (float)Math.Pow(2, 20 * t - 10) : 1f - 0.5f * (float)Math.Pow(2, -20 * t + 10);
                case Ease.InCirc: return 1f - (float)Math.Sqrt(Math.Max(0, 1 - t * t));
                case Ease.OutCirc: return (float)Math.Sqrt(Math.Max(0, 1 - (t - 1) * (t - 1)));
                case Ease.InOutCirc:
                    return t < 0.5f
                        ? 0.5f * (1f - (float)Math.Sqrt(Math.Max(0, 1 - 4 * t * t)))
                        : 0.5f * ((float)Math.Sqrt(Math.Max(0, 1 - (2 * t - 2) * (2 * t - 2))) + 1f);
                case Ease.InElastic: return Elastic(t, s, period, 0);
                case Ease.OutElastic: return Elastic(t, s, period, 1);
                case Ease.InOutElastic: return Elastic(t, s, period, 2);
                case Ease.InBack: return t * t * ((s + 1) * t - s);
                case Ease.OutBack: { float u = t - 1; return u * u * ((s + 1) * u + s) + 1; }
                case Ease.InOutBack:
                {
                    float s2 = s * 1.525f;
                    if (t < 0.5f) { float u = 2 * t; return 0.5f * (u * u * ((s2 + 1) * u - s2)); }
                    else { float u = 2 * t - 2; return 0.5f * (u * u * ((s2 + 1) * u + s2) + 2); }
                }
                case Ease.InBounce: return 1f - OutBounce(1f - t);
                case Ease.OutBounce: return OutBounce(t);
                case Ease.InOutBounce: return t < 0.5f ? 0.5f * (1f - OutBounce(1f - 2 * t)) : 0.5f * OutBounce(2 * t - 1) + 0.5f;
                // None of the Flash curves here use the period argument; DOTween reads period for
                // them as the power that weakens or strengthens the flashes over time.
                case Ease.Flash: return Flash(t, s);
                case Ease.InFlash: { float f = Flash(t, s); return t + (f - t) * t; }
                case Ease.OutFlash: { float f = Flash(t, s); return t + (f - t) * (1f - t); }
                case Ease.InOutFlash: { float f = Flash(t, s); return t + (f - t) * (float)Math.Sin(Pi * t); }
                default: return Out(t, 2);
            }
        }

        static float In(float t, int p) { return (float)Math.Pow(t, p); }
        static float Out(float t, int p) { return 1f - (float)Math.Pow(1 - t, p); }
        static float InOut(float t, int p)
        {
            return t < 0.5f ? (float)Math.Pow(2, p - 1) * (float)Math.Pow(t, p) : 1f - (float)Math.Pow(-2 * t + 2, p) / 2f;
        }

        static float OutBounce(float t)
        {
            const float n1 = 7.5625f, d1 = 2.75f;
            if (t < 1 / d1) return n1 * t * t;
            if (t < 2 / d1) { t -= 1.5f / d1; return n1 * t * t + 0.75f; }
            if (t < 2.5f / d1) { t -= 2.25f / d1; return n1 * t * t + 0.9375f; }
            t -= 2.625f / d1;
            return n1 * t * t + 0.984375f;
        }

        // mode 0 = in, 1 = out, 2 = in-out
        static float Elastic(float t, float amplitude, float period, int mode)
        {
            if (t <= 0f) return 0f;
            if (t >= 1f) return 1f;
            float p = period > 0 ? period : (mode == 2 ? 0.45f : 0.3f);
            float a = amplitude;
            float s;
            if (a < 1f) { a = 1f; s = p / 4; }
            else s = p / (2 * Pi) * (float)Math.Asin(1 / a);
            if (mode == 0)
            {
                float u = t - 1;
                return -(a * (float)Math.Pow(2, 10 * u) * (float)Math.Sin((u - s) * (2 * Pi) / p));
            }
            if (mode == 1)
            {
                return a * (float)Math.Pow(2, -10 * t) * (float)Math.Sin((t - s) * (2 * Pi) / p) + 1;
            }
            float v = 2 * t - 1;
            if (v < 0) return -0.5f * (a * (float)Math.Pow(2, 10 * v) * (float)Math.Sin((v - s) * (2 * Pi) / p));
            return a * (float)Math.Pow(2, -10 * v) * (float)Math.Sin((v - s) * (2 * Pi) / p) * 0.5f + 1;
        }

        // Swings between start and end a few times (about overshootOrAmplitude flashes) and ends on the end value.
        static float Flash(float t, float flashes)
        {
            // The count is rounded and raised to at least one, and 2n-1 is always odd, so t = 1
            // gives 0.5 * (1 - cos(odd * pi)) = 1 and every Flash ends on the end value; in
            // DOTween an even flash count ends on the start value.
            int n = Math.Max(1, (int)Math.Round(flashes));
            return 0.5f * (1f - (float)Math.Cos(Pi * (2 * n - 1) * t));
        }
    }
}
