// Part of the UI stand-in: the camera projections the UI needs, kept in one place until Camera has its own.
namespace UnityEngine
{
    internal static class CameraMaths
    {
        // The Camera stand-in has no projection yet, so a camera canvas is treated as an overlay (screen = world).
        internal static Ray ScreenPointToRay(Camera cam, Vector2 screenPos) =>
            new Ray(new Vector3(screenPos.x, screenPos.y, -100f), Vector3.forward);

        internal static Vector2 WorldToScreenPoint(Camera cam, Vector3 worldPoint) => new Vector2(worldPoint.x, worldPoint.y);
    }
}
