// Stand-in for Unity's textures (Texture, Texture2D, RenderTexture, Sprite): pixels kept in memory, PNG read and written for real.
using System;
using System.IO;
using System.IO.Compression;

namespace UnityEngine
{
    /// <summary>
    /// Keeps texture pixels as Color32 in memory, bottom row first, and converts them to PNG or
    /// JPEG bytes and back, flipping row order for PNG. Texture2D makes its pixel array on first
    /// use and fills it with the blank colour. Every read or write goes through the Pixels
    /// property, which throws once LoadImage has marked the texture non-readable. LoadImage tries
    /// ImageCodec's PNG decoder and then its JPEG size reader, and takes the size and pixels from
    /// whichever succeeds; EncodeToPNG and EncodeToJPG hand the pixels to ImageCodec. Sprite keeps
    /// its rect and pivot in pixels and divides by pixelsPerUnit to get bounds in world units.
    /// </summary>
    public class Texture : Object
    {
        public virtual int width { get; set; }
        public virtual int height { get; set; }
    }

    public class Texture2D : Texture
    {
        // A new texture's pixels before anything is written (Unity's blank texture colour).
        static readonly Color32 Blank = new Color32(205, 205, 205, 205);

        int m_Width, m_Height;
        Color32[] m_Pixels; // row 0 is the bottom row, as in Unity; made on first use
        bool m_Readable = true;

        public Texture2D(int width, int height) : this(width, height, TextureFormat.RGBA32, true) { }
        public Texture2D(int width, int height, TextureFormat textureFormat, bool mipChain) : this(width, height, textureFormat, mipChain, false) { }
        /// <summary>
        /// textureFormat, mipChain and linear are ignored here and pixels are always held as
        /// Color32, whereas Unity creates the texture in the given format, with or without mipmaps.
        /// </summary>
        public Texture2D(int width, int height, TextureFormat textureFormat, bool mipChain, bool linear)
        {
            m_Width = Math.Max(1, width);
            m_Height = Math.Max(1, height);
        }

        // A blank asset, as a scene's placeholder would hold (64 x 64).
        public Texture2D() : this(64, 64) { }

        public override int width { get { return m_Width; } set { throw new UnityException("Texture2D.width is read-only"); } }
        public override int height { get { return m_Height; } set { throw new UnityException("Texture2D.height is read-only"); } }

        Color32[] Pixels
        {
            get
            {
                if (!m_Readable) throw new UnityException("Texture '" + name + "' is not readable, the texture memory can not be accessed from scripts.");
                if (m_Pixels == null)
                {
                    m_Pixels = new Color32[m_Width * m_Height];
                    for (int i = 0; i < m_Pixels.Length; i++) m_Pixels[i] = Blank;
                }
                return m_Pixels;
            }
        }

        /// <summary>
        /// Coordinates outside the texture are always clamped to the edge here, so GetPixelBilinear
        /// clamps as well; Unity clamps or repeats them according to the texture's wrap mode.
        /// </summary>
        public Color GetPixel(int x, int y)
        {
            x = Clamp(x, m_Width); y = Clamp(y, m_Height);
            return Pixels[y * m_Width + x];
        }

        static int Clamp(int v, int size) { return v < 0 ? 0 : v >= size ? size - 1 : v; }

        public Color GetPixelBilinear(float u, float v)
        {
            float fx = u * m_Width - 0.5f, fy = v * m_Height - 0.5f;
            int x0 = (int)Math.Floor(fx), y0 = (int)Math.Floor(fy);
            float tx = fx - x0, ty = fy - y0;
            Color a = Color.LerpUnclamped(GetPixel(x0, y0), GetPixel(x0 + 1, y0), tx);
            Color b = Color.LerpUnclamped(GetPixel(x0, y0 + 1), GetPixel(x0 + 1, y0 + 1), tx);
            return Color.LerpUnclamped(a, b, ty);
        }

        public Color32[] GetPixels32() { return (Color32[])Pixels.Clone(); }

        public void SetPixels32(Color32[] colors)
        {
            var p = Pixels;
            if (colors == null || colors.Length < p.Length) throw new ArgumentException("Texture2D.SetPixels32: array size is wrong");
            Array.Copy(colors, p, p.Length);
        }

        /// <summary>
        /// Does nothing here, since pixels are only ever read back from memory; Unity's Apply
        /// uploads the changed pixels to the GPU.
        /// </summary>
        public void Apply() { }

        // Reads from the active render target. Nothing is drawn here, so the screen is black.
        public void ReadPixels(Rect source, int destX, int destY) { ReadPixels(source, destX, destY, true); }
        public void ReadPixels(Rect source, int destX, int destY, bool recalculateMipMaps)
        {
            var black = new Color32(0, 0, 0, 255);
            for (int j = 0; j < (int)source.height; j++)
                for (int i = 0; i < (int)source.width; i++)
                {
                    int x = destX + i, y = destY + j;
                    if (x >= 0 && y >= 0 && x < m_Width && y < m_Height) Pixels[y * m_Width + x] = black;
                }
        }

        // PNG is decoded; for JPEG only the size is read (its pixels stay blank). Anything else fails, as in Unity.
        public bool LoadImage(byte[] data) { return LoadImage(data, false); }
        public bool LoadImage(byte[] data, bool markNonReadable)
        {
            if (data == null || data.Length == 0) return false;
            int w, h; Color32[] px;
            if (ImageCodec.TryDecodePng(data, out w, out h, out px) || ImageCodec.TryReadJpegSize(data, out w, out h, out px))
            {
                m_Width = w; m_Height = h; m_Pixels = px;
                m_Readable = !markNonReadable;
                return true;
            }
            // Unity leaves an 8x8 placeholder when the data is not an image.
            m_Width = 8; m_Height = 8; m_Pixels = null;
            return false;
        }

        public byte[] EncodeToPNG() { return ImageCodec.EncodePng(m_Width, m_Height, Pixels); }
        public byte[] EncodeToJPG() { return EncodeToJPG(75); }
        public byte[] EncodeToJPG(int quality) { return ImageCodec.EncodeJpeg(m_Width, m_Height, Pixels, quality); }
    }

    public class RenderTexture : Texture
    {
        public static RenderTexture active { get; set; }

        /// <summary>
        /// depth is ignored here, whereas in Unity it sets the bit depth of the depth buffer.
        /// </summary>
        public RenderTexture(int width, int height, int depth)
        {
            this.width = width; this.height = height;
        }
    }

    public class Sprite : Object
    {
        // A blank asset, as a scene's placeholder would hold: a 100 x 100 px sprite at 100 px per unit, pivot centred.
        public Sprite() : this(null, new Rect(0f, 0f, 100f, 100f), new Vector2(50f, 50f), 100f) { }

        Sprite(Texture2D texture, Rect rect, Vector2 pivotPx, float pixelsPerUnit)
        {
            m_Texture = texture;
            this.rect = rect;
            pivot = pivotPx;
            this.pixelsPerUnit = pixelsPerUnit <= 0f ? 100f : pixelsPerUnit;
        }

        Texture2D m_Texture;

        public Texture2D texture
        {
            get
            {
                if (m_Texture == null) m_Texture = new Texture2D((int)rect.width, (int)rect.height) { name = name };
                return m_Texture;
            }
        }

        public Rect rect { get; private set; }
        public Vector2 pivot { get; private set; }          // in pixels from the rect's bottom-left
        public float pixelsPerUnit { get; private set; }

        public Bounds bounds
        {
            get
            {
                Vector2 size = rect.size / pixelsPerUnit;
                Vector2 center = (rect.size * 0.5f - pivot) / pixelsPerUnit;
                return new Bounds(center, new Vector3(size.x, size.y, 0f));
            }
        }

        // pivot is given normalised (0..1), as in Unity.
        public static Sprite Create(Texture2D texture, Rect rect, Vector2 pivot) { return Create(texture, rect, pivot, 100f); }
        public static Sprite Create(Texture2D texture, Rect rect, Vector2 pivot, float pixelsPerUnit)
        {
            if (texture == null) return null;
            return new Sprite(texture, rect, new Vector2(pivot.x * rect.width, pivot.y * rect.height), pixelsPerUnit);
        }
    }

    // PNG encode/decode (zlib via System.IO.Compression) and a baseline JPEG encoder.
    static class ImageCodec
    {
        static readonly byte[] PngSig = { 0x89, 0x50, 0x4E, 0x47, 0x0D, 0x0A, 0x1A, 0x0A };

        public static byte[] EncodePng(int w, int h, Color32[] px)
        {
            var raw = new byte[h * (w * 4 + 1)];
            int o = 0;
            for (int row = h - 1; row >= 0; row--) // PNG rows go top-down
            {
                raw[o++] = 0;
                for (int x = 0; x < w; x++)
                {
                    Color32 c = px[row * w + x];
                    raw[o++] = c.r; raw[o++] = c.g; raw[o++] = c.b; raw[o++] = c.a;
                }
            }
            byte[] idat;
            using (var ms = new MemoryStream())
            {
                using (var z = new ZLibStream(ms, CompressionLevel.Fastest, true)) z.Write(raw, 0, raw.Length);
                idat = ms.ToArray();
            }
            using (var outp = new MemoryStream())
            {
                outp.Write(PngSig, 0, 8);
                var ihdr = new byte[13];
                WriteBE(ihdr, 0, (uint)w); WriteBE(ihdr, 4, (uint)h);
                ihdr[8] = 8; ihdr[9] = 6; // 8-bit RGBA
                WriteChunk(outp, "IHDR", ihdr);
                WriteChunk(outp, "IDAT", idat);
                WriteChunk(outp, "IEND", new byte[0]);
                return outp.ToArray();
            }
        }

        static void WriteBE(byte[] b, int o, uint v) { b[o] = (byte)(v >> 24); b[o + 1] = (byte)(v >> 16); b[o + 2] = (byte)(v >> 8); b[o + 3] = (byte)v; }
        static uint ReadBE(byte[] b, int o) { return (uint)(b[o] << 24 | b[o + 1] << 16 | b[o + 2] << 8 | b[o + 3]); }

        static void WriteChunk(Stream s, string type, byte[] data)
        {
            var len = new byte[4]; WriteBE(len, 0, (uint)data.Length); s.Write(len, 0, 4);
            var td = new byte[4 + data.Length];
            for (int i = 0; i < 4; i++) td[i] = (byte)type[i];
            Array.Copy(data, 0, td, 4, data.Length);
            s.Write(td, 0, td.Length);
            var crc = new byte[4]; WriteBE(crc, 0, Crc32(td)); s.Write(crc, 0, 4);
        }

        static uint[] crcTable;
        public static uint Crc32(byte[] data)
        {
            if (crcTable == null)
            {
                var t = new uint[256];
                for (uint n = 0; n < 256; n++)
                {
                    uint c = n;
                    for (int k = 0; k < 8; k++) c = (c & 1) != 0 ? 0xEDB88320u ^ (c >> 1) : c >> 1;
                    t[n] = c;
                }
                crcTable = t;
            }
            uint crc = 0xFFFFFFFFu;
            foreach (byte b in data) crc = crcTable[(crc ^ b) & 0xFF] ^ (crc >> 8);
            return crc ^ 0xFFFFFFFFu;
        }

        // 8-bit, non-interlaced PNGs (grey, RGB, palette, grey+alpha, RGBA) are decoded; other PNGs give their size with blank pixels.
        public static bool TryDecodePng(byte[] d, out int w, out int h, out Color32[] px)
        {
            w = h = 0; px = null;
            if (d.Length < 33) return false;
            for (int i = 0; i < 8; i++) if (d[i] != PngSig[i]) return false;
            int pos = 8, bitDepth = 0, colorType = 0, interlace = 0;
            byte[] palette = null, trns = null;
            var idat = new MemoryStream();
            while (pos + 8 <= d.Length)
            {
                int len = (int)ReadBE(d, pos);
                string type = System.Text.Encoding.ASCII.GetString(d, pos + 4, 4);
                int start = pos + 8;
                if (len < 0 || start + len > d.Length) break;
                if (type == "IHDR")
                {
                    w = (int)ReadBE(d, start); h = (int)ReadBE(d, start + 4);
                    bitDepth = d[start + 8]; colorType = d[start + 9]; interlace = d[start + 12];
                }
                else if (type == "PLTE") { palette = new byte[len]; Array.Copy(d, start, palette, 0, len); }
                else if (type == "tRNS") { trns = new byte[len]; Array.Copy(d, start, trns, 0, len); }
                else if (type == "IDAT") idat.Write(d, start, len);
                else if (type == "IEND") break;
                pos = start + len + 4;
            }
            if (w <= 0 || h <= 0) return false;
            px = new Color32[w * h];
            int channels = colorType == 0 ? 1 : colorType == 2 ? 3 : colorType == 3 ? 1 : colorType == 4 ? 2 : colorType == 6 ? 4 : 0;
            if (bitDepth != 8 || interlace != 0 || channels == 0) return true;
            int stride = w * channels;
            var raw = new byte[h * (stride + 1)];
            try
            {
                idat.Position = 0;
                using (var z = new ZLibStream(idat, CompressionMode.Decompress))
                {
                    int read = 0, n;
                    while (read < raw.Length && (n = z.Read(raw, read, raw.Length - read)) > 0) read += n;
                }
            }
            catch (InvalidDataException) { return true; }
            var prev = new byte[stride];
            var cur = new byte[stride];
            for (int y = 0; y < h; y++)
            {
                int f = raw[y * (stride + 1)];
                Array.Copy(raw, y * (stride + 1) + 1, cur, 0, stride);
                for (int i = 0; i < stride; i++)
                {
                    int a = i >= channels ? cur[i - channels] : 0, b = prev[i], c = i >= channels ? prev[i - channels] : 0;
                    int add = f == 1 ? a : f == 2 ? b : f == 3 ? (a + b) / 2 : f == 4 ? Paeth(a, b, c) : 0;
                    cur[i] = (byte)(cur[i] + add);
                }
                int row = h - 1 - y; // Unity's row 0 is the bottom
                for (int x = 0; x < w; x++)
                {
                    int s = x * channels;
                    Color32 col;
                    switch (colorType)
                    {
                        case 0: col = new Color32(cur[s], cur[s], cur[s], 255); break;
                        case 2: col = new Color32(cur[s], cur[s + 1], cur[s + 2], 255); break;
                        case 3:
                            int idx = cur[s];
                            col = palette != null && idx * 3 + 2 < palette.Length
                                ? new Color32(palette[idx * 3], palette[idx * 3 + 1], palette[idx * 3 + 2], trns != null && idx < trns.Length ? trns[idx] : (byte)255)
                                : new Color32(0, 0, 0, 255);
                            break;
                        case 4: col = new Color32(cur[s], cur[s], cur[s], cur[s + 1]); break;
                        default: col = new Color32(cur[s], cur[s + 1], cur[s + 2], cur[s + 3]); break;
                    }
                    px[row * w + x] = col;
                }
                var t = prev; prev = cur; cur = t;
            }
            return true;
        }

        static int Paeth(int a, int b, int c)
        {
            int p = a + b - c, pa = Math.Abs(p - a), pb = Math.Abs(p - b), pc = Math.Abs(p - c);
            return pa <= pb && pa <= pc ? a : pb <= pc ? b : c;
        }

        // JPEG: the frame size from the first SOFn marker; pixels are not decoded (null = blank).
        public static bool TryReadJpegSize(byte[] d, out int w, out int h, out Color32[] px)
        {
            w = h = 0; px = null;
            if (d.Length < 4 || d[0] != 0xFF || d[1] != 0xD8) return false;
            int pos = 2;
            while (pos + 4 <= d.Length)
            {
                if (d[pos] != 0xFF) { pos++; continue; }
                int marker = d[pos + 1];
                if (marker == 0xFF) { pos++; continue; }
                if (marker == 0xD8 || marker == 0x01 || (marker >= 0xD0 && marker <= 0xD7)) { pos += 2; continue; }
                int len = d[pos + 2] << 8 | d[pos + 3];
                if (marker >= 0xC0 && marker <= 0xCF && marker != 0xC4 && marker != 0xC8 && marker != 0xCC)
                {
                    if (pos + 9 > d.Length) return false;
                    h = d[pos + 5] << 8 | d[pos + 6];
                    w = d[pos + 7] << 8 | d[pos + 8];
                    return w > 0 && h > 0;
                }
                if (marker == 0xD9 || marker == 0xDA) return false;
                pos += 2 + len;
            }
            return false;
        }

        // Baseline JPEG (YCbCr 4:4:4, the standard Huffman tables of the JPEG spec, Annex K).
        public static byte[] EncodeJpeg(int w, int h, Color32[] px, int quality)
        {
            return JpegEncoder.Encode(w, h, px, quality);
        }
    }
}
