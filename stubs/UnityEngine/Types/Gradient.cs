// Stand-in for Unity's Gradient: color keys and alpha keys, Evaluate blends linearly between keys.
using System;

namespace UnityEngine
{
    public struct GradientColorKey
    {
        public Color color;
        public float time;
        public GradientColorKey(Color col, float time) { color = col; this.time = time; }
    }

    public struct GradientAlphaKey
    {
        public float alpha;
        public float time;
        public GradientAlphaKey(float alpha, float time) { this.alpha = alpha; this.time = time; }
    }

    [Serializable]
    public class Gradient
    {
        GradientColorKey[] m_ColorKeys = { new GradientColorKey(Color.white, 0f), new GradientColorKey(Color.white, 1f) };
        GradientAlphaKey[] m_AlphaKeys = { new GradientAlphaKey(1f, 0f), new GradientAlphaKey(1f, 1f) };

        public GradientColorKey[] colorKeys
        {
            get { return (GradientColorKey[])m_ColorKeys.Clone(); }
            set { m_ColorKeys = Sorted(value, k => k.time); }
        }

        public GradientAlphaKey[] alphaKeys
        {
            get { return (GradientAlphaKey[])m_AlphaKeys.Clone(); }
            set { m_AlphaKeys = Sorted(value, k => k.time); }
        }

        public void SetKeys(GradientColorKey[] colorKeys, GradientAlphaKey[] alphaKeys)
        {
            this.colorKeys = colorKeys;
            this.alphaKeys = alphaKeys;
        }

        static T[] Sorted<T>(T[] keys, Func<T, float> time)
        {
            var copy = (T[])(keys ?? new T[0]).Clone();
            Array.Sort(copy, (p, q) => time(p).CompareTo(time(q)));
            return copy;
        }

        /// <summary>
        /// This stub always blends linearly between keys; it has no Gradient.mode, so Unity's Fixed
        /// mode, where each key's color holds until the next key, cannot be reproduced.
        /// </summary>
        public Color Evaluate(float time)
        {
            Color c = Color.white;
            if (m_ColorKeys.Length > 0)
            {
                int i = Find(m_ColorKeys.Length, k => m_ColorKeys[k].time, time, out float t);
                c = i + 1 < m_ColorKeys.Length ? Color.LerpUnclamped(m_ColorKeys[i].color, m_ColorKeys[i + 1].color, t)
                    : m_ColorKeys[i].color;
            }
            float a = 1f;
            if (m_AlphaKeys.Length > 0)
            {
                int i = Find(m_AlphaKeys.Length, k => m_AlphaKeys[k].time, time, out float t);
                a = i + 1 < m_AlphaKeys.Length ? Mathf.LerpUnclamped(m_AlphaKeys[i].alpha, m_AlphaKeys[i + 1].alpha, t)
                    : m_AlphaKeys[i].alpha;
            }
            c.a = a;
            return c;
        }

        // Index of the key at or before time (the last key past the end), and the blend towards the next key.
        static int Find(int count, Func<int, float> timeOf, float time, out float t)
        {
            t = 0f;
            if (time <= timeOf(0)) return 0;
            for (int i = 0; i + 1 < count; i++)
            {
                float t0 = timeOf(i), t1 = timeOf(i + 1);
                if (time <= t1)
                {
                    t = t1 > t0 ? (time - t0) / (t1 - t0) : 1f;
                    return i;
                }
            }
            return count - 1;
        }
    }


}
