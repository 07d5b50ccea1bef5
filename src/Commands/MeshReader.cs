/*
 * Extracts a mesh's positions, triangle indices, bone weights, bindposes, UVs and vertex colors
 * into a Data object. Readable meshes are copied from the CPU arrays. Otherwise Read copies each
 * GPU vertex stream into a byte array once and caches it. ReadAttribute then decodes every
 * attribute by its stream, offset, dimension and format, and ReadIndices rebuilds the triangle
 * list from the index buffer. Source records which path filled the object.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Rendering;

namespace RunasDeYggdrasil.Commands;

internal static class MeshReader
{
    /// <summary>
    /// Uvs and Colors start as empty arrays, so a mesh without those attributes yields empty rather
    /// than null arrays.
    /// </summary>
    internal class Data
    {
        public Vector3[] Verts;
        public int[] Tris;
        public BoneWeight[] Weights;
        public Matrix4x4[] Bindposes;
        public string Source;
        public Vector2[] Uvs = Array.Empty<Vector2>();
        public Color[] Colors = Array.Empty<Color>();
    }

    // Abre a mesh. Le do CPU quando da; senao le os bytes direto do buffer de video,
    // mesmo com isReadable false.
    public static Data Read(Mesh mesh)
    {
        if (mesh.isReadable)
            return new Data
            {
                Verts = mesh.vertices, Tris = mesh.triangles, Weights = mesh.boneWeights,
                Bindposes = mesh.bindposes, Source = "cpu",
                Uvs = mesh.uv, Colors = mesh.colors
            };

        int n = mesh.vertexCount;
        Data d = new()
        {
            Source = "gpu",
            Verts = new Vector3[n],
            Weights = Array.Empty<BoneWeight>()
        };
        // Bindposes are read in a try; a failure leaves an empty array instead of aborting the
        // read.
        try { d.Bindposes = mesh.bindposes; }
        catch { d.Bindposes = Array.Empty<Matrix4x4>(); }
        // Cache keyed by stream index: attributes sharing an interleaved stream reuse one buffer
        // download.
        Dictionary<int, byte[]> streams = [];
        byte[] Stream(int s)
        {
            if (streams.TryGetValue(s, out byte[] b)) return b;
            using GraphicsBuffer gb = mesh.GetVertexBuffer(s);
            // The byte size is vertex count times stride for that stream.
            b = new byte[gb.count * gb.stride];
            gb.GetData(b);
            return streams[s] = b;
        }

        ReadAttribute(mesh, VertexAttribute.Position, Stream,
            (v, t) => d.Verts[v] = new Vector3(t[0], t[1], t[2]));
        if (mesh.HasVertexAttribute(VertexAttribute.TexCoord0))
        {
            d.Uvs = new Vector2[n];
            ReadAttribute(mesh, VertexAttribute.TexCoord0, Stream,
                (v, t) => d.Uvs[v] = new Vector2(t[0], t[1]));
        }

        // Cor de vertice.
        if (mesh.HasVertexAttribute(VertexAttribute.Color))
        {
            d.Colors = new Color[n];
            // Missing color channels default to 0 for green and blue and 1 for alpha, so a
            // 3-channel color becomes opaque.
            int dim = mesh.GetVertexAttributeDimension(VertexAttribute.Color);
            ReadAttribute(mesh, VertexAttribute.Color, Stream,
                (v, t) => d.Colors[v] = new Color(t[0], dim > 1 ? t[1] : 0f,
                    dim > 2 ? t[2] : 0f, dim > 3 ? t[3] : 1f));
        }

        // Skinned mesh tem ossos; sem pesos, cada vertice fica com peso total no primeiro osso.
        if (mesh.HasVertexAttribute(VertexAttribute.BlendIndices))
        {
            BoneWeight[] w = new BoneWeight[n];
            int idxDim = mesh.GetVertexAttributeDimension(VertexAttribute.BlendIndices);
            // raw: true keeps 8- and 16-bit unsigned-normalized indices as integers; the default
            // weight0 of 1 puts each vertex fully on boneIndex0.
            ReadAttribute(mesh, VertexAttribute.BlendIndices, Stream, (v, t) =>
            {
                w[v].boneIndex0 = (int)t[0];
                if (idxDim > 1) w[v].boneIndex1 = (int)t[1];
                if (idxDim > 2) w[v].boneIndex2 = (int)t[2];
                if (idxDim > 3) w[v].boneIndex3 = (int)t[3];
                w[v].weight0 = 1f;
            }, raw: true);
            // Read after the indices so real weights replace the default single-bone weight.
            if (mesh.HasVertexAttribute(VertexAttribute.BlendWeight))
            {
                int wDim = mesh.GetVertexAttributeDimension(VertexAttribute.BlendWeight);
                ReadAttribute(mesh, VertexAttribute.BlendWeight, Stream, (v, t) =>
                {
                    w[v].weight0 = t[0];
                    w[v].weight1 = wDim > 1 ? t[1] : 0f;
                    w[v].weight2 = wDim > 2 ? t[2] : 0f;
                    w[v].weight3 = wDim > 3 ? t[3] : 0f;
                });
            }
            d.Weights = w;
        }

        d.Tris = ReadIndices(mesh);
        return d;
    }

    // Le um atributo direto do buffer de video, respeitando o formato de cada um.
    private static void ReadAttribute(Mesh mesh, VertexAttribute attr,
        Func<int, byte[]> stream, Action<int, float[]> set, bool raw = false)
    {
        // Stream, byte offset and stride locate the attribute inside an interleaved vertex buffer.
        int s = mesh.GetVertexAttributeStream(attr);
        int off = mesh.GetVertexAttributeOffset(attr);
        int dim = mesh.GetVertexAttributeDimension(attr);
        VertexAttributeFormat f = mesh.GetVertexAttributeFormat(attr);
        int stride = mesh.GetVertexBufferStride(s);
        byte[] b = stream(s);
        // Byte size of one component: 4 for 32-bit formats, 2 for 16-bit, 1 for every other
        // format.
        int size = FormatSize(f);
        // One scratch array reused for every vertex; slots beyond dim keep stale values, so
        // setters read only the first dim entries.
        float[] t = new float[4];
        for (int v = 0; v < mesh.vertexCount; v++)
        {
            // Start of this vertex's attribute: stride 32, offset 12, vertex 2 gives byte 76.
            int at = v * stride + off;
            for (int k = 0; k < dim; k++)
                t[k] = Decode(b, at + k * size, f, raw);
            set(v, t);
        }
    }

    // Lista de triangulos de todos os submeshes, com o baseVertex de cada um somado,
    // lida do buffer de indices no video.
    private static int[] ReadIndices(Mesh mesh)
    {
        byte[] ib;
        int stride;
        using (GraphicsBuffer gb = mesh.GetIndexBuffer())
        {
            // Stride is 2 for 16-bit and 4 for 32-bit index buffers; it selects the decoder below.
            stride = gb.stride;
            ib = new byte[gb.count * gb.stride];
            gb.GetData(ib);
        }
        List<int> tris = [];
        for (int s = 0; s < mesh.subMeshCount; s++)
        {
            SubMeshDescriptor sm = mesh.GetSubMesh(s);
            // Submeshes with other topologies are skipped, so the result holds triangles only.
            if (sm.topology != MeshTopology.Triangles) continue;
            for (int i = 0; i < sm.indexCount; i++)
            {
                // indexStart counts indices, so it is multiplied by the stride to get a byte
                // position.
                int at = (sm.indexStart + i) * stride;
                int idx = stride == 2 ? BitConverter.ToUInt16(ib, at) : (int)BitConverter.ToUInt32(ib, at);
                // baseVertex is added so each index refers to the whole vertex array, not to its
                // submesh.
                tris.Add(idx + sm.baseVertex);
            }
        }
        return [.. tris];
    }

    // Tamanho fisico de cada formato.
    private static int FormatSize(VertexAttributeFormat f) => f switch
    {
        VertexAttributeFormat.Float32
            or VertexAttributeFormat.UInt32 or VertexAttributeFormat.SInt32 => 4,
        VertexAttributeFormat.Float16 or VertexAttributeFormat.UNorm16
            or VertexAttributeFormat.SNorm16 or VertexAttributeFormat.UInt16
            or VertexAttributeFormat.SInt16 => 2,
        _ => 1
    };

    // Le um componente. Com raw, os formatos unsigned normalizados voltam crus; o resto eh
    // normalizado pra 0..1 ou -1..1 como a GPU entrega.
    private static float Decode(byte[] b, int at, VertexAttributeFormat f, bool raw) => f switch
    {
        VertexAttributeFormat.Float32 => BitConverter.ToSingle(b, at),
        VertexAttributeFormat.Float16 => Mathf.HalfToFloat(BitConverter.ToUInt16(b, at)),
        VertexAttributeFormat.UInt32 => BitConverter.ToUInt32(b, at),
        VertexAttributeFormat.SInt32 => BitConverter.ToInt32(b, at),
        VertexAttributeFormat.UInt16 => BitConverter.ToUInt16(b, at),
        VertexAttributeFormat.SInt16 => BitConverter.ToInt16(b, at),
        VertexAttributeFormat.UNorm16 => raw ? BitConverter.ToUInt16(b, at) : BitConverter.ToUInt16(b, at) / 65535f,
        VertexAttributeFormat.SNorm16 => BitConverter.ToInt16(b, at) / 32767f,
        VertexAttributeFormat.UInt8 => b[at],
        VertexAttributeFormat.SInt8 => (sbyte)b[at],
        VertexAttributeFormat.UNorm8 => raw ? b[at] : b[at] / 255f,
        VertexAttributeFormat.SNorm8 => (sbyte)b[at] / 127f,
        _ => 0f
    };
}
