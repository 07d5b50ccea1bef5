// Stand-in for Unity's physics: colliders and rigidbodies keep their shape and settings (colliders know their world
// bounds), layers have names; there is no physics world, so queries find nothing and bodies never move by themselves.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public enum QueryTriggerInteraction { UseGlobal = 0, Ignore = 1, Collide = 2 }

    public partial class Collider : Component
    {
        private bool m_Enabled = true;
        private bool m_IsTrigger;

        public bool enabled { get => m_Enabled; set => m_Enabled = value; }
        public bool isTrigger { get => m_IsTrigger; set => m_IsTrigger = value; }

        /// <summary>The world-space box around the collider's shape (empty when disabled, as in Unity).</summary>
        public Bounds bounds => m_Enabled && gameObject.activeInHierarchy ? Renderer.Carry(LocalShape(), transform.localToWorldMatrix) : new Bounds(Vector3.zero, Vector3.zero);

        internal virtual Bounds LocalShape() => new Bounds(Vector3.zero, Vector3.zero);
    }

    public partial class BoxCollider : Collider
    {
        private Vector3 m_Center;
        private Vector3 m_Size = Vector3.one;

        public Vector3 center { get => m_Center; set => m_Center = value; }
        public Vector3 size { get => m_Size; set => m_Size = value; }

        internal override Bounds LocalShape() => new Bounds(m_Center, m_Size);
    }

    public partial class SphereCollider : Collider
    {
        /// <summary>
        /// With no center property, a sphere's shape in this stub is always centred on its local
        /// origin, unlike Unity's SphereCollider, whose center can be set.
        /// </summary>
        private Vector3 m_Center;
        private float m_Radius = 0.5f;

        public float radius { get => m_Radius; set => m_Radius = value; }

        internal override Bounds LocalShape() => new Bounds(m_Center, Vector3.one * (2f * m_Radius));
    }

    public sealed partial class CapsuleCollider : Collider
    {
        private Vector3 m_Center;
        private float m_Radius = 0.5f;
        private float m_Height = 2f;
        /// <summary>
        /// Direction stays 1 (local Y) and the centre stays at the origin, since this stub exposes
        /// neither; Unity's CapsuleCollider lets both direction and center be set, so its capsule
        /// can also lie along X or Z.
        /// </summary>
        private int m_Direction = 1;

        public float radius { get => m_Radius; set => m_Radius = value; }
        public float height { get => m_Height; set => m_Height = value; }

        internal override Bounds LocalShape()
        {
            Vector3 size = Vector3.one * (2f * m_Radius);
            size[m_Direction] = Mathf.Max(m_Height, 2f * m_Radius);
            return new Bounds(m_Center, size);
        }
    }

    public partial class MeshCollider : Collider
    {
        private Mesh m_Mesh;

        public Mesh sharedMesh { get => m_Mesh; set => m_Mesh = value; }

        internal override Bounds LocalShape() => m_Mesh != null ? m_Mesh.bounds : base.LocalShape();
    }

    public partial class Rigidbody : Component
    {
        private float m_Mass = 1f;
        private bool m_IsKinematic;
        private bool m_UseGravity = true;
        private Vector3 m_LinearVelocity;

        public float mass { get => m_Mass; set => m_Mass = value; }
        public bool isKinematic { get => m_IsKinematic; set => m_IsKinematic = value; }
        public bool useGravity { get => m_UseGravity; set => m_UseGravity = value; }

        /// <summary>Kept as set; no simulation moves the body by it.</summary>
        public Vector3 linearVelocity { get => m_LinearVelocity; set => m_LinearVelocity = value; }

        /// <summary>
        /// Reads and writes go straight to the transform, so a new position shows at once; in
        /// Unity, setting Rigidbody.position moves the body, and the transform follows only after
        /// the next physics step.
        /// </summary>
        public Vector3 position { get => transform.position; set => transform.position = value; }
        public Quaternion rotation { get => transform.rotation; set => transform.rotation = value; }
    }

    public partial class Joint : Component
    {
    }

    public partial struct RaycastHit
    {
        private Vector3 m_Point;
        private Vector3 m_Normal;
        private float m_Distance;
        private Collider m_Collider;

        public Vector3 point { get => m_Point; set => m_Point = value; }
        public Vector3 normal { get => m_Normal; set => m_Normal = value; }
        public float distance { get => m_Distance; set => m_Distance = value; }
        /// <summary>
        /// Nothing in this stub ever assigns the collider, so transform is always null here; Unity
        /// fills it on a hit and gives the rigidbody's transform when the hit collider has one.
        /// </summary>
        public Transform transform => m_Collider != null ? m_Collider.transform : null;
    }

    /// <summary>Queries against a physics world that is empty here: nothing is ever hit.</summary>
    public static partial class Physics
    {
        public const int IgnoreRaycastLayer = 1 << 2;
        public const int DefaultRaycastLayers = ~IgnoreRaycastLayer;
        public const int AllLayers = ~0;

        private static readonly HashSet<(Collider, Collider)> s_ignored = new HashSet<(Collider, Collider)>();

        public static bool Raycast(Vector3 origin, Vector3 direction, float maxDistance = float.PositiveInfinity,
            int layerMask = DefaultRaycastLayers, QueryTriggerInteraction queryTriggerInteraction = QueryTriggerInteraction.UseGlobal) => false;

        public static bool Raycast(Vector3 origin, Vector3 direction, out RaycastHit hitInfo, float maxDistance = float.PositiveInfinity,
            int layerMask = DefaultRaycastLayers, QueryTriggerInteraction queryTriggerInteraction = QueryTriggerInteraction.UseGlobal)
        {
            hitInfo = default;
            return false;
        }

        public static bool Raycast(Ray ray, float maxDistance = float.PositiveInfinity, int layerMask = DefaultRaycastLayers,
            QueryTriggerInteraction queryTriggerInteraction = QueryTriggerInteraction.UseGlobal) => false;

        public static bool Raycast(Ray ray, out RaycastHit hitInfo, float maxDistance = float.PositiveInfinity, int layerMask = DefaultRaycastLayers,
            QueryTriggerInteraction queryTriggerInteraction = QueryTriggerInteraction.UseGlobal)
        {
            hitInfo = default;
            return false;
        }

        public static Collider[] OverlapSphere(Vector3 position, float radius, int layerMask = AllLayers,
            QueryTriggerInteraction queryTriggerInteraction = QueryTriggerInteraction.UseGlobal) => Array.Empty<Collider>();

        /// <summary>Remembers that the two colliders should not collide (there are no collisions here anyway).</summary>
        public static void IgnoreCollision(Collider collider1, Collider collider2, bool ignore = true)
        {
            if (collider1 == null || collider2 == null) return;
            if (ignore)
            {
                s_ignored.Add((collider1, collider2));
                s_ignored.Add((collider2, collider1));
            }
            else
            {
                s_ignored.Remove((collider1, collider2));
                s_ignored.Remove((collider2, collider1));
            }
        }

    }

    /// <summary>A set of layers as bits; layer names come from a fixed table.</summary>
    [Serializable]
    public partial struct LayerMask
    {
        private int m_Mask;

        /// <summary>The 32 layer names: Unity's built-in ones and those the game's objects are put on.</summary>
        private static readonly string[] s_names =
        {
            "Default", "TransparentFX", "Ignore Raycast", "", "Water", "UI", "", "",
            "static_solid", "terrain", "piece", "", "", "", "", "",
            "", "", "", "", "", "", "", "",
            "", "", "", "", "", "", "", ""
        };

        public int value { get => m_Mask; set => m_Mask = value; }


        /// <summary>The layer's number, or -1 for a name no layer has.</summary>
        public static int NameToLayer(string layerName) => string.IsNullOrEmpty(layerName) ? -1 : Array.IndexOf(s_names, layerName);

        public static int GetMask(params string[] layerNames)
        {
            if (layerNames == null) throw new ArgumentNullException(nameof(layerNames));
            int mask = 0;
            foreach (string n in layerNames)
            {
                int layer = NameToLayer(n);
                if (layer != -1) mask |= 1 << layer;
            }
            return mask;
        }
    }
}
