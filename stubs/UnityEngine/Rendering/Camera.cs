// Stand-in for Unity's Camera, Light, RenderSettings and SystemInfo: a camera projects points to the screen and back from
// its transform, field of view and the screen size, but renders nothing; lights keep their settings; there is no
// graphics device.
using System;
using UnityEngine.Rendering;

namespace UnityEngine
{
    public enum CameraClearFlags { Skybox = 1, Color = 2, SolidColor = 2, Depth = 3, Nothing = 4 }

    public enum LightType { Spot = 0, Directional = 1, Point = 2, Area = 3, Rectangle = 3, Disc = 4 }

    public enum LightShadows { None = 0, Hard = 1, Soft = 2 }

    public sealed partial class Camera : Behaviour
    {
        private float m_FieldOfView = 60f;
        private float m_NearClipPlane = 0.3f;
        private float m_FarClipPlane = 1000f;
        private int m_CullingMask = -1;
        private CameraClearFlags m_ClearFlags = CameraClearFlags.Skybox;
        private Color m_BackgroundColor = new Color(0.192f, 0.302f, 0.475f, 0f);
        private RenderTexture m_TargetTexture;

        /// <summary>The first enabled camera tagged MainCamera in an active object.</summary>
        public static Camera main
        {
            get
            {
                foreach (Camera c in FindObjectsOfType<Camera>())
                    if (c.isActiveAndEnabled && c.CompareTag("MainCamera")) return c;
                return null;
            }
        }

        /// <summary>Vertical field of view in degrees.</summary>
        public float fieldOfView
        {
            get => m_FieldOfView;
            set => m_FieldOfView = Mathf.Clamp(value, 1e-5f, 179f);
        }

        public float nearClipPlane { get => m_NearClipPlane; set => m_NearClipPlane = value; }
        public float farClipPlane { get => m_FarClipPlane; set => m_FarClipPlane = value; }
        public int cullingMask { get => m_CullingMask; set => m_CullingMask = value; }
        public CameraClearFlags clearFlags { get => m_ClearFlags; set => m_ClearFlags = value; }
        public Color backgroundColor { get => m_BackgroundColor; set => m_BackgroundColor = value; }

        /// <summary>Where the camera would draw; it never draws, so the texture keeps what it had.</summary>
        public RenderTexture targetTexture { get => m_TargetTexture; set => m_TargetTexture = value; }

        /// <summary>The size of what the camera draws on: its target texture, or the screen.</summary>
        public int pixelWidth => m_TargetTexture != null ? m_TargetTexture.width : Screen.width;
        public int pixelHeight => m_TargetTexture != null ? m_TargetTexture.height : Screen.height;
        public float aspect => pixelHeight > 0 ? (float)pixelWidth / pixelHeight : 1f;

        /// <summary>The camera's place and turn, without its scale (what view space is measured from).</summary>
        private Matrix4x4 CameraToWorld => Matrix4x4.TRS(transform.position, transform.rotation, Vector3.one);

        private float HalfHeight => Mathf.Tan(m_FieldOfView * 0.5f * Mathf.Deg2Rad);

        /// <summary>Pixels from the lower-left corner; z is the distance in front of the camera (negative behind it).</summary>
        public Vector3 WorldToScreenPoint(Vector3 position)
        {
            Vector3 v = WorldToViewportPoint(position);
            return new Vector3(v.x * pixelWidth, v.y * pixelHeight, v.z);
        }

        public Vector3 WorldToViewportPoint(Vector3 position)
        {
            Vector3 p = CameraToWorld.inverse.MultiplyPoint3x4(position);
            if (p.z == 0f) return new Vector3(0.5f, 0.5f, 0f);
            float h = HalfHeight;
            float x = p.x / (p.z * h * aspect);
            float y = p.y / (p.z * h);
            return new Vector3((x + 1f) * 0.5f, (y + 1f) * 0.5f, p.z);
        }

        public Vector3 ViewportToWorldPoint(Vector3 position)
        {
            float h = HalfHeight;
            float x = (position.x * 2f - 1f) * h * aspect * position.z;
            float y = (position.y * 2f - 1f) * h * position.z;
            return CameraToWorld.MultiplyPoint3x4(new Vector3(x, y, position.z));
        }

        /// <summary>A ray from the near plane through the pixel.</summary>
        public Ray ScreenPointToRay(Vector3 pos) =>
            ViewportPointToRay(new Vector3(pos.x / pixelWidth, pos.y / pixelHeight, 0f));

        public Ray ViewportPointToRay(Vector3 pos)
        {
            Vector3 near = ViewportToWorldPoint(new Vector3(pos.x, pos.y, m_NearClipPlane));
            Vector3 far = ViewportToWorldPoint(new Vector3(pos.x, pos.y, m_NearClipPlane + 1f));
            return new Ray(near, far - near);
        }
    }

    public sealed partial class Light : Behaviour
    {
        private LightType m_Type = LightType.Point;
        private Color m_Color = Color.white;
        private float m_Intensity = 1f;
        private float m_Range = 10f;
        private LightShadows m_Shadows = LightShadows.None;

        public LightType type { get => m_Type; set => m_Type = value; }
        public Color color { get => m_Color; set => m_Color = value; }
        public float intensity { get => m_Intensity; set => m_Intensity = Mathf.Max(0f, value); }
        public float range { get => m_Range; set => m_Range = value; }
        public LightShadows shadows { get => m_Shadows; set => m_Shadows = value; }
    }

    /// <summary>The scene's lighting settings, kept as set.</summary>
    public static partial class RenderSettings
    {
        public static Color ambientLight { get; set; } = new Color(0.212f, 0.227f, 0.259f, 1f);
    }

    public static partial class SystemInfo
    {
        /// <summary>Null: there is no graphics device (as when the game runs headless). The host may name another one to
        /// have the mod take the code paths it keeps for machines that draw.</summary>
        public static GraphicsDeviceType graphicsDeviceType { get; private set; } = GraphicsDeviceType.Null;

        /// <summary>Host: which graphics device to report.</summary>
        public static void SetGraphicsDevice(GraphicsDeviceType device) => graphicsDeviceType = device;
    }
}

namespace UnityEngine.Rendering
{
    public enum GraphicsDeviceType
    {
        Direct3D11 = 2, Null = 4, OpenGLES2 = 8, OpenGLES3 = 11, Metal = 16, OpenGLCore = 17, Direct3D12 = 18, Vulkan = 21
    }
}
