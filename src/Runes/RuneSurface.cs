using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using UnityEngine;

namespace RunasDeYggdrasil.Runes
{
    /// <summary>
    /// The weapon's geometry as loaded in the game, flattened to triangles in model space.
    /// Both the cast and the glyph's placement come off this.
    ///
    /// A mesh the CPU can read is read directly; one it can't is read back from the GPU.
    /// </summary>
    internal sealed class RuneSurface
    {
        /// <summary>
        /// Parallel lists: index i in each is one triangle's corners a, b, c and its unit normal,
        /// so they must always grow together.
        /// </summary>
        private readonly List<Vector3> _a = new List<Vector3>(), _b = new List<Vector3>(), _c = new List<Vector3>(), _n = new List<Vector3>();

        public string Report { get; private set; } = "";

        public bool IsEmpty => _a.Count == 0;

        public static RuneSurface Of(GameObject model)
        {
            var s = new RuneSurface();
            var report = new StringBuilder();
            // Everything is stored in the model's own space, so the result doesn't depend on where
            // the model stands in the world.
            var toModel = model.transform.worldToLocalMatrix;
            var otherLods = OtherLods(model);

            foreach (var mf in model.GetComponentsInChildren<MeshFilter>())
            {
                var mr = mf.GetComponent<MeshRenderer>();
                // Disabled renderers and those used only by farther LOD levels are left out, so
                // the surface matches what is drawn up close.
                if (mf.sharedMesh == null || mr == null || !mr.enabled || otherLods.Contains(mr))
                {
                    continue;
                }

                // A rune is not part of the surface it carves into.
                if (WeaponGlyphs.IsRune(mf.transform, model.transform))
                {
                    continue;
                }

                // Mesh space to world, then world to model space.
                s.AddAny(mf.sharedMesh, toModel * mf.transform.localToWorldMatrix, mf.name, report);
            }

            foreach (var smr in model.GetComponentsInChildren<SkinnedMeshRenderer>())
            {
                if (smr.sharedMesh == null || !smr.enabled || otherLods.Contains(smr))
                {
                    continue;
                }

                if (WeaponGlyphs.IsRune(smr.transform, model.transform))
                {
                    continue;
                }

                if (smr.sharedMesh.isReadable)
                {
                    // A skinned mesh is measured as it is baked in its current pose.
                    var baked = new Mesh();
                    try
                    {
                        smr.BakeMesh(baked, useScale: true);
                        // With useScale the bake already carries the renderer's scale, so only
                        // position and rotation are applied here; a full localToWorld would scale
                        // twice.
                        s.Add(baked, toModel * Matrix4x4.TRS(smr.transform.position, smr.transform.rotation, Vector3.one));
                        report.Append(smr.name).Append(": animada, lida; ");
                    }
                    finally
                    {
                        // Add has copied the positions into the lists, so the temporary mesh can
                        // go; a mesh made with new is not freed on its own.
                        UnityEngine.Object.Destroy(baked);
                    }
                }
                else
                {
                    // Animated and unreadable: AddAny falls back to the GPU's own positions.
                    s.AddAny(smr.sharedMesh, toModel * smr.transform.localToWorldMatrix, smr.name + " (animada)", report);
                }
            }

            report.Append(s._a.Count).Append(" triângulos");

            s.Report = report.ToString();
            return s;
        }

        /// <summary>
        /// When nothing on the model is visible, re-enables every mesh renderer and skinned
        /// renderer that isn't a rune, activating the objects above it up to the model.
        /// Returns how many renderers were turned on.
        /// </summary>
        public static int RevealHidden(GameObject model)
        {
            // This only looks at active objects, and a MeshRenderer with no mesh doesn't count as
            // visible.
            if (model.GetComponentsInChildren<Renderer>().Any(r => r.enabled && (r is SkinnedMeshRenderer
                    || r is MeshRenderer m && m.GetComponent<MeshFilter>()?.sharedMesh != null)))
            {
                return 0; // something is already visible
            }
            int turned = 0;
            // Here inactive objects are included, since those are the ones to bring back.
            foreach (var r in model.GetComponentsInChildren<Renderer>(true))
            {
                if (r is MeshRenderer || r is SkinnedMeshRenderer)
                {
                    if (WeaponGlyphs.IsRune(r.transform, model.transform))
                    {
                        continue; // a hidden rune is hidden on purpose
                    }

                    if (r is MeshRenderer m0 && m0.GetComponent<MeshFilter>()?.sharedMesh == null)
                    {
                        continue; // nothing to draw
                    }

                    // deactivated, not just disabled: a renderer under an inactive object stays hidden
                    for (var t = r.transform; t != null && t != model.transform; t = t.parent)
                    {
                        if (!t.gameObject.activeSelf)
                        {
                            t.gameObject.SetActive(true);
                        }
                    }
                    r.enabled = true;
                    turned++;
                }
            }
            return turned;
        }

        /// <summary>
        /// Dumps the hierarchy below a transform with its components, marking inactive
        /// objects and disabled renderers.
        /// </summary>
        public static string Describe(Transform t, int depth = 0)
        {
            var sb = new StringBuilder();
            sb.Append(' ', depth * 2).Append(t.name).Append(t.gameObject.activeSelf ? "" : " [desligado]").Append(": ");
            foreach (var c in t.GetComponents<Component>())
            {
                // A component whose script can't be loaded comes back null.
                if (c == null || c is Transform)
                {
                    continue;
                }

                sb.Append(c.GetType().Name).Append(!(c is Renderer r && !r.enabled) ? "" : "(off)").Append(' ');
            }

            sb.Append('\n');
            foreach (Transform child in t)
            {
                sb.Append(Describe(child, depth + 1));
            }

            return sb.ToString();
        }

        /// <summary>
        /// The renderers that only show from a distance, i.e. those in a lower LOD level
        /// that level 0 doesn't also use.
        /// </summary>
        private static HashSet<Renderer> OtherLods(GameObject model)
        {
            var other = new HashSet<Renderer>();
            // Inactive groups count too, so a renderer later revealed still sorts by its level.
            foreach (var group in model.GetComponentsInChildren<LODGroup>(true))
            {
                var lods = group.GetLODs();
                // Level 0 is everything close: a renderer shared with it stays fair game.
                if (lods.Length < 2)
                {
                    continue;
                }

                var near = new HashSet<Renderer>(lods[0].renderers);
                for (var i = 1; i < lods.Length; i++)
                {
                    foreach (var r in lods[i].renderers)
                    {
                        // A lower level's renderer counts only if the near one isn't using it.
                        if (r != null && !near.Contains(r))
                        {
                            other.Add(r);
                        }
                    }
                }
            }
            return other;
        }

        private void AddAny(Mesh mesh, Matrix4x4 toModel, string name, StringBuilder report)
        {
            if (mesh.isReadable)
            {
                Add(mesh, toModel);
                report.Append(name).Append(": lida; ");
                return;
            }

            // A failed GPU read only drops this mesh and is noted in the report; the surface may
            // then come out empty.
            try
            {
                if (GpuMesh.TryRead(mesh, out var verts, out var tris, out var note))
                {
                    AddTriangles(verts, tris, toModel);
                    report.Append(name).Append(": lida da placa de vídeo; ");
                    return;
                }

                report.Append(name).Append(": falhou (").Append(note).Append("); ");
            }
            catch (Exception e)
            {
                report.Append(name).Append(": falhou (").Append(e.Message).Append("); ");
            }
        }

        private void Add(Mesh mesh, Matrix4x4 toModel)
        {
            var verts = mesh.vertices;
            var tris = new List<int>();
            // Only triangle submeshes are taken; lines, points and quads are skipped.
            for (var sm = 0; sm < mesh.subMeshCount; sm++)
            {
                if (mesh.GetTopology(sm) != MeshTopology.Triangles)
                {
                    continue;
                }

                tris.AddRange(mesh.GetTriangles(sm));
            }

            AddTriangles(verts, tris, toModel);
        }

        private void AddTriangles(Vector3[] verts, List<int> tris, Matrix4x4 toModel)
        {
            // Each vertex is transformed once rather than once per index that uses it.
            var v = new Vector3[verts.Length];
            for (var i = 0; i < verts.Length; i++)
            {
                v[i] = toModel.MultiplyPoint3x4(verts[i]);
            }

            // A trailing incomplete triple is ignored.
            for (var t = 0; t + 2 < tris.Count; t += 3)
            {
                var a = tris[t];
                var b = tris[t + 1];
                var c = tris[t + 2];
                // Triangles with indices outside the vertex array are skipped rather than thrown
                // on.
                if (a < 0 || b < 0 || c < 0 || a >= v.Length || b >= v.Length || c >= v.Length)
                {
                    continue;
                }

                // The normal follows the winding a→b→c; its length is twice the area, so 1e-14 on
                // the square drops areas under 5e-8.
                var n = Vector3.Cross(v[b] - v[a], v[c] - v[a]);
                if (n.sqrMagnitude < 1e-14f)
                {
                    continue; // a collapsed one only dilutes whoever shares the spot
                }

                _a.Add(v[a]);
                _b.Add(v[b]);
                _c.Add(v[c]);
                _n.Add(n.normalized);
            }
        }

        /// <summary>
        /// Nearest triangle the ray strikes, with its normal turned toward the ray and the
        /// side it struck (-1 when it hit the back face).
        /// </summary>
        public bool Raycast(Ray ray, out Vector3 point, out Vector3 normal, out float facing)
        {
            point = normal = Vector3.zero;
            facing = 1f;
            var best = float.MaxValue;
            var bestIndex = -1;
            // Every triangle is tested; cost grows linearly with the triangle count.
            for (var i = 0; i < _a.Count; i++)
            {
                // The strict comparison keeps the first triangle on an exact tie.
                if (!Hit(ray, _a[i], _b[i], _c[i], out var d) || d >= best)
                {
                    continue;
                }

                best = d;
                bestIndex = i;
            }

            if (bestIndex < 0)
            {
                return false;
            }

            point = ray.GetPoint(best);
            // A normal pointing along the ray means its back face was struck; it is flipped to
            // face the ray's origin.
            facing = Vector3.Dot(_n[bestIndex], ray.direction) > 0f ? -1f : 1f;
            normal = _n[bestIndex] * facing;
            return true;
        }

        /// <summary>
        /// Where the glyph should sit, and what it should face, from the faces around the
        /// strike rather than the single triangle under the ray.
        ///
        /// The position is the area-weighted centre of the faces near the strike and the
        /// direction is the area-weighted average of their normals, each weighted by its
        /// distance from the strike. Faces turned away from the viewer are dropped, and
        /// those that only glance toward it count for less.
        /// </summary>
        public void Settle(Vector3 point, Vector3 normal, Vector3 view, float facing, float posRadius, float dirRadius,
                           out Vector3 pos, out Vector3 dir)
        {
            pos = point;
            dir = normal;
            // A zero or negative radius leaves the strike point and normal unchanged.
            if (posRadius <= 0f || dirRadius <= 0f)
            {
                return;
            }

            // Pieces are split down to a fifth of the smaller radius, e.g. radii 0.05 and 0.1 give
            // a leaf of 0.01.
            var st = new Sums { Center = point, PosRadius = posRadius, DirRadius = dirRadius, Leaf = Mathf.Min(posRadius, dirRadius) * 0.2f };
            // view points away from the viewer, so it is negated.
            var toViewer = (-view).normalized;
            for (var i = 0; i < _a.Count; i++)
            {
                // Flipped by the same facing as the strike, so a back-face hit weighs faces on its
                // own side.
                var n = _n[i] * facing;
                // A dot product of -0.25 or less drops the face, 0.1 or more counts in full,
                // linear in between; an edge-on face (dot 0) gets about 0.71.
                var side = Mathf.Clamp01((Vector3.Dot(n, toViewer) + 0.25f) / 0.35f);
                if (side <= 0f)
                {
                    continue;
                }

                Accumulate(_a[i], _b[i], _c[i], n, side, 0, st);
            }

            // If the weighted normals cancel out, the strike normal is kept.
            if (st.DirTotal > 0f && st.N.sqrMagnitude > 1e-10f)
            {
                dir = st.N.normalized;
            }

            if (st.PosTotal > 0f)
            {
                pos = st.P / st.PosTotal;
            }
        }

        /// <summary>
        /// Splits a triangle into pieces no larger than the leaf size, so the zone is weighted
        /// by where the mesh is rather than where it's dense.
        /// </summary>
        private static void Accumulate(Vector3 a, Vector3 b, Vector3 c, Vector3 n, float side, int depth, Sums s)
        {
            var center = (a + b + c) / 3f;
            // Distance from centroid to farthest corner, i.e. a bounding sphere for the piece.
            var extent = Mathf.Sqrt(Mathf.Max((a - center).sqrMagnitude, Mathf.Max((b - center).sqrMagnitude, (c - center).sqrMagnitude)));
            var d = (center - s.Center).magnitude;
            var radius = Mathf.Max(s.PosRadius, s.DirRadius);
            // The larger radius is used, since either weight may still reach this piece.
            if (d - extent > radius)
            {
                return; // nothing in it can reach the ray's neighbourhood
            }

            // Each split halves the extent; depth 14 caps one triangle at 4^14 pieces.
            if (extent > s.Leaf && depth < 14)
            {
                var ab = (a + b) * 0.5f;
                var bc = (b + c) * 0.5f;
                var ca = (c + a) * 0.5f;
                Accumulate(a, ab, ca, n, side, depth + 1, s);
                Accumulate(ab, b, bc, n, side, depth + 1, s);
                Accumulate(ca, bc, c, n, side, depth + 1, s);
                // The four midpoint triangles each hold a quarter of the area, so the total area
                // is preserved.
                Accumulate(ab, bc, ca, n, side, depth + 1, s);
                return;
            }

            var area = Vector3.Cross(b - a, c - a).magnitude * 0.5f * side;
            // Both weights are taken at the piece's centroid distance.
            var dw = Falloff(d, s.DirRadius) * area;
            var pw = Falloff(d, s.PosRadius) * area;
            s.N += n * dw;
            s.DirTotal += dw;
            s.P += center * pw;
            s.PosTotal += pw;
        }

        /// <summary>Everything Settle weighs in, bundled so the recursion doesn't carry it all as arguments.</summary>
        private sealed class Sums
        {
            public Vector3 Center;
            public Vector3 N, P;
            public float PosRadius, DirRadius, Leaf, PosTotal, DirTotal;
        }

        /// <summary>
        /// A face counts in full at the strike and not at all beyond the radius, the curve in
        /// between squared. Position and direction get radii of their own.
        /// </summary>
        private static float Falloff(float d, float radius)
        {
            if (d >= radius)
            {
                return 0f;
            }

            // E.g. at half the radius t is 0.75 and the weight 0.5625.
            var t = 1f - d * d / (radius * radius);
            return t * t;
        }

        private static bool Hit(Ray ray, Vector3 a, Vector3 b, Vector3 c, out float distance)
        {
            distance = 0f;
            var ab = b - a;
            var ac = c - a;
            var p = Vector3.Cross(ray.direction, ac);
            var det = Vector3.Dot(ab, p);
            // The ray is parallel to the triangle's plane. The absolute value means both faces can
            // be hit.
            if (Mathf.Abs(det) < 1e-12f)
            {
                return false;
            }

            var inv = 1f / det;
            var t = ray.origin - a;
            // u and v are barycentric coordinates; the point lies inside only when u, v ≥ 0 and u
            // + v ≤ 1.
            var u = Vector3.Dot(t, p) * inv;
            if (u < 0f || u > 1f)
            {
                return false;
            }

            var q = Vector3.Cross(t, ab);
            var v = Vector3.Dot(ray.direction, q) * inv;
            if (v < 0f || u + v > 1f)
            {
                return false;
            }

            distance = Vector3.Dot(ac, q) * inv;
            // Hits at or behind the ray's origin don't count.
            return distance > 0f;
        }
    }
}
