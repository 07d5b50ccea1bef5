/*
 * Serializes the local player's skeleton and its skinned and rigid meshes as JSON fragments
 * appended to a caller's StringBuilder, with equipment vertices re-expressed in the body mesh's
 * bind space. The constructor indexes the body bones and settles one bind pose per bone, falling
 * back to the current pose when the mesh's bind poses are unreadable or don't match the bone
 * count. WriteBones emits the mesh-to-root matrix and the bone list. WriteMeshes walks object
 * trees and sends skinned renderers to WriteSkinned and, for equipment, mesh filters to
 * WriteRigid; both end in WriteMeshJson. Warnings about skipped or adjusted parts pile up in Log
 * for the caller to print.
 */
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text;
using UnityEngine;

namespace RunasDeYggdrasil.Commands
{
    internal class BodyExporter
    {
        public readonly SkinnedMeshRenderer Body;
        /// <summary>
        /// The body renderer's bone array; its positions are the bone indices written to the JSON
        /// and used by every exported weight.
        /// </summary>
        public readonly Transform[] Bones;
        /// <summary>
        /// One mesh-to-bone bind matrix per entry of Bones, at the same index; after the
        /// constructor its length always equals Bones.Length.
        /// </summary>
        public readonly Matrix4x4[] BodyBind;

        private static readonly CultureInfo Inv = CultureInfo.InvariantCulture;

        private readonly Transform _root;
        /// <summary>
        /// Maps each non-null body bone to its index in Bones (a transform listed twice keeps the
        /// last index); membership here is what decides whether a transform belongs to the body
        /// skeleton.
        /// </summary>
        private readonly Dictionary<Transform, int> _boneIndex = new Dictionary<Transform, int>();
        /// <summary>
        /// Human-readable warnings appended as exports run; nothing here clears it.
        /// </summary>
        public readonly List<string> Log = new List<string>();

        public BodyExporter(VisEquipment vis)
        {
            _root = vis.transform;
            Body = vis.m_bodyModel;
            Bones = Body.bones;
            for (int i = 0; i < Bones.Length; i++)
            {
                if (Bones[i] != null) _boneIndex[Bones[i]] = i;
            }

            BodyBind = SafeBindposes(Body.sharedMesh);
            // An empty array from SafeBindposes also fails this check, so with 60 bones and 0
            // readable bind poses, 60 matrices are rebuilt below.
            if (BodyBind.Length != Bones.Length)
            {
                Log.Add("Aviso: poses de ligação do corpo ilegíveis; usando a pose atual dos ossos.");
                BodyBind = new Matrix4x4[Bones.Length];
                for (int i = 0; i < Bones.Length; i++)
                {
                    // Same convention as a Unity bind pose (bone world-to-local times mesh
                    // local-to-world), taken from the current pose, so the current pose becomes
                    // the exported rest pose.
                    BodyBind[i] = Bones[i].worldToLocalMatrix * Body.transform.localToWorldMatrix;
                }
            }
        }

        private static Matrix4x4[] SafeBindposes(Mesh m)
        {
            // Any exception while reading yields an empty array, which the constructor's length
            // check then treats as unreadable.
            try { return m.bindposes; } catch { return new Matrix4x4[0]; }
        }

        /// <summary>Ossos do corpo: posição no espaço da raiz, pai e pose de ligação.</summary>
        public void WriteBones(StringBuilder sb)
        {
            // Maps body-mesh space into the player root's local space, letting the importer place
            // the bind-space data under the root.
            sb.Append("\"meshToRoot\":").Append(Mat(_root.worldToLocalMatrix * Body.transform.localToWorldMatrix)).Append(',');
            sb.Append("\"bones\":[");
            for (int i = 0; i < Bones.Length; i++)
            {
                var b = Bones[i];
                if (i > 0) sb.Append(',');
                // A parent is named only when it is itself a body bone; an empty string marks a
                // bone whose parent is outside the skeleton.
                string parent = b != null && b.parent != null && _boneIndex.ContainsKey(b.parent)
                    ? b.parent.name : "";
                sb.Append("{\"name\":").Append(Str(b != null ? b.name : ""))
                  .Append(",\"parent\":").Append(Str(parent));
                // The inverse of a bind pose is the bone's rest transform in mesh space.
                sb.Append(",\"bind\":").Append(Mat(BodyBind[i].inverse));
                sb.Append('}');
            }
            sb.Append(']');
        }

        /// <summary>Malhas de um conjunto de objetos, com os pesos já remapeados para os ossos do corpo.
        /// Peças do corpo trazem os seus índices originais.</summary>
        public int WriteMeshes(StringBuilder sb, IEnumerable<GameObject> roots, string label, bool isBody, ref bool first)
        {
            // The first flag is shared across calls so a comma is written only between array
            // elements; the return value counts only meshes actually written.
            int count = 0;
            foreach (var root in roots.Where(r => r != null))
            {
                foreach (var smr in root.GetComponentsInChildren<SkinnedMeshRenderer>(false))
                {
                    if (smr.sharedMesh == null) continue;
                    // When exporting equipment, the body renderer is skipped if it turns up inside
                    // an item tree, so it isn't written twice.
                    if (!isBody && smr == Body) continue;
                    MeshReader.Data md;
                    try { md = MeshReader.Read(smr.sharedMesh); }
                    catch (System.Exception e) { Log.Add(label + "/" + smr.name + ": " + e.GetType().Name + " " + e.Message); continue; }

                    // With no bind poses of its own, bone slot i of this renderer is paired with
                    // the body's bind pose i in WriteSkinned; slots past BodyBind's length stay
                    // unmapped.
                    if (md.Bindposes.Length == 0) md.Bindposes = BodyBind;

                    if (!first) sb.Append(',');
                    first = false;
                    WriteSkinned(sb, smr, md, isBody, label);
                    count++;
                }

                // Peças como rígidas no elo onde a arma está presa
                if (!isBody)
                {
                    foreach (var mf in root.GetComponentsInChildren<MeshFilter>(false))
                    {
                        var mr = mf.GetComponent<MeshRenderer>();
                        if (mf.sharedMesh == null || mr == null || !mr.enabled) continue;
                        MeshReader.Data md;
                        try { md = MeshReader.Read(mf.sharedMesh); } catch (System.Exception e) { Log.Add(label + "/" + mf.name + ": " + e.GetType().Name + " " + e.Message); continue; }

                        // mark is taken before the separator and start after it; truncating back
                        // to mark also leaves first unchanged, so the next element still gets the
                        // correct separator.
                        int mark = sb.Length;
                        if (!first) sb.Append(',');
                        int start = sb.Length;
                        WriteRigid(sb, mf, md, label);
                        // A piece outside the skeleton writes nothing: its separator goes too.
                        if (sb.Length == start) { sb.Length = mark; continue; }
                        first = false;
                        count++;
                    }
                }
            }
            return count;
        }

        private void WriteSkinned(StringBuilder sb, SkinnedMeshRenderer smr, MeshReader.Data md, bool isBody, string label)
        {
            // Builds map (renderer bone slot to body bone index, -1 when none) and toBody (this
            // mesh's bind space to body mesh bind space) for each slot.
            var bones = smr.bones;
            int impls = 0;
            var map = new int[bones.Length];
            var toBody = new Matrix4x4[bones.Length];
            for (int i = 0; i < bones.Length; i++)
            {
                map[i] = -1;
                var t = bones[i];
                if (t == null || i >= md.Bindposes.Length) continue;
                if (_boneIndex.TryGetValue(t, out int idx))
                {
                    map[i] = idx;
                    // Mesh to bone through the item's bind pose, then bone to body mesh through
                    // the body's rest transform; when both bind poses match, the product is the
                    // identity.
                    toBody[i] = BodyBind[idx].inverse * md.Bindposes[i];
                    continue;
                }
                // Osso próprio da peça (ex.: balancim da capa): sobe até o ancestral comum
                // com o corpo e segue dali
                for (var p = t.parent; p != null; p = p.parent)
                {
                    if (!_boneIndex.TryGetValue(p, out int idx2)) continue;
                    map[i] = idx2;
                    // Chain for a bone outside the skeleton: item bind pose into the bone's space,
                    // its current offset up to the ancestor, then the ancestor's rest transform in
                    // body mesh space.
                    toBody[i] = BodyBind[idx2].inverse * p.worldToLocalMatrix * t.localToWorldMatrix * md.Bindposes[i];
                    impls++;
                    break;
                }
            }
            if (impls > 0) Log.Add(string.Format("{0}/{1}: {2} ossos próprios presos ao ancestral do corpo", label, smr.name, impls));

            var w = md.Weights;
            // Weights are used only when there is exactly one per vertex; otherwise vertices pass
            // through unchanged and the weights array stays empty.
            bool hasW = w.Length == md.Verts.Length;
            var px = new Vector3[md.Verts.Length];
            int orphans = 0;
            for (int v = 0; v < px.Length; v++)
            {
                var p = md.Verts[v];
                // Body vertices are kept as stored, since they already sit in the body's bind
                // space.
                if (!isBody && hasW)
                {
                    // T-pose embutida no osso: aplicando o peso no corpo, a posição é
                    // recuperada sozinha
                    var acc = Vector3.zero; float total = 0f;
                    var bw = w[v];
                    Add(ref acc, ref total, bw.boneIndex0, bw.weight0, p, toBody, map);
                    Add(ref acc, ref total, bw.boneIndex1, bw.weight1, p, toBody, map);
                    Add(ref acc, ref total, bw.boneIndex2, bw.weight2, p, toBody, map);
                    Add(ref acc, ref total, bw.boneIndex3, bw.weight3, p, toBody, map);
                    // Dividing by total renormalizes over mapped bones: weights 0.6 on a mapped
                    // bone and 0.4 on an unmapped one give total 0.6, so that bone's transform
                    // alone decides the position. With no mapped weight, the stored position stays
                    // and the vertex is counted as an orphan.
                    if (total > 0) p = acc / total; else orphans++;
                }
                px[v] = p;
            }
            if (orphans > 0) Log.Add(string.Format("{0}/{1}: {2} vértices sem osso do corpo", label, smr.name, orphans));

            int[] wIdx = null; float[] wVal = null;
            if (hasW)
            {
                // Four slots per vertex, flattened; WriteMeshJson later interleaves each index
                // with its value.
                wIdx = new int[px.Length * 4]; wVal = new float[px.Length * 4];
                for (int v = 0; v < px.Length; v++)
                {
                    var bw = w[v];
                    // Weight values are written as stored, even where a slot remaps to -1.
                    wIdx[v * 4 + 0] = Remap(bw.boneIndex0, map, isBody); wVal[v * 4 + 0] = bw.weight0;
                    wIdx[v * 4 + 1] = Remap(bw.boneIndex1, map, isBody); wVal[v * 4 + 1] = bw.weight1;
                    wIdx[v * 4 + 2] = Remap(bw.boneIndex2, map, isBody); wVal[v * 4 + 2] = bw.weight2;
                    wIdx[v * 4 + 3] = Remap(bw.boneIndex3, map, isBody); wVal[v * 4 + 3] = bw.weight3;
                }
            }

            string mat = smr.sharedMaterial != null ? smr.sharedMaterial.name : "";
            WriteMeshJson(sb, smr.name, label, isBody, false, mat, px, md.Tris, wIdx, wVal);
        }

        private void WriteRigid(StringBuilder sb, MeshFilter mf, MeshReader.Data md, string label)
        {
            var t = mf.transform;
            int bone = -1;
            // Walks up from the mesh's own transform and stops at the nearest ancestor that is a
            // body bone.
            for (var p = t; p != null && bone < 0; p = p.parent)
                if (_boneIndex.TryGetValue(p, out int idx)) bone = idx;
            if (bone < 0) { Log.Add(label + "/" + mf.name + ": peça rígida fora do esqueleto, ignorada"); return; }

            // Mesh local to world, world to the bone's current local space, then the bone's rest
            // transform, so the piece follows the bone into the rest pose.
            var toBody = BodyBind[bone].inverse * Bones[bone].worldToLocalMatrix * t.localToWorldMatrix;
            var px = new Vector3[md.Verts.Length];
            for (int v = 0; v < px.Length; v++) px[v] = toBody.MultiplyPoint3x4(md.Verts[v]);

            int[] wIdx = new int[px.Length * 4]; float[] wVal = new float[px.Length * 4];
            for (int v = 0; v < px.Length; v++)
            {
                // Full weight on that single bone; the other three slots get index -1 with weight
                // 0.
                wIdx[v * 4] = bone; wVal[v * 4] = 1;
                wIdx[v * 4 + 1] = wIdx[v * 4 + 2] = wIdx[v * 4 + 3] = -1;
            }
            var mr = mf.GetComponent<MeshRenderer>();
            string mat = mr.sharedMaterial != null ? mr.sharedMaterial.name : "";
            WriteMeshJson(sb, mf.name, label, false, true, mat, px, md.Tris, wIdx, wVal);
        }

        private static void WriteMeshJson(StringBuilder sb, string name, string owner, bool isBody, bool rigid,
            string material, Vector3[] verts, int[] tris, int[] wIdx, float[] wVal)
        {
            // Output arrays are flat: verts as x,y,z triples, tris as raw indices, and weights as
            // index,value pairs, four pairs per vertex (an empty array when wIdx is null).
            sb.Append("{\"name\":").Append(Str(name)).Append(",\"owner\":").Append(Str(owner));
            sb.Append(",\"body\":").Append(isBody ? "true" : "false");
            sb.Append(",\"rigid\":").Append(rigid ? "true" : "false");
            sb.Append(",\"material\":").Append(Str(material));
            sb.Append(",\"verts\":[");
            for (int i = 0; i < verts.Length; i++)
            {
                if (i > 0) sb.Append(',');
                sb.Append(F(verts[i].x)).Append(',').Append(F(verts[i].y)).Append(',').Append(F(verts[i].z));
            }
            sb.Append("],\"tris\":[");
            for (int i = 0; i < tris.Length; i++)
            {
                if (i > 0) sb.Append(',');
                sb.Append(tris[i]);
            }
            sb.Append("],\"weights\":[");
            if (wIdx != null)
            {
                for (int i = 0; i < wIdx.Length; i++)
                {
                    if (i > 0) sb.Append(',');
                    sb.Append(wIdx[i]).Append(',').Append(F(wVal[i]));
                }
            }
            sb.Append("]}");
        }

        private static void Add(ref Vector3 acc, ref float total, int idx, float weight, Vector3 p,
            Matrix4x4[] toBody, int[] map)
        {
            // Zero or negative weights, out-of-range slots and unmapped slots are ignored, so they
            // add nothing to total.
            if (weight <= 0 || idx < 0 || idx >= map.Length || map[idx] < 0) return;
            acc += toBody[idx].MultiplyPoint3x4(p) * weight;
            total += weight;
        }

        private static int Remap(int idx, int[] map, bool isBody)
        {
            // Equipment slots go through map, and out-of-range slots become -1.
            if (!isBody) return idx < 0 || idx >= map.Length ? -1 : map[idx];
            return idx; // o corpo usa os próprios índices
        }

        internal static string F(float f)
        {
            // At most five decimals in the invariant culture, so the separator is always a dot:
            // 1.234567 gives "1.23457" and 2 gives "2".
            return f.ToString("0.#####", Inv);
        }

        internal static string Str(string s)
        {
            // Escapes only backslashes and double quotes; null becomes an empty JSON string.
            return "\"" + (s ?? "").Replace("\\", "\\\\").Replace("\"", "\\\"") + "\"";
        }

        private static string Mat(Matrix4x4 m)
        {
            var sb = new StringBuilder("[");
            for (int r = 0; r < 4; r++)
            {
                for (int c = 0; c < 4; c++)
                {
                    // r + c is zero only for the first element, so the 16 values come out row by
                    // row with commas between them.
                    if (r + c > 0) sb.Append(',');
                    sb.Append(F(m[r, c]));
                }
            }
            return sb.Append(']').ToString();
        }
    }
}
