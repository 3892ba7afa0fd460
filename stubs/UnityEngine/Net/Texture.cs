// Stand-in for the Unity engine (no Unity here): Texture, Texture2D, TextureFormat and ImageConversion.
// Pixels live in memory as RGBA bytes, rows bottom-up. Nothing is rendered here, so ReadPixels reads opaque black.
// LoadImage reads only the size from a PNG/JPEG header and keeps the bytes (EncodeToPNG hands a kept PNG back unchanged);
// it does not decode pixels. EncodeToPNG writes a real RGBA PNG (ZLibStream). .NET has no JPEG/EXR encoder, so the
// plain writers below make a baseline JPEG holding only each 8x8 block's mean colour (DC terms, every AC term zero),
// and an uncompressed scanline OpenEXR with half-float R,G,B,A channels (values byte/255).
using System;
using System.IO;
using System.IO.Compression;
using System.Text;

namespace UnityEngine
{
    /// <summary>
    /// Texture2D holds its size, a lazily allocated RGBA buffer and, after LoadImage, a copy of the
    /// loaded file. ImageConversion reads the buffer through Src, which flips rows so each encoder
    /// writes the top row first.
    /// </summary>
    public enum TextureFormat { ARGB32 = 5, RGBA32 = 4 }

    public partial class Texture : Object
    {
        public int width { get; protected set; }
        public int height { get; protected set; }
    }

    public partial class Texture2D : Texture
    {
        byte[] pixels;
        internal byte[] kept;

        public Texture2D(int width, int height) : this(width, height, TextureFormat.RGBA32, true) { }
        /// <summary>
        /// textureFormat and mipChain are ignored here, unlike Unity, which uses them for the pixel
        /// layout and mipmaps; every texture holds 4 bytes per pixel.
        /// </summary>
        public Texture2D(int width, int height, TextureFormat textureFormat, bool mipChain) { this.width = width; this.height = height; }

        internal byte[] Pixels => pixels ??= new byte[Math.Max(0, width * height * 4)];

        internal void Resize(int w, int h, byte[] source) { width = w; height = h; pixels = null; kept = source; }

        public void ReadPixels(Rect source, int destX, int destY)
        {
            // Clearing kept makes a later EncodeToPNG encode the buffer instead of returning the
            // loaded file. source.x and source.y are ignored, and only the size of source sets the
            // filled region.
            kept = null;
            int w = (int)source.width, h = (int)source.height;
            for (int y = Math.Max(0, destY); y < Math.Min(height, destY + h); y++)
                for (int x = Math.Max(0, destX); x < Math.Min(width, destX + w); x++)
                {
                    int i = (y * width + x) * 4;
                    Pixels[i] = Pixels[i + 1] = Pixels[i + 2] = 0;
                    Pixels[i + 3] = 255;
                }
        }

        /// <summary>
        /// Empty here, unlike Unity, where Apply uploads pixel changes to the GPU; the encoders
        /// read the in-memory buffer directly.
        /// </summary>
        public void Apply() { }
    }

    public static partial class ImageConversion
    {
        static readonly byte[] PngSignature = { 137, 80, 78, 71, 13, 10, 26, 10 };

        public static bool LoadImage(this Texture2D tex, byte[] data)
        {
            if (data == null || !ReadSize(data, out int w, out int h) || w <= 0 || h <= 0) return false;
            // After a load the buffer starts again as all zeros, so pixel reads and the JPEG and
            // EXR encoders see transparent black. A loaded JPEG also encodes to an all-zero PNG,
            // because only kept bytes that start with the PNG signature byte are returned as they
            // are.
            tex.Resize(w, h, (byte[])data.Clone());
            return true;
        }

        static bool ReadSize(byte[] d, out int w, out int h)
        {
            w = h = 0;
            if (d.Length >= 24 && d.AsSpan(0, 8).SequenceEqual(PngSignature) && Encoding.ASCII.GetString(d, 12, 4) == "IHDR")
            {
                w = BE32(d, 16); h = BE32(d, 20);
                return true;
            }
            if (d.Length < 4 || d[0] != 0xFF || d[1] != 0xD8) return false;
            for (int i = 2; i + 9 < d.Length;)
            {
                if (d[i] != 0xFF) return false;
                int m = d[i + 1];
                if (m == 0xFF) { i++; continue; }
                if (m == 0x01 || (m >= 0xD0 && m <= 0xD7)) { i += 2; continue; }
                if (m >= 0xC0 && m <= 0xCF && m != 0xC4 && m != 0xC8 && m != 0xCC)
                {
                    h = (d[i + 5] << 8) | d[i + 6]; w = (d[i + 7] << 8) | d[i + 8];
                    return true;
                }
                if (m == 0xD9 || m == 0xDA) return false;
                i += 2 + ((d[i + 2] << 8) | d[i + 3]);
            }
            return false;
        }

        static int BE32(byte[] d, int i) => (d[i] << 24) | (d[i + 1] << 16) | (d[i + 2] << 8) | d[i + 3];

        // Texture row y (bottom-up) seen from the top of the image.
        static int Src(Texture2D t, int x, int yFromTop) => ((t.height - 1 - yFromTop) * t.width + x) * 4;

        public static byte[] EncodeToPNG(this Texture2D tex)
        {
            if (tex.kept != null && tex.kept.Length > 8 && tex.kept[0] == 137) return (byte[])tex.kept.Clone();
            int w = tex.width, h = tex.height;
            var px = tex.Pixels;
            var raw = new MemoryStream();
            using (var z = new ZLibStream(raw, CompressionLevel.Optimal, true))
                for (int y = 0; y < h; y++) { z.WriteByte(0); z.Write(px, Src(tex, 0, y), w * 4); }
            var o = new MemoryStream();
            o.Write(PngSignature);
            var ihdr = new byte[13];
            Put32(ihdr, 0, w); Put32(ihdr, 4, h);
            ihdr[8] = 8; ihdr[9] = 6;
            Chunk(o, "IHDR", ihdr);
            Chunk(o, "IDAT", raw.ToArray());
            Chunk(o, "IEND", Array.Empty<byte>());
            return o.ToArray();
        }

        static void Put32(byte[] b, int i, int v) { b[i] = (byte)(v >> 24); b[i + 1] = (byte)(v >> 16); b[i + 2] = (byte)(v >> 8); b[i + 3] = (byte)v; }

        static void Chunk(Stream o, string type, byte[] data)
        {
            var b = new byte[12 + data.Length];
            Put32(b, 0, data.Length);
            Encoding.ASCII.GetBytes(type, 0, 4, b, 4);
            data.CopyTo(b, 8);
            uint c = 0xFFFFFFFF;
            for (int i = 4; i < 8 + data.Length; i++)
            {
                c ^= b[i];
                for (int k = 0; k < 8; k++) c = (c >> 1) ^ (0xEDB88320u & (uint)-(int)(c & 1));
            }
            Put32(b, 8 + data.Length, (int)~c);
            o.Write(b);
        }

        public static byte[] EncodeToJPG(this Texture2D tex)
        {
            int w = tex.width, h = tex.height;
            var px = tex.Pixels;
            var o = new MemoryStream();
            void M(int m) { o.WriteByte(0xFF); o.WriteByte((byte)m); }
            void W16(int v) { o.WriteByte((byte)(v >> 8)); o.WriteByte((byte)v); }
            M(0xD8);
            M(0xE0); W16(16); o.Write(Encoding.ASCII.GetBytes("JFIF\0")); o.Write(new byte[] { 1, 1, 0, 0, 1, 0, 1, 0, 0 });
            M(0xDB); W16(67); o.WriteByte(0); for (int i = 0; i < 64; i++) o.WriteByte(8);
            M(0xC0); W16(17); o.WriteByte(8); W16(h); W16(w); o.WriteByte(3);
            for (int c = 1; c <= 3; c++) { o.WriteByte((byte)c); o.WriteByte(0x11); o.WriteByte(0); }
            // DC table: categories 0..11, each a 4-bit code equal to the category. AC table: only end-of-block, code "0".
            M(0xC4); W16(31); o.WriteByte(0x00); for (int i = 0; i < 16; i++) o.WriteByte((byte)(i == 3 ? 12 : 0)); for (int s = 0; s < 12; s++) o.WriteByte((byte)s);
            M(0xC4); W16(20); o.WriteByte(0x10); for (int i = 0; i < 16; i++) o.WriteByte((byte)(i == 0 ? 1 : 0)); o.WriteByte(0);
            M(0xDA); W16(12); o.WriteByte(3);
            for (int c = 1; c <= 3; c++) { o.WriteByte((byte)c); o.WriteByte(0); }
            o.WriteByte(0); o.WriteByte(63); o.WriteByte(0);
            int acc = 0, n = 0;
            void Bits(int v, int len)
            {
                for (int i = len - 1; i >= 0; i--)
                {
                    acc = (acc << 1) | ((v >> i) & 1);
                    if (++n == 8) { o.WriteByte((byte)acc); if (acc == 0xFF) o.WriteByte(0); acc = n = 0; }
                }
            }
            var prev = new int[3];
            for (int by = 0; by < h; by += 8)
                for (int bx = 0; bx < w; bx += 8)
                {
                    double r = 0, g = 0, b = 0; int cnt = 0;
                    for (int y = by; y < Math.Min(h, by + 8); y++)
                        for (int x = bx; x < Math.Min(w, bx + 8); x++) { int i = Src(tex, x, y); r += px[i]; g += px[i + 1]; b += px[i + 2]; cnt++; }
                    r /= cnt; g /= cnt; b /= cnt;
                    double[] ycc = { 0.299 * r + 0.587 * g + 0.114 * b, 128 - 0.168736 * r - 0.331264 * g + 0.5 * b, 128 + 0.5 * r - 0.418688 * g - 0.081312 * b };
                    for (int c = 0; c < 3; c++)
                    {
                        int dc = Math.Clamp((int)Math.Round(ycc[c] - 128), -128, 127), d = dc - prev[c], cat = 0;
                        prev[c] = dc;
                        for (int a = Math.Abs(d); a > 0; a >>= 1) cat++;
                        Bits(cat, 4);
                        if (cat > 0) Bits(d < 0 ? d + (1 << cat) - 1 : d, cat);
                        Bits(0, 1);
                    }
                }
            if (n > 0) Bits((1 << (8 - n)) - 1, 8 - n);
            M(0xD9);
            return o.ToArray();
        }

        public static byte[] EncodeToEXR(this Texture2D tex)
        {
            int w = tex.width, h = tex.height;
            var px = tex.Pixels;
            var o = new MemoryStream();
            var bw = new BinaryWriter(o);
            void Str(string s) { bw.Write(Encoding.ASCII.GetBytes(s)); bw.Write((byte)0); }
            void Attr(string name, string type, int size) { Str(name); Str(type); bw.Write(size); }
            bw.Write(20000630); bw.Write(2);
            Attr("channels", "chlist", 4 * 18 + 1);
            foreach (var ch in "ABGR") { Str(ch.ToString()); bw.Write(1); bw.Write(0); bw.Write(1); bw.Write(1); }
            bw.Write((byte)0);
            Attr("compression", "compression", 1); bw.Write((byte)0);
            Attr("dataWindow", "box2i", 16); bw.Write(0); bw.Write(0); bw.Write(w - 1); bw.Write(h - 1);
            Attr("displayWindow", "box2i", 16); bw.Write(0); bw.Write(0); bw.Write(w - 1); bw.Write(h - 1);
            Attr("lineOrder", "lineOrder", 1); bw.Write((byte)0);
            Attr("pixelAspectRatio", "float", 4); bw.Write(1f);
            Attr("screenWindowCenter", "v2f", 8); bw.Write(0f); bw.Write(0f);
            Attr("screenWindowWidth", "float", 4); bw.Write(1f);
            bw.Write((byte)0);
            long start = o.Position + 8L * h, line = 8 + w * 8;
            for (int y = 0; y < h; y++) bw.Write(start + y * line);
            for (int y = 0; y < h; y++)
            {
                bw.Write(y); bw.Write(w * 8);
                foreach (int c in new[] { 3, 2, 1, 0 })
                    for (int x = 0; x < w; x++) bw.Write(BitConverter.HalfToUInt16Bits((Half)(px[Src(tex, x, y) + c] / 255f)));
            }
            bw.Flush();
            return o.ToArray();
        }
    }
}
