// Stand-in for Unity's UnityEngine.TextCore.LowLevel enums (how glyphs are rendered into a font atlas).
namespace UnityEngine.TextCore.LowLevel
{
    public enum GlyphRenderMode
    {
        SMOOTH_HINTED = 4121, SMOOTH = 4117, RASTER_HINTED = 4105, RASTER = 4101, SDF = 4134, SDF8 = 8230, SDF16 = 16422,
        SDF32 = 32806, SDFAA_HINTED = 4169, SDFAA = 4165
    }
}
