// Stand-in for Unity's GameObject, continued: CreatePrimitive builds the shape's mesh (Unity's sizes), a renderer with the
// default material and the matching collider.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public sealed partial class GameObject
    {
        private static readonly Dictionary<PrimitiveType, Mesh> s_primitiveMeshes = new Dictionary<PrimitiveType, Mesh>();
        private static Material s_defaultMaterial;

        public static GameObject CreatePrimitive(PrimitiveType type)
        {
            var go = new GameObject(type.ToString());
            Mesh mesh = PrimitiveMesh(type);
            go.AddComponent<MeshFilter>().sharedMesh = mesh;
            if (s_defaultMaterial == null) s_defaultMaterial = new Material(Shader.Find("Standard")) { name = "Default-Material" };
            go.AddComponent<MeshRenderer>().sharedMaterial = s_defaultMaterial;
            switch (type)
            {
                case PrimitiveType.Sphere:
                    go.AddComponent<SphereCollider>();
                    break;
                case PrimitiveType.Capsule:
                case PrimitiveType.Cylinder:
                    go.AddComponent<CapsuleCollider>();
                    break;
                case PrimitiveType.Cube:
                    go.AddComponent<BoxCollider>();
                    break;
                default:
                    go.AddComponent<MeshCollider>().sharedMesh = mesh;
                    break;
            }
            return go;
        }

        private static Mesh PrimitiveMesh(PrimitiveType type)
        {
            if (s_primitiveMeshes.TryGetValue(type, out Mesh cached) && cached != null) return cached;
            var verts = new List<Vector3>();
            var normals = new List<Vector3>();
            var uvs = new List<Vector2>();
            var tris = new List<int>();
            // The sphere, capsule and cylinder are lathed here from 24 segments, so their vertex
            // counts and layout differ from Unity's built-in meshes. Their sizes still match: a
            // 0.5 radius, the sphere 1 tall, the capsule and cylinder 2 tall.
            switch (type)
            {
                case PrimitiveType.Cube:
                    Box(verts, normals, uvs, tris);
                    break;
                case PrimitiveType.Quad:
                    Grid(verts, normals, uvs, tris, 1, 1f, false);
                    break;
                case PrimitiveType.Plane:
                    Grid(verts, normals, uvs, tris, 10, 10f, true);
                    break;
                case PrimitiveType.Sphere:
                    Lathe(verts, normals, uvs, tris, Arc(0.5f, 0f, -90f, 90f, 16));
                    break;
                case PrimitiveType.Capsule:
                    var capsule = Arc(0.5f, -0.5f, -90f, 0f, 8);
                    capsule.AddRange(Arc(0.5f, 0.5f, 0f, 90f, 8));
                    Lathe(verts, normals, uvs, tris, capsule);
                    break;
                case PrimitiveType.Cylinder:
                    Lathe(verts, normals, uvs, tris, new List<(float, float, Vector2)> { (0.5f, -1f, new Vector2(1f, 0f)), (0.5f, 1f, new Vector2(1f, 0f)) });
                    Disc(verts, normals, uvs, tris, 1f);
                    Disc(verts, normals, uvs, tris, -1f);
                    break;
            }
            var mesh = new Mesh { name = type.ToString() };
            mesh.vertices = verts.ToArray();
            mesh.normals = normals.ToArray();
            mesh.uv = uvs.ToArray();
            mesh.triangles = tris.ToArray();
            mesh.RecalculateBounds();
            s_primitiveMeshes[type] = mesh;
            return mesh;
        }

        private const int Segments = 24;

        /// <summary>Points of a circular arc in the XY half-plane (radius, height, outward normal).</summary>
        private static List<(float R, float Y, Vector2 N)> Arc(float radius, float centerY, float fromDeg, float toDeg, int steps)
        {
            var list = new List<(float, float, Vector2)>();
            for (int i = 0; i <= steps; i++)
            {
                float a = Mathf.Lerp(fromDeg, toDeg, (float)i / steps) * Mathf.Deg2Rad;
                var n = new Vector2(Mathf.Cos(a), Mathf.Sin(a));
                list.Add((Mathf.Max(0f, radius * n.x), centerY + radius * n.y, n));
            }
            return list;
        }

        /// <summary>Turns a profile around the Y axis.</summary>
        private static void Lathe(List<Vector3> verts, List<Vector3> normals, List<Vector2> uvs, List<int> tris, List<(float R, float Y, Vector2 N)> profile)
        {
            int start = verts.Count;
            for (int p = 0; p < profile.Count; p++)
            {
                for (int s = 0; s <= Segments; s++)
                {
                    float a = 2f * Mathf.PI * s / Segments;
                    float c = Mathf.Cos(a), si = Mathf.Sin(a);
                    verts.Add(new Vector3(profile[p].R * c, profile[p].Y, profile[p].R * si));
                    normals.Add(new Vector3(profile[p].N.x * c, profile[p].N.y, profile[p].N.x * si).normalized);
                    uvs.Add(new Vector2((float)s / Segments, (float)p / (profile.Count - 1)));
                }
            }
            int row = Segments + 1;
            for (int p = 0; p < profile.Count - 1; p++)
            {
                for (int s = 0; s < Segments; s++)
                {
                    int a = start + p * row + s, b = a + row;
                    tris.AddRange(new[] { a, b, a + 1, a + 1, b, b + 1 });
                }
            }
        }

        private static void Disc(List<Vector3> verts, List<Vector3> normals, List<Vector2> uvs, List<int> tris, float y)
        {
            int center = verts.Count;
            var n = new Vector3(0f, Mathf.Sign(y), 0f);
            verts.Add(new Vector3(0f, y, 0f));
            normals.Add(n);
            uvs.Add(new Vector2(0.5f, 0.5f));
            for (int s = 0; s <= Segments; s++)
            {
                float a = 2f * Mathf.PI * s / Segments;
                verts.Add(new Vector3(0.5f * Mathf.Cos(a), y, 0.5f * Mathf.Sin(a)));
                normals.Add(n);
                uvs.Add(new Vector2(0.5f + 0.5f * Mathf.Cos(a), 0.5f + 0.5f * Mathf.Sin(a)));
            }
            for (int s = 0; s < Segments; s++)
            {
                if (y > 0f) tris.AddRange(new[] { center, center + s + 2, center + s + 1 });
                else tris.AddRange(new[] { center, center + s + 1, center + s + 2 });
            }
        }

        /// <summary>A square grid of <paramref name="cells"/>² cells, <paramref name="size"/> wide: lying in XZ facing up (a
        /// plane), or standing in XY facing -Z (a quad).</summary>
        private static void Grid(List<Vector3> verts, List<Vector3> normals, List<Vector2> uvs, List<int> tris, int cells, float size, bool lying)
        {
            for (int j = 0; j <= cells; j++)
            {
                for (int i = 0; i <= cells; i++)
                {
                    float u = (float)i / cells, v = (float)j / cells;
                    float x = (u - 0.5f) * size, w = (v - 0.5f) * size;
                    verts.Add(lying ? new Vector3(-x, 0f, -w) : new Vector3(x, w, 0f));
                    normals.Add(lying ? Vector3.up : new Vector3(0f, 0f, -1f));
                    uvs.Add(new Vector2(u, v));
                }
            }
            int row = cells + 1;
            for (int j = 0; j < cells; j++)
            {
                for (int i = 0; i < cells; i++)
                {
                    int a = j * row + i, b = a + row;
                    tris.AddRange(new[] { a, b, a + 1, a + 1, b, b + 1 });
                }
            }
        }

        private static void Box(List<Vector3> verts, List<Vector3> normals, List<Vector2> uvs, List<int> tris)
        {
            Vector3[] dirs = { Vector3.forward, Vector3.back, Vector3.up, Vector3.down, Vector3.right, Vector3.left };
            foreach (Vector3 n in dirs)
            {
                Vector3 u = Mathf.Abs(n.y) > 0.5f ? Vector3.right : Vector3.Cross(Vector3.up, n);
                Vector3 v = Vector3.Cross(n, u);
                int start = verts.Count;
                for (int k = 0; k < 4; k++)
                {
                    float su = (k & 1) == 0 ? -0.5f : 0.5f, sv = (k & 2) == 0 ? -0.5f : 0.5f;
                    verts.Add(n * 0.5f + u * su + v * sv);
                    normals.Add(n);
                    uvs.Add(new Vector2(su + 0.5f, sv + 0.5f));
                }
                tris.AddRange(new[] { start, start + 2, start + 1, start + 1, start + 2, start + 3 });
            }
        }
    }
}
