using RunasDeYggdrasil.Runes;
using RunasDeYggdrasil.Sockets;
using UnityEngine;
using UnityEngine.Rendering;

namespace RunasDeYggdrasil.Items
{
    /// <summary>
    /// Sprites geradas em código: tintura, tons de cinza, o ícone do cinzel e o
    /// ícone sobre o degradê da Palavra Rúnica.
    /// </summary>
    internal static class IconFactory
    {
        private const int Size = 64;

        /// <summary>
        /// Returns a new readable sprite with RGB multiplied by the tint and alpha kept, so
        /// Color.white gives a plain copy. Null gives null, and on a headless device the same
        /// source object comes back.
        /// </summary>
        public static Sprite Tinted(Sprite source, Color tint)
        {
            if (source == null)
            {
                return null;
            }
            if (SystemInfo.graphicsDeviceType == GraphicsDeviceType.Null)
            {
                return source;   // headless: ler pixel da GPU não existe
            }
            // Lê só a área da sprite dentro da textura: num atlas as sprites ficam
            // uma ao lado da outra.
            Rect area = source.textureRect;
            int w = Mathf.RoundToInt(area.width);
            int h = Mathf.RoundToInt(area.height);

            // Blit na RenderTexture via GPU — funciona mesmo com textura não legível.
            RenderTexture rt = RenderTexture.GetTemporary(source.texture.width, source.texture.height, 0, RenderTextureFormat.ARGB32);
            // The active render target is saved and restored, so later rendering is not left
            // drawing into rt.
            RenderTexture prev = RenderTexture.active;
            Graphics.Blit(source.texture, rt);
            RenderTexture.active = rt;
            // ReadPixels reads from RenderTexture.active, so it has to run while rt is active.
            Texture2D tinted = new Texture2D(w, h, TextureFormat.RGBA32, false);
            tinted.ReadPixels(new Rect(area.x, area.y, w, h), 0, 0);
            RenderTexture.active = prev;
            RenderTexture.ReleaseTemporary(rt);
            Color[] pixels = tinted.GetPixels();
            for (int i = 0; i < pixels.Length; i++)
            {
                Color p = pixels[i];
                pixels[i] = new Color(p.r * tint.r, p.g * tint.g, p.b * tint.b, p.a);
            }
            tinted.SetPixels(pixels);
            tinted.Apply();
            return Sprite.Create(tinted, new Rect(0, 0, w, h),
                new Vector2(0.5f, 0.5f), source.pixelsPerUnit);
        }

        /// <summary>
        /// Cópia da sprite em tons de cinza, normalizada pelo pixel visível mais
        /// claro.
        /// </summary>
        public static Sprite Grayscale(Sprite source)
        {
            Sprite white = Tinted(source, Color.white);
            // Getting the source back means no copy was made. Editing its pixels would change the
            // shared original.
            if (white == null || white == source)
            {
                return source;   // sem cópia legível, fica o original
            }
            Texture2D texture = white.texture;
            Color[] pixels = texture.GetPixels();
            // The small floor avoids dividing by zero when no pixel has alpha above 0.1 or all
            // visible pixels are black.
            float sigil = 0.0001f;
            foreach (Color p in pixels)
            {
                if (p.a > 0.1f)
                {
                    sigil = Mathf.Max(sigil, p.grayscale);
                }
            }
            for (int i = 0; i < pixels.Length; i++)
            {
                // The brightest visible pixel becomes 0.92. If that pixel is 0.5, a 0.25 pixel
                // becomes 0.46.
                float v = Mathf.Clamp01(pixels[i].grayscale / sigil * 0.92f);
                pixels[i] = new Color(v, v, v, pixels[i].a);
            }
            texture.SetPixels(pixels);
            texture.Apply();
            return white;
        }

        /// <summary>
        /// Ícone do cinzel, pixel a pixel: quadrado de cantos arredondados com
        /// degradê radial da cor dada e o cinzel na diagonal por cima.
        /// </summary>
        public static Sprite Chisel(Color background)
        {
            var t = new Texture2D(Size, Size, TextureFormat.RGBA32, false);

            var stone = new Color(0.86f, 0.88f, 0.91f, 1f);
            var wood = new Color(0.58f, 0.38f, 0.21f, 1f);
            var ink = new Color(0.08f, 0.09f, 0.12f, 1f);

            var center = new Vector2(32f, 32f);

            for (int y = 0; y < Size; y++)
            {
                for (int x = 0; x < Size; x++)
                {
                    var p = new Vector2(x + 0.5f, y + 0.5f);
                    Color c = new Color(0f, 0f, 0f, 0f);

                    // Fundo arredondado com degradê radial: mais claro no centro,
                    // mais escuro nos cantos.
                    if (RoundedRectDistance(p, 2f, 2f, 62f, 62f, 10f) <= 0f)
                    {
                        // Radial reaches 1 at 39.68 px from the centre and clamps beyond. Squaring
                        // it keeps the darkening near the edges: halfway out gives only a quarter
                        // of the shift to dark.
                        float radial = Mathf.Clamp01(Vector2.Distance(p, center) / 39.68f);
                        var lightside = Color.Lerp(background, Color.white, 0.25f);
                        var darkside = Color.Lerp(background, Color.black, 0.55f);
                        c = Color.Lerp(lightside, darkside, radial * radial);
                        c.a = 1f;
                    }

                    // Lâmina, cabo e ponta na diagonal, com contorno escuro.
                    float split1 = SegmentDistance(p, new Vector2(14, 14), new Vector2(39, 39));
                    float split2 = SegmentDistance(p, new Vector2(38, 38), new Vector2(51, 51));
                    float notch = SegmentDistance(p, new Vector2(11, 17), new Vector2(17, 11));
                    // Later writes win, so ink goes first and wood and stone overwrite it. Each
                    // part is left with an ink ring about 1.5 px wide (5.2 against 3.7, 7.0
                    // against 5.5).
                    if (split1 < 5.2f || split2 < 7.0f || notch < 3.0f)
                    {
                        c = ink;
                    }
                    if (split2 < 5.5f)
                    {
                        c = wood;
                    }
                    // The stone is written last, so where blade and handle overlap near (38,38)
                    // the blade covers the handle.
                    if (split1 < 3.7f || notch < 1.6f)
                    {
                        c = stone;
                    }

                    t.SetPixel(x, y, c);
                }
            }
            t.Apply();
            return Sprite.Create(t, new Rect(0, 0, Size, Size), new Vector2(0.5f, 0.5f), 100f);
        }

        public static Sprite OnGradient(Sprite icon, Color color, float scale = 0.8f)
        {
            // The icon texture must be readable; otherwise the icon comes back unchanged. Output
            // size comes from the texture width alone.
            if (icon == null || !icon.texture.isReadable)
            {
                return icon;
            }
            Sprite frame = EmbeddedSprites.Load("RunasDeYggdrasil.icones.molduras.palavra_runica.png");
            Texture2D src = icon.texture;
            int res = src.width;
            var output = new Texture2D(res, res, TextureFormat.RGBA32, false)
            {
                filterMode = FilterMode.Bilinear,
                wrapMode = TextureWrapMode.Clamp,
            };
            var pixels = new Color[res * res];
            for (int y = 0; y < res; y++)
            {
                for (int x = 0; x < res; x++)
                {
                    float u = (x + 0.5f) / res;
                    float v = (y + 0.5f) / res;
                    // Alpha do degradê na mesma posição relativa.
                    float glow = frame != null && frame.texture.isReadable ? frame.texture.GetPixelBilinear(u, v).a : 0f;
                    var over = new Color(color.r, color.g, color.b, glow);   // cor limpa, sem premultiplicar
                    // Ícone reduzido por 'scale' e centrado; fora dele, transparente.
                    float iu = (u - 0.5f) / scale + 0.5f, iv = (v - 0.5f) / scale + 0.5f;
                    Color under = iu < 0f || iu > 1f || iv < 0f || iv > 1f ? Color.clear : src.GetPixelBilinear(iu, iv);
                    // Straight-alpha "over": the colour sum is divided by a to stay
                    // unpremultiplied. Where a is zero the pixel is clear, which avoids dividing
                    // by zero.
                    float a = under.a + over.a * (1f - under.a);             // ícone por cima do degradê
                    pixels[y * res + x] = a <= 0f ? Color.clear
                        : new Color((under.r * under.a + over.r * over.a * (1f - under.a)) / a,
                                    (under.g * under.a + over.g * over.a * (1f - under.a)) / a,
                                    (under.b * under.a + over.b * over.a * (1f - under.a)) / a, a);
                }
            }
            output.SetPixels(pixels);
            output.Apply();
            return Sprite.Create(output, new Rect(0f, 0f, res, res), new Vector2(0.5f, 0.5f), icon.pixelsPerUnit);
        }

        private static float SegmentDistance(Vector2 p, Vector2 a, Vector2 b)
        {
            Vector2 ab = b - a;
            // Clamping t measures to the nearest point of the segment, not of the infinite line,
            // so the strokes get round ends.
            float t = Mathf.Clamp01(Vector2.Dot(p - a, ab) / ab.sqrMagnitude);
            return Vector2.Distance(p, a + ab * t);
        }

        /// <summary>
        /// Distância com sinal até um retângulo de cantos arredondados: negativa
        /// dentro, positiva fora.
        /// </summary>
        private static float RoundedRectDistance(Vector2 p, float x0, float y0, float x1, float y1, float r)
        {
            Vector2 center = new Vector2((x0 + x1) / 2f, (y0 + y1) / 2f);
            // Half extents shrink by r so the corners become quarter circles. For (2,2,62,62,10):
            // centre 32, half 20, and the edge is still at 62.
            Vector2 half = new Vector2((x1 - x0) / 2f - r, (y1 - y0) / 2f - r);
            Vector2 corner = new Vector2(Mathf.Abs(p.x - center.x), Mathf.Abs(p.y - center.y)) - half;
            Vector2 outside = new Vector2(Mathf.Max(corner.x, 0f), Mathf.Max(corner.y, 0f));
            return outside.magnitude + Mathf.Min(Mathf.Max(corner.x, corner.y), 0f) - r;
        }
    }
}
