/*
 * Reads vertex positions and triangle indices of a mesh straight from its GPU vertex and index
 * buffers. TryRead calls TryReadOnce, and on failure adds the Raw target to both buffers and tries
 * once more, joining both failure reasons into why. TryReadOnce decodes Float32 or Float16
 * positions from the position stream and collects indices of the triangle submeshes. It uses Read
 * to copy and dispose each buffer.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Rendering;

namespace RunasDeYggdrasil.Runes
{
    /// <summary>
    /// Leitura dos pontos e dos triângulos de um mesh cujos dados moram na memória da placa, pelos
    /// buffers de vértices e de índices.
    /// </summary>
    internal static class GpuMesh
    {
        /// <summary>Os pontos e os triângulos; <paramref name="why"/> diz por que não, quando não.</summary>
        public static bool TryRead(Mesh mesh, out Vector3[] vertices, out List<int> triangles, out string why)
        {
            vertices = null;
            triangles = null;
            if (TryReadOnce(mesh, out vertices, out triangles, out why))
            {
                return true;
            }
            // Tenta-se de novo com os buffers marcados para leitura crua.
            try
            {
                // If changing the targets throws, its message is appended and no second read is
                // tried.
                mesh.vertexBufferTarget |= GraphicsBuffer.Target.Raw;
                mesh.indexBufferTarget |= GraphicsBuffer.Target.Raw;
            }
            catch (System.Exception ex)
            {
                why += "; sem uso Raw (" + ex.Message + ")";
                return false;
            }
            // The first reason is kept because the second attempt overwrites why.
            string cru = why;
            if (TryReadOnce(mesh, out vertices, out triangles, out why))
            {
                return true;
            }
            why = cru + "; com Raw: " + why;
            return false;
        }

        private static bool TryReadOnce(Mesh mesh, out Vector3[] vertices, out List<int> triangles, out string why)
        {
            vertices = null;
            triangles = null;
            why = "";
            if (!mesh.HasVertexAttribute(VertexAttribute.Position))
            {
                why = "sem posições";
                return false;
            }
            int stream = mesh.GetVertexAttributeStream(VertexAttribute.Position);
            int offset = mesh.GetVertexAttributeOffset(VertexAttribute.Position);
            VertexAttributeFormat format = mesh.GetVertexAttributeFormat(VertexAttribute.Position);
            // Positions need at least three components in Float32 or Float16; other formats are
            // not decoded.
            if (mesh.GetVertexAttributeDimension(VertexAttribute.Position) < 3
                || (format != VertexAttributeFormat.Float32 && format != VertexAttributeFormat.Float16))
            {
                why = $"formato {format}";
                return false;
            }
            int stride = mesh.GetVertexBufferStride(stream);
            int count = mesh.vertexCount;
            byte[] bytes = Read(mesh.GetVertexBuffer(stream));
            // The stream must hold a full stride for each vertex.
            if (bytes == null || bytes.Length < count * stride)
            {
                why = "pontos inacessíveis";
                return false;
            }
            vertices = new Vector3[count];
            bool any = false;
            for (int i = 0; i < count; i++)
            {
                // Each vertex starts one stride after the previous one, with the position at its
                // attribute offset: with stride 32 and offset 12, vertex 2 is read at byte 76.
                int at = i * stride + offset;
                vertices[i] = format == VertexAttributeFormat.Float32
                    ? new Vector3(
                        System.BitConverter.ToSingle(bytes, at),
                        System.BitConverter.ToSingle(bytes, at + 4),
                        System.BitConverter.ToSingle(bytes, at + 8))
                    : new Vector3(
                        Mathf.HalfToFloat(System.BitConverter.ToUInt16(bytes, at)),
                        Mathf.HalfToFloat(System.BitConverter.ToUInt16(bytes, at + 2)),
                        Mathf.HalfToFloat(System.BitConverter.ToUInt16(bytes, at + 4)));
                // If every position comes back zero, the buffer is taken as not read back and the
                // attempt fails.
                any = any || vertices[i] != Vector3.zero;
            }
            if (!any)
            {
                why = "pontos zerados (a placa não devolveu os dados)";
                return false;
            }
            byte[] indexBytes = Read(mesh.GetIndexBuffer());
            if (indexBytes == null)
            {
                why = "triângulos inacessíveis";
                return false;
            }
            bool wide = mesh.indexFormat == IndexFormat.UInt32;
            // Indices are 4 bytes for UInt32 meshes and 2 bytes otherwise.
            int size = wide ? 4 : 2;
            triangles = new List<int>();
            for (int sub = 0; sub < mesh.subMeshCount; sub++)
            {
                SubMeshDescriptor description = mesh.GetSubMesh(sub);
                // Lines, points and other topologies are skipped.
                if (description.topology != MeshTopology.Triangles)
                {
                    continue;
                }
                for (int i = 0; i < description.indexCount; i++)
                {
                    // Byte position of the index: with indexStart 6, i 1 and 2-byte indices, byte
                    // 14.
                    int at = (description.indexStart + i) * size;
                    // A submesh reaching past the copied bytes is cut at the end of the buffer.
                    if (at + size > indexBytes.Length)
                        break;
                    int index = (int)(wide
                        ? System.BitConverter.ToUInt32(indexBytes, at)
                        : System.BitConverter.ToUInt16(indexBytes, at));
                    // baseVertex is added so the result indexes straight into the vertices array.
                    triangles.Add(index + description.baseVertex);
                }
            }
            // Fewer than three indices cannot form a triangle.
            if (triangles.Count < 3)
            {
                why = "nenhum triângulo";
                return false;
            }
            return true;
        }

        /// <summary>Copia os bytes do buffer da placa; o buffer é descartado em seguida.</summary>
        private static byte[] Read(GraphicsBuffer buffer)
        {
            if (buffer == null)
            {
                return null;
            }
            // The buffer is disposed when this returns, so the caller must not use it afterwards.
            using (buffer)
            {
                // Element count times element stride covers the whole buffer.
                var bytes = new byte[buffer.count * buffer.stride];
                buffer.GetData(bytes);
                return bytes;
            }
        }
    }
}
