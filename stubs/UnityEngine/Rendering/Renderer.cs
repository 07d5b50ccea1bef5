// Stand-in for Unity's renderers (Renderer, MeshRenderer, SkinnedMeshRenderer, SpriteRenderer, LineRenderer,
// TrailRenderer), MeshFilter and LODGroup: they keep their materials, meshes and settings and work out their world
// bounds; nothing is drawn.
using System;
using System.Collections.Generic;
using UnityEngine.Rendering;

namespace UnityEngine
{
    public enum LineAlignment { View = 0, TransformZ = 1 }

    public enum LineTextureMode { Stretch = 0, Tile = 1, DistributePerSegment = 2, RepeatPerSegment = 3, Static = 4 }

    public partial class Renderer : Component
    {
        private bool m_Enabled = true;
        private Material[] m_Materials = Array.Empty<Material>();
        private ShadowCastingMode m_CastShadows = ShadowCastingMode.On;
        private bool m_ReceiveShadows = true;
        private int m_SortingOrder;
        [NonSerialized] private MaterialPropertyBlock m_block;
        [NonSerialized] private HashSet<Material> m_instances;

        public bool enabled
        {
            get => m_Enabled;
            set => m_Enabled = value;
        }

        public ShadowCastingMode shadowCastingMode
        {
            get => m_CastShadows;
            set => m_CastShadows = value;
        }

        public bool receiveShadows
        {
            get => m_ReceiveShadows;
            set => m_ReceiveShadows = value;
        }

        public int sortingOrder
        {
            get => m_SortingOrder;
            set => m_SortingOrder = value;
        }

        public Material sharedMaterial
        {
            get => m_Materials.Length > 0 ? m_Materials[0] : null;
            set
            {
                if (m_Materials.Length == 0) m_Materials = new Material[1];
                else m_Materials = (Material[])m_Materials.Clone();
                m_Materials[0] = value;
            }
        }

        public Material[] sharedMaterials
        {
            get => (Material[])m_Materials.Clone();
            set => m_Materials = value == null ? Array.Empty<Material>() : (Material[])value.Clone();
        }

        /// <summary>This renderer's own copy of its first material, made on first use (as Unity does).</summary>
        public Material material
        {
            get
            {
                if (m_Materials.Length == 0) return null;
                m_Materials[0] = Own(m_Materials[0]);
                return m_Materials[0];
            }
            set => sharedMaterial = value;
        }

        /// <summary>This renderer's own copies of its materials.</summary>
        public Material[] materials
        {
            get
            {
                for (int i = 0; i < m_Materials.Length; i++) m_Materials[i] = Own(m_Materials[i]);
                return (Material[])m_Materials.Clone();
            }
            set => sharedMaterials = value;
        }

        private Material Own(Material shared)
        {
            if (shared == null) return null;
            m_instances ??= new HashSet<Material>(ReferenceEqualityComparer.Instance);
            if (m_instances.Contains(shared)) return shared;
            var copy = new Material(shared) { name = shared.name + " (Instance)" };
            m_instances.Add(copy);
            return copy;
        }

        public void SetPropertyBlock(MaterialPropertyBlock properties)
        {
            if (properties == null)
            {
                m_block = null;
                return;
            }
            m_block = new MaterialPropertyBlock { m_sheet = properties.m_sheet.Copy() };
        }

        /// <summary>Fills <paramref name="dest"/> with the values last set on this renderer (empty when none).</summary>
        public void GetPropertyBlock(MaterialPropertyBlock dest)
        {
            if (dest == null) throw new ArgumentNullException(nameof(dest));
            dest.m_sheet = m_block != null ? m_block.m_sheet.Copy() : new PropertySheet();
        }

        /// <summary>The world-space box around what this renderer would draw.</summary>
        public Bounds bounds => WorldBounds();

        internal virtual Bounds WorldBounds() => new Bounds(transform.position, Vector3.zero);

        /// <summary>The axis-aligned box around a local box carried by a matrix.</summary>
        internal static Bounds Carry(Bounds local, Matrix4x4 m)
        {
            Vector3 min = local.min, max = local.max;
            var result = new Bounds(m.MultiplyPoint3x4(min), Vector3.zero);
            for (int i = 1; i < 8; i++)
                result.Encapsulate(m.MultiplyPoint3x4(new Vector3((i & 1) != 0 ? max.x : min.x, (i & 2) != 0 ? max.y : min.y, (i & 4) != 0 ? max.z : min.z)));
            return result;
        }
    }

    public sealed partial class MeshFilter : Component
    {
        private Mesh m_Mesh;
        [NonSerialized] private Mesh m_instance;

        public Mesh sharedMesh
        {
            get => m_Mesh;
            set => m_Mesh = value;
        }

        /// <summary>This filter's own copy of its mesh, made on first use.</summary>
        public Mesh mesh
        {
            get
            {
                if (m_Mesh == null) return null;
                if (!ReferenceEquals(m_Mesh, m_instance))
                {
                    m_instance = Object.Instantiate(m_Mesh);
                    m_instance.name = m_Mesh.name + " Instance";
                    m_Mesh = m_instance;
                }
                return m_Mesh;
            }
            set => m_Mesh = value;
        }
    }

    public partial class MeshRenderer : Renderer
    {
        internal override Bounds WorldBounds()
        {
            Mesh mesh = GetComponent<MeshFilter>()?.sharedMesh;
            return mesh == null ? base.WorldBounds() : Carry(mesh.bounds, transform.localToWorldMatrix);
        }
    }

    public partial class SkinnedMeshRenderer : Renderer
    {
        private Mesh m_Mesh;
        private Transform[] m_Bones = Array.Empty<Transform>();
        private Transform m_RootBone;
        private bool m_UpdateWhenOffscreen;
        private Bounds? m_LocalBounds;
        private List<float> m_BlendShapeWeights = new List<float>();

        public Mesh sharedMesh
        {
            get => m_Mesh;
            set => m_Mesh = value;
        }

        public Transform[] bones
        {
            get => (Transform[])m_Bones.Clone();
            set => m_Bones = value == null ? Array.Empty<Transform>() : (Transform[])value.Clone();
        }

        public Transform rootBone
        {
            get => m_RootBone;
            set => m_RootBone = value;
        }

        public bool updateWhenOffscreen
        {
            get => m_UpdateWhenOffscreen;
            set => m_UpdateWhenOffscreen = value;
        }

        /// <summary>The box in the root bone's space (or the renderer's); the mesh's own bounds until one is set.</summary>
        public Bounds localBounds
        {
            get => m_LocalBounds ?? (m_Mesh != null ? m_Mesh.bounds : default);
            set => m_LocalBounds = value;
        }

        public float GetBlendShapeWeight(int index) => index >= 0 && index < m_BlendShapeWeights.Count ? m_BlendShapeWeights[index] : 0f;

        public void SetBlendShapeWeight(int index, float value)
        {
            if (index < 0 || m_Mesh == null || index >= m_Mesh.blendShapeCount) return;
            while (m_BlendShapeWeights.Count <= index) m_BlendShapeWeights.Add(0f);
            m_BlendShapeWeights[index] = value;
        }

        internal override Bounds WorldBounds()
        {
            if (m_Mesh == null) return base.WorldBounds();
            // updateWhenOffscreen is ignored here, so the box always comes from localBounds. In
            // Unity, setting it to true makes the bounds follow the skinned vertices.
            Transform space = m_RootBone != null ? m_RootBone : transform;
            return Carry(localBounds, space.localToWorldMatrix);
        }

        /// <summary>Puts the mesh as it stands now (blend shapes applied, skinned by the bones' current poses) into
        /// <paramref name="mesh"/>, in this renderer's space; <paramref name="useScale"/> keeps its scale in the result.</summary>
        public void BakeMesh(Mesh mesh, bool useScale)
        {
            if (mesh == null) throw new ArgumentNullException(nameof(mesh));
            if (m_Mesh == null) return;
            Vector3[] verts = m_Mesh.BlendedVertices(m_BlendShapeWeights);
            Vector3[] normals = m_Mesh.normals;
            BoneWeight[] weights = m_Mesh.boneWeights;
            Matrix4x4[] binds = m_Mesh.bindposes;

            Matrix4x4 toLocal = useScale
                ? Matrix4x4.TRS(transform.position, transform.rotation, Vector3.one).inverse
                : transform.worldToLocalMatrix;
            bool skinned = weights.Length == verts.Length && binds.Length > 0 && m_Bones.Length > 0;
            Matrix4x4[] skin = null;
            if (skinned)
            {
                skin = new Matrix4x4[Math.Min(binds.Length, m_Bones.Length)];
                for (int i = 0; i < skin.Length; i++)
                    skin[i] = m_Bones[i] != null ? m_Bones[i].localToWorldMatrix * binds[i] : transform.localToWorldMatrix;
            }
            Matrix4x4 world = transform.localToWorldMatrix;
            var outVerts = new Vector3[verts.Length];
            var outNormals = normals.Length == verts.Length ? new Vector3[verts.Length] : Array.Empty<Vector3>();
            for (int v = 0; v < verts.Length; v++)
            {
                Vector3 p, n = Vector3.zero;
                if (skinned)
                {
                    BoneWeight w = weights[v];
                    p = Skin(skin, w.boneIndex0, w.weight0, verts[v], true) + Skin(skin, w.boneIndex1, w.weight1, verts[v], true)
                        + Skin(skin, w.boneIndex2, w.weight2, verts[v], true) + Skin(skin, w.boneIndex3, w.weight3, verts[v], true);
                    if (outNormals.Length > 0)
                        n = Skin(skin, w.boneIndex0, w.weight0, normals[v], false) + Skin(skin, w.boneIndex1, w.weight1, normals[v], false)
                            + Skin(skin, w.boneIndex2, w.weight2, normals[v], false) + Skin(skin, w.boneIndex3, w.weight3, normals[v], false);
                }
                else
                {
                    p = world.MultiplyPoint3x4(verts[v]);
                    if (outNormals.Length > 0) n = world.MultiplyVector(normals[v]);
                }
                outVerts[v] = toLocal.MultiplyPoint3x4(p);
                if (outNormals.Length > 0) outNormals[v] = toLocal.MultiplyVector(n).normalized;
            }
            mesh.CopyGeometryFrom(m_Mesh);
            mesh.vertices = outVerts;
            mesh.normals = outNormals;
        }

        private static Vector3 Skin(Matrix4x4[] skin, int bone, float weight, Vector3 v, bool point)
        {
            if (weight == 0f || bone < 0 || bone >= skin.Length) return Vector3.zero;
            return (point ? skin[bone].MultiplyPoint3x4(v) : skin[bone].MultiplyVector(v)) * weight;
        }
    }

    public sealed partial class SpriteRenderer : Renderer
    {
        private static Material s_DefaultMaterial;

        private Sprite m_Sprite;
        private Color m_Color = Color.white;

        /// <summary>A new sprite renderer draws with the default sprite material, as in Unity.</summary>
        public SpriteRenderer()
        {
            if (s_DefaultMaterial == null) s_DefaultMaterial = new Material(Shader.Find("Sprites/Default")) { name = "Sprites-Default" };
            sharedMaterial = s_DefaultMaterial;
        }

        public Sprite sprite
        {
            get => m_Sprite;
            set => m_Sprite = value;
        }

        public Color color
        {
            get => m_Color;
            set => m_Color = value;
        }

        internal override Bounds WorldBounds() =>
            m_Sprite == null ? base.WorldBounds() : Carry(m_Sprite.bounds, transform.localToWorldMatrix);
    }

    public sealed partial class LineRenderer : Renderer
    {
        private Vector3[] m_Positions = Array.Empty<Vector3>();
        private bool m_UseWorldSpace = true;
        private bool m_Loop;
        private float m_WidthMultiplier = 1f;
        private AnimationCurve m_WidthCurve = new AnimationCurve(new Keyframe(0f, 1f));
        private Gradient m_ColorGradient = new Gradient();
        private LineAlignment m_Alignment = LineAlignment.View;
        private LineTextureMode m_TextureMode = LineTextureMode.Stretch;
        private int m_NumCapVertices;

        public int positionCount
        {
            get => m_Positions.Length;
            set
            {
                if (value < 0) throw new ArgumentOutOfRangeException(nameof(value));
                Array.Resize(ref m_Positions, value);
            }
        }

        public void SetPosition(int index, Vector3 position)
        {
            if (index < 0 || index >= m_Positions.Length) throw new ArgumentOutOfRangeException(nameof(index), "LineRenderer.SetPosition index out of bounds!");
            m_Positions[index] = position;
        }

        public bool useWorldSpace { get => m_UseWorldSpace; set => m_UseWorldSpace = value; }
        public bool loop { get => m_Loop; set => m_Loop = value; }
        public float widthMultiplier { get => m_WidthMultiplier; set => m_WidthMultiplier = value; }
        public AnimationCurve widthCurve { get => m_WidthCurve; set => m_WidthCurve = value ?? new AnimationCurve(new Keyframe(0f, 1f)); }
        public Gradient colorGradient { get => m_ColorGradient; set => m_ColorGradient = value ?? new Gradient(); }
        public LineAlignment alignment { get => m_Alignment; set => m_Alignment = value; }
        public LineTextureMode textureMode { get => m_TextureMode; set => m_TextureMode = value; }
        public int numCapVertices { get => m_NumCapVertices; set => m_NumCapVertices = Math.Max(0, value); }

        internal override Bounds WorldBounds()
        {
            if (m_Positions.Length == 0) return base.WorldBounds();
            Matrix4x4 m = m_UseWorldSpace ? Matrix4x4.identity : transform.localToWorldMatrix;
            var b = new Bounds(m.MultiplyPoint3x4(m_Positions[0]), Vector3.zero);
            foreach (Vector3 p in m_Positions) b.Encapsulate(m.MultiplyPoint3x4(p));
            b.Expand(m_WidthMultiplier);
            return b;
        }
    }

    public sealed partial class TrailRenderer : Renderer
    {
        /// <summary>
        /// TrailRenderer does not override WorldBounds, so its bounds are a zero-size box at the
        /// transform. In Unity they enclose the trail's points; here no points are ever emitted,
        /// and time, minVertexDistance and emitting are only stored.
        /// </summary>
        private float m_Time = 5f;
        private float m_MinVertexDistance = 0.1f;
        private bool m_Emitting = true;
        private AnimationCurve m_WidthCurve = new AnimationCurve(new Keyframe(0f, 1f));
        private Gradient m_ColorGradient = new Gradient();
        private LineAlignment m_Alignment = LineAlignment.View;

        /// <summary>How long a point of the trail lasts, in seconds.</summary>
        public float time { get => m_Time; set => m_Time = value; }
        public float minVertexDistance { get => m_MinVertexDistance; set => m_MinVertexDistance = value; }
        public bool emitting { get => m_Emitting; set => m_Emitting = value; }
        public AnimationCurve widthCurve { get => m_WidthCurve; set => m_WidthCurve = value ?? new AnimationCurve(new Keyframe(0f, 1f)); }
        public Gradient colorGradient { get => m_ColorGradient; set => m_ColorGradient = value ?? new Gradient(); }
        public LineAlignment alignment { get => m_Alignment; set => m_Alignment = value; }
    }

    /// <summary>One level of detail: from which screen height on it shows, and its renderers.</summary>
    [Serializable]
    public struct LOD
    {
        public float screenRelativeTransitionHeight;
        public float fadeTransitionWidth;
        public Renderer[] renderers;

        public LOD(float screenRelativeTransitionHeight, Renderer[] renderers)
        {
            this.screenRelativeTransitionHeight = screenRelativeTransitionHeight;
            this.renderers = renderers;
            fadeTransitionWidth = 0f;
        }
    }

    public partial class LODGroup : Component
    {
        // Kept as classes so a copied group points at the copy's own renderers.
        [Serializable]
        internal sealed class Level
        {
            public float Height;
            public float Fade;
            public Renderer[] Renderers = Array.Empty<Renderer>();
        }

        private List<Level> m_LODs = new List<Level>();

        public LOD[] GetLODs()
        {
            var copy = new LOD[m_LODs.Count];
            for (int i = 0; i < copy.Length; i++)
                copy[i] = new LOD(m_LODs[i].Height, (Renderer[])m_LODs[i].Renderers.Clone()) { fadeTransitionWidth = m_LODs[i].Fade };
            return copy;
        }
    }
}

namespace UnityEngine.Rendering
{
    public enum ShadowCastingMode { Off = 0, On = 1, TwoSided = 2, ShadowsOnly = 3 }
}
