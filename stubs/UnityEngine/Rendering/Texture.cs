// Stand-in for Unity's Texture, Texture2D, RenderTexture and Graphics.Blit: textures keep their pixels in memory
// (row 0 at the bottom, as in Unity), a blit copies them, and ReadPixels reads the active render texture back.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public enum TextureFormat
    {
        Alpha8 = 1, ARGB4444 = 2, RGB24 = 3, RGBA32 = 4, ARGB32 = 5, RGB565 = 7, R16 = 9, DXT1 = 10, DXT5 = 12,
        RGBA4444 = 13, BGRA32 = 14, RHalf = 15, RGHalf = 16, RGBAHalf = 17, RFloat = 18, RGFloat = 19, RGBAFloat = 20,
        R8 = 63, RG16 = 62
    }

    public enum TextureWrapMode { Repeat = 0, Clamp = 1, Mirror = 2, MirrorOnce = 3 }

    public enum FilterMode { Point = 0, Bilinear = 1, Trilinear = 2 }

    public enum RenderTextureFormat
    {
        ARGB32 = 0, Depth = 1, ARGBHalf = 2, Shadowmap = 3, RGB565 = 4, ARGB4444 = 5, ARGB1555 = 6, Default = 7,
        ARGB2101010 = 8, DefaultHDR = 9, ARGBFloat = 11, RGFloat = 12, RGHalf = 13, RFloat = 14, RHalf = 15, R8 = 16
    }

    public enum RenderTextureReadWrite { Default = 0, Linear = 1, sRGB = 2 }

    /// <summary>A picture held in memory: its size, sampling settings and pixels.</summary>
    public partial class Texture : Object
    {
        internal Color[] m_pixels = Array.Empty<Color>();
        private int m_width;
        private int m_height;

        protected Texture() { }

        public int width => m_width;
        public int height => m_height;

        public TextureWrapMode wrapMode { get; set; }
        public FilterMode filterMode { get; set; } = FilterMode.Bilinear;

        internal void Allocate(int w, int h)
        {
            if (w < 0 || h < 0) throw new ArgumentException("Texture size can't be negative.");
            m_width = w;
            m_height = h;
            m_pixels = new Color[w * h];
        }

        /// <summary>The colour at a point of the texture (0..1 across it), read as its wrap and filter modes say.</summary>
        internal Color Sample(float u, float v)
        {
            if (m_width == 0 || m_height == 0) return Color.clear;
            float x = u * m_width - 0.5f;
            float y = v * m_height - 0.5f;
            if (filterMode == FilterMode.Point)
                return Texel(Mathf.RoundToInt(x), Mathf.RoundToInt(y));
            int x0 = Mathf.FloorToInt(x), y0 = Mathf.FloorToInt(y);
            float fx = x - x0, fy = y - y0;
            Color a = Mix(Texel(x0, y0), Texel(x0 + 1, y0), fx);
            Color b = Mix(Texel(x0, y0 + 1), Texel(x0 + 1, y0 + 1), fx);
            return Mix(a, b, fy);
        }

        private static Color Mix(Color a, Color b, float t) => a + (b - a) * t;

        /// <summary>The pixel at (x, y), the coordinates wrapped or clamped as <see cref="wrapMode"/> says.</summary>
        internal Color Texel(int x, int y)
        {
            if (m_width == 0 || m_height == 0) return Color.clear;
            x = Wrap(x, m_width);
            y = Wrap(y, m_height);
            return m_pixels[y * m_width + x];
        }

        private int Wrap(int i, int size)
        {
            switch (wrapMode)
            {
                case TextureWrapMode.Repeat:
                    return ((i % size) + size) % size;
                case TextureWrapMode.Mirror:
                    int period = size * 2;
                    int m = ((i % period) + period) % period;
                    return m < size ? m : period - 1 - m;
                case TextureWrapMode.MirrorOnce:
                    int a = i < 0 ? -i - 1 : i;
                    return Math.Min(a, size - 1);
                default:
                    return Math.Clamp(i, 0, size - 1);
            }
        }
    }

    public sealed partial class Texture2D : Texture
    {
        private TextureFormat m_format;
        private bool m_readable = true;

        private Texture2D() { }

        public Texture2D(int width, int height) : this(width, height, TextureFormat.RGBA32, true) { }

        public Texture2D(int width, int height, TextureFormat textureFormat, bool mipChain) : this(width, height, textureFormat, mipChain, false) { }

        /// <summary>
        /// The mipChain and linear arguments are ignored here; in Unity, linear marks the data as
        /// linear rather than sRGB.
        /// </summary>
        public Texture2D(int width, int height, TextureFormat textureFormat, bool mipChain, bool linear)
        {
            Allocate(width, height);
            m_format = textureFormat;
            // The pixels start transparent black; mipmaps are not kept (nothing samples them).
        }

        public TextureFormat format => m_format;

        public bool isReadable => m_readable;

        private static Texture2D s_white;

        /// <summary>A shared 4×4 white texture.</summary>
        public static Texture2D whiteTexture
        {
            get
            {
                if (s_white == null)
                {
                    s_white = new Texture2D(4, 4, TextureFormat.RGBA32, false) { name = "UnityWhite" };
                    for (int i = 0; i < s_white.m_pixels.Length; i++) s_white.m_pixels[i] = Color.white;
                }
                return s_white;
            }
        }

        private void CheckReadable()
        {
            if (!m_readable)
                throw new ArgumentException("Texture '" + name + "' is not readable, the texture memory can not be accessed from scripts.");
        }

        /// <summary>What the texture's format can hold: 8-bit formats keep 0..1 in steps of 1/255.</summary>
        private Color Store(Color c)
        {
            // Half formats keep full float precision here, 565 and 4444 formats keep 8 bits per
            // channel, and one- and two-channel formats keep all four channels; Unity stores each
            // format at its own precision and with only its own channels.
            switch (m_format)
            {
                case TextureFormat.RHalf:
                case TextureFormat.RGHalf:
                case TextureFormat.RGBAHalf:
                case TextureFormat.RFloat:
                case TextureFormat.RGFloat:
                case TextureFormat.RGBAFloat:
                    return c;
                case TextureFormat.RGB24:
                case TextureFormat.RGB565:
                    c.a = 1f;
                    return (Color32)c;
                case TextureFormat.Alpha8:
                    return new Color(1f, 1f, 1f, ((Color)(Color32)c).a);
                default:
                    return (Color32)c;
            }
        }

        public void SetPixel(int x, int y, Color color)
        {
            CheckReadable();
            // An out-of-range pixel is dropped here, while Unity wraps or clamps its coordinates
            // as the wrap mode says.
            if (x < 0 || y < 0 || x >= width || y >= height) return;
            m_pixels[y * width + x] = Store(color);
        }

        public Color GetPixelBilinear(float u, float v)
        {
            CheckReadable();
            FilterMode saved = filterMode;
            filterMode = FilterMode.Bilinear;
            Color c = Sample(u, v);
            filterMode = saved;
            return c;
        }

        public Color[] GetPixels()
        {
            CheckReadable();
            return (Color[])m_pixels.Clone();
        }

        public void SetPixels(Color[] colors)
        {
            CheckReadable();
            // An array longer than width*height is rejected here as well, while Unity only asks
            // for at least that many.
            if (colors == null || colors.Length != m_pixels.Length)
                throw new ArgumentException("Array size must be at least width*height.");
            for (int i = 0; i < colors.Length; i++) m_pixels[i] = Store(colors[i]);
        }

        public Color32[] GetPixels32()
        {
            CheckReadable();
            var result = new Color32[m_pixels.Length];
            for (int i = 0; i < result.Length; i++) result[i] = m_pixels[i];
            return result;
        }

        public void SetPixels32(Color32[] colors)
        {
            CheckReadable();
            if (colors == null || colors.Length != m_pixels.Length)
                throw new ArgumentException("Array size must be at least width*height.");
            for (int i = 0; i < colors.Length; i++) m_pixels[i] = Store(colors[i]);
        }

        /// <summary>Copies a rectangle of the active render texture into this texture at (destX, destY).
        /// With no active render texture the screen is read, and nothing is ever drawn on it here.</summary>
        public void ReadPixels(Rect source, int destX, int destY, bool recalculateMipMaps = true)
        {
            CheckReadable();
            RenderTexture from = RenderTexture.active;
            int sx = Mathf.RoundToInt(source.x), sy = Mathf.RoundToInt(source.y);
            int w = Mathf.RoundToInt(source.width), h = Mathf.RoundToInt(source.height);
            for (int j = 0; j < h; j++)
            {
                for (int i = 0; i < w; i++)
                {
                    int dx = destX + i, dy = destY + j;
                    if (dx < 0 || dy < 0 || dx >= width || dy >= height) continue;
                    int x = sx + i, y = sy + j;
                    Color c = from != null && x >= 0 && y >= 0 && x < from.width && y < from.height
                        ? from.m_pixels[y * from.width + x]
                        : Color.clear;
                    m_pixels[dy * width + dx] = Store(c);
                }
            }
        }

        /// <summary>Sends the pixels to the graphics card, which here is nothing to do; can make them unreadable afterwards.</summary>
        public void Apply(bool generateMipMaps = true, bool makeNoLongerReadable = false)
        {
            if (makeNoLongerReadable) m_readable = false;
        }

        internal void SetAll(int w, int h, Color[] pixels)
        {
            Allocate(w, h);
            for (int i = 0; i < pixels.Length && i < m_pixels.Length; i++) m_pixels[i] = Store(pixels[i]);
        }

        internal void MakeUnreadable() => m_readable = false;
    }

    /// <summary>A texture cameras and blits draw into; here it keeps the pixels a blit copies in.</summary>
    public partial class RenderTexture : Texture
    {
        private static readonly List<RenderTexture> s_pool = new List<RenderTexture>();

        private int m_depth;
        private RenderTextureFormat m_format;
        [NonSerialized] private bool m_pooled;

        private RenderTexture() { }

        public RenderTexture(int width, int height, int depth) : this(width, height, depth, RenderTextureFormat.Default) { }

        public RenderTexture(int width, int height, int depth, RenderTextureFormat format)
        {
            Allocate(width, height);
            m_depth = depth;
            m_format = format;
        }

        /// <summary>The render texture ReadPixels reads from; null for the screen.</summary>
        public static RenderTexture active { get; set; }

        public RenderTextureFormat format
        {
            get => m_format;
            set => m_format = value;
        }

        public static RenderTexture GetTemporary(int width, int height, int depthBuffer = 0, RenderTextureFormat format = RenderTextureFormat.Default,
            RenderTextureReadWrite readWrite = RenderTextureReadWrite.Default)
        {
            RenderTexture rt = s_pool.Find(t => t != null && t.width == width && t.height == height && t.m_depth == depthBuffer && t.m_format == format);
            if (rt != null)
            {
                s_pool.Remove(rt);
                // A reused texture is cleared to transparent black here; Unity makes no promise
                // about a temporary texture's contents.
                Array.Clear(rt.m_pixels, 0, rt.m_pixels.Length);
            }
            else
            {
                rt = new RenderTexture(width, height, depthBuffer, format) { name = "TempBuffer " + width + "x" + height };
            }
            rt.m_pooled = false;
            return rt;
        }

        public static void ReleaseTemporary(RenderTexture temp)
        {
            if (temp == null || temp.m_pooled) return;
            temp.m_pooled = true;
            if (active == temp) active = null;
            // The pool here keeps every released texture for the rest of the run, while Unity
            // frees ones left unused for a few frames.
            s_pool.Add(temp);
        }
    }

    public static partial class Graphics
    {
        /// <summary>Copies <paramref name="source"/> into <paramref name="dest"/>, scaled to its size; a null dest is the
        /// screen, where nothing is kept.</summary>
        public static void Blit(Texture source, RenderTexture dest)
        {
            // Unity's Blit also makes dest the active render texture; here RenderTexture.active is
            // left as it was.
            if (dest == null || source == null) return;
            int w = dest.width, h = dest.height;
            bool same = source.width == w && source.height == h;
            for (int y = 0; y < h; y++)
                for (int x = 0; x < w; x++)
                    dest.m_pixels[y * w + x] = same
                        ? source.m_pixels[y * w + x]
                        : source.Sample((x + 0.5f) / w, (y + 0.5f) / h);
        }
    }
}
