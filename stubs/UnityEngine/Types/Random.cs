// Stand-in for UnityEngine.Random: a System.Random underneath.
namespace UnityEngine
{
    public static class Random
    {
        static System.Random rng = new System.Random();
        static readonly object gate = new object();

        // Uniform in [0, 1], both ends included (as Unity's value).
        static double Next01() { lock (gate) return rng.Next(0, (1 << 24) + 1) / (double)(1 << 24); }

        // Max exclusive; if max <= min, min is returned (as when the range is empty).
        public static int Range(int min, int max)
        {
            if (max <= min) return min;
            lock (gate) return rng.Next(min, max);
        }

        // Both ends inclusive.
        public static float Range(float min, float max) { return min + (float)Next01() * (max - min); }

        public static float value { get { return (float)Next01(); } }

        public static Color ColorHSV(float hueMin, float hueMax, float saturationMin, float saturationMax, float valueMin, float valueMax)
        {
            return ColorHSV(hueMin, hueMax, saturationMin, saturationMax, valueMin, valueMax, 1f, 1f);
        }
        public static Color ColorHSV(float hueMin, float hueMax, float saturationMin, float saturationMax, float valueMin, float valueMax, float alphaMin, float alphaMax)
        {
            float h = Mathf.Lerp(hueMin, hueMax, value), s = Mathf.Lerp(saturationMin, saturationMax, value), v = Mathf.Lerp(valueMin, valueMax, value);
            Color c = Color.HSVToRGB(h, s, v, true);
            c.a = Mathf.Lerp(alphaMin, alphaMax, value);
            return c;
        }
    }
}
