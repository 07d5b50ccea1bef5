/*
 * Console command that, for each entry of VanillaMaterials.Origins, writes a text file describing
 * the source's shared material, one PNG per assigned texture and, when the source has a mesh
 * filter with a mesh, an OBJ of that mesh. All files are named from the entry key, and texture
 * files add the property name. Entries whose source or material is missing are skipped and not
 * counted. Numbers are written with the invariant culture so the decimal separator is always a
 * dot.
 */
using BepInEx;
using Jotunn.Entities;
using RunasDeYggdrasil.Altar;
using System.Globalization;
using System.IO;
using System.Text;
using UnityEngine;

namespace RunasDeYggdrasil.Commands
{
    // Grava, para cada material do jogo usado nos modelos, o shader, as propriedades, as texturas
    // em PNG e a malha de referência, para o Blender montar pixo sobre a malha real
    internal class DumpMaterialsCommand : ConsoleCommand
    {
        public override string Name => "runas_exportar_materiais";
        public override string Help => "Grava texturas, propriedades e malha de referência dos materiais do jogo usados nos modelos (desenvolvimento). [pasta]";

        private static readonly CultureInfo Inv = CultureInfo.InvariantCulture;

        public override void Run(string[] args)
        {
            VanillaMaterials.Resolve();
            string dir = args.Length > 0 ? string.Join(" ", args) : Path.Combine(Paths.BepInExRootPath, "rdy_materiais");
            // Creating an existing directory is a no-op, so rerunning the command into the same
            // folder overwrites its files.
            Directory.CreateDirectory(dir);
            int count = 0;
            foreach (var kv in VanillaMaterials.Origins)
            {
                var src = kv.Value.Item1;
                var m = src != null ? src.sharedMaterial : null;
                if (m == null) continue;
                var sb = new StringBuilder();
                // Header lines: material name, shader name, and origin as the entry's second item,
                // a slash, then the source object's name.
                sb.AppendLine("material " + m.name + "\nshader " + m.shader.name + "\norigem " + kv.Value.Item2 + "/" + src.name);
                foreach (string pn in m.GetTexturePropertyNames())
                {
                    var tex = m.GetTexture(pn);
                    if (tex == null) continue;
                    var sc = m.GetTextureScale(pn); var off = m.GetTextureOffset(pn);
                    // Key "pedra" with property "_MainTex" gives "pedra_MainTex.png"; the text
                    // line records the texture's size, scale and offset next to that file name.
                    string file = kv.Key + pn + ".png";
                    SavePng(tex, Path.Combine(dir, file));
                    sb.AppendLine(string.Format("textura {0} {1} {2}x{3} escala {4} {5} deslocamento {6} {7} -> {8}",
                        pn, tex.name, tex.width, tex.height, F(sc.x), F(sc.y), F(off.x), F(off.y), file));
                }
                // Only Color, Float and Range properties are listed; other types, such as textures
                // (already handled above) and vectors, are skipped.
                for (int i = 0; i < m.shader.GetPropertyCount(); i++)
                {
                    string pn = m.shader.GetPropertyName(i);
                    switch (m.shader.GetPropertyType(i))
                    {
                        case UnityEngine.Rendering.ShaderPropertyType.Color:
                            var c = m.GetColor(pn);
                            sb.AppendLine("cor " + pn + " " + F(c.r) + " " + F(c.g) + " " + F(c.b) + " " + F(c.a));
                            break;
                        case UnityEngine.Rendering.ShaderPropertyType.Float:
                        case UnityEngine.Rendering.ShaderPropertyType.Range:
                            sb.AppendLine("valor " + pn + " " + F(m.GetFloat(pn)));
                            break;
                    }
                }
                sb.AppendLine("palavras-chave " + string.Join(" ", m.shaderKeywords));
                File.WriteAllText(Path.Combine(dir, kv.Key + ".txt"), sb.ToString());

                var mf = src.GetComponent<MeshFilter>();
                if (mf != null && mf.sharedMesh != null)
                    SaveObj(mf.sharedMesh, src.transform, Path.Combine(dir, kv.Key + ".obj"));
                count++;
            }
            Console.instance.Print(string.Format("{0} materiais gravados em {1}", count, dir));
        }

        private static string F(float f) { return f.ToString("0.#####", Inv); }

        private static void SavePng(Texture tex, string path)
        {
            // Blitting into a temporary ARGB32 sRGB render texture lets ReadPixels copy textures
            // that can't be read directly on the CPU.
            var rt = RenderTexture.GetTemporary(tex.width, tex.height, 0, RenderTextureFormat.ARGB32, RenderTextureReadWrite.sRGB);
            // The active render texture is saved and restored around the read, so later rendering
            // is left as it was.
            var prev = RenderTexture.active;
            Graphics.Blit(tex, rt);
            RenderTexture.active = rt;
            var t2 = new Texture2D(tex.width, tex.height, TextureFormat.RGBA32, false);
            t2.ReadPixels(new Rect(0, 0, tex.width, tex.height), 0, 0);
            t2.Apply();
            RenderTexture.active = prev;
            RenderTexture.ReleaseTemporary(rt);
            File.WriteAllBytes(path, t2.EncodeToPNG());
            // The intermediate Texture2D is destroyed once its PNG bytes are written.
            Object.Destroy(t2);
        }

        /// <summary>OBJ no espaço da raiz da placa, com a cor de vértice após a posição (`v x y z r g b`),
        /// que o Blender lê; o espelho em X e a ordem dos vértices do triângulo são inversos aos do jogo</summary>
        private static void SaveObj(Mesh mesh, Transform t, string path)
        {
            var d = MeshReader.Read(mesh);
            var sb = new StringBuilder();
            sb.AppendLine(string.Format("# {0} ({1}), {2} vértices; cor de vértice após a posição", mesh.name, d.Source, d.Verts.Length));
            // Brings mesh vertices into the local space of the top of the source's hierarchy.
            var toRoot = t.root.worldToLocalMatrix * t.localToWorldMatrix;
            for (int i = 0; i < d.Verts.Length; i++)
            {
                var p = toRoot.MultiplyPoint3x4(d.Verts[i]);
                // Negating X flips handedness, which is why the faces below swap their second and
                // third vertices to keep the winding consistent.
                sb.Append("v " + F(-p.x) + " " + F(p.y) + " " + F(p.z));
                // Colors are appended only when there is exactly one per vertex; otherwise the
                // line holds the position alone.
                if (d.Colors.Length == d.Verts.Length)
                    sb.Append(" " + F(d.Colors[i].r) + " " + F(d.Colors[i].g) + " " + F(d.Colors[i].b));
                sb.AppendLine();
            }
            bool hasUv = d.Uvs.Length == d.Verts.Length;
            if (hasUv) foreach (var u in d.Uvs) sb.AppendLine("vt " + F(u.x) + " " + F(u.y));
            // OBJ indices start at 1, hence the +1; the i + 2 bound drops a trailing incomplete
            // triangle.
            for (int i = 0; i + 2 < d.Tris.Length; i += 3)
            {
                int a = d.Tris[i] + 1, c = d.Tris[i + 2] + 1, b = d.Tris[i + 1] + 1;
                // Each vt index equals its v index, because UVs are written only when there is
                // exactly one per vertex.
                sb.AppendLine(hasUv ? string.Format("f {0}/{1} {2}/{3} {4}/{5}", a, a, c, c, b, b)
                    : string.Format("f {0} {1} {2}", a, c, b));
            }
            File.WriteAllText(path, sb.ToString());
        }
    }
}
