/*
 * Fits a bag model to a character so its strap hugs the body and passes over worn chest and leg
 * armor. Create matches bag vertices to measured strap points from an embedded tab-separated table
 * and binds the whole bag to "Hips". BuildStrap moves the strap triangles into their own dynamic
 * mesh. Apply moves the bag's back out of the armor, anchors control points to body triangles,
 * lifts them over armor and fills Rows, Controls and Table. UpdateStrap then rebuilds the strap
 * each frame along a Hermite curve, but returns at once until BuildStrap and Apply have run.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using RunasDeYggdrasil.Commands;
using UnityEngine;

namespace RunasDeYggdrasil.Equipment
{
    /// <summary>Colar a bolsa no corpo: a ALÇA puxada até onde o personagem fica de armadura, a PARTE DE TRÁS achatada de ombro a ombro, e o PESO da bolsa nas costas.
    /// Só os vértices da alça/cordas (mapeados) são dobrados pelo corpo, um a um; a alça e a corda recebem o peso da coluna.</summary>
    internal class BagFit
    {
        /// <summary>
        /// Per-armor override, looked up by chest item prefab name in Apply: chest triangles whose
        /// connected piece has fewer than MinIlha triangles are dropped, and Folga replaces the
        /// default strap clearance in metres.
        /// </summary>
        private sealed class Rente
        {
            public int MinIlha;
            public float Folga;
        }

        // Armaduras com ajuste próprio: ilhas do peito menores que MinIlha não contam como armadura.
        private static readonly Dictionary<string, Rente> Rentes = new Dictionary<string, Rente>
        {
            ["ArmorFlametalChest"] = new Rente { MinIlha = 300, Folga = 0.003f }
        };

            /// <summary>
            /// Embedded resource read once by Metas; each line holds a bag name, a measured-vertex
            /// count, per-section fractions, two vectors and the measured positions.
            /// </summary>
            private const string MetaResource = "RunasDeYggdrasil.modelos.alca_bolsas.tsv";

            /// <summary>
            /// Largest distance, in metres, from a section center to the nearest body point for a
            /// non-shoulder point to anchor; it is also how far past the body surface the armor
            /// rays reach.
            /// </summary>
            private const float Contato = 0.08f;      // 8 cm
        /// <summary>
        /// Anchor distance for shoulder (O) points; BeltPush uses it as the depth of the band of
        /// vertices it tests, and UpdateStrap compares a squared length against it.
        /// </summary>
        private const float ContatoOmbro = 0.04f;     // 4 cm
        private const float Casca = 0.015f;           // 15 mm: acertos mais próximos que isso são da mesma peça
        private const int Pelo = 3;                   // acertos seguidos, a menos de Casca, para contar como estrutura
        /// <summary>
        /// Default clearance added above the armor's outer surface for automatic point heights and
        /// extras; a Rente entry replaces it.
        /// </summary>
        private const float Folga = 0.01f;            // 1 cm
        /// <summary>
        /// Forbidden uses this as how far below an isolated armor hit its forbidden interval
        /// starts.
        /// </summary>
        private const float Base = 0.003f;            // 3 mm
        /// <summary>
        /// Rays start this far inside the body along the surface normal, so armor lying slightly
        /// below the anchor surface is still seen; each ray distance has this subtracted to become
        /// a height above the surface.
        /// </summary>
        private const float MeioTopo = 0.15f;         // 15 cm
        private const float Espaco = 0.10f;           // ponto de controle a cada 10 cm
        private const float Fura = 0.004f;            // 4 mm proibidos depois de uma entrada sem saída
        /// <summary>
        /// Cap on how many extra controls Apply inserts; each insertion re-runs Tighten.
        /// </summary>
        private const int MaxExtras = 12;
        /// <summary>
        /// Widens each forbidden interval at both ends when testing whether the stretched curve
        /// passes through armor.
        /// </summary>
        private const float Margem = 0.002f;          // 2 mm
        /// <summary>
        /// Also the least arc length between an extra and any control, and between a shoulder
        /// corner and a regular point just before it.
        /// </summary>
        private const float MinExtra = 0.05f;         // 5 cm mínimos até o ponto seguinte
        /// <summary>
        /// Depth band behind the bag's innermost vertex that counts as the bag's back in FitBag.
        /// </summary>
        private const float Cobre = 0.025f;           // 2,5 cm
        private const float FolgaBolsa = 0.006f;      // 6 mm de folga nas costas
        /// <summary>
        /// Turn limit in radians for each FitBag pass.
        /// </summary>
        private const float GiroMax = 0.35f;          // ~20°

        /// <summary>
        /// Per-bag metadata keyed by the first table column, loaded lazily and shared by all
        /// instances.
        /// </summary>
        private static Dictionary<string, Meta> _meta;
        private readonly Meta _m;
        private readonly Mesh _mesh;
        /// <summary>
        /// _baseM holds rest vertices in mesh space; _deltaF holds the "Feminino" blend-shape
        /// offsets, all zero when the mesh has no such shape; _normals holds rest normals already
        /// turned into root space.
        /// </summary>
        private readonly Vector3[] _baseM, _deltaF, _normals;
        private readonly Vector4[] _tangents;
        /// <summary>
        /// For each bag vertex, the index of the measured point within 1.5 mm, or -1; dividing that
        /// index by 6 gives its section.
        /// </summary>
        private readonly int[] _map;
        /// <summary>
        /// Mesh space to root space and back; positions and normals worked on in Apply are in root
        /// space.
        /// </summary>
        private readonly Matrix4x4 _toRoot, _fromRoot;
        private readonly int _sections;       // vértices medidos / 6
        /// <summary>
        /// Create rejects a bag unless _first &gt;= 2 and _last &lt;= _sections - 3, because Apply
        /// and UpdateStrap read sections _first - 2 and _last + 2.
        /// </summary>
        private readonly int _first, _last;   // 1ª e última seção livre
        /// <summary>
        /// Indexed by measured point; filled in Apply from the rest frames and replayed in
        /// UpdateStrap against the animated frames, so the strap keeps its cross-section.
        /// </summary>
        private readonly float[] _pa, _pe, _pg;         // posição da malha dobrada, perpendicular à TRAJETÓRIA, em coordenadas do ajuste
        private readonly Transform[] _bones;  // ossos da bolsa (para achar o osso que a coluna dela pesa)
        /// <summary>
        /// Number of distinct measured points that received at least one vertex; several vertices
        /// on a seam can map to the same point.
        /// </summary>
        public readonly int Matched;

        /// <summary>
        /// Filled in Apply: T along the path, W across the strap, N = T × W.
        /// </summary>
        private Vector3[] _T0, _N0, _W0;      // referencial por seção
        /// <summary>
        /// Cumulative arc length through the section centers, starting at 0; point spacing, curve
        /// parameters and extras are all measured along it.
        /// </summary>
        private float[] _u;                   // parâmetro por seção
        private readonly Vector3[] _meshPos;   // posição de repouso de TODO vértice da bolsa
        /// <summary>
        /// Rest normals in mesh space, rewritten with the bag's turn in Apply.
        /// </summary>
        private readonly Vector3[] _meshNrm;
        private Mesh _strap;                  // malha só da alça/cordas (na raiz) — é a que curva por dentro do corpo
        private int[] _dyn;                   // índice em _strap → vértice da malha
        /// <summary>
        /// Root-space vertex and normal buffers for _strap, written on every UpdateStrap and
        /// assigned back to the mesh.
        /// </summary>
        private Vector3[] _dynPos, _dynNrm;
        /// <summary>
        /// Bag bindposes, read on the first UpdateStrap.
        /// </summary>
        private Matrix4x4[] _bagBind;

        /// <summary>
        /// One row per picked section, in pick order; Apply clears and refills it.
        /// </summary>
        public readonly List<PointRow> Rows = new List<PointRow>();
        private int _hips = -1;               // o que ela carrega pesa em "Hips", o osso da coluna: é por aí que gira e encolhe com o corpo
        /// <summary>
        /// Kept sorted by section: the front ring first, the back ring last and body-anchored
        /// points between them.
        /// </summary>
        public readonly List<Ctrl> Controls = new List<Ctrl>();
        /// <summary>
        /// Readable summary of Rows built by Apply, with values formatted using a decimal point.
        /// </summary>
        public string Table = "";
        public Vector3 RingFront, RingBack;          // pontas da alça: na frente e atrás
        /// <summary>
        /// Section centers two steps outside the free span; they give the end tangent directions of
        /// the curve.
        /// </summary>
        private Vector3 _beyondF, _beyondB;
        private Vector3 _planeBind = Vector3.right;       // plano achatado das costas, no repouso
        /// <summary>
        /// The body renderer last passed to ReadBody, the shared mesh its data was read from, and
        /// that data; the mesh is read again only when it changes.
        /// </summary>
        private SkinnedMeshRenderer _body;
        private Mesh _bodyMeshRead;
        private MeshReader.Data _bodyData;
        private bool[] _triOk;                // triângulo do corpo fora dos braços e das mãos

        /// <summary>Ajuste manual por grupo de pontos: o valor em centímetros e se o ponto é ignorado.</summary>
        public sealed class Ajuste
        {
            /// <summary>
            /// One entry per point of a group, matched by PointRow.Index: the height in centimetres
            /// and whether to ignore it. Group returns T for any letter other than O or F; Clone
            /// makes new lists, so edits to them leave the source unchanged.
            /// </summary>
            public List<(float um, bool ig)> O = new List<(float, bool)>();
            public List<(float um, bool ig)> F = new List<(float, bool)>();
            public List<(float um, bool ig)> T = new List<(float, bool)>();
            public List<(float um, bool ig)> Group(char g) { return g == 'O' ? O : (g == 'F' ? F : T); }
            public Ajuste Clone() { return new Ajuste { O = new List<(float, bool)>(O), F = new List<(float, bool)>(F), T = new List<(float, bool)>(T) }; }
        }

        /// <summary>
        /// Row for one picked strap section, shown in Table and placed on the curve.
        /// </summary>
        public sealed class PointRow
        {
            public string Label;
            public char Group;      // O = retângulo de trás, F = frente, T = alça
            public int Index;       // ordem dentro do grupo
            public int Section;     // seção ao longo do caminho da alça
            /// <summary>
            /// Automatic height in centimetres, rounded to 0.1.
            /// </summary>
            public float Auto;      // pré-ajuste, cm
            public float Value;     // valor atual já ajustado, cm
            public bool Ignore;     // ponto ignorado no ajuste
            public Vector3 Pos;
        }

        /// <summary>
        /// Control point of the strap curve: a base on the body (or on the bag, for rings), a
        /// normal, and a height H above the base.
        /// </summary>
        public sealed class Ctrl
        {
            public int Section;
            public string Kind;   // argola, O2, topo, quadril, extra
            public float O;       // afastamento mínimo da superfície (m)
            public float H;       // folga efetiva da superfície (m)
            public Vector3 Pos;
            public Vector3 Nrm;
            internal int Tri = -1;            // triângulo do corpo que o ancora; -1 = ancorado no osso
            /// <summary>
            /// Barycentric weights of the base on triangle Tri, and the base offset and normal
            /// expressed in that triangle's frame; Apply sets them to zero and +Z, so the base lies
            /// on the triangle and follows its normal.
            /// </summary>
            internal Vector3 Bary, OffLocal, NLocal;
            /// <summary>
            /// Base and normal in root space in the rest pose; Tighten and CurveBind work only on
            /// these.
            /// </summary>
            internal Vector3 BindBase, BindN;
            internal bool StraightNext;       // P1 → P2 é reta: a curva só recomeça em P2
        }

        /// <summary>
        /// Armor triangle in root space: corner A, edges E1 and E2, an axis-aligned box for quick
        /// ray rejection, the triangle count of its connected piece, and whether it came from the
        /// chest item.
        /// </summary>
        private struct Tri { public Vector3 A, E1, E2, Min, Max; public int Island; public bool Chest; }

        /// <summary>
        /// Builds the vertex-to-measured-point map and, when every measured point is matched,
        /// rebinds the whole bag mesh to the "Hips" bone; Create checks Matched, _hips and the
        /// free-span bounds afterwards.
        /// </summary>
        private BagFit(Meta m, Mesh mesh, Matrix4x4 toRoot, Transform[] bones)
        {
            _m = m; _mesh = mesh; _bones = bones; _toRoot = toRoot; _fromRoot = toRoot.inverse;
            _baseM = mesh.vertices;
            _meshPos = (Vector3[])_baseM.Clone();
            _normals = mesh.normals.Select(v => toRoot.MultiplyVector(v).normalized).ToArray();
            _meshNrm = mesh.normals;
            // Tangent directions go to root space while w, the handedness sign, is kept.
            _tangents = mesh.tangents.Select(v =>
            {
                Vector3 t = toRoot.MultiplyVector((Vector3)v).normalized;
                return new Vector4(t.x, t.y, t.z, v.w);
            }).ToArray();
            _deltaF = new Vector3[_baseM.Length];
            int bf = mesh.GetBlendShapeIndex("Feminino");
            // Without a "Feminino" shape the deltas stay zero, so the female option leaves
            // positions as they are.
            if (bf >= 0) mesh.GetBlendShapeFrameVertices(bf, 0, _deltaF, null, null);
            // Seções com fração >= 0.999 nas duas pontas ficam de fora: a 1ª e a última livres delimitam a alça.
            _sections = m.StrapVerts / 6;
            // Example: six sections with Frac 1, 1, 0.5, 0, 0.5, 1 give _first = 2 and _last = 4;
            // if every fraction is 0.999 or more, _first reaches _sections and _last stays at
            // _sections - 1.
            _first = 0;
            while (_first < _sections && m.Frac[_first] >= 0.999f) _first++;
            _last = _sections - 1;
            while (_last > _first && m.Frac[_last] >= 0.999f) _last--;
            _pa = new float[m.StrapVerts]; _pe = new float[m.StrapVerts]; _pg = new float[m.StrapVerts];
            // Associação por PROXIMIDADE na raiz: cada vértice da malha fica com o ponto medido mais perto, até 1,5 mm.
            var grid = new Dictionary<Vector3Int, List<int>>();
            // Measured points are hashed into 1 cm cells; since the search radius is 1.5 mm,
            // looking in a vertex's cell and its 26 neighbours is enough.
            for (int i = 0; i < m.Ref.Length; i++)
            {
                var c = Cell(m.Ref[i]);
                if (!grid.TryGetValue(c, out var l)) grid[c] = l = new List<int>();
                l.Add(i);
            }
            _map = new int[_baseM.Length];
            bool[] used = new bool[m.Ref.Length];
            for (int i = 0; i < _baseM.Length; i++)
            {
                _map[i] = -1;
                Vector3 w = toRoot.MultiplyPoint3x4(_baseM[i]);
                Vector3Int c = Cell(w);
                // Squared 1.5 mm radius; the strict comparison keeps the first of equally near
                // points.
                float best = 1.5e-3f * 1.5e-3f;
                for (int dx = -1; dx <= 1; dx++)
                for (int dy = -1; dy <= 1; dy++)
                for (int dz = -1; dz <= 1; dz++)
                    if (grid.TryGetValue(new Vector3Int(c.x + dx, c.y + dy, c.z + dz), out var l))
                        foreach (int s in l)
                        {
                            float d = (m.Ref[s] - w).sqrMagnitude;
                            if (d < best) { best = d; _map[i] = s; }
                        }
                // used marks measured points that got a vertex, so Matched counts points, not
                // vertices.
                if (_map[i] >= 0) used[_map[i]] = true;
            }
            Matched = used.Count(v => v);
            // Sem a associação inteira não há ligação.
            if (Matched < m.StrapVerts) return;
            // Antes de dobrar QUALQUER coisa: a malha inteira da alça/cordas recebe o peso da COLUNA, e só então se deforma.
            _hips = bones == null ? -1 : System.Array.FindIndex(bones, x => x != null && x.name == "Hips");
            // Every bag vertex, strap and body alike, gets weight 1 on Hips, replacing its
            // previous weights in the mesh passed in; this is skipped when the mesh lacks one
            // weight per vertex, and when no bone is named "Hips", which Create then rejects.
            if (_hips >= 0 && _mesh.boneWeights.Length == _mesh.vertexCount)
            {
                var bwsH = _mesh.boneWeights;
                var hipsBW = new BoneWeight { boneIndex0 = _hips, weight0 = 1f };
                for (int i = 0; i < bwsH.Length; i++) bwsH[i] = hipsBW;
                _mesh.boneWeights = bwsH;
            }
        }

        /// <summary>
        /// Floors each coordinate in centimetres, so negative values round down: x = -0.004 m falls
        /// in cell -1, x = 0.004 m in cell 0.
        /// </summary>
        private static Vector3Int Cell(Vector3 p) { return new Vector3Int(Mathf.FloorToInt(p.x * 100f), Mathf.FloorToInt(p.y * 100f), Mathf.FloorToInt(p.z * 100f)); }

        /// <summary>Seção livre: a que a alça dobra pelo corpo.</summary>
        private bool Free(int s)
        {
            // Free sections are rebuilt from the curve in UpdateStrap; all others move rigidly
            // with the bag.
            return s >= _first && s <= _last;
        }

        /// <summary>Seção da malha dinâmica: as livres e uma a mais de cada lado.</summary>
        private bool Dyn(int s)
        {
            // The extra section on each side goes into the strap mesh too but follows the bag
            // rigidly, joining the curved part to the bag.
            return s >= _first - 1 && s <= _last + 1;
        }

        /// <summary>
        /// Returns null when the bag has no metadata or measured points, or when the mesh cannot be
        /// read from script; otherwise builds the fit and rejects it unless every measured point
        /// matched, "Hips" exists and two fixed sections remain on each side of the free span.
        /// </summary>
        public static BagFit Create(string bag, Mesh mesh, Matrix4x4 meshToRoot, Transform[] bones)
        {
            if (!Metas().TryGetValue(bag, out var m) || m.Ref == null || !mesh.isReadable) return null;
            var fit = new BagFit(m, mesh, meshToRoot, bones);
            if (fit.Matched < m.StrapVerts || fit._hips < 0 || fit._first < 2 || fit._last > fit._sections - 3)
            {
                Jotunn.Logger.LogWarning($"Bolsa no corpo: {bag}: só {fit.Matched}/{m.StrapVerts} vértices da alça " +
                    "reconhecidos; alça sem ajuste à armadura.");
                return null;
            }
            return fit;
        }

        /// <summary>Tira da bolsa os triângulos da alça/cordas e os põe numa malha própria, na raiz, que acompanha o corpo.</summary>
        public GameObject BuildStrap(Transform parent, Material[] materials, int layer)
        {
            // remap gives each vertex of a dynamic section its index in the new strap mesh; _dyn
            // is the reverse lookup used by UpdateStrap.
            var remap = new Dictionary<int, int>();
            var dyn = new List<int>();
            for (int i = 0; i < _map.Length; i++)
            {
                if (_map[i] >= 0 && Dyn(_map[i] / 6))
                {
                    remap[i] = dyn.Count;
                    dyn.Add(i);
                }
            }
            _dyn = dyn.ToArray();
            var subs = new List<int[]>();
            var mats = new List<Material>();
            // A triangle moves to the strap only when all three corners are remapped; the bag mesh
            // is rewritten with the rest, so the moved triangles leave it.
            for (int sm = 0; sm < _mesh.subMeshCount; sm++)
            {
                int[] tris = _mesh.GetTriangles(sm);
                var keep = new List<int>();
                var moved = new List<int>();
                for (int t = 0; t + 2 < tris.Length; t += 3)
                {
                    if (remap.ContainsKey(tris[t]) && remap.ContainsKey(tris[t + 1]) && remap.ContainsKey(tris[t + 2]))
                    {
                        moved.Add(remap[tris[t]]);
                        moved.Add(remap[tris[t + 1]]);
                        moved.Add(remap[tris[t + 2]]);
                    }
                    else
                    {
                        keep.Add(tris[t]);
                        keep.Add(tris[t + 1]);
                        keep.Add(tris[t + 2]);
                    }
                }
                _mesh.SetTriangles(keep, sm);
                if (moved.Count > 0)
                {
                    subs.Add(moved.ToArray());
                    // Each strap submesh keeps its source material, falling back to the last
                    // material when the array is shorter.
                    mats.Add(sm < materials.Length ? materials[sm] : materials.LastOrDefault());
                }
            }
            _strap = new Mesh { name = "RdY_AlcaDinamica" };
            // Marked dynamic because UpdateStrap rewrites vertices and normals every frame.
            _strap.MarkDynamic();
            // Starting positions are the rest vertices in root space; normals fall back to up when
            // the mesh has fewer normals than vertices.
            _dynPos = _dyn.Select(i => _toRoot.MultiplyPoint3x4(_baseM[i])).ToArray();
            _dynNrm = _dyn.Select(i => _normals.Length > i ? _normals[i] : Vector3.up).ToArray();
            _strap.vertices = _dynPos;
            _strap.normals = _dynNrm;
            Vector2[] uv = _mesh.uv;
            // UVs are copied only when there is one per vertex.
            if (uv.Length == _baseM.Length) _strap.uv = _dyn.Select(i => uv[i]).ToArray();
            _strap.subMeshCount = subs.Count;
            for (int i = 0; i < subs.Count; i++) _strap.SetTriangles(subs[i], i);
            _strap.RecalculateBounds();
            var go = new GameObject("RdY_AlcaBolsa") { layer = layer };
            // Attached without keeping world position, so the strap's root-space vertices are
            // taken relative to parent.
            go.transform.SetParent(parent, false);
            go.AddComponent<MeshFilter>().sharedMesh = _strap;
            go.AddComponent<MeshRenderer>().sharedMaterials = mats.ToArray();
            return go;
        }

        /// <summary>Ajusta à armadura vestida: afasta as costas da bolsa, ancora no corpo os pontos da alça (um a cada Espaco),
        /// sobe por cima da armadura onde a curva a atravessaria e monta a tabela dos pontos. Devolve um resumo para o registro.</summary>
        public string Apply(Transform root, VisEquipment vis, bool fem, Ajuste adjust)
        {
            // Rows and Controls are rebuilt from scratch and the body is read (or reused) first;
            // with an unreadable body no armor triangles are collected and only the two rings
            // become controls.
            Rows.Clear();
            Controls.Clear();
            ReadBody(vis.m_bodyModel);
            List<Tri> tris = _bodyData != null ? ArmorTriangles(root, vis) : new List<Tri>();
            float folga = Folga;
            GameObject chestItem = vis.m_currentChestItemHash == 0 ? null : ObjectDB.instance?.GetItemPrefab(vis.m_currentChestItemHash);
            // Example: with MinIlha 300, a chest piece of 120 triangles is ignored, while a
            // 500-triangle piece and all leg triangles are kept.
            if (chestItem != null && Rentes.TryGetValue(chestItem.name, out Rente rente))
            {
                tris = tris.Where(t => !t.Chest || t.Island >= rente.MinIlha).ToList();
                folga = rente.Folga;
            }

            // Repouso na raiz, já com o formato feminino: ApplyShape zerou os blend shapes, e o delta entra nos vértices.
            int count = _baseM.Length;
            var pos = new Vector3[count];
            // The female offset is added in mesh space before the move to root space.
            for (int i = 0; i < count; i++) pos[i] = _toRoot.MultiplyPoint3x4(fem ? _baseM[i] + _deltaF[i] : _baseM[i]);
            var refPos = new Vector3[_m.StrapVerts];
            // Reads the current pos through the closure, so calling it again after the bag is
            // moved gives the moved centers; each center is the mean of its six measured points.
            Vector3[] Centers()
            {
                // Every measured point has a mesh vertex (Create checked it); seam copies share its position.
                for (int i = 0; i < count; i++)
                    if (_map[i] >= 0 && _map[i] < refPos.Length) refPos[_map[i]] = pos[i];
                var c = new Vector3[_sections];
                for (int s = 0; s < _sections; s++)
                {
                    for (int j = 0; j < 6; j++) c[s] += refPos[s * 6 + j];
                    c[s] /= 6f;
                }
                return c;
            }
            Vector3[] A = Centers();

            // As costas da bolsa saem da armadura. b vai da bolsa para o eixo do corpo, na horizontal: a raiz fica sob o personagem.
            Quaternion rot = Quaternion.identity;
            // rot, pivot and move describe the rigid move of the whole bag found by FitBag;
            // identity, zero and zero mean no move.
            Vector3 pivot = Vector3.zero, move = Vector3.zero;
            float giro = 0f, saida = 0f;
            Vector3 center = Vector3.zero;
            int bagVerts = 0;
            // Only vertices off the strap enter the bag's centroid.
            for (int i = 0; i < count; i++)
                if (_map[i] < 0) { center += pos[i]; bagVerts++; }
            // Example: a centroid of (0.1, 1.2, -0.25) gives b = (-0.1, 0, 0.25), pointing from
            // the bag toward the vertical axis through the root.
            Vector3 b = bagVerts > 0 ? -new Vector3(center.x, 0f, center.z) / bagVerts : Vector3.zero;
            // The move is sought only when there is armor and the bag is off the vertical axis;
            // otherwise positions stay as they are.
            if (tris.Count > 0 && b.sqrMagnitude > 1e-6f)
                FitBag(pos, tris, b.normalized, A[_first - 1], A[_last + 1], ref rot, ref pivot, ref move, out giro, out saida);
            for (int i = 0; i < count; i++)
            {
                // Every vertex, strap included, gets the same turn about pivot plus the same
                // shift.
                pos[i] = rot * (pos[i] - pivot) + pivot + move;
                _meshPos[i] = _fromRoot.MultiplyPoint3x4(pos[i]);
                if (i < _normals.Length && i < _meshNrm.Length) _meshNrm[i] = _fromRoot.MultiplyVector(rot * _normals[i]).normalized;
            }
            // The renderer skins the bag from these; UpdateStrap moves the strap's rigid ends with the same positions.
            _mesh.vertices = _meshPos;
            // Normals are written only when the mesh has one per vertex.
            if (_meshNrm.Length == count) _mesh.normals = _meshNrm;
            _mesh.RecalculateBounds();
            // Centers are recomputed so the frames, rings and points below use the moved bag.
            A = Centers();

            // Referencial de cada seção no repouso: T ao longo da trajetória, W na largura da alça (o par de pontos da seção
            // mais afastado, sem a parte ao longo de T), N = T × W. Os pontos medidos guardam o afastamento nesse referencial.
            _T0 = new Vector3[_sections];
            _N0 = new Vector3[_sections];
            _W0 = new Vector3[_sections];
            _u = new float[_sections];
            // t is a central difference of neighbouring centers, clamped at the ends; w is the
            // widest pair of measured points with its part along t removed, or t × up when they
            // collapse. Example: centers 0.02 m apart give _u = 0, 0.02, 0.04 and so on.
            for (int s = 0; s < _sections; s++)
            {
                if (s > 0) _u[s] = _u[s - 1] + (A[s] - A[s - 1]).magnitude;
                Vector3 t = (A[Mathf.Min(s + 1, _sections - 1)] - A[Mathf.Max(s - 1, 0)]).normalized;
                Vector3 w = Vector3.zero;
                for (int j = 0; j < 6; j++)
                    for (int k = j + 1; k < 6; k++)
                    {
                        Vector3 d = refPos[s * 6 + k] - refPos[s * 6 + j];
                        d -= t * Vector3.Dot(d, t);
                        if (d.sqrMagnitude > w.sqrMagnitude) w = d;
                    }
                w = w.sqrMagnitude > 1e-12f ? w.normalized : Vector3.Cross(t, Vector3.up).normalized;
                // One orientation along the whole strap, so the frames can be blended from section to section.
                if (s > 0 && Vector3.Dot(w, _W0[s - 1]) < 0f) w = -w;
                _T0[s] = t;
                _W0[s] = w;
                _N0[s] = Vector3.Cross(t, w);
                // Each measured point is stored as its offset from the section center along W, N
                // and T.
                for (int j = 0; j < 6; j++)
                {
                    int sv = s * 6 + j;
                    Vector3 d = refPos[sv] - A[s];
                    _pa[sv] = Vector3.Dot(d, w);
                    _pe[sv] = Vector3.Dot(d, _N0[s]);
                    _pg[sv] = Vector3.Dot(d, t);
                }
            }
            // These indices stay inside the array because Create demands two fixed sections on
            // each side.
            _beyondF = A[_first - 2];
            _beyondB = A[_last + 2];
            RingFront = A[_first - 1];
            RingBack = A[_last + 1];

            // Body mesh space to root space, applied to rest-pose body vertices, so anchoring uses
            // the body's rest shape.
            Matrix4x4 bodyToRoot = _bodyData != null ? root.worldToLocalMatrix * _body.transform.localToWorldMatrix : Matrix4x4.identity;
            // O ponto do corpo mais perto e a normal do triângulo dele, na pose de repouso.
            bool Anchor(Vector3 p, out int tri, out Vector3 bary, out Vector3 on, out Vector3 n)
            {
                n = Vector3.up;
                // Anchor finds the nearest allowed body triangle and returns its unit normal from
                // Frame's z column, whose side follows the triangle's winding.
                if (!ClosestTri(bodyToRoot, p, out tri, out bary, out on)) return false;
                int[] bt = _bodyData.Tris;
                n = Frame(bodyToRoot.MultiplyPoint3x4(_bodyData.Verts[bt[tri]]), bodyToRoot.MultiplyPoint3x4(_bodyData.Verts[bt[tri + 1]]),
                    bodyToRoot.MultiplyPoint3x4(_bodyData.Verts[bt[tri + 2]])).GetColumn(2);
                return true;
            }

            // Os pontos: um a cada Espaco ao longo da alça livre, mais as duas pontas do trecho do ombro (Frac 0). Antes do
            // ombro é a frente (F), o ombro (O), depois dele a traseira (T).
            int flat0 = -1, flat1 = -1;
            // flat0 and flat1 are the first and last free sections with Frac 0 or less; they stay
            // -1 when there are none.
            for (int s = _first; s <= _last; s++)
                if (_m.Frac[s] <= 0f)
                {
                    if (flat0 < 0) flat0 = s;
                    flat1 = s;
                }
            // Example: free sections 3 to 20 with flat sections 10 to 12 give F for 3 to 9, O for
            // 10 to 12 and T for 13 to 20; without flat sections, sections up to 11 are F and the
            // rest T.
            char GroupOf(int s) => flat0 < 0 ? (s <= (_first + _last) / 2 ? 'F' : 'T') : s < flat0 ? 'F' : s <= flat1 ? 'O' : 'T';
            var picks = new List<int>();
            float lastU = _u[_first - 1];
            for (int s = _first; s <= _last; s++)
            {
                bool corner = s == flat0 || s == flat1;
                // A regular point is due once Espaco of arc has passed since the last pick, unless
                // less than MinExtra remains before the back ring; corners are always picked.
                // Example: with the last pick at u = 0.30, a section at 0.41 is due unless the
                // back ring lies within 0.05 beyond it.
                bool due = _u[s] - lastU >= Espaco && _u[_last + 1] - _u[s] >= MinExtra;
                if (!corner && !due) continue;
                // A regular point just before a shoulder corner gives way to the corner.
                if (corner && picks.Count > 0 && picks[^1] != flat0 && _u[s] - _u[picks[^1]] < MinExtra) picks.RemoveAt(picks.Count - 1);
                picks.Add(s);
                lastU = _u[s];
            }
            // The highest picked center gets Kind "topo"; with no picks top is -1.
            int top = picks.Count > 0 ? picks.OrderByDescending(s => A[s].y).First() : -1;
            foreach (int s in picks)
            {
                char g = GroupOf(s);
                // index is the count of rows already in the group, giving labels such as F1, F2
                // and the slot in the saved adjustment list.
                int index = Rows.Count(r => r.Group == g);
                List<(float um, bool ig)> saved = adjust?.Group(g);
                // A saved value applies only when the list reaches this index; otherwise the
                // automatic height is used.
                bool has = saved != null && index < saved.Count;
                // Só os pontos encostados no corpo se ancoram; os outros seguem a curva entre os vizinhos.
                int tri = -1;
                Vector3 bary = Vector3.zero, on = A[s], n = _N0[s];
                // A point anchors only if the body was read, a triangle was found, and its center
                // lies within 4 cm (shoulder) or 8 cm (other groups) of the body.
                bool anchored = _bodyData != null && Anchor(A[s], out tri, out bary, out on, out n)
                    && (A[s] - on).magnitude <= (g == 'O' ? ContatoOmbro : Contato);
                // Auto: a alça a Folga por cima da armadura, ou da pele sem armadura.
                float auto = anchored
                    ? Mathf.Max(0f, Outer(AllHits(tris, on - n * MeioTopo, n, MeioTopo + Contato), MeioTopo + Contato) - MeioTopo) + folga
                    : 0f;
                // auto casts a ray from MeioTopo below the surface along the normal for MeioTopo +
                // Contato; Outer's distance minus MeioTopo is the armor height, clamped at 0, plus
                // the clearance. Example: Outer 0.17 gives 0.02 + 0.01 = 0.03 m, stored as 3.0 cm;
                // no armor gives the clearance alone, and an unanchored point gets 0.
                var row = new PointRow
                {
                    Label = g.ToString() + (index + 1),
                    Group = g,
                    Index = index,
                    Section = s,
                    Auto = Mathf.Round(auto * 1000f) / 10f,
                    Pos = A[s],
                };
                row.Value = has ? saved[index].um : row.Auto;
                row.Ignore = has && saved[index].ig;
                Rows.Add(row);
                // Unanchored and ignored points keep a row but get no control, so the curve passes
                // them freely.
                if (!anchored || row.Ignore) continue;
                // O is the chosen height in metres: 3.0 cm becomes 0.03.
                Controls.Add(new Ctrl
                {
                    Section = s,
                    Kind = s == top ? "topo" : g == 'O' ? "O2" : "quadril",
                    O = row.Value / 100f,
                    Tri = tri,
                    Bary = bary,
                    // The base is the body point itself, so in the triangle's frame it has no offset and the normal is z.
                    OffLocal = Vector3.zero,
                    NLocal = Vector3.forward,
                    BindBase = on,
                    BindN = n,
                });
            }
            // As argolas: a seção fixa logo antes e logo depois do trecho livre, presas à bolsa.
            Ctrl Ring(int s) => new Ctrl { Section = s, Kind = "argola", Pos = A[s], Nrm = _N0[s], BindBase = A[s], BindN = _N0[s] };
            // Rings are sections _first - 1 and _last + 1, inserted at the ends so Controls stays
            // ordered by section; they have no triangle and move with the bag.
            Controls.Insert(0, Ring(_first - 1));
            Controls.Add(Ring(_last + 1));
            // Ring sections have Frac of at least 0.999, so a straight span only joins two
            // interior shoulder controls; it is recomputed after each insertion because neighbours
            // change.
            void Straights()
            {
                // Between two shoulder points the strap runs straight: the flattened part.
                for (int i = 0; i < Controls.Count; i++)
                    Controls[i].StraightNext = i + 1 < Controls.Count && _m.Frac[Controls[i].Section] <= 0f && _m.Frac[Controls[i + 1].Section] <= 0f;
            }
            Straights();
            Tighten(Controls);

            // Onde a curva esticada atravessa uma peça da armadura, um ponto extra a faz passar por cima, o mais fundo primeiro.
            int extras = 0;
            // Each round samples the tightened curve at every free section, anchors the sample to
            // the body and turns armor entry and exit distances into heights above that surface;
            // of all samples inside a forbidden height range, the one needing the largest rise
            // becomes an extra control at that range's top plus clearance. The loop stops when
            // none is found, without body or armor, or after MaxExtras.
            while (extras < MaxExtras && _bodyData != null && tris.Count > 0)
            {
                Vector3[] q = CurveBind(Controls, A, _N0);
                float need = 0f;
                Ctrl add = null;
                for (int s = _first; s <= _last; s++)
                {
                    // Near a control the curve is that control's; an extra there would crowd it.
                    if (Controls.Any(c => Mathf.Abs(_u[c.Section] - _u[s]) < MinExtra)) continue;
                    // Samples farther than Contato from the body are not tested.
                    if (!Anchor(q[s], out int tri, out Vector3 bary, out Vector3 on, out Vector3 n) || (q[s] - on).magnitude > Contato) continue;
                    // h is the sample's height along the surface normal.
                    float h = Vector3.Dot(q[s] - on, n);
                    foreach ((float enter, float leave) in Forbidden(AllHits(tris, on - n * MeioTopo, n, MeioTopo + Contato)))
                    {
                        // Example: an interval from 0.14 to 0.17 becomes heights -0.012 to 0.022;
                        // a sample at h = 0.01 needs a 0.012 rise, and its extra gets O = 0.02
                        // plus clearance.
                        float lo = enter - MeioTopo - Margem;
                        float hi = leave - MeioTopo + Margem;
                        // Skips ranges the sample lies below or above, and ranges needing no more
                        // rise than the best found so far.
                        if (h <= lo || h >= hi || hi - h <= need) continue;
                        need = hi - h;
                        add = new Ctrl
                        {
                            Section = s,
                            Kind = "extra",
                            O = leave - MeioTopo + folga,
                            Tri = tri,
                            Bary = bary,
                            OffLocal = Vector3.zero,
                            NLocal = Vector3.forward,
                            BindBase = on,
                            BindN = n,
                        };
                    }
                }
                if (add == null) break;
                // The back ring has the last section, so the index is always found.
                Controls.Insert(Controls.FindIndex(c => c.Section > add.Section), add);
                Straights();
                Tighten(Controls);
                extras++;
            }

            // O plano do ombro no repouso: passa pelas bases dos pontos do trecho achatado; a normal é a largura da alça ali.
            List<Ctrl> flat = Controls.Where((c, i) => i > 0 && i < Controls.Count - 1 && _m.Frac[c.Section] <= 0f).ToList();
            if (flat.Count > 0)
            {
                Vector3 guess = flat.Aggregate(Vector3.zero, (acc, c) => acc + _W0[c.Section]);
                // With fewer than three such controls FitPlane returns the guess itself.
                _planeBind = FitPlane(flat.Select(c => c.BindBase).ToList(), guess.sqrMagnitude > 1e-8f ? guess.normalized : Vector3.right);
            }
            Vector3[] curve = CurveBind(Controls, A, _N0);
            // Rows and controls take rest-pose positions on the final curve; UpdateStrap later
            // replaces them with animated ones.
            foreach (PointRow r in Rows) r.Pos = curve[r.Section];
            foreach (Ctrl c in Controls)
            {
                // Rings sit on their base, since Tighten leaves their height at zero.
                c.Pos = c.Kind == "argola" ? c.BindBase : c.BindBase + c.BindN * c.H;
                c.Nrm = c.BindN;
            }

            Table = "Pontos da alça (cm acima do corpo; auto = armadura + folga):\n" + string.Join("\n", Rows.Select(r =>
                r.Label + ": " + r.Value.ToString("0.0", CultureInfo.InvariantCulture) + " (auto " + r.Auto.ToString("0.0", CultureInfo.InvariantCulture) + ")" +
                (r.Ignore ? ", ignorado" : "")));
            if (_bodyData == null) return "corpo ilegível, alça sem ajuste ao corpo";
            // The control count minus the two rings is the number of body points; saida and giro
            // come from FitBag in metres and radians.
            return $"{Controls.Count - 2} pontos no corpo, {extras} extras, {Rows.Count(r => r.Ignore)} ignorados; " +
                $"bolsa {saida * 100f:0.0} cm para fora, giro {giro * Mathf.Rad2Deg:0.0}°";
        }

        /// <summary>Estica a alça entre os pontos de controle: cada um sobe até a reta dos vizinhos, nunca abaixo do seu afastamento mínimo.</summary>
        private static void Tighten(List<Ctrl> ctrl)
        {
            // P is a control's position: its base raised by H along its normal.
            Vector3 P(Ctrl p) { return p.BindBase + p.BindN * p.H; }
            // Each pass moves every interior non-ring control to the height where the line between
            // its neighbours meets its normal, never below O; a new height is used at once by the
            // next control. Up to 500 passes, stopping when no height changes by 0.01 mm.
            foreach (Ctrl c in ctrl) c.H = c.O;
            for (int it = 0; it < 500; it++)
            {
                float maxDelta = 0f;
                for (int i = 1; i < ctrl.Count - 1; i++)
                {
                    Ctrl c = ctrl[i];
                    if (c.Kind == "argola") continue;
                    Vector3 prev = P(ctrl[i - 1]);
                    Vector3 next = P(ctrl[i + 1]);
                    Vector3 cur = P(c);
                    float da = (cur - prev).magnitude;
                    float db = (next - cur).magnitude;
                    // onLine is the point on the neighbour segment at the control's share of the
                    // two distances. Example: da = 0.1 and db = 0.3 take a quarter of the way from
                    // prev to next.
                    Vector3 onLine = Vector3.Lerp(prev, next, da + db > 1e-6f ? da / (da + db) : 0.5f);
                    // Example: if that point lies 0.05 above the base along the normal and O is
                    // 0.02, H becomes 0.05; if it lies lower than 0.02, H stays at O.
                    float h = Mathf.Max(c.O, Vector3.Dot(onLine - c.BindBase, c.BindN));
                    maxDelta = Mathf.Max(maxDelta, Mathf.Abs(h - c.H));
                    c.H = h;
                }
                if (maxDelta < 1e-5f) break;
            }
        }

        /// <summary>
        /// Samples the curve through the rest-pose control positions, with the beyond points as end
        /// directions; only positions are returned.
        /// </summary>
        private Vector3[] CurveBind(List<Ctrl> ctrl, Vector3[] A, Vector3[] Nn)
        {
            Vector3[] pts = ctrl.Select(c => c.BindBase + c.BindN * c.H).ToArray();
            Vector3[] nrms = ctrl.Select(c => c.BindN).ToArray();
            var q = new Vector3[_sections];
            var nrm = new Vector3[_sections];
            Curve(ctrl, pts, nrms, A[_first - 2], A[_last + 2], q, nrm);
            return q;
        }

        /// <summary>Curva de Hermite pelos pontos de controle, amostrada em cada seção livre.</summary>
        private void Curve(List<Ctrl> ctrl, Vector3[] P, Vector3[] N, Vector3 beyondF, Vector3 beyondB, Vector3[] q, Vector3[] nrm)
        {
            // Needs at least two controls; P and N are indexed like ctrl, and each control's curve
            // parameter is the arc length of its section.
            int n = ctrl.Count;
            float[] u = ctrl.Select(c => _u[c.Section]).ToArray();
            var tan = new Vector3[n];
            for (int i = 0; i < n; i++)
            {
                // The ends point toward or away from the beyond points with the speed of the first
                // or last chord; interior tangents are the neighbour chord over its arc length.
                // Example: neighbours 0.2 m apart over 0.25 m of arc give speed 0.8.
                if (i == 0)
                    tan[i] = (P[0] - beyondF).normalized * ((P[1] - P[0]).magnitude / Mathf.Max(0.0001f, u[1] - u[0]));
                else if (i == n - 1)
                    tan[i] = (beyondB - P[n - 1]).normalized * ((P[n - 1] - P[n - 2]).magnitude / Mathf.Max(0.0001f, u[n - 1] - u[n - 2]));
                else
                    tan[i] = (P[i + 1] - P[i - 1]) / Mathf.Max(0.0001f, u[i + 1] - u[i - 1]);
            }
            // Sections increase along the strap, so the segment index only moves forward as s
            // grows.
            int seg = 0;
            for (int s = _first; s <= _last; s++)
            {
                while (seg < n - 2 && _u[s] > u[seg + 1]) seg++;
                float len = Mathf.Max(0.0001f, u[seg + 1] - u[seg]);
                float t = Mathf.Clamp01((_u[s] - u[seg]) / len);
                float t2 = t * t;
                float t3 = t2 * t;
                Vector3 m0 = tan[seg];
                Vector3 m1 = tan[seg + 1];
                // For a straight span both tangents equal the chord per unit length, which makes
                // the Hermite curve the straight segment between the two controls.
                if (ctrl[seg].StraightNext) m0 = m1 = (P[seg + 1] - P[seg]) / len;
                // Tangents are per unit arc length, so they are scaled by the segment length to
                // match t.
                q[s] = (2f * t3 - 3f * t2 + 1f) * P[seg] + (t3 - 2f * t2 + t) * len * m0 + (-2f * t3 + 3f * t2) * P[seg + 1] + (t3 - t2) * len * m1;
                // Normals are interpolated on the sphere between the segment's two controls.
                nrm[s] = Vector3.Slerp(N[seg], N[seg + 1], t).normalized;
            }
        }

        /// <summary>A cada quadro: leva os pontos de controle com o corpo animado, achata as costas e redobra a alça pela curva.</summary>
        public void UpdateStrap(Transform root)
        {
            // Returns without change until the strap mesh, the body data, two controls and the
            // Hips bone exist; _hips is at least 0 here because Create rejects fits without it.
            if (_strap == null || _body == null || _bodyData == null || Controls.Count < 2 || _bones == null || _bones[_hips] == null) return;
            Matrix4x4 rootInv = root.worldToLocalMatrix;
            if (_bagBind == null) _bagBind = _mesh.bindposes;
            // bag maps bag mesh space to root space through the Hips bone, matching skinning with
            // all weight on Hips as set in the constructor; rings and fixed sections use it.
            Matrix4x4 bag = rootInv * _bones[_hips].localToWorldMatrix * _bagBind[_hips];
            Transform[] bodyBones = _body.bones;
            // The body data's own bindposes are preferred, with the shared mesh's as fallback;
            // boneM caches each bone's matrix for this call.
            Matrix4x4[] bind = _bodyData.Bindposes.Length != 0 ? _bodyData.Bindposes : _body.sharedMesh.bindposes;
            var boneM = new Dictionary<int, Matrix4x4>();

            // Linear blend skinning of one body vertex into root space, renormalised over the
            // usable weights; with none it returns the rest position.
            Vector3 Skin(int vi)
            {
                BoneWeight bw = _bodyData.Weights[vi];
                Vector3 rest = _bodyData.Verts[vi];
                Vector3 acc = Vector3.zero;
                float tot = 0f;
                void Add(int bi, float x)
                {
                    if (x <= 0f || bi < 0 || bi >= bodyBones.Length || bodyBones[bi] == null || bi >= bind.Length) return;
                    if (!boneM.TryGetValue(bi, out var bm)) boneM[bi] = bm = rootInv * bodyBones[bi].localToWorldMatrix * bind[bi];
                    acc += bm.MultiplyPoint3x4(rest) * x;
                    tot += x;
                }
                Add(bw.boneIndex0, bw.weight0);
                Add(bw.boneIndex1, bw.weight1);
                Add(bw.boneIndex2, bw.weight2);
                Add(bw.boneIndex3, bw.weight3);
                return tot > 0f ? acc / tot : rest;
            }

            int count = Controls.Count;
            var pts = new Vector3[count];
            var nrms = new Vector3[count];
            var baseP = new Vector3[count];
            for (int i = 0; i < count; i++)
            {
                Ctrl c = Controls[i];
                // Rings and controls without a triangle move with the bag: their rest base goes
                // back to mesh space and then through bag.
                if (c.Kind == "argola" || c.Tri < 0)
                {
                    Vector3 local = _fromRoot.MultiplyPoint3x4(c.BindBase);
                    c.Pos = bag.MultiplyPoint3x4(local);
                    c.Nrm = bag.MultiplyVector(_fromRoot.MultiplyVector(c.BindN)).normalized;
                    baseP[i] = c.Pos;
                }
                else
                {
                    // Body-anchored controls re-skin their triangle, rebuild its frame and place
                    // the base at the stored barycentric weights; H from Apply is kept, not
                    // recomputed.
                    int tri = c.Tri;
                    Vector3 va = Skin(_bodyData.Tris[tri]);
                    Vector3 vb = Skin(_bodyData.Tris[tri + 1]);
                    Vector3 vc = Skin(_bodyData.Tris[tri + 2]);
                    Matrix4x4 frame = Frame(va, vb, vc);
                    Vector3 onTri = va * c.Bary.x + vb * c.Bary.y + vc * c.Bary.z;
                    c.Nrm = frame.MultiplyVector(c.NLocal).normalized;
                    baseP[i] = onTri + frame.MultiplyVector(c.OffLocal);
                    c.Pos = baseP[i] + c.Nrm * c.H;
                }
                pts[i] = c.Pos;
                nrms[i] = c.Nrm;
            }
            // The first control of kind topo or O2 sets where the strap width switches from the
            // front ring's to the back ring's.
            int top = Controls.FindIndex(c => c.Kind == "topo" || c.Kind == "O2");
            var flat = new List<int>();
            for (int i = 1; i < count - 1; i++)
                if (_m.Frac[Controls[i].Section] <= 0f) flat.Add(i);
            // The shoulder plane is refitted through the animated bases, starting from the rest
            // normal; with fewer than three bases the rest normal is kept and no flattening
            // happens.
            Vector3 plane = FitPlane(flat.Select(k => baseP[k]).ToList(), _planeBind);
            // Each flat control's base is projected onto the plane through their centroid, then
            // lifted by H along its normal with the plane-normal part removed, so the shoulder
            // stretch stays flat.
            if (flat.Count >= 3)
            {
                Vector3 center = flat.Aggregate(Vector3.zero, (acc, k) => acc + baseP[k]) / flat.Count;
                foreach (int fi in flat)
                {
                    Ctrl c = Controls[fi];
                    Vector3 side = c.Nrm - plane * Vector3.Dot(c.Nrm, plane);
                    // The in-plane part is kept when its squared length exceeds ContatoOmbro, that
                    // is a length above 0.2; otherwise the full normal is used.
                    side = side.sqrMagnitude > ContatoOmbro ? side.normalized : c.Nrm;
                    pts[fi] = baseP[fi] - plane * Vector3.Dot(baseP[fi] - center, plane) + side * c.H;
                    c.Pos = pts[fi];
                }
            }
            // Beyond points and ring widths are carried from rest root space through bag every
            // frame.
            Vector3 beyondF = bag.MultiplyPoint3x4(_fromRoot.MultiplyPoint3x4(_beyondF));
            Vector3 beyondB = bag.MultiplyPoint3x4(_fromRoot.MultiplyPoint3x4(_beyondB));
            var q = new Vector3[_sections];
            var qn = new Vector3[_sections];
            Curve(Controls, pts, nrms, beyondF, beyondB, q, qn);
            Vector3 wFront = bag.MultiplyVector(_fromRoot.MultiplyVector(_W0[_first - 1])).normalized;
            Vector3 wBack = bag.MultiplyVector(_fromRoot.MultiplyVector(_W0[_last + 1])).normalized;
            // Without a topo or O2 control the middle free section is used.
            int split = top >= 0 ? Controls[top].Section : (_first + _last) / 2;
            // The plane normal is turned to agree with the rest width at the split, so blending
            // toward the ring widths does not flip the strap.
            Vector3 wPlane = Vector3.Dot(plane, _W0[split]) < 0f ? -plane : plane;
            foreach (PointRow r in Rows)
                if (Free(r.Section)) r.Pos = q[r.Section];
            RingFront = pts[0];
            RingBack = pts[count - 1];
            var frames = new (Vector3 T, Vector3 N, Vector3 W)[_sections];
            // Each free section gets a frame: T from its neighbouring samples (ring positions at
            // the ends), W blended from the plane normal at Frac 0 to the ring width at Frac 1,
            // made perpendicular to T, and N = T × W with the rest frame's handedness.
            for (int s = _first; s <= _last; s++)
            {
                Vector3 prev = s == _first ? pts[0] : q[s - 1];
                Vector3 along = ((s == _last ? pts[count - 1] : q[s + 1]) - prev).normalized;
                Vector3 wEnd = s < split ? wFront : wBack;
                float f = _m.Frac[s];
                // Smoothstep of the fraction: 0.25 gives 0.156 and 0.5 gives 0.5.
                f = f * f * (3f - 2f * f);
                Vector3 w = Vector3.Slerp(wPlane, wEnd, f);
                w = (w - along * Vector3.Dot(w, along)).normalized;
                float hand = Vector3.Dot(Vector3.Cross(_W0[s], _N0[s]), _T0[s]) < 0f ? -1f : 1f;
                Vector3 nn = Vector3.Cross(along, w) * hand;
                frames[s] = (along, nn, w);
            }
            for (int i = 0; i < _dyn.Length; i++)
            {
                int vi = _dyn[i];
                int sv = _map[vi];
                int s = sv / 6;
                // Dynamic vertices outside the free span follow the bag rigidly from their
                // adjusted rest position.
                if (!Free(s))
                {
                    _dynPos[i] = bag.MultiplyPoint3x4(_meshPos[vi]);
                    if (_meshNrm.Length > vi) _dynNrm[i] = bag.MultiplyVector(_meshNrm[vi]).normalized;
                }
                else
                {
                    var fr = frames[s];
                    // Free vertices are rebuilt from the section sample plus their stored offsets
                    // along the animated W, N and T.
                    _dynPos[i] = q[s] + fr.W * _pa[sv] + fr.N * _pe[sv] + fr.T * _pg[sv];
                    if (_normals.Length > vi)
                    {
                        Vector3 nv = _normals[vi];
                        // The rest normal's components in the rest frame are reapplied in the
                        // animated frame.
                        _dynNrm[i] = (fr.T * Vector3.Dot(nv, _T0[s]) + fr.N * Vector3.Dot(nv, _N0[s]) + fr.W * Vector3.Dot(nv, _W0[s])).normalized;
                    }
                }
            }
            _strap.vertices = _dynPos;
            _strap.normals = _dynNrm;
            _strap.RecalculateBounds();
        }

        /// <summary>Normal do plano que melhor passa pelos pontos (menor autovetor da covariância), virada para o lado do palpite.</summary>
        private static Vector3 FitPlane(List<Vector3> pts, Vector3 guess)
        {
            // With fewer than three points there is no plane to fit and the guess comes back
            // unchanged.
            if (pts.Count < 3) return guess;
            Vector3 center = pts.Aggregate(Vector3.zero, (a, p) => a + p) / pts.Count;
            float xx = 0f, xy = 0f, xz = 0f, yy = 0f, yz = 0f, zz = 0f;
            foreach (Vector3 p in pts)
            {
                Vector3 d = p - center;
                xx += d.x * d.x;
                xy += d.x * d.y;
                xz += d.x * d.z;
                yy += d.y * d.y;
                yz += d.y * d.z;
                zz += d.z * d.z;
            }
            // A small multiple of the trace on the diagonal keeps the matrix invertible when the
            // points are collinear; it shifts all eigenvalues equally, so the eigenvectors stay.
            float reg = 1e-6f + (xx + yy + zz) * 0.0001f;
            Matrix4x4 cov = Matrix4x4.identity;
            cov.m00 = xx + reg; cov.m01 = xy; cov.m02 = xz;
            cov.m10 = xy; cov.m11 = yy + reg; cov.m12 = yz;
            cov.m20 = xz; cov.m21 = yz; cov.m22 = zz + reg;
            Matrix4x4 inv = cov.inverse;
            Vector3 n = guess.normalized;
            // Eight steps of inverse power iteration from the guess move toward the eigenvector of
            // the smallest eigenvalue, the direction of least spread.
            for (int i = 0; i < 8; i++) n = inv.MultiplyVector(n).normalized;
            // Flipped if needed to face the same side as the guess.
            return Vector3.Dot(n, guess) < 0f ? -n : n;
        }

        /// <summary>Lê o corpo e marca os triângulos que não pesam nos braços nem nas mãos.</summary>
        private void ReadBody(SkinnedMeshRenderer body)
        {
            _body = body;
            if (body == null || body.sharedMesh == null)
            {
                _bodyData = null;
                return;
            }
            // The same shared mesh is not read again while its data is held.
            if (_bodyMeshRead == body.sharedMesh && _bodyData != null) return;
            try
            {
                // A failed read leaves _bodyData null, which disables anchoring, extras and
                // UpdateStrap.
                _bodyData = MeshReader.Read(body.sharedMesh);
            }
            catch
            {
                _bodyData = null;
                return;
            }
            _bodyMeshRead = body.sharedMesh;
            // Data without one weight per vertex is discarded, since skinning and arm marking need
            // it.
            if (_bodyData.Weights.Length != _bodyData.Verts.Length)
            {
                _bodyData = null;
                return;
            }
            Transform[] bones = body.bones;
            bool[] arm = new bool[_bodyData.Verts.Length];
            for (int v = 0; v < arm.Length; v++)
            {
                BoneWeight bw = _bodyData.Weights[v];
                float armW = 0f;
                void Add(int bi, float x)
                {
                    if (bi >= 0 && bi < bones.Length && bones[bi] != null && (bones[bi].name.Contains("Arm") || bones[bi].name.Contains("Hand")))
                        armW += x;
                }
                float tot = bw.weight0 + bw.weight1 + bw.weight2 + bw.weight3;
                Add(bw.boneIndex0, bw.weight0);
                Add(bw.boneIndex1, bw.weight1);
                Add(bw.boneIndex2, bw.weight2);
                Add(bw.boneIndex3, bw.weight3);
                // A vertex counts as arm when bones whose names contain "Arm" or "Hand" carry more
                // than 30% of its weight. Example: 0.4 on an arm bone and 0.6 elsewhere marks it.
                arm[v] = armW > 0.3f * tot;
            }
            int[] tris = _bodyData.Tris;
            _triOk = new bool[tris.Length / 3];
            // A triangle is usable only if none of its three corners is an arm vertex.
            for (int t = 0; t + 2 < tris.Length; t += 3)
                _triOk[t / 3] = !arm[tris[t]] && !arm[tris[t + 1]] && !arm[tris[t + 2]];
        }

        /// <summary>
        /// Brute-force search over every usable body triangle in the rest pose, moved by
        /// meshToRoot; tri is the index of the triangle's first entry in Tris, which UpdateStrap
        /// reads again with the two following entries. Returns false when no triangle is usable.
        /// </summary>
        private bool ClosestTri(Matrix4x4 meshToRoot, Vector3 p, out int tri, out Vector3 bary, out Vector3 point)
        {
            tri = -1;
            bary = Vector3.zero;
            point = p;
            float best = float.MaxValue;
            int[] tris = _bodyData.Tris;
            for (int t = 0; t + 2 < tris.Length; t += 3)
            {
                if (!_triOk[t / 3]) continue;
                Vector3 a = meshToRoot.MultiplyPoint3x4(_bodyData.Verts[tris[t]]);
                Vector3 b = meshToRoot.MultiplyPoint3x4(_bodyData.Verts[tris[t + 1]]);
                Vector3 c = meshToRoot.MultiplyPoint3x4(_bodyData.Verts[tris[t + 2]]);
                Vector3 on = ClosestOnTri(p, a, b, c, out Vector3 bc);
                float d = (on - p).sqrMagnitude;
                if (d < best)
                {
                    best = d;
                    tri = t;
                    bary = bc;
                    point = on;
                }
            }
            return tri >= 0;
        }

        /// <summary>
        /// Orthonormal frame of a triangle: x along a to b, z its unit normal by winding order, y =
        /// z × x, held in columns 0, 1 and 2.
        /// </summary>
        private static Matrix4x4 Frame(Vector3 a, Vector3 b, Vector3 c)
        {
            Vector3 x = (b - a).normalized;
            Vector3 z = Vector3.Cross(b - a, c - a).normalized;
            Vector3 y = Vector3.Cross(z, x);
            Matrix4x4 m = Matrix4x4.identity;
            m.SetColumn(0, x);
            m.SetColumn(1, y);
            m.SetColumn(2, z);
            return m;
        }

        /// <summary>
        /// Finds the closest point on triangle abc by testing in turn the regions of vertex a,
        /// vertex b, edge ab, vertex c, edge ac, edge bc and the interior; bary holds weights of a,
        /// b and c that rebuild the point.
        /// </summary>
        private static Vector3 ClosestOnTri(Vector3 p, Vector3 a, Vector3 b, Vector3 c, out Vector3 bary)
        {
            Vector3 ab = b - a;
            Vector3 ac = c - a;
            Vector3 ap = p - a;
            float d1 = Vector3.Dot(ab, ap);
            float d2 = Vector3.Dot(ac, ap);
            // p lies behind a along both edges, so a is closest.
            if (d1 <= 0f && d2 <= 0f)
            {
                bary = new Vector3(1f, 0f, 0f);
                return a;
            }
            Vector3 bp = p - b;
            float d3 = Vector3.Dot(ab, bp);
            float d4 = Vector3.Dot(ac, bp);
            if (d3 >= 0f && d4 <= d3)
            {
                bary = new Vector3(0f, 1f, 0f);
                return b;
            }
            float vc = d1 * d4 - d3 * d2;
            if (vc <= 0f && d1 >= 0f && d3 <= 0f)
            {
                float v = d1 / (d1 - d3);
                bary = new Vector3(1f - v, v, 0f);
                return a + v * ab;
            }
            Vector3 cp = p - c;
            float d5 = Vector3.Dot(ab, cp);
            float d6 = Vector3.Dot(ac, cp);
            if (d6 >= 0f && d5 <= d6)
            {
                bary = new Vector3(0f, 0f, 1f);
                return c;
            }
            float vb = d5 * d2 - d1 * d6;
            if (vb <= 0f && d2 >= 0f && d6 <= 0f)
            {
                float w = d2 / (d2 - d6);
                bary = new Vector3(1f - w, 0f, w);
                return a + w * ac;
            }
            float va = d3 * d6 - d5 * d4;
            if (va <= 0f && d4 - d3 >= 0f && d5 - d6 >= 0f)
            {
                float w = (d4 - d3) / (d4 - d3 + (d5 - d6));
                bary = new Vector3(0f, 1f - w, w);
                return b + w * (c - b);
            }
            // Inside the triangle the weights come from the signed sub-areas computed above.
            float denom = 1f / (va + vb + vc);
            float sv = vb * denom;
            float sw = vc * denom;
            bary = new Vector3(1f - sv - sw, sv, sw);
            return a + ab * sv + ac * sw;
        }

        /// <summary>Até onde vai a armadura ao longo do raio: a última saída antes de uma estrutura (Pelo acertos soltos seguidos) ou do limite.</summary>
        private static float Outer(List<(float d, bool exit)> hits, float limite)
        {
            // Walks hits in distance order: an entry deepens, an exit inside a shell records last,
            // and an exit outside any shell is a loose hit. Loose hits closer than Casca form a
            // run; at Pelo hits the run counts as structure and the distance before it is
            // returned. Example: entry 0.14, exit 0.16, loose 0.20, 0.205, 0.21 returns 0.16.
            float last = 0f;
            float before = 0f;
            int depth = 0;
            var run = new List<float>();
            foreach (var (d, exit) in hits)
            {
                if (d < -0.01f) continue;
                // Outside any shell, a hit past limite ends the walk.
                if (depth == 0 && d > limite) break;
                if (!exit)
                {
                    depth++;
                    run.Clear();
                }
                else if (depth > 0)
                {
                    depth--;
                    last = d;
                }
                else
                {
                    if (run.Count == 0 || d - run[run.Count - 1] > Casca)
                    {
                        run.Clear();
                        before = last;
                    }
                    run.Add(d);
                    if (run.Count >= Pelo) return Mathf.Max(0f, before);
                    last = d;
                }
            }
            // With no hits the result is 0.
            return Mathf.Max(0f, last);
        }

        /// <summary>Intervalos do raio ocupados pela armadura: entre uma entrada e a saída, e em torno de acertos soltos.</summary>
        private static List<(float, float)> Forbidden(List<(float d, bool exit)> hits)
        {
            // Nested entries and exits merge into one outer interval per shell.
            var o = new List<(float, float)>();
            var loose = new List<float>();
            int depth = 0;
            float start = 0f;
            foreach (var (d, exit) in hits)
            {
                if (!exit)
                {
                    if (depth == 0) start = d;
                    depth++;
                }
                else if (depth > 0)
                {
                    depth--;
                    if (depth == 0) o.Add((start, d));
                }
                else loose.Add(d);
            }
            // An entry with no exit gives a Fura-long interval starting there.
            if (depth > 0) o.Add((start, start + Fura));
            int i = 0;
            // Loose hits are grouped by gaps of at most Casca; groups shorter than Pelo give a
            // small interval from Base below to 1 mm above each hit, while longer groups give
            // none. Example: a lone hit at 0.18 gives 0.177 to 0.181.
            while (i < loose.Count)
            {
                int j = i;
                while (j + 1 < loose.Count && loose[j + 1] - loose[j] <= Casca) j++;
                if (j - i + 1 < Pelo)
                    for (int k = i; k <= j; k++) o.Add((loose[k] - Base, loose[k] + 0.001f));
                i = j + 1;
            }
            return o;
        }

        /// <summary>Afasta as costas da bolsa da armadura e a gira em torno do eixo vertical para que os dois lados saiam por igual.</summary>
        private void FitBag(Vector3[] pos, List<Tri> tris, Vector3 b, Vector3 ringF, Vector3 ringB, ref Quaternion rot, ref Vector3 pivot, ref Vector3 move, out float giro, out float saida)
        {
            // giro and saida start at 0 so the early returns report no move.
            giro = 0f;
            saida = 0f;
            // top is the largest projection of bag vertices on b, the side nearest the body axis;
            // vertices within Cobre of it form the back.
            float top = float.MinValue;
            for (int i = 0; i < pos.Length; i++)
                if (_map[i] < 0) top = Mathf.Max(top, Vector3.Dot(pos[i], b));
            var back = new List<Vector3>();
            for (int i = 0; i < pos.Length; i++)
                if (_map[i] < 0 && Vector3.Dot(pos[i], b) >= top - Cobre) back.Add(pos[i]);
            // Fewer than four back points, or rings with no horizontal separation, leave the bag
            // unmoved.
            if (back.Count < 4) return;
            // Thinned to about 120 points by keeping every step-th. Example: 300 points give step
            // 3 and 100 kept.
            if (back.Count > 120)
            {
                int step = back.Count / 120 + 1;
                back = back.Where((_, k) => k % step == 0).ToList();
            }
            Vector3 side = ringF - ringB;
            side.y = 0f;
            if (side.sqrMagnitude < 1e-6f) return;
            side.Normalize();
            // The turn is set up from the horizontal ring-to-ring direction and the rings'
            // midpoint.
            pivot = (ringF + ringB) * 0.5f;
            // lever is the part of -b along the horizontal perpendicular of side; at 0.3 or below
            // no turn is tried.
            float lever = Vector3.Dot(Vector3.Cross(Vector3.up, side), -b);
            // Two passes: each moves the back points by the current transform, measures on each
            // side of the pivot how far the armor reaches past them, then turns about a vertical
            // axis and pushes out to even and clear both sides.
            for (int pass = 0; pass < 2; pass++)
            {
                Quaternion r0 = rot;
                Vector3 p0 = pivot;
                Vector3 m0 = move;
                List<Vector3> moved = back.Select(bp => r0 * (bp - p0) + p0 + m0).ToList();
                Vector3 dir = r0 * b;
                var plus = new List<(float, float)>();
                var minus = new List<(float, float)>();
                foreach (Vector3 mp in moved)
                {
                    // The ray starts 0.4 m outside the point and runs 0.6 m toward the body, so
                    // hit - 0.4 is the armor's distance past the point; over is how far the point
                    // must go out to keep FolgaBolsa clear, and -1 on a miss. Example: hit 0.39
                    // gives 0.016, hit 0.41 gives -0.004.
                    float hit = FirstHit(tris, mp - dir * 0.4f, dir, 0.6f);
                    float over = hit < float.MaxValue ? FolgaBolsa - (hit - 0.4f) : -1f;
                    // along places the point on one side or the other of the pivot along side.
                    float along = Vector3.Dot(mp - pivot - move, side);
                    (along >= 0f ? plus : minus).Add((along, over));
                }
                // Both sides need points, and a pass stops once neither side needs more than 1 mm.
                if (plus.Count == 0 || minus.Count == 0) break;
                // Each side's need is its 85th percentile, clamped at 0.
                float outP = Mathf.Max(0f, Pct(plus));
                float outM = Mathf.Max(0f, Pct(minus));
                if (outP < 0.001f && outM < 0.001f) break;
                float avgP = plus.Average(t => t.Item1);
                float avgM = minus.Average(t => t.Item1);
                // slope is the change in need per metre between the side centres, 0 when they are
                // within 2 cm; dividing by lever gives an angle, clamped to GiroMax.
                float slope = avgP - avgM > 0.02f ? (outP - outM) / (avgP - avgM) : 0f;
                float ang = Mathf.Abs(lever) > 0.3f ? Mathf.Clamp(slope / lever, -GiroMax, GiroMax) : 0f;
                // The push is the mean of the two needs, applied against dir after the turn about
                // a vertical axis midway between the side centres.
                float push = (outP + outM) * 0.5f;
                Vector3 axis = pivot + move + side * ((avgP + avgM) * 0.5f);
                Quaternion turn = Quaternion.AngleAxis(ang * Mathf.Rad2Deg, Vector3.up);
                rot = turn * rot;
                // move is rewritten so the bag first turns about axis and then shifts out by push;
                // angles and pushes add up in giro and saida.
                move = turn * (pivot + move - axis) + axis - dir * push - pivot;
                giro += ang;
                saida += push;
            }
        }

        public bool IsStrap(int i)
        {
            // True for a vertex mapped to a measured strap point.
            return i >= 0 && i < _map.Length && _map[i] >= 0;
        }

        /// <summary>Quanto o cinto precisa sair, na direção dada, para passar por fora da armadura.</summary>
        public static float BeltPush(Transform root, VisEquipment vis, IList<Vector3> verts, Vector3 outDir)
        {
            // Returns 0 without vertices or armor; the vertices and outDir are compared with armor
            // triangles in the root space of root.
            if (verts == null || verts.Count == 0) return 0f;
            List<Tri> tris = ArmorTriangles(root, vis);
            if (tris.Count == 0) return 0f;
            float minDot = verts.Min(v => Vector3.Dot(v, outDir));
            // Only the belt's inner band, within 4 cm of its innermost vertex along outDir, is
            // tested; more than 160 vertices are thinned to every step-th.
            List<Vector3> back = verts.Where(v => Vector3.Dot(v, outDir) <= minDot + ContatoOmbro).ToList();
            if (back.Count > 160)
            {
                int step = back.Count / 160 + 1;
                back = back.Where((_, k) => k % step == 0).ToList();
            }
            float push = 0f;
            foreach (Vector3 p in back)
            {
                // Each vertex casts a 0.23 m ray from MeioTopo inward; the armor's outer distance
                // minus MeioTopo plus FolgaBolsa is its push, and the largest wins. Example: outer
                // 0.17 gives 0.026 m.
                float outer = Outer(AllHits(tris, p - outDir * MeioTopo, outDir, 0.23f), 0.23f);
                if (outer > 0f) push = Mathf.Max(push, outer - MeioTopo + FolgaBolsa);
            }
            return push;
        }

        /// <summary>
        /// Value at the 85th percentile of the second items; the list must not be empty. Example:
        /// 21 values give sorted index 17.
        /// </summary>
        private static float Pct(List<(float, float)> l)
        {
            List<float> v = l.Select(t => t.Item2).OrderBy(x => x).ToList();
            return v[(int)(0.85f * (v.Count - 1))];
        }

        /// <summary>
        /// All triangle hits along the segment, sorted by distance; a hit is marked as an exit when
        /// the triangle's winding normal points along the ray.
        /// </summary>
        private static List<(float, bool)> AllHits(List<Tri> tris, Vector3 o, Vector3 dir, float max)
        {
            var hits = new List<(float, bool)>();
            foreach (Tri t in tris)
                if (Ray(t, o, dir, max, out float d))
                    hits.Add((d, Vector3.Dot(Vector3.Cross(t.E1, t.E2), dir) > 0f));
            hits.Sort((x, y) => x.Item1.CompareTo(y.Item1));
            return hits;
        }

        /// <summary>
        /// Nearest hit distance, or float.MaxValue when the segment misses every triangle.
        /// </summary>
        private static float FirstHit(List<Tri> tris, Vector3 o, Vector3 dir, float max)
        {
            float best = float.MaxValue;
            foreach (Tri t in tris)
                if (Ray(t, o, dir, max, out float d) && d < best) best = d;
            return best;
        }

        /// <summary>
        /// Segment-triangle test: the segment's bounding box is first checked against the
        /// triangle's, then the ray is solved for the barycentric u, v and the distance d.
        /// </summary>
        private static bool Ray(Tri t, Vector3 o, Vector3 dir, float max, out float d)
        {
            d = 0f;
            Vector3 end = o + dir * max;
            if (Mathf.Max(o.x, end.x) < t.Min.x || Mathf.Min(o.x, end.x) > t.Max.x ||
                Mathf.Max(o.y, end.y) < t.Min.y || Mathf.Min(o.y, end.y) > t.Max.y ||
                Mathf.Max(o.z, end.z) < t.Min.z || Mathf.Min(o.z, end.z) > t.Max.z) return false;
            Vector3 pv = Vector3.Cross(dir, t.E2);
            float det = Vector3.Dot(t.E1, pv);
            // Rays nearly parallel to the triangle's plane count as misses.
            if (det > -1e-9f && det < 1e-9f) return false;
            float inv = 1f / det;
            Vector3 s = o - t.A;
            float u = Vector3.Dot(s, pv) * inv;
            if (u < 0f || u > 1f) return false;
            Vector3 qv = Vector3.Cross(s, t.E1);
            float v = Vector3.Dot(dir, qv) * inv;
            if (v < 0f || u + v > 1f) return false;
            d = Vector3.Dot(t.E2, qv) * inv;
            // Hits behind the origin or past max are rejected.
            return d >= 0f && d <= max;
        }

        /// <summary>Triângulos da armadura de peito e pernas, na raiz e na pose de repouso do corpo; fora os que pesam nos braços e nas mãos.</summary>
        private static List<Tri> ArmorTriangles(Transform root, VisEquipment vis)
        {
            // Expects the body renderer and its shared mesh to be present.
            var o = new List<Tri>();
            SkinnedMeshRenderer body = vis.m_bodyModel;
            Transform[] bodyBones = body.bones;
            Matrix4x4[] bodyBind = body.sharedMesh.bindposes;
            // Armor bones are matched to body bones by Transform, so only bones shared with the
            // body are usable.
            var boneIdx = new Dictionary<Transform, int>();
            for (int i = 0; i < bodyBones.Length; i++)
                if (bodyBones[i] != null) boneIdx[bodyBones[i]] = i;
            // toRoot carries body mesh space to root space.
            Matrix4x4 toRoot = root.worldToLocalMatrix * body.transform.localToWorldMatrix;
            var items = new List<(GameObject go, bool chest)>();
            if (vis.m_chestItemInstances != null) items.AddRange(vis.m_chestItemInstances.Select(g => (g, true)));
            if (vis.m_legItemInstances != null) items.AddRange(vis.m_legItemInstances.Select(g => (g, false)));
            foreach (var (go, chest) in items.Where(g => g.go != null))
            {
                // Only active renderers under each chest and leg item are read; meshes that fail
                // to read are skipped.
                foreach (SkinnedMeshRenderer smr in go.GetComponentsInChildren<SkinnedMeshRenderer>(false))
                {
                    if (smr.sharedMesh == null) continue;
                    MeshReader.Data data;
                    try
                    {
                        data = MeshReader.Read(smr.sharedMesh);
                    }
                    catch
                    {
                        continue;
                    }
                    // The armor's own bindposes are preferred, else the body's.
                    Matrix4x4[] bind = data.Bindposes.Length != 0 ? data.Bindposes : bodyBind;
                    Transform[] bones = smr.bones;
                    var toBody = new Matrix4x4[bones.Length];
                    var valid = new bool[bones.Length];
                    var arm = new bool[bones.Length];
                    for (int b = 0; b < bones.Length && b < bind.Length; b++)
                    {
                        if (bones[b] == null || !boneIdx.TryGetValue(bones[b], out int bb)) continue;
                        // An armor vertex goes through its bindpose into bone space, back out with
                        // the body's inverse bindpose and into root space: its place on the body's
                        // rest pose.
                        toBody[b] = toRoot * bodyBind[bb].inverse * bind[b];
                        valid[b] = true;
                        string nm = bones[b].name;
                        arm[b] = nm.Contains("Arm") || nm.Contains("Hand");
                    }
                    // Unskinned meshes contribute nothing; a vertex is dropped when no weight
                    // reaches a usable bone or when arm and hand bones carry more than 30% of it.
                    bool skinned = data.Weights.Length == data.Verts.Length;
                    var pos = new Vector3[data.Verts.Length];
                    var skip = new bool[data.Verts.Length];
                    for (int v = 0; v < pos.Length; v++)
                    {
                        if (!skinned)
                        {
                            skip[v] = true;
                            continue;
                        }
                        BoneWeight bw = data.Weights[v];
                        Vector3 acc = Vector3.zero;
                        float tot = 0f;
                        float armW = 0f;
                        Acc(ref acc, ref tot, ref armW, bw.boneIndex0, bw.weight0, data.Verts[v], toBody, valid, arm);
                        Acc(ref acc, ref tot, ref armW, bw.boneIndex1, bw.weight1, data.Verts[v], toBody, valid, arm);
                        Acc(ref acc, ref tot, ref armW, bw.boneIndex2, bw.weight2, data.Verts[v], toBody, valid, arm);
                        Acc(ref acc, ref tot, ref armW, bw.boneIndex3, bw.weight3, data.Verts[v], toBody, valid, arm);
                        skip[v] = tot <= 0f || armW > 0.3f * tot;
                        pos[v] = tot > 0f ? acc / tot : Vector3.zero;
                    }
                    int[] tris = data.Tris;
                    // Island sizes are computed on the raw armor vertices and triangles.
                    int[] islands = Islands(data.Verts, tris);
                    for (int t = 0; t + 2 < tris.Length; t += 3)
                    {
                        // A triangle is kept only when none of its corners was dropped.
                        if (skip[tris[t]] || skip[tris[t + 1]] || skip[tris[t + 2]]) continue;
                        Vector3 a = pos[tris[t]];
                        Vector3 b = pos[tris[t + 1]];
                        Vector3 c = pos[tris[t + 2]];
                        o.Add(new Tri
                        {
                            A = a,
                            E1 = b - a,
                            E2 = c - a,
                            Min = Vector3.Min(a, Vector3.Min(b, c)),
                            Max = Vector3.Max(a, Vector3.Max(b, c)),
                            Island = islands[t / 3],
                            Chest = chest
                        });
                    }
                }
            }
            return o;
        }

        /// <summary>Para cada triângulo, quantos triângulos tem a ilha conexa dele (vértices na mesma posição contam como ligados).</summary>
        private static int[] Islands(Vector3[] verts, int[] tris)
        {
            // Union-find over vertices, with path halving in Find.
            int[] parent = new int[verts.Length];
            int Find(int a)
            {
                while (parent[a] != a)
                {
                    parent[a] = parent[parent[a]];
                    a = parent[a];
                }
                return a;
            }
            void Union(int a, int b)
            {
                a = Find(a);
                b = Find(b);
                if (a != b) parent[a] = b;
            }
            for (int i = 0; i < parent.Length; i++) parent[i] = i;
            // Vertices whose positions agree when rounded to 0.1 mm are joined, so split seams
            // still count as one piece.
            var seen = new Dictionary<Vector3Int, int>();
            for (int i = 0; i < verts.Length; i++)
            {
                var key = new Vector3Int(Mathf.RoundToInt(verts[i].x * 10000f), Mathf.RoundToInt(verts[i].y * 10000f), Mathf.RoundToInt(verts[i].z * 10000f));
                if (seen.TryGetValue(key, out int first)) Union(i, first);
                else seen[key] = i;
            }
            // Each triangle joins its three corners.
            for (int t = 0; t + 2 < tris.Length; t += 3)
            {
                Union(tris[t], tris[t + 1]);
                Union(tris[t], tris[t + 2]);
            }
            // Triangles are counted per root, and every triangle then gets its piece's count.
            // Example: two triangles sharing an edge both get 2.
            var size = new Dictionary<int, int>();
            for (int t = 0; t + 2 < tris.Length; t += 3)
            {
                int r = Find(tris[t]);
                size[r] = size.TryGetValue(r, out int n) ? n + 1 : 1;
            }
            var o = new int[tris.Length / 3];
            for (int t = 0; t + 2 < tris.Length; t += 3)
                o[t / 3] = size[Find(tris[t])];
            return o;
        }

        /// <summary>
        /// Adds one bone's weighted, moved position and its weight to the sums, and to armW when
        /// the bone is an arm bone; zero weights and unmatched bones are ignored.
        /// </summary>
        private static void Acc(ref Vector3 acc, ref float tot, ref float armW, int idx, float w, Vector3 p, Matrix4x4[] toBody, bool[] valid, bool[] arm)
        {
            if (w <= 0f || idx < 0 || idx >= valid.Length || !valid[idx]) return;
            acc += toBody[idx].MultiplyPoint3x4(p) * w;
            tot += w;
            if (arm[idx]) armW += w;
        }

        /// <summary>
        /// Loaded on first use and kept; a missing resource leaves an empty cache, so Create
        /// returns null for every bag.
        /// </summary>
        private static Dictionary<string, Meta> Metas()
        {
            if (_meta != null) return _meta;
            _meta = new Dictionary<string, Meta>();
            using (Stream s = typeof(BagFit).Assembly.GetManifestResourceStream(MetaResource))
            {
                if (s == null) return _meta;
                using (var reader = new StreamReader(s))
                {
                    string line;
                    while ((line = reader.ReadLine()) != null)
                    {
                        // Columns: name, measured-vertex count, comma-separated fractions per
                        // section, two space-separated vectors, then space-separated coordinates
                        // taken three at a time. Lines with fewer than six columns are skipped,
                        // and a repeated name replaces the earlier entry.
                        string[] t = line.Split('\t');
                        if (t.Length < 6) continue;
                        // Numbers use the invariant culture; a malformed one makes float.Parse
                        // throw out of this method.
                        float[] f = t[5].Split(' ').Select(x => float.Parse(x, CultureInfo.InvariantCulture)).ToArray();
                        // Coordinates left over beyond a whole triple are dropped.
                        var refs = new Vector3[f.Length / 3];
                        for (int i = 0; i < refs.Length; i++) refs[i] = new Vector3(f[i * 3], f[i * 3 + 1], f[i * 3 + 2]);
                        _meta[t[0]] = new Meta
                        {
                            StrapVerts = int.Parse(t[1], CultureInfo.InvariantCulture),
                            Frac = t[2].Split(',').Select(x => float.Parse(x, CultureInfo.InvariantCulture)).ToArray(),
                            Back = new[] { Vec(t[3]), Vec(t[4]) },
                            Ref = refs
                        };
                    }
                }
            }
            return _meta;
        }

        /// <summary>
        /// Parses the first three space-separated invariant-culture numbers of s.
        /// </summary>
        private static Vector3 Vec(string s)
        {
            float[] t = s.Split(' ').Select(x => float.Parse(x, CultureInfo.InvariantCulture)).ToArray();
            return new Vector3(t[0], t[1], t[2]);
        }

        /// <summary>
        /// Frac is per section: 0.999 or more is fixed to the bag, 0 or less is the flat shoulder
        /// stretch, and values between blend the strap width in UpdateStrap.
        /// </summary>
        private sealed class Meta
        {
            public int StrapVerts;
            public float[] Frac;
            public Vector3[] Ref;
            public Vector3[] Back = new Vector3[2];
        }
    }
}
