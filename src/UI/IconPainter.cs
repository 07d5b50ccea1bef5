/*
 * Builds small white icon sprites in code: each shape helper returns a signed distance function in
 * texture pixels (negative inside, zero on the edge, positive outside), Union and Cut combine
 * those functions, and Paint samples the result at each pixel centre of a 64x64 texture to set
 * alpha. The public icon methods only describe geometry and pass it to Paint with a string key.
 * The first call for a key builds the texture and later calls return the stored sprite.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace RunasDeYggdrasil.UI
{
    /// <summary>
    /// Desenha os simbolos das categorias do inventario por funcoes de distancia (SDF) e anti-aliasing:
    /// reproducao exata, sem depender de sprites alheios. O RGB e branco e so o alfa traz a forma;
    /// cada sprite fica em cache pela chave.
    /// </summary>
    internal static class IconPainter
    {
        /// <summary>
        /// Side of the square texture in pixels; every coordinate passed to the shape helpers is
        /// measured on this 0..64 grid, with y growing upward as in Texture2D.SetPixel.
        /// </summary>
        private const int Size = 64;
        /// <summary>
        /// Keyed only by the string, so the shapes given on a later call with an existing key are
        /// ignored and the first sprite is returned.
        /// </summary>
        private static readonly Dictionary<string, Sprite> Cache = new Dictionary<string, Sprite>();

        // Metodos de forma (pontos em pixels da textura; antialias de 1px na borda).
        private static Func<Vector2, float> Segment(float ax, float ay, float bx, float by, float r) => p =>
        {
            var c = new Vector2(ax, ay);
            var d = new Vector2(bx, by) - c;
            // Projecting onto the segment and clamping t to 0..1 makes points beyond either end
            // measure to the nearest endpoint, giving rounded caps. For Segment(32,12,32,38,4) at
            // p=(36,25), t=13/26=0.5, the closest point is (32,25) and the result is 4-4=0, the
            // edge.
            float t = Mathf.Clamp01(Vector2.Dot(p - c, d) / d.sqrMagnitude);
            // Subtracting r turns the centre line into a stroke of total width 2r.
            return Vector2.Distance(p, c + d * t) - r;
        };

        private static Func<Vector2, float> Box(float cx, float cy, float hx, float hy) => p =>
        {
            // Folding p into one quadrant of the box: q holds how far past each half-extent the
            // point lies, negative when inside on that axis.
            var q = new Vector2(Mathf.Abs(p.x - cx) - hx, Mathf.Abs(p.y - cy) - hy);
            // Outside, only the positive parts count, giving the straight or corner distance.
            // Inside, the term is the least negative overshoot. At the centre of Box(32,44,10,10),
            // q=(-10,-10), so the result is 0 + -10 = -10.
            return Vector2.Max(q, Vector2.zero).magnitude + Mathf.Min(Mathf.Max(q.x, q.y), 0f);
        };

        /// <summary>
        /// Distance from the circle of radius r, minus w, gives a band 2w wide. For
        /// Ring(32,32,27,2.5), a point 27 px from the centre gives -2.5 and a point 30 px away
        /// gives 0.5.
        /// </summary>
        private static Func<Vector2, float> Ring(float cx, float cy, float r, float w) => p =>
            Mathf.Abs(Vector2.Distance(p, new Vector2(cx, cy)) - r) - w;

        /// <summary>
        /// Vertices come as flat x,y pairs, so a triangle needs six numbers.
        /// </summary>
        private static Func<Vector2, float> Polygon(params float[] xy) => p =>
        {
            int n = xy.Length / 2;
            float d = float.MaxValue;
            bool inside = false;
            // j starts at the last vertex, so the first edge closes the outline from the last
            // point back to the first.
            for (int i = 0, j = n - 1; i < n; j = i++)
            {
                var a = new Vector2(xy[2 * j], xy[2 * j + 1]);
                var b = new Vector2(xy[2 * i], xy[2 * i + 1]);
                var e = b - a;
                // Same clamped projection as Segment, giving the unsigned distance to the nearest
                // edge.
                float t = Mathf.Clamp01(Vector2.Dot(p - a, e) / e.sqrMagnitude);
                d = Mathf.Min(d, Vector2.Distance(p, a + e * t));
                // Even-odd rule: counts edges crossed by a ray toward +x. The y test excludes
                // horizontal edges, so the division by b.y - a.y never sees zero.
                if ((a.y > p.y) != (b.y > p.y) && p.x < (b.x - a.x) * (p.y - a.y) / (b.y - a.y) + a.x)
                {
                    inside = !inside;
                }
            }
            // The crossing parity supplies the sign that the edge distance lacks.
            return inside ? -d : d;
        };

        private static Func<Vector2, float> Union(params Func<Vector2, float>[] shapes) => p =>
        {
            float d = float.MaxValue;
            // Minimum of the distances gives the union: a point is inside if any part holds it.
            foreach (var s in shapes) d = Mathf.Min(d, s(p));
            return d;
        };

        private static Func<Vector2, float> Cut(Func<Vector2, float> shape, params Func<Vector2, float>[] holes) => p =>
        {
            float d = shape(p);
            // Negating a hole flips it to its outside, and the max keeps a point inside only where
            // it is inside the shape and outside every hole. Shape -3 with hole -2 gives max(-3,
            // 2) = 2, so the pixel is transparent.
            foreach (var h in holes) d = Mathf.Max(d, -h(p));
            return d;
        };

        private static Sprite Paint(string key, params Func<Vector2, float>[] shapes)
        {
            // Unity's null check also treats a destroyed sprite as missing, so it is rebuilt
            // instead of returned.
            if (Cache.TryGetValue(key, out Sprite cached) && cached != null) return cached;
            var tex = new Texture2D(Size, Size, TextureFormat.RGBA32, false);
            for (int y = 0; y < Size; y++)
            {
                for (int x = 0; x < Size; x++)
                {
                    // Sampling at pixel centres keeps the shapes symmetric about 32 on a 64-pixel
                    // grid.
                    var p = new Vector2(x + 0.5f, y + 0.5f);
                    float d = float.MaxValue;
                    // Paint unions its arguments itself, so callers pass loose parts and use Union
                    // only inside Cut.
                    foreach (var s in shapes) d = Mathf.Min(d, s(p));
                    // Alpha 0.5 - d, clamped, fades over one pixel: d = -0.5 is opaque, d = 0 is
                    // half, d = 0.5 is clear. Colour stays white so the Image tint decides the
                    // final colour.
                    tex.SetPixel(x, y, new Color(1f, 1f, 1f, Mathf.Clamp01(0.5f - d)));
                }
            }
            // Clamp stops the edge pixels wrapping to the opposite side when sampled.
            tex.wrapMode = TextureWrapMode.Clamp;
            // SetPixel only writes the CPU copy; Apply uploads it before the sprite is used.
            tex.Apply();
            // Pivot at the centre and 100 pixels per unit over the whole texture.
            var sprite = Sprite.Create(tex, new Rect(0, 0, Size, Size), new Vector2(0.5f, 0.5f), 100f);
            Cache[key] = sprite;
            return sprite;
        }

        /// <summary>Estrela de cinco pontas (favoritos).</summary>
        public static Sprite Star()
        {
            var pts = new float[20];
            for (int i = 0; i < 10; i++)
            {
                // Even indices are the outer points and odd ones the inner notches, alternating
                // around the outline.
                float radius = i % 2 == 0 ? 27f : 11.5f;
                // Starts at pi/2, straight up, and steps pi/5 (36 degrees), so ten vertices cover
                // the full turn. The first point lands at (32, 31+27) = (32, 58).
                float angle = Mathf.PI / 2f + i * Mathf.PI / 5f;
                pts[2 * i] = 32f + Mathf.Cos(angle) * radius;
                pts[2 * i + 1] = 31f + Mathf.Sin(angle) * radius;
            }
            return Paint("star", Polygon(pts));
        }

        /// <summary>Seta para cima (ordenar "+").</summary>
        public static Sprite ArrowUp() => Paint("up",
            Segment(32, 12, 32, 38, 4.0f),
            Polygon(14, 34, 50, 34, 32, 54));

        /// <summary>Seta para baixo entrando numa caixa (guardar).</summary>
        public static Sprite Deposit() => Paint("deposit",
            Segment(32, 56, 32, 30, 4.0f),
            Polygon(19, 33, 45, 33, 32, 17),
            Segment(10, 22, 10, 9, 3), Segment(10, 9, 54, 9, 3), Segment(54, 9, 54, 22, 3));

        /// <summary>Reabastecer: tres barras e um sinal de mais.</summary>
        public static Sprite Restock() => Paint("restock",
            Segment(10, 12, 36, 12, 3.5f),
            Segment(10, 24, 36, 24, 3.5f),
            Segment(10, 36, 36, 36, 3.5f),
            Segment(48, 34, 48, 56, 3.5f), Segment(37, 45, 59, 45, 3.5f));

        /// <summary>Lixo: lixeira com tampa.</summary>
        public static Sprite Trash() => Paint("trash",
            Segment(12, 47, 52, 47, 3), Segment(26, 47, 26, 54, 2.5f), Segment(26, 54, 38, 54, 2.5f),
            Segment(38, 54, 38, 47, 2.5f), Segment(17, 41, 21, 8, 3), Segment(21, 8, 43, 8, 3),
            Segment(43, 8, 47, 41, 3), Segment(28, 35, 28, 15, 2.5f), Segment(36, 35, 36, 15, 2.5f));

        /// <summary>Piramide: tres caixas.</summary>
        public static Sprite Pyramid() => Paint("pyramid",
            Box(32, 44, 10, 10), Box(19, 18, 10, 10), Box(45, 18, 10, 10));

        /// <summary>Peso: placa com anel.</summary>
        public static Sprite Weight() => Paint("weight",
            Ring(32, 47, 8, 3),
            Polygon(15, 37, 49, 37, 55, 8, 9, 8));

        /// <summary>Lupa (buscar).</summary>
        public static Sprite Magnifier() => Paint("magnifier",
            Ring(27, 37, 15, 4), Segment(38, 26, 54, 10, 5));

        /// <summary>Circulo.</summary>
        public static Sprite Circle() => Paint("circle", Ring(32, 32, 27, 2.5f));

        /// <summary>Cruz.</summary>
        public static Sprite Cross() => Paint("cross",
            Segment(14, 14, 50, 50, 5), Segment(14, 50, 50, 14, 5));

        /// <summary>Quatro quadrados (categoria "Todos").</summary>
        public static Sprite All() => Paint("cat_all",
            Box(20, 44, 9, 9), Box(44, 44, 9, 9), Box(20, 20, 9, 9), Box(44, 20, 9, 9));

        /// <summary>Marreta (Ferramentas).</summary>
        public static Sprite Hammer() => Paint("cat_tools2",
            Segment(32, 6, 32, 40, 4.5f), Box(32, 48, 20, 8), Box(14, 48, 3, 10));

        /// <summary>Espada (Armas).</summary>
        public static Sprite Sword() => Paint("cat_weapons",
            Polygon(46, 56, 56, 56, 56, 46, 26, 18, 20, 24),
            Segment(14, 30, 30, 14, 3.5f),
            Segment(20, 20, 9, 9, 4));

        /// <summary>Elmo (Armaduras).</summary>
        public static Sprite Shield() => Paint("cat_armor2",
            Cut(Union(p => Vector2.Distance(p, new Vector2(32, 34)) - 22f, Box(32, 22, 22, 14)),
                Box(21, 30, 8, 4.5f), Box(43, 30, 8, 4.5f), Box(32, 12, 11, 8)),
            Box(32, 25, 3, 9));

        /// <summary>Anel (Acessorios).</summary>
        public static Sprite Ring() => Paint("cat_accessories",
            Ring(32, 26, 15, 4), Polygon(24, 46, 32, 56, 40, 46, 32, 38));

        /// <summary>Frasco (Consumiveis).</summary>
        public static Sprite Flask() => Paint("cat_consumables",
            p => Vector2.Distance(p, new Vector2(32, 22)) - 16f,
            Box(32, 44, 6, 10), Box(32, 55, 9, 3));

        /// <summary>Lingotes (Materiais).</summary>
        public static Sprite Ingots() => Paint("cat_materials",
            Polygon(8, 10, 36, 10, 32, 24, 12, 24), Polygon(30, 10, 58, 10, 54, 24, 34, 24),
            Polygon(19, 30, 47, 30, 43, 44, 23, 44));

        /// <summary>Coracao (Saude).</summary>
        public static Sprite Heart() => Paint("cat_health",
            p => Vector2.Distance(p, new Vector2(22, 40)) - 12f,
            p => Vector2.Distance(p, new Vector2(42, 40)) - 12f,
            Polygon(11, 36, 53, 36, 32, 8));

        /// <summary>Raio (Vigor).</summary>
        public static Sprite Bolt() => Paint("cat_stamina",
            Polygon(38, 58, 16, 30, 30, 30, 24, 6, 48, 36, 34, 36));

        /// <summary>Gota (Eitr).</summary>
        public static Sprite Drop() => Paint("cat_eitr",
            p => Vector2.Distance(p, new Vector2(32, 24)) - 16f,
            Polygon(17, 28, 47, 28, 32, 58));

        /// <summary>Balanca (Equilibrada).</summary>
        public static Sprite Scales() => Paint("cat_balanced",
            Segment(32, 8, 32, 52, 3), Segment(20, 8, 44, 8, 3), Segment(12, 46, 52, 46, 3),
            Segment(12, 46, 6, 28, 2), Segment(12, 46, 18, 28, 2), Segment(52, 46, 46, 28, 2), Segment(52, 46, 58, 28, 2),
            Segment(5, 28, 19, 28, 3), Segment(45, 28, 59, 28, 3));

        /// <summary>Bandeira.</summary>
        public static Sprite Flag() => Paint("flag",
            Segment(16, 6, 16, 58, 3),
            Polygon(18, 58, 52, 47, 18, 36));

        /// <summary>Espelho: dois triangulos e um eixo tracejado.</summary>
        public static Sprite Mirror() => Paint("mirror",
            Polygon(5, 12, 5, 52, 25, 32),
            Cut(Polygon(59, 12, 59, 52, 39, 32), Polygon(54, 22, 54, 42, 45, 32)),
            Segment(32, 6, 32, 14, 2.5f), Segment(32, 25, 32, 39, 2.5f), Segment(32, 50, 32, 58, 2.5f));

        /// <summary>Copiar: duas folhas.</summary>
        public static Sprite Copy() => Paint("copy",
            Cut(Box(24, 26, 14, 14), Box(24, 26, 10, 10), Box(40, 40, 17, 17)),
            Cut(Box(40, 40, 14, 14), Box(40, 40, 10, 10)));

        /// <summary>Colar: prancheta.</summary>
        public static Sprite Paste() => Paint("paste",
            Cut(Box(32, 28, 19, 23), Box(32, 28, 15, 19)),
            Box(32, 52, 9, 5),
            Segment(23, 32, 41, 32, 2.5f), Segment(23, 20, 41, 20, 2.5f));

        /// <summary>Check (confirmar).</summary>
        public static Sprite Check() => Paint("check",
            Segment(12, 32, 26, 17, 4.5f), Segment(26, 17, 53, 47, 4.5f));

        /// <summary>Arco com seta (zerar).</summary>
        public static Sprite Reset() => Paint("reset",
            Cut(Ring(32, 32, 19, 3.5f), Polygon(32, 32, 64, 64, 64, 34)),
            Polygon(42, 57, 58, 50, 44, 38));

        /// <summary>Chevron para cima.</summary>
        public static Sprite Chevron() => Paint("chevron",
            Segment(18, 40, 32, 26, 4),
            Segment(32, 26, 46, 40, 4));

        /// <summary>Triangulo de aviso.</summary>
        public static Sprite Warning() => Paint("warning",
            Cut(Polygon(32, 60, 62, 6, 2, 6), Segment(32, 46, 32, 27, 3.5f), Segment(32, 15, 32, 15.01f, 4)));
    }
}
