// Stand-in for Unity's ImageConversion: Texture2D to PNG (a real PNG file: zlib data and CRCs) and PNG to Texture2D.
using System;
using System.IO;
using System.IO.Compression;
using System.Text;

namespace UnityEngine
{
    public static partial class ImageConversion
    {
        private static readonly byte[] Signature = { 137, 80, 78, 71, 13, 10, 26, 10 };

        /// <summary>The texture as an 8-bit RGBA PNG, top row first.</summary>
        public static byte[] EncodeToPNG(this Texture2D tex)
        {
            if (tex == null) throw new ArgumentNullException(nameof(tex));
            if (!tex.isReadable) throw new ArgumentException("Texture '" + tex.name + "' is not readable.");
            int w = tex.width, h = tex.height;
            // Every texture is written as four 8-bit channels, with one filter byte per row that
            // is always 0 (no filter), giving w * 4 + 1 bytes per row; Unity instead writes an
            // 8-bit RGB PNG for textures without alpha, such as RGB24.
            var raw = new byte[h * (1 + w * 4)];
            int at = 0;
            for (int y = h - 1; y >= 0; y--)
            {
                raw[at++] = 0;
                for (int x = 0; x < w; x++)
                {
                    Color32 c = tex.m_pixels[y * w + x];
                    raw[at++] = c.r;
                    raw[at++] = c.g;
                    raw[at++] = c.b;
                    raw[at++] = c.a;
                }
            }
            using var output = new MemoryStream();
            output.Write(Signature, 0, Signature.Length);
            var header = new byte[13];
            WriteBigEndian(header, 0, (uint)w);
            WriteBigEndian(header, 4, (uint)h);
            header[8] = 8;  // bits per channel
            header[9] = 6;  // RGBA
            WriteChunk(output, "IHDR", header);
            using (var packed = new MemoryStream())
            {
                using (var z = new ZLibStream(packed, CompressionLevel.Optimal, true)) z.Write(raw, 0, raw.Length);
                WriteChunk(output, "IDAT", packed.ToArray());
            }
            WriteChunk(output, "IEND", Array.Empty<byte>());
            return output.ToArray();
        }

        public static bool LoadImage(this Texture2D tex, byte[] data) => LoadImage(tex, data, false);

        /// <summary>Reads a PNG into the texture, which takes the picture's size; false (texture unchanged) for anything
        /// else, JPEG included.</summary>
        public static bool LoadImage(this Texture2D tex, byte[] data, bool markNonReadable)
        {
            if (tex == null) throw new ArgumentNullException(nameof(tex));
            if (data == null || !TryDecodePng(data, out int w, out int h, out Color[] pixels)) return false;
            tex.SetAll(w, h, pixels);
            if (markNonReadable) tex.MakeUnreadable();
            return true;
        }

        private static void WriteChunk(Stream s, string type, byte[] data)
        {
            var len = new byte[4];
            WriteBigEndian(len, 0, (uint)data.Length);
            s.Write(len, 0, 4);
            byte[] typeBytes = Encoding.ASCII.GetBytes(type);
            s.Write(typeBytes, 0, 4);
            s.Write(data, 0, data.Length);
            uint crc = Crc(Crc(0xFFFFFFFFu, typeBytes, 0, 4), data, 0, data.Length) ^ 0xFFFFFFFFu;
            var crcBytes = new byte[4];
            WriteBigEndian(crcBytes, 0, crc);
            s.Write(crcBytes, 0, 4);
        }

        private static void WriteBigEndian(byte[] b, int at, uint v)
        {
            b[at] = (byte)(v >> 24);
            b[at + 1] = (byte)(v >> 16);
            b[at + 2] = (byte)(v >> 8);
            b[at + 3] = (byte)v;
        }

        private static uint ReadBigEndian(byte[] b, int at) => (uint)(b[at] << 24 | b[at + 1] << 16 | b[at + 2] << 8 | b[at + 3]);

        private static uint[] s_crcTable;

        private static uint Crc(uint crc, byte[] data, int start, int length)
        {
            if (s_crcTable == null)
            {
                var table = new uint[256];
                for (uint n = 0; n < 256; n++)
                {
                    uint c = n;
                    for (int k = 0; k < 8; k++) c = (c & 1) != 0 ? 0xEDB88320u ^ (c >> 1) : c >> 1;
                    table[n] = c;
                }
                s_crcTable = table;
            }
            for (int i = start; i < start + length; i++) crc = s_crcTable[(crc ^ data[i]) & 0xFF] ^ (crc >> 8);
            return crc;
        }

        /// <summary>Non-interlaced PNGs of every colour type, 1 to 16 bits per channel.</summary>
        private static bool TryDecodePng(byte[] data, out int width, out int height, out Color[] pixels)
        {
            width = height = 0;
            pixels = null;
            if (data.Length < 8) return false;
            for (int i = 0; i < 8; i++)
                if (data[i] != Signature[i]) return false;
            int depth = 0, colorType = 0, interlace = 0;
            byte[] palette = null, alpha = null;
            using var idat = new MemoryStream();
            int at = 8;
            while (at + 8 <= data.Length)
            {
                int len = (int)ReadBigEndian(data, at);
                string type = Encoding.ASCII.GetString(data, at + 4, 4);
                int body = at + 8;
                if (len < 0 || body + len + 4 > data.Length) return false;
                if (Crc(Crc(0xFFFFFFFFu, data, at + 4, 4), data, body, len) != (ReadBigEndian(data, body + len) ^ 0xFFFFFFFFu)) return false;
                switch (type)
                {
                    case "IHDR":
                        width = (int)ReadBigEndian(data, body);
                        height = (int)ReadBigEndian(data, body + 4);
                        depth = data[body + 8];
                        colorType = data[body + 9];
                        interlace = data[body + 12];
                        break;
                    case "PLTE":
                        palette = new byte[len];
                        Array.Copy(data, body, palette, 0, len);
                        break;
                    case "tRNS":
                        alpha = new byte[len];
                        Array.Copy(data, body, alpha, 0, len);
                        break;
                    case "IDAT":
                        idat.Write(data, body, len);
                        break;
                }
                at = body + len + 4;
                if (type == "IEND") break;
            }
            if (width <= 0 || height <= 0 || interlace != 0) return false;
            int channels = colorType switch { 0 => 1, 2 => 3, 3 => 1, 4 => 2, 6 => 4, _ => 0 };
            if (channels == 0 || (colorType == 3 && palette == null)) return false;
            int bitsPerPixel = channels * depth;
            int rowBytes = (width * bitsPerPixel + 7) / 8;
            int bpp = Math.Max(1, bitsPerPixel / 8);
            var raw = new byte[height * (rowBytes + 1)];
            try
            {
                idat.Position = 0;
                using var z = new ZLibStream(idat, CompressionMode.Decompress);
                int read = 0;
                while (read < raw.Length)
                {
                    int n = z.Read(raw, read, raw.Length - read);
                    if (n == 0) return false;
                    read += n;
                }
            }
            catch (InvalidDataException)
            {
                return false;
            }

            var rows = new byte[height][];
            var previous = new byte[rowBytes];
            for (int y = 0; y < height; y++)
            {
                int filter = raw[y * (rowBytes + 1)];
                var row = new byte[rowBytes];
                Array.Copy(raw, y * (rowBytes + 1) + 1, row, 0, rowBytes);
                for (int i = 0; i < rowBytes; i++)
                {
                    int left = i >= bpp ? row[i - bpp] : 0;
                    int up = previous[i];
                    int upLeft = i >= bpp ? previous[i - bpp] : 0;
                    row[i] = filter switch
                    {
                        0 => row[i],
                        1 => (byte)(row[i] + left),
                        2 => (byte)(row[i] + up),
                        3 => (byte)(row[i] + (left + up) / 2),
                        4 => (byte)(row[i] + Paeth(left, up, upLeft)),
                        _ => throw new InvalidDataException("Unknown PNG filter " + filter)
                    };
                }
                rows[y] = row;
                previous = row;
            }

            pixels = new Color[width * height];
            float max = (1 << depth) - 1;
            for (int y = 0; y < height; y++)
            {
                byte[] row = rows[y];
                int target = (height - 1 - y) * width;
                for (int x = 0; x < width; x++)
                {
                    float Sample(int channel)
                    {
                        int index = x * channels + channel;
                        if (depth == 8) return row[index];
                        if (depth == 16) return row[index * 2] << 8 | row[index * 2 + 1];
                        int bit = index * depth;
                        return (row[bit / 8] >> (8 - depth - bit % 8)) & ((1 << depth) - 1);
                    }
                    Color c;
                    switch (colorType)
                    {
                        case 0:
                            float g = Sample(0);
                            c = new Color(g / max, g / max, g / max, 1f);
                            if (alpha != null && alpha.Length >= 2 && (int)g == (alpha[0] << 8 | alpha[1])) c.a = 0f;
                            break;
                        case 2:
                            c = new Color(Sample(0) / max, Sample(1) / max, Sample(2) / max, 1f);
                            break;
                        case 3:
                            int p = (int)Sample(0);
                            if (p * 3 + 2 >= palette.Length) return false;
                            c = new Color32(palette[p * 3], palette[p * 3 + 1], palette[p * 3 + 2], alpha != null && p < alpha.Length ? alpha[p] : (byte)255);
                            break;
                        case 4:
                            float v = Sample(0) / max;
                            c = new Color(v, v, v, Sample(1) / max);
                            break;
                        default:
                            c = new Color(Sample(0) / max, Sample(1) / max, Sample(2) / max, Sample(3) / max);
                            break;
                    }
                    pixels[target + x] = c;
                }
            }
            return true;
        }

        private static int Paeth(int a, int b, int c)
        {
            int p = a + b - c;
            int pa = Math.Abs(p - a), pb = Math.Abs(p - b), pc = Math.Abs(p - c);
            return pa <= pb && pa <= pc ? a : pb <= pc ? b : c;
        }
    }
}
