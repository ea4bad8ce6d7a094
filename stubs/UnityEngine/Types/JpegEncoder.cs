// Part of the texture stand-in: a baseline JPEG encoder (YCbCr 4:4:4, tables of the JPEG standard, Annex K) for Texture2D.EncodeToJPG.
using System;
using System.IO;

namespace UnityEngine
{
    static class JpegEncoder
    {
        static readonly int[] ZigZag =
        {
            0, 1, 8, 16, 9, 2, 3, 10, 17, 24, 32, 25, 18, 11, 4, 5, 12, 19, 26, 33, 40, 48, 41, 34, 27, 20, 13, 6, 7, 14, 21, 28,
            35, 42, 49, 56, 57, 50, 43, 36, 29, 22, 15, 23, 30, 37, 44, 51, 58, 59, 52, 45, 38, 31, 39, 46, 53, 60, 61, 54, 47, 55, 62, 63
        };

        static readonly int[] LumQ =
        {
            16, 11, 10, 16, 24, 40, 51, 61, 12, 12, 14, 19, 26, 58, 60, 55, 14, 13, 16, 24, 40, 57, 69, 56, 14, 17, 22, 29, 51, 87, 80, 62,
            18, 22, 37, 56, 68, 109, 103, 77, 24, 35, 55, 64, 81, 104, 113, 92, 49, 64, 78, 87, 103, 121, 120, 101, 72, 92, 95, 98, 112, 100, 103, 99
        };

        static readonly int[] ChrQ =
        {
            17, 18, 24, 47, 99, 99, 99, 99, 18, 21, 26, 66, 99, 99, 99, 99, 24, 26, 56, 99, 99, 99, 99, 99, 47, 66, 99, 99, 99, 99, 99, 99,
            99, 99, 99, 99, 99, 99, 99, 99, 99, 99, 99, 99, 99, 99, 99, 99, 99, 99, 99, 99, 99, 99, 99, 99, 99, 99, 99, 99, 99, 99, 99, 99
        };

        static readonly byte[] DcLumBits = { 0, 1, 5, 1, 1, 1, 1, 1, 1, 0, 0, 0, 0, 0, 0, 0 };
        static readonly byte[] DcChrBits = { 0, 3, 1, 1, 1, 1, 1, 1, 1, 1, 1, 0, 0, 0, 0, 0 };
        static readonly byte[] DcVals = { 0, 1, 2, 3, 4, 5, 6, 7, 8, 9, 10, 11 };
        static readonly byte[] AcLumBits = { 0, 2, 1, 3, 3, 2, 4, 3, 5, 5, 4, 4, 0, 0, 1, 0x7d };
        static readonly byte[] AcLumVals =
        {
            0x01, 0x02, 0x03, 0x00, 0x04, 0x11, 0x05, 0x12, 0x21, 0x31, 0x41, 0x06, 0x13, 0x51, 0x61, 0x07,
            0x22, 0x71, 0x14, 0x32, 0x81, 0x91, 0xa1, 0x08, 0x23, 0x42, 0xb1, 0xc1, 0x15, 0x52, 0xd1, 0xf0,
            0x24, 0x33, 0x62, 0x72, 0x82, 0x09, 0x0a, 0x16, 0x17, 0x18, 0x19, 0x1a, 0x25, 0x26, 0x27, 0x28,
            0x29, 0x2a, 0x34, 0x35, 0x36, 0x37, 0x38, 0x39, 0x3a, 0x43, 0x44, 0x45, 0x46, 0x47, 0x48, 0x49,
            0x4a, 0x53, 0x54, 0x55, 0x56, 0x57, 0x58, 0x59, 0x5a, 0x63, 0x64, 0x65, 0x66, 0x67, 0x68, 0x69,
            0x6a, 0x73, 0x74, 0x75, 0x76, 0x77, 0x78, 0x79, 0x7a, 0x83, 0x84, 0x85, 0x86, 0x87, 0x88, 0x89,
            0x8a, 0x92, 0x93, 0x94, 0x95, 0x96, 0x97, 0x98, 0x99, 0x9a, 0xa2, 0xa3, 0xa4, 0xa5, 0xa6, 0xa7,
            0xa8, 0xa9, 0xaa, 0xb2, 0xb3, 0xb4, 0xb5, 0xb6, 0xb7, 0xb8, 0xb9, 0xba, 0xc2, 0xc3, 0xc4, 0xc5,
            0xc6, 0xc7, 0xc8, 0xc9, 0xca, 0xd2, 0xd3, 0xd4, 0xd5, 0xd6, 0xd7, 0xd8, 0xd9, 0xda, 0xe1, 0xe2,
            0xe3, 0xe4, 0xe5, 0xe6, 0xe7, 0xe8, 0xe9, 0xea, 0xf1, 0xf2, 0xf3, 0xf4, 0xf5, 0xf6, 0xf7, 0xf8,
            0xf9, 0xfa
        };
        static readonly byte[] AcChrBits = { 0, 2, 1, 2, 4, 4, 3, 4, 7, 5, 4, 4, 0, 1, 2, 0x77 };
        static readonly byte[] AcChrVals =
        {
            0x00, 0x01, 0x02, 0x03, 0x11, 0x04, 0x05, 0x21, 0x31, 0x06, 0x12, 0x41, 0x51, 0x07, 0x61, 0x71,
            0x13, 0x22, 0x32, 0x81, 0x08, 0x14, 0x42, 0x91, 0xa1, 0xb1, 0xc1, 0x09, 0x23, 0x33, 0x52, 0xf0,
            0x15, 0x62, 0x72, 0xd1, 0x0a, 0x16, 0x24, 0x34, 0xe1, 0x25, 0xf1, 0x17, 0x18, 0x19, 0x1a, 0x26,
            0x27, 0x28, 0x29, 0x2a, 0x35, 0x36, 0x37, 0x38, 0x39, 0x3a, 0x43, 0x44, 0x45, 0x46, 0x47, 0x48,
            0x49, 0x4a, 0x53, 0x54, 0x55, 0x56, 0x57, 0x58, 0x59, 0x5a, 0x63, 0x64, 0x65, 0x66, 0x67, 0x68,
            0x69, 0x6a, 0x73, 0x74, 0x75, 0x76, 0x77, 0x78, 0x79, 0x7a, 0x82, 0x83, 0x84, 0x85, 0x86, 0x87,
            0x88, 0x89, 0x8a, 0x92, 0x93, 0x94, 0x95, 0x96, 0x97, 0x98, 0x99, 0x9a, 0xa2, 0xa3, 0xa4, 0xa5,
            0xa6, 0xa7, 0xa8, 0xa9, 0xaa, 0xb2, 0xb3, 0xb4, 0xb5, 0xb6, 0xb7, 0xb8, 0xb9, 0xba, 0xc2, 0xc3,
            0xc4, 0xc5, 0xc6, 0xc7, 0xc8, 0xc9, 0xca, 0xd2, 0xd3, 0xd4, 0xd5, 0xd6, 0xd7, 0xd8, 0xd9, 0xda,
            0xe2, 0xe3, 0xe4, 0xe5, 0xe6, 0xe7, 0xe8, 0xe9, 0xea, 0xf2, 0xf3, 0xf4, 0xf5, 0xf6, 0xf7, 0xf8,
            0xf9, 0xfa
        };

        struct Huff { public int[] code; public int[] len; }

        static Huff Build(byte[] bits, byte[] vals)
        {
            var h = new Huff { code = new int[256], len = new int[256] };
            int code = 0, k = 0;
            for (int l = 1; l <= 16; l++)
            {
                for (int i = 0; i < bits[l - 1]; i++) { h.code[vals[k]] = code; h.len[vals[k]] = l; k++; code++; }
                code <<= 1;
            }
            return h;
        }

        static readonly double[,] Cos = MakeCos();
        static double[,] MakeCos()
        {
            var c = new double[8, 8];
            for (int u = 0; u < 8; u++)
                for (int x = 0; x < 8; x++)
                    c[u, x] = Math.Cos((2 * x + 1) * u * Math.PI / 16) * (u == 0 ? Math.Sqrt(0.5) : 1.0) * 0.5;
            return c;
        }

        class BitWriter
        {
            public readonly MemoryStream Out = new MemoryStream();
            int acc, n;
            public void Write(int code, int len)
            {
                for (int i = len - 1; i >= 0; i--)
                {
                    acc = (acc << 1) | ((code >> i) & 1);
                    if (++n == 8) { Out.WriteByte((byte)acc); if (acc == 0xFF) Out.WriteByte(0); acc = 0; n = 0; }
                }
            }
            public void Flush() { while (n != 0) Write(1, 1); }
        }

        static int[] ScaleQ(int[] table, int quality)
        {
            quality = Math.Max(1, Math.Min(100, quality));
            int scale = quality < 50 ? 5000 / quality : 200 - quality * 2;
            var q = new int[64];
            for (int i = 0; i < 64; i++) q[i] = Math.Max(1, Math.Min(255, (table[i] * scale + 50) / 100));
            return q;
        }

        /// <summary>
        /// The output is a baseline JFIF stream built entirely by this code, so its bytes need not
        /// match what Unity's own EncodeToJPG writes for the same pixels and quality.
        /// </summary>
        public static byte[] Encode(int w, int h, Color32[] px, int quality)
        {
            int[] ql = ScaleQ(LumQ, quality), qc = ScaleQ(ChrQ, quality);
            Huff dcl = Build(DcLumBits, DcVals), dcc = Build(DcChrBits, DcVals), acl = Build(AcLumBits, AcLumVals), acc = Build(AcChrBits, AcChrVals);
            var o = new MemoryStream();
            o.Write(new byte[] { 0xFF, 0xD8, 0xFF, 0xE0, 0, 16, (byte)'J', (byte)'F', (byte)'I', (byte)'F', 0, 1, 1, 0, 0, 1, 0, 1, 0, 0 });
            o.Write(new byte[] { 0xFF, 0xDB, 0, 132 });
            o.WriteByte(0); for (int i = 0; i < 64; i++) o.WriteByte((byte)ql[ZigZag[i]]);
            o.WriteByte(1); for (int i = 0; i < 64; i++) o.WriteByte((byte)qc[ZigZag[i]]);
            o.Write(new byte[] { 0xFF, 0xC0, 0, 17, 8, (byte)(h >> 8), (byte)h, (byte)(w >> 8), (byte)w, 3, 1, 0x11, 0, 2, 0x11, 1, 3, 0x11, 1 });
            WriteDht(o, 0x00, DcLumBits, DcVals); WriteDht(o, 0x10, AcLumBits, AcLumVals);
            WriteDht(o, 0x01, DcChrBits, DcVals); WriteDht(o, 0x11, AcChrBits, AcChrVals);
            o.Write(new byte[] { 0xFF, 0xDA, 0, 12, 3, 1, 0x00, 2, 0x11, 3, 0x11, 0, 63, 0 });

            var bw = new BitWriter();
            var Y = new double[64]; var Cb = new double[64]; var Cr = new double[64];
            int predY = 0, predCb = 0, predCr = 0;
            for (int by = 0; by < h; by += 8)
                for (int bx = 0; bx < w; bx += 8)
                {
                    for (int j = 0; j < 8; j++)
                        for (int i = 0; i < 8; i++)
                        {
                            int x = Math.Min(bx + i, w - 1), y = Math.Min(by + j, h - 1);
                            Color32 c = px[(h - 1 - y) * w + x]; // JPEG rows go top-down
                            double r = c.r, g = c.g, b = c.b;
                            Y[j * 8 + i] = 0.299 * r + 0.587 * g + 0.114 * b - 128;
                            Cb[j * 8 + i] = -0.168736 * r - 0.331264 * g + 0.5 * b;
                            Cr[j * 8 + i] = 0.5 * r - 0.418688 * g - 0.081312 * b;
                        }
                    predY = Block(bw, Y, ql, predY, dcl, acl);
                    predCb = Block(bw, Cb, qc, predCb, dcc, acc);
                    predCr = Block(bw, Cr, qc, predCr, dcc, acc);
                }
            bw.Flush();
            bw.Out.Position = 0; bw.Out.CopyTo(o);
            o.WriteByte(0xFF); o.WriteByte(0xD9);
            return o.ToArray();
        }

        static void WriteDht(Stream o, int classId, byte[] bits, byte[] vals)
        {
            int len = 2 + 1 + 16 + vals.Length;
            o.WriteByte(0xFF); o.WriteByte(0xC4); o.WriteByte((byte)(len >> 8)); o.WriteByte((byte)len);
            o.WriteByte((byte)classId); o.Write(bits, 0, 16); o.Write(vals, 0, vals.Length);
        }

        static int Category(int v) { v = Math.Abs(v); int n = 0; while (v > 0) { n++; v >>= 1; } return n; }
        static int Bits(int v, int size) { return v >= 0 ? v : v + (1 << size) - 1; }

        static int Block(BitWriter bw, double[] f, int[] q, int pred, Huff dc, Huff ac)
        {
            var tmp = new double[64];
            for (int y = 0; y < 8; y++)
                for (int u = 0; u < 8; u++)
                {
                    double s = 0; for (int x = 0; x < 8; x++) s += f[y * 8 + x] * Cos[u, x];
                    tmp[y * 8 + u] = s;
                }
            var coef = new int[64];
            for (int v = 0; v < 8; v++)
                for (int u = 0; u < 8; u++)
                {
                    double s = 0; for (int y = 0; y < 8; y++) s += tmp[y * 8 + u] * Cos[v, y];
                    coef[v * 8 + u] = (int)Math.Round(s / q[v * 8 + u]);
                }
            int diff = coef[0] - pred, cat = Category(diff);
            bw.Write(dc.code[cat], dc.len[cat]);
            if (cat > 0) bw.Write(Bits(diff, cat), cat);
            int run = 0;
            for (int k = 1; k < 64; k++)
            {
                int v = coef[ZigZag[k]];
                if (v == 0) { run++; continue; }
                while (run >= 16) { bw.Write(ac.code[0xF0], ac.len[0xF0]); run -= 16; }
                int c = Category(v), sym = (run << 4) | c;
                bw.Write(ac.code[sym], ac.len[sym]);
                bw.Write(Bits(v, c), c);
                run = 0;
            }
            if (run > 0) bw.Write(ac.code[0], ac.len[0]);
            return coef[0];
        }
    }
}
