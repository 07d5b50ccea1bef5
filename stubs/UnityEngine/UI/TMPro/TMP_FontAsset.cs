// Stand-in for TextMeshPro's TMP_FontAsset: a font made from a font file, with its fallbacks (no glyph atlas is built).
using System.Collections.Generic;
using System.IO;
using UnityEngine;
using UnityEngine.TextCore.LowLevel;

namespace TMPro
{
    public partial class TMP_FontAsset : ScriptableObject
    {
        /// <summary>Fonts searched for characters this one lacks.</summary>
        public List<TMP_FontAsset> fallbackFontAssetTable;

        /// <summary>The material texts drawn with this font share.</summary>
        public Material material;

        /// <summary>
        /// Makes a font asset from a font file on disk. Returns null, as the real one does, when the file cannot be
        /// read or is not a TrueType/OpenType font.
        /// </summary>
        public static TMP_FontAsset CreateFontAsset(string fontFilePath, int faceIndex, int samplingPointSize, int atlasPadding,
            GlyphRenderMode renderMode, int atlasWidth, int atlasHeight)
        {
            if (string.IsNullOrEmpty(fontFilePath) || !IsFontFile(fontFilePath)) return null;
            var asset = CreateInstance<TMP_FontAsset>();
            asset.name = Path.GetFileNameWithoutExtension(fontFilePath);
            asset.material = new Material(Shader.Find("TextMeshPro/Distance Field")) { name = asset.name + " Material" };
            return asset;
        }

        /// <summary>A font file starts with a TrueType (0x00010000, "true"), OpenType ("OTTO") or collection ("ttcf") tag.</summary>
        private static bool IsFontFile(string path)
        {
            try
            {
                var head = new byte[4];
                using (FileStream s = File.OpenRead(path))
                    if (s.Read(head, 0, 4) < 4) return false;
                string tag = System.Text.Encoding.ASCII.GetString(head);
                return (head[0] == 0 && head[1] == 1 && head[2] == 0 && head[3] == 0) || tag == "OTTO" || tag == "true" || tag == "ttcf";
            }
            catch (IOException) { return false; }
            catch (System.UnauthorizedAccessException) { return false; }
        }
    }
}

namespace UnityEngine.TextCore.LowLevel
{
    /// <summary>How a font's glyphs are drawn into its atlas (stand-in for TextCore's enum).</summary>
    public enum GlyphRenderMode { SMOOTH_HINTED, SMOOTH, RASTER_HINTED, RASTER, SDF, SDFAA_HINTED, SDFAA }
}
