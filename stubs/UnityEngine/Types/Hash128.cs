// Stand-in for Unity's Hash128 value type (Parse of a hex string, compare, print).
using System;

namespace UnityEngine
{
    public struct Hash128 : IEquatable<Hash128>
    {
        ulong u64_0;
        ulong u64_1;

        public Hash128(ulong u64_0, ulong u64_1) { this.u64_0 = u64_0; this.u64_1 = u64_1; }

        // Reads up to 32 hex digits; characters that are not hex digits end the read (Unity answers a zero hash for such strings).
        public static Hash128 Parse(string hashString)
        {
            ulong a = 0, b = 0;
            if (hashString != null)
            {
                int n = 0;
                foreach (char ch in hashString)
                {
                    int v = Uri.IsHexDigit(ch) ? Convert.ToInt32(ch.ToString(), 16) : -1;
                    if (v < 0 || n >= 32) break;
                    if (n < 16) a = (a << 4) | (uint)v; else b = (b << 4) | (uint)v;
                    n++;
                }
            }
            return new Hash128(a, b);
        }

        public bool Equals(Hash128 o) { return u64_0 == o.u64_0 && u64_1 == o.u64_1; }
        public override bool Equals(object obj) { return obj is Hash128 h && Equals(h); }
        public override int GetHashCode() { return HashCode.Combine(u64_0, u64_1); }
        public override string ToString() { return u64_0.ToString("x16") + u64_1.ToString("x16"); }
    }
}
