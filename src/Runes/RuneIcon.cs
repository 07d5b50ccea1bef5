using System.Collections.Generic;
using UnityEngine;

namespace RunasDeYggdrasil.Runes;

/// <summary>
/// Procedural rune icon: a rounded stone face shaded in the rune's colour,
/// with a glyph of straight strokes inlaid over a soft halo. The tier changes
/// the face's tint and the glyph's weight. Deterministic per rune.
/// </summary>
internal static class RuneIcon
{
    // Stroke end points on the glyph grid (x right, y down): x1, y1, x2, y2.
    private static readonly int[,] Segs =
    {
        { 20, 6, 30, 13 }, { 20, 6, 10, 13 }, { 20, 14, 30, 21 }, { 20, 14, 10, 21 },
        { 20, 22, 30, 29 }, { 20, 22, 10, 29 }, { 30, 13, 20, 20 }, { 10, 13, 20, 20 },
        { 30, 21, 20, 28 }, { 10, 21, 20, 28 }, { 20, 34, 29, 28 }, { 20, 34, 11, 28 },
    };

    /// <summary>
    /// Glyph grid to pixels: x 10..30 maps to 16..48 and y 6..34 maps to 54.4..9.6, so every stroke
    /// stays inside the 64-pixel face.
    /// </summary>
    private const int Size = 64;
    private const float Scale = 1.6f;

    /// <summary>
    /// The bare 2D glyph (white strokes, soft halo), size x size, for use
    /// as a world-space sign.
    /// </summary>
    public static Sprite GlyphOnly(RuneDefinition rune, float stroke, float glow)
    {
        // The glyph comes from the display name, so two runes with the same display name share a
        // glyph, and renaming a rune changes its glyph.
        List<Seg> glyph = Glyph(rune.DisplayName);
        Texture2D t = new Texture2D(Size, Size, TextureFormat.RGBA32, false);
        for (int y = 0; y < Size; y++)
        {
            for (int x = 0; x < Size; x++)
            {
                float dist = GlyphDistance(new Vector2(x + 0.5f, y + 0.5f), glyph);
                // Full alpha inside the stroke, then a quadratic fade capped at 0.55. With stroke
                // 2, glow 4 and dist 4: (1 - 0.5)^2 * 0.55 = 0.1375. The glow > 0 test avoids
                // dividing by zero.
                float a = dist < stroke ? 1f
                    : glow > 0f && dist < stroke + glow ? Mathf.Pow(1f - ((dist - stroke) / glow), 2f) * 0.55f
                    : 0f;
                t.SetPixel(x, y, new Color(1f, 1f, 1f, a));
            }
        }
        // Clamp keeps filtering at one border from pulling in pixels from the opposite border.
        t.wrapMode = TextureWrapMode.Clamp;
        // SetPixel only changes the CPU copy; without Apply the sprite shows stale contents.
        t.Apply();
        // Pixels per unit equals Size, so this sprite is one world unit across. The icon in Create
        // uses 100, so it is 0.64 units across.
        return Sprite.Create(t, new Rect(0, 0, Size, Size), new Vector2(0.5f, 0.5f), Size);
    }

    /// <summary>
    /// The glyph shared by the 2D icon and the sign in the world: a fixed
    /// vertical stem plus two or three strokes picked from Segs by the hash
    /// of the rune's name.
    /// </summary>
    private static List<Seg> Glyph(string name)
    {
        uint h = Hash(name);
        // h % 2 is 0 or 1, giving two or three strokes.
        int count = 2 + (int)(h % 2);   // two to three besides the stem
        List<int> picks = new List<int>();
        uint v = h;
        // The guard bounds the loop if the mixing keeps repeating indices; when it runs out, fewer
        // strokes are picked.
        for (int guard = 0; picks.Count < count && guard < 40; guard++)
        {
            // Each step reshuffles the bits so that successive picks come from different bits of
            // the hash.
            v = (v ^ (v >> 15)) * 2246822507u;
            int idx = (int)(v % (uint)Segs.GetLength(0));
            if (!picks.Contains(idx)) picks.Add(idx);
        }

        List<Seg> segments = new List<Seg>();
        segments.Add(new Seg(Map(20, 6), Map(20, 34)));   // the stem: always the same line
        foreach (int p in picks)
            segments.Add(new Seg(Map(Segs[p, 0], Segs[p, 1]), Map(Segs[p, 2], Segs[p, 3])));
        return segments;
    }

    /// <summary>
    /// Glyph-grid coordinates (y down) to bitmap pixels.
    /// </summary>
    private static Vector2 Map(int x, int y) => new Vector2(x * Scale, Size - y * Scale);

    private static uint Hash(string s)
    {
        unchecked
        {
            // 32-bit FNV-1a over UTF-16 chars. It gives the same value in every process, which
            // string.GetHashCode does not promise.
            uint h = 2166136261u;
            foreach (char c in s) { h ^= c; h *= 16777619u; }
            return h;
        }
    }

    private struct Seg { public Vector2 A, B; public Seg(Vector2 a, Vector2 b) { A = a; B = b; } }

    /// <summary>
    /// Distance from p to the nearest stroke segment.
    /// </summary>
    private static float GlyphDistance(Vector2 p, List<Seg> segments)
    {
        float best = float.MaxValue;
        foreach (Seg g in segments)
        {
            Vector2 a = g.A, d = g.B - g.A;
            // Projection onto the segment, clamped to its ends. Every segment here has distinct
            // end points, so sqrMagnitude is never zero.
            float t = Mathf.Clamp01(Vector2.Dot(p - a, d) / d.sqrMagnitude);
            float dist = Vector2.Distance(p, a + d * t);
            if (dist < best) best = dist;
        }
        return best;
    }

    /// <summary>
    /// Rounded-rectangle SDF: negative inside, zero on the edge.
    /// </summary>
    private static float RoundedRectDistance(Vector2 p, float x0, float y0, float x1, float y1, float r)
    {
        // Example for the face (2..62, r 11): half is 19 per axis. The centre gives -30; the pixel
        // at (2.5, 2.5) gives about 3.85, which is outside and so transparent.
        Vector2 c = new Vector2((x0 + x1) / 2f, (y0 + y1) / 2f);
        Vector2 half = new Vector2((x1 - x0) / 2f - r, (y1 - y0) / 2f - r);
        Vector2 q = new Vector2(Mathf.Abs(p.x - c.x), Mathf.Abs(p.y - c.y)) - half;
        Vector2 o = new Vector2(Mathf.Max(q.x, 0f), Mathf.Max(q.y, 0f));
        return o.magnitude + Mathf.Min(Mathf.Max(q.x, q.y), 0f) - r;
    }

    public static Sprite Create(RuneDefinition rune, RuneTier tier)
    {
        List<Seg> glyph = Glyph(rune.DisplayName);
        Color RuneColor = rune.Color;

        // Per-tier look: the Lesser face is darkened toward black, the
        // highest tier lightened toward white.
        float tierTint = tier == RuneTier.Comum ? 0.0f : (tier == RuneTier.Menor ? -0.35f : 0.15f);
        float stroke = tier == RuneTier.Comum ? 2.8f : (tier == RuneTier.Menor ? 2.2f : 3.3f);   // the glyph core's weight
        // Lesser has no halo; the halo > 0 test below then skips the division.
        float halo = tier == RuneTier.Comum ? 3f : (tier == RuneTier.Menor ? 0f : 5.5f);
        // Rec. 601 luma. Pale rune colours (above 0.75) get a dark core and a white halo so the
        // glyph stays readable.
        float Lum = 0.299f * RuneColor.r + 0.587f * RuneColor.g + 0.114f * RuneColor.b;
        Color GlyphCore = Lum > 0.75f ? new Color(0.10f, 0.13f, 0.20f, 1f) : Color.Lerp(Color.white, RuneColor, 0.12f);
        Color GlyphHalo = Lum > 0.75f ? Color.white : Color.Lerp(RuneColor, Color.white, 0.50f);

        Texture2D tex = new Texture2D(Size, Size, TextureFormat.RGBA32, false);
        Vector2 c = new Vector2(Size / 2f, Size / 2f);

        for (int y = 0; y < Size; y++)
        {
            for (int x = 0; x < Size; x++)
            {
                Vector2 p = new Vector2(x + 0.5f, y + 0.5f);
                // A 2-pixel transparent margin with corners of radius 11.
                float d = RoundedRectDistance(p, 2f, 2f, Size - 2f, Size - 2f, 11f);

                Color col = new Color(0, 0, 0, 0);
                if (d <= 0f)
                {
                    // Normalised by 39.68 pixels, so the corners (about 42 away) clamp to 1.
                    // Squaring t keeps the centre light and darkens toward the rim.
                    float t = Mathf.Clamp01(Vector2.Distance(p, c) / (Size * 0.62f));
                    // Radial shading of the face, from a light centre to a
                    // dark rim, in the tier-tinted rune colour.
                    Color inner = tierTint >= 0f ? Color.Lerp(RuneColor, Color.white, tierTint) : Color.Lerp(RuneColor, Color.black, -tierTint);
                    Color top = Color.Lerp(inner, Color.white, 0.18f);
                    Color bottom = Color.Lerp(inner, Color.black, 0.6f);
                    col = Color.Lerp(top, bottom, t * t);
                    col.a = 1f;

                    // Glyph inlaid on the stone: solid core over a soft halo.
                    float dist = GlyphDistance(p, glyph);
                    if (dist < stroke)
                    {
                        col = GlyphCore;
                    }
                    else if (halo > 0f && dist < stroke + halo)
                    {
                        float gl = 1f - (dist - stroke) / halo;
                        col = Color.Lerp(col, GlyphHalo, gl * gl * 0.75f);
                    }
                    // the Lesser glyph core is dimmed toward the face's rim colour
                    if (tier == RuneTier.Menor && dist < stroke)
                        col = Color.Lerp(col, bottom, 0.25f);
                }

                tex.SetPixel(x, y, col);
            }
        }

        tex.Apply();
        return Sprite.Create(tex, new Rect(0, 0, Size, Size), new Vector2(0.5f, 0.5f), 100f);
    }
}
