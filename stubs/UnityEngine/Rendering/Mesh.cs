// Stand-in for Unity's Mesh, BoneWeight, GraphicsBuffer and the vertex layout enums: a mesh keeps its vertex data,
// submeshes, bone weights, bind poses and blend shapes, and lays them out in a vertex buffer as the graphics card would.
using System;
using System.Collections.Generic;
using UnityEngine.Rendering;

namespace UnityEngine
{
    public enum MeshTopology { Triangles = 0, Quads = 2, Lines = 3, LineStrip = 4, Points = 5 }

    [Serializable]
    public partial struct BoneWeight
    {
        public float weight0;
        public float weight1;
        public float weight2;
        public float weight3;
        public int boneIndex0;
        public int boneIndex1;
        public int boneIndex2;
        public int boneIndex3;
    }

    public sealed partial class Mesh : Object
    {
        [Serializable]
        internal sealed class SubMesh
        {
            public int[] Indices = Array.Empty<int>();
            public MeshTopology Topology = MeshTopology.Triangles;
            public int BaseVertex;
        }

        [Serializable]
        internal sealed class BlendShapeFrame
        {
            public float Weight;
            public Vector3[] Vertices;
            public Vector3[] Normals;
            public Vector3[] Tangents;
        }

        [Serializable]
        internal sealed class BlendShape
        {
            public string Name;
            public List<BlendShapeFrame> Frames = new List<BlendShapeFrame>();
        }

        private Vector3[] m_vertices = Array.Empty<Vector3>();
        private Vector3[] m_normals = Array.Empty<Vector3>();
        private Vector4[] m_tangents = Array.Empty<Vector4>();
        private Color[] m_colors = Array.Empty<Color>();
        private Vector2[] m_uv = Array.Empty<Vector2>();
        private BoneWeight[] m_boneWeights = Array.Empty<BoneWeight>();
        private Matrix4x4[] m_bindposes = Array.Empty<Matrix4x4>();
        private List<SubMesh> m_subMeshes = new List<SubMesh>();
        private List<BlendShape> m_blendShapes = new List<BlendShape>();
        private Bounds m_bounds;
        private IndexFormat m_indexFormat = IndexFormat.UInt16;

        public Mesh() { }

        /// <summary>Always true here: nothing uploads a mesh to a graphics card.</summary>
        public bool isReadable => true;

        public int vertexCount => m_vertices.Length;

        public Vector3[] vertices
        {
            get => (Vector3[])m_vertices.Clone();
            set => m_vertices = value == null ? Array.Empty<Vector3>() : (Vector3[])value.Clone();
        }

        public Vector3[] normals
        {
            get => (Vector3[])m_normals.Clone();
            set => m_normals = value == null ? Array.Empty<Vector3>() : (Vector3[])value.Clone();
        }

        public Vector4[] tangents
        {
            get => (Vector4[])m_tangents.Clone();
            set => m_tangents = value == null ? Array.Empty<Vector4>() : (Vector4[])value.Clone();
        }

        public Color[] colors
        {
            get => (Color[])m_colors.Clone();
            set => m_colors = value == null ? Array.Empty<Color>() : (Color[])value.Clone();
        }

        public Vector2[] uv
        {
            get => (Vector2[])m_uv.Clone();
            set => m_uv = value == null ? Array.Empty<Vector2>() : (Vector2[])value.Clone();
        }

        public BoneWeight[] boneWeights
        {
            get => (BoneWeight[])m_boneWeights.Clone();
            set => m_boneWeights = value == null ? Array.Empty<BoneWeight>() : (BoneWeight[])value.Clone();
        }

        public Matrix4x4[] bindposes
        {
            get => (Matrix4x4[])m_bindposes.Clone();
            set => m_bindposes = value == null ? Array.Empty<Matrix4x4>() : (Matrix4x4[])value.Clone();
        }

        public Bounds bounds
        {
            get => m_bounds;
            set => m_bounds = value;
        }

        public IndexFormat indexFormat
        {
            get => m_indexFormat;
            set => m_indexFormat = value;
        }

        /// <summary>How the vertex and index buffers may be bound; kept, nothing binds them here.</summary>
        public GraphicsBuffer.Target vertexBufferTarget { get; set; } = GraphicsBuffer.Target.Vertex;
        public GraphicsBuffer.Target indexBufferTarget { get; set; } = GraphicsBuffer.Target.Index;

        /// <summary>A hint for frequent updates; changes nothing here.</summary>
        public void MarkDynamic() { }

        public void RecalculateBounds()
        {
            if (m_vertices.Length == 0)
            {
                m_bounds = new Bounds(Vector3.zero, Vector3.zero);
                return;
            }
            Vector3 min = m_vertices[0], max = m_vertices[0];
            foreach (Vector3 v in m_vertices)
            {
                min = Vector3.Min(min, v);
                max = Vector3.Max(max, v);
            }
            var b = new Bounds();
            b.SetMinMax(min, max);
            m_bounds = b;
        }

        /// <summary>Takes another mesh's vertex data and submeshes (not its blend shapes), as a bake does.</summary>
        internal void CopyGeometryFrom(Mesh source)
        {
            m_vertices = (Vector3[])source.m_vertices.Clone();
            m_normals = (Vector3[])source.m_normals.Clone();
            m_tangents = (Vector4[])source.m_tangents.Clone();
            m_colors = (Color[])source.m_colors.Clone();
            m_uv = (Vector2[])source.m_uv.Clone();
            m_boneWeights = (BoneWeight[])source.m_boneWeights.Clone();
            m_bindposes = (Matrix4x4[])source.m_bindposes.Clone();
            m_indexFormat = source.m_indexFormat;
            m_blendShapes = new List<BlendShape>();
            m_subMeshes = new List<SubMesh>();
            foreach (SubMesh s in source.m_subMeshes)
                m_subMeshes.Add(new SubMesh { Indices = (int[])s.Indices.Clone(), Topology = s.Topology, BaseVertex = s.BaseVertex });
            m_bounds = source.m_bounds;
        }

        // ---- submeshes ----

        public int subMeshCount
        {
            get => m_subMeshes.Count;
            set
            {
                if (value < 0) throw new ArgumentOutOfRangeException(nameof(value));
                while (m_subMeshes.Count > value) m_subMeshes.RemoveAt(m_subMeshes.Count - 1);
                while (m_subMeshes.Count < value) m_subMeshes.Add(new SubMesh());
            }
        }

        /// <summary>Every triangle of every triangle submesh; setting it leaves one submesh and recalculates the bounds.</summary>
        public int[] triangles
        {
            get
            {
                var all = new List<int>();
                for (int i = 0; i < m_subMeshes.Count; i++)
                    if (m_subMeshes[i].Topology == MeshTopology.Triangles) all.AddRange(GetTriangles(i));
                return all.ToArray();
            }
            set
            {
                m_subMeshes.Clear();
                m_subMeshes.Add(new SubMesh { Indices = value == null ? Array.Empty<int>() : (int[])value.Clone() });
                RecalculateBounds();
            }
        }

        public void SetTriangles(int[] triangles, int submesh) => SetTriangles(triangles, submesh, true, 0);

        public void SetTriangles(int[] triangles, int submesh, bool calculateBounds, int baseVertex = 0)
        {
            CheckSubMesh(submesh);
            // Neither this overload nor the triangles setter checks the indices: any count and any
            // value are stored. Unity reports an error and does not set them when the count is not
            // a multiple of 3 or an index points past the vertices.
            m_subMeshes[submesh] = new SubMesh
            {
                Indices = triangles == null ? Array.Empty<int>() : (int[])triangles.Clone(),
                Topology = MeshTopology.Triangles,
                BaseVertex = baseVertex
            };
            if (calculateBounds) RecalculateBounds();
        }

        public void SetTriangles(List<int> triangles, int submesh) => SetTriangles(triangles?.ToArray(), submesh, true, 0);

        public int[] GetTriangles(int submesh)
        {
            CheckSubMesh(submesh);
            SubMesh s = m_subMeshes[submesh];
            if (s.Topology != MeshTopology.Triangles) return Array.Empty<int>();
            var result = new int[s.Indices.Length];
            for (int i = 0; i < result.Length; i++) result[i] = s.Indices[i] + s.BaseVertex;
            return result;
        }

        public MeshTopology GetTopology(int submesh)
        {
            CheckSubMesh(submesh);
            return m_subMeshes[submesh].Topology;
        }

        /// <summary>Where the submesh's indices sit in the index buffer (all submeshes one after another).</summary>
        public SubMeshDescriptor GetSubMesh(int index)
        {
            CheckSubMesh(index);
            int start = 0;
            for (int i = 0; i < index; i++) start += m_subMeshes[i].Indices.Length;
            SubMesh s = m_subMeshes[index];
            var d = new SubMeshDescriptor(start, s.Indices.Length, s.Topology) { baseVertex = s.BaseVertex };
            return d;
        }

        private void CheckSubMesh(int submesh)
        {
            if (submesh < 0 || submesh >= m_subMeshes.Count)
                throw new IndexOutOfRangeException("Failed getting triangles. Submesh index is out of bounds.");
        }

        // ---- blend shapes ----

        public int blendShapeCount => m_blendShapes.Count;

        public int GetBlendShapeIndex(string blendShapeName) => m_blendShapes.FindIndex(s => s.Name == blendShapeName);

        public int GetBlendShapeFrameCount(int shapeIndex) => Shape(shapeIndex).Frames.Count;

        public void GetBlendShapeFrameVertices(int shapeIndex, int frameIndex, Vector3[] deltaVertices, Vector3[] deltaNormals, Vector3[] deltaTangents)
        {
            BlendShapeFrame f = Frame(shapeIndex, frameIndex);
            if (deltaVertices != null) CopyDeltas(f.Vertices, deltaVertices);
            if (deltaNormals != null) CopyDeltas(f.Normals, deltaNormals);
            if (deltaTangents != null) CopyDeltas(f.Tangents, deltaTangents);
        }

        private BlendShape Shape(int shapeIndex)
        {
            if (shapeIndex < 0 || shapeIndex >= m_blendShapes.Count) throw new ArgumentOutOfRangeException(nameof(shapeIndex));
            return m_blendShapes[shapeIndex];
        }

        private BlendShapeFrame Frame(int shapeIndex, int frameIndex)
        {
            BlendShape s = Shape(shapeIndex);
            if (frameIndex < 0 || frameIndex >= s.Frames.Count) throw new ArgumentOutOfRangeException(nameof(frameIndex));
            return s.Frames[frameIndex];
        }

        private static void CopyDeltas(Vector3[] from, Vector3[] to)
        {
            if (to.Length < from.Length) throw new ArgumentException("Array is too small for the blend shape frame.");
            Array.Copy(from, to, from.Length);
        }

        /// <summary>The vertices with the blend shapes applied at the given weights (a renderer's current shape).</summary>
        internal Vector3[] BlendedVertices(IList<float> weights)
        {
            var result = (Vector3[])m_vertices.Clone();
            if (weights == null) return result;
            for (int s = 0; s < m_blendShapes.Count && s < weights.Count; s++)
            {
                float w = weights[s];
                List<BlendShapeFrame> frames = m_blendShapes[s].Frames;
                if (w == 0f || frames.Count == 0) continue;
                // Between two frames the deltas blend linearly; below the first frame they scale from zero.
                int hi = frames.FindIndex(f => f.Weight >= w);
                Vector3[] a, b;
                float t;
                if (hi < 0) { a = frames[frames.Count - 1].Vertices; b = null; t = w / frames[frames.Count - 1].Weight; }
                else if (hi == 0) { a = frames[0].Vertices; b = null; t = frames[0].Weight == 0f ? 1f : w / frames[0].Weight; }
                else
                {
                    a = frames[hi - 1].Vertices;
                    b = frames[hi].Vertices;
                    t = (w - frames[hi - 1].Weight) / (frames[hi].Weight - frames[hi - 1].Weight);
                }
                for (int i = 0; i < result.Length; i++)
                    result[i] += b == null ? a[i] * t : Vector3.LerpUnclamped(a[i], b[i], t);
            }
            return result;
        }

        // ---- the buffers the graphics card would hold ----

        private struct Attribute
        {
            public VertexAttribute Kind;
            public VertexAttributeFormat Format;
            public int Dimension;
            public int Offset;
        }

        /// <summary>The attributes this mesh has, interleaved in stream 0 in Unity's attribute order.</summary>
        private List<Attribute> Layout(out int stride)
        {
            var list = new List<Attribute>();
            int n = m_vertices.Length;
            int offset = 0;
            void Add(VertexAttribute kind, VertexAttributeFormat format, int dim)
            {
                list.Add(new Attribute { Kind = kind, Format = format, Dimension = dim, Offset = offset });
                offset += dim * 4;
            }
            if (n > 0) Add(VertexAttribute.Position, VertexAttributeFormat.Float32, 3);
            if (n > 0 && m_normals.Length == n) Add(VertexAttribute.Normal, VertexAttributeFormat.Float32, 3);
            if (n > 0 && m_tangents.Length == n) Add(VertexAttribute.Tangent, VertexAttributeFormat.Float32, 4);
            if (n > 0 && m_colors.Length == n) Add(VertexAttribute.Color, VertexAttributeFormat.Float32, 4);
            if (n > 0 && m_uv.Length == n) Add(VertexAttribute.TexCoord0, VertexAttributeFormat.Float32, 2);
            if (n > 0 && m_boneWeights.Length == n)
            {
                Add(VertexAttribute.BlendWeight, VertexAttributeFormat.Float32, 4);
                Add(VertexAttribute.BlendIndices, VertexAttributeFormat.UInt32, 4);
            }
            stride = offset;
            return list;
        }

        private bool FindAttribute(VertexAttribute attr, out Attribute found)
        {
            foreach (Attribute a in Layout(out _))
                if (a.Kind == attr) { found = a; return true; }
            found = default;
            return false;
        }

        public bool HasVertexAttribute(VertexAttribute attr) => FindAttribute(attr, out _);

        public int GetVertexAttributeDimension(VertexAttribute attr) => FindAttribute(attr, out Attribute a) ? a.Dimension : 0;

        public VertexAttributeFormat GetVertexAttributeFormat(VertexAttribute attr) => FindAttribute(attr, out Attribute a) ? a.Format : VertexAttributeFormat.Float32;

        public int GetVertexAttributeOffset(VertexAttribute attr) => FindAttribute(attr, out Attribute a) ? a.Offset : -1;

        public int GetVertexAttributeStream(VertexAttribute attr) => FindAttribute(attr, out _) ? 0 : -1;

        public int GetVertexBufferStride(int stream)
        {
            Layout(out int stride);
            return stream == 0 ? stride : 0;
        }

        /// <summary>A copy of the vertex data of a stream, laid out as <see cref="GetVertexAttributeOffset"/> says.</summary>
        public GraphicsBuffer GetVertexBuffer(int index)
        {
            if (index != 0 || m_vertices.Length == 0) throw new ArgumentOutOfRangeException(nameof(index), "The mesh has no vertex stream " + index + ".");
            // The returned buffer holds a snapshot of the bytes taken at this call, so later
            // changes to the mesh do not show in it. In Unity, the returned buffer refers to the
            // mesh's own vertex data in graphics memory.
            List<Attribute> layout = Layout(out int stride);
            int n = m_vertices.Length;
            var bytes = new byte[n * stride];
            for (int v = 0; v < n; v++)
            {
                foreach (Attribute a in layout)
                {
                    int at = v * stride + a.Offset;
                    switch (a.Kind)
                    {
                        case VertexAttribute.Position: PutFloats(bytes, at, m_vertices[v].x, m_vertices[v].y, m_vertices[v].z); break;
                        case VertexAttribute.Normal: PutFloats(bytes, at, m_normals[v].x, m_normals[v].y, m_normals[v].z); break;
                        case VertexAttribute.Tangent: PutFloats(bytes, at, m_tangents[v].x, m_tangents[v].y, m_tangents[v].z, m_tangents[v].w); break;
                        case VertexAttribute.Color: PutFloats(bytes, at, m_colors[v].r, m_colors[v].g, m_colors[v].b, m_colors[v].a); break;
                        case VertexAttribute.TexCoord0: PutFloats(bytes, at, m_uv[v].x, m_uv[v].y); break;
                        case VertexAttribute.BlendWeight:
                            BoneWeight w = m_boneWeights[v];
                            PutFloats(bytes, at, w.weight0, w.weight1, w.weight2, w.weight3);
                            break;
                        case VertexAttribute.BlendIndices:
                            BoneWeight b = m_boneWeights[v];
                            BitConverter.TryWriteBytes(new Span<byte>(bytes, at, 4), (uint)b.boneIndex0);
                            BitConverter.TryWriteBytes(new Span<byte>(bytes, at + 4, 4), (uint)b.boneIndex1);
                            BitConverter.TryWriteBytes(new Span<byte>(bytes, at + 8, 4), (uint)b.boneIndex2);
                            BitConverter.TryWriteBytes(new Span<byte>(bytes, at + 12, 4), (uint)b.boneIndex3);
                            break;
                    }
                }
            }
            return new GraphicsBuffer(vertexBufferTarget, n, stride, bytes);
        }

        /// <summary>A copy of every submesh's indices one after another, 2 or 4 bytes each as <see cref="indexFormat"/> says.</summary>
        public GraphicsBuffer GetIndexBuffer()
        {
            int size = m_indexFormat == IndexFormat.UInt32 ? 4 : 2;
            var all = new List<int>();
            foreach (SubMesh s in m_subMeshes) all.AddRange(s.Indices);
            var bytes = new byte[all.Count * size];
            for (int i = 0; i < all.Count; i++)
            {
                if (size == 4) BitConverter.TryWriteBytes(new Span<byte>(bytes, i * 4, 4), (uint)all[i]);
                else BitConverter.TryWriteBytes(new Span<byte>(bytes, i * 2, 2), (ushort)all[i]);
            }
            return new GraphicsBuffer(indexBufferTarget, all.Count, size, bytes);
        }

        private static void PutFloats(byte[] bytes, int at, params float[] values)
        {
            for (int i = 0; i < values.Length; i++)
                BitConverter.TryWriteBytes(new Span<byte>(bytes, at + i * 4, 4), values[i]);
        }
    }

    /// <summary>A block of graphics memory; here it holds a copy of the bytes it was made from.</summary>
    public sealed partial class GraphicsBuffer : IDisposable
    {
        [Flags]
        public enum Target
        {
            Vertex = 1, Index = 2, CopySource = 4, CopyDestination = 8, Structured = 16, Raw = 32,
            Append = 64, Counter = 128, IndirectArguments = 256, Constant = 512
        }

        private byte[] m_data;

        internal GraphicsBuffer(Target target, int count, int stride, byte[] data)
        {
            this.target = target;
            this.count = count;
            this.stride = stride;
            m_data = data;
        }

        public Target target { get; }
        public int count { get; }
        public int stride { get; }

        /// <summary>Copies the buffer's bytes into <paramref name="data"/> (an array of any plain element type).</summary>
        public void GetData(Array data)
        {
            if (m_data == null) throw new ObjectDisposedException(nameof(GraphicsBuffer));
            if (data == null) throw new ArgumentNullException(nameof(data));
            // An array of a different size is not refused here: the copy just stops at the shorter
            // of the two lengths.
            int bytes = Math.Min(Buffer.ByteLength(data), m_data.Length);
            Buffer.BlockCopy(m_data, 0, data, 0, bytes);
        }

        public void Dispose() => m_data = null;
    }
}

namespace UnityEngine.Rendering
{
    public enum IndexFormat { UInt16 = 0, UInt32 = 1 }

    public enum VertexAttribute
    {
        Position = 0, Normal, Tangent, Color, TexCoord0, TexCoord1, TexCoord2, TexCoord3, TexCoord4, TexCoord5,
        TexCoord6, TexCoord7, BlendWeight, BlendIndices
    }

    public enum VertexAttributeFormat
    {
        Float32 = 0, Float16, UNorm8, SNorm8, UNorm16, SNorm16, UInt8, SInt8, UInt16, SInt16, UInt32, SInt32
    }

    /// <summary>Where a submesh's indices sit in its mesh's index buffer.</summary>
    [Serializable]
    public partial struct SubMeshDescriptor
    {
        public SubMeshDescriptor(int indexStart, int indexCount, MeshTopology topology = MeshTopology.Triangles)
        {
            this.indexStart = indexStart;
            this.indexCount = indexCount;
            this.topology = topology;
            baseVertex = 0;
        }

        public int indexStart { get; set; }
        public int indexCount { get; set; }
        public MeshTopology topology { get; set; }
        public int baseVertex { get; set; }
    }
}
