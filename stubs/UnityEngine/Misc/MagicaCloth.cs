// Stand-in for the MagicaCloth2 cloth asset: cloth components and their colliders keep what is set (the collider list,
// capsule size and axis); no cloth is simulated.
using System;
using System.Collections.Generic;
using UnityEngine;

namespace MagicaCloth2
{
    public abstract partial class ColliderComponent : MonoBehaviour
    {

        /// <summary>Set when the collider's settings changed and the cloth should take them up (nothing simulates here).</summary>
        [NonSerialized] public bool parametersChanged;

        public void UpdateParameters() => parametersChanged = true;
    }

    public partial class MagicaCapsuleCollider : ColliderComponent
    {
        public enum Direction { X = 0, Y = 1, Z = 2 }

        public Direction direction = Direction.X;
        public bool alignedOnCenter = true;
        [SerializeField] private Vector3 size = new Vector3(0.1f, 0.1f, 0.3f);

        /// <summary>Start radius, end radius, length.</summary>
        public void SetSize(float startRadius, float endRadius, float length) => size = new Vector3(startRadius, endRadius, length);

    }

    [Serializable]
    public partial class ColliderCollisionConstraint
    {
        [Serializable]
        public class SerializeData
        {
            public List<ColliderComponent> colliderList = new List<ColliderComponent>();
        }
    }

    [Serializable]
    public partial class ClothSerializeData
    {
        public ColliderCollisionConstraint.SerializeData colliderCollisionConstraint = new ColliderCollisionConstraint.SerializeData();
    }

    public partial class MagicaCloth : MonoBehaviour
    {
        [SerializeField] private ClothSerializeData serializeData = new ClothSerializeData();

        /// <summary>Set when the cloth's settings changed and should be taken up (nothing simulates here).</summary>
        [NonSerialized] public bool parametersChanged;

        public ClothSerializeData SerializeData => serializeData;

        public void SetParameterChange() => parametersChanged = true;
    }
}
