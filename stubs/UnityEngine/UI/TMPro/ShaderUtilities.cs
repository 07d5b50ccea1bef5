// Stand-in for TextMeshPro's ShaderUtilities: the property ids and keywords of the text shaders' underlay.
using UnityEngine;

namespace TMPro
{
    public static partial class ShaderUtilities
    {
        public static readonly int ID_UnderlayColor = Shader.PropertyToID("_UnderlayColor");
        public static readonly int ID_UnderlayOffsetX = Shader.PropertyToID("_UnderlayOffsetX");
        public static readonly int ID_UnderlayOffsetY = Shader.PropertyToID("_UnderlayOffsetY");
        public static readonly int ID_UnderlaySoftness = Shader.PropertyToID("_UnderlaySoftness");

        public const string Keyword_Underlay = "UNDERLAY_ON";
    }
}
