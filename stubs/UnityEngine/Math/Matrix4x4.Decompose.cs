// Stand-in for Unity's Matrix4x4, continued: the rotation and scale a transform matrix carries.
namespace UnityEngine
{
    public partial struct Matrix4x4
    {
        /// <summary>The scale along each axis (the lengths of the first three columns; x negative for a mirroring matrix).</summary>
        public Vector3 lossyScale
        {
            get
            {
                Vector3 x = GetColumn(0), y = GetColumn(1), z = GetColumn(2);
                float sx = x.magnitude;
                if (Vector3.Dot(Vector3.Cross(x, y), z) < 0f) sx = -sx;
                return new Vector3(sx, y.magnitude, z.magnitude);
            }
        }

        /// <summary>The rotation the matrix carries, its scale taken out.</summary>
        public Quaternion rotation
        {
            get
            {
                Vector3 forward = GetColumn(2);
                Vector3 up = GetColumn(1);
                if (forward.sqrMagnitude < 1e-12f || up.sqrMagnitude < 1e-12f) return Quaternion.identity;
                return Quaternion.LookRotation(forward.normalized, up.normalized);
            }
        }
    }
}
