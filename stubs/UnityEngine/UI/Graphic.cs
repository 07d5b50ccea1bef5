// Stand-in for Unity's Graphic and MaskableGraphic: colour, material and raycast target of a UI element (nothing is drawn).
using System.Collections.Generic;
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
    public abstract partial class Graphic : UIBehaviour
    {
        [SerializeField] private Color m_Color = Color.white;
        [SerializeField] private bool m_RaycastTarget = true;
        [SerializeField] private Material m_Material;

        /// <summary>Enabled graphics on active objects, in the order they were enabled (what the raycaster looks through).</summary>
        internal static readonly List<Graphic> s_Active = new List<Graphic>();

        public virtual Color color
        {
            get => m_Color;
            set => m_Color = value;
        }

        public virtual bool raycastTarget
        {
            get => m_RaycastTarget;
            set => m_RaycastTarget = value;
        }

        /// <summary>The material set on this graphic (none: the canvas default, which does not exist here).</summary>
        public virtual Material material
        {
            get => m_Material;
            set => m_Material = value;
        }

        public RectTransform rectTransform => OwnRect;

        /// <summary>The canvas this graphic is drawn on: the nearest enabled one above it.</summary>
        public Canvas canvas => Canvas.Of(transform);

        /// <summary>A graphic lives on a RectTransform: a plain Transform is turned into one, as Unity does.</summary>
        protected override void Awake()
        {
            base.Awake();
            _ = OwnRect;
        }

        protected override void OnEnable()
        {
            base.OnEnable();
            if (!s_Active.Contains(this)) s_Active.Add(this);
        }

        protected override void OnDisable()
        {
            s_Active.Remove(this);
            base.OnDisable();
        }

        /// <summary>
        /// Whether a pointer at this screen point hits this graphic: it is a raycast target, no canvas group above it
        /// blocks raycasts, the point is inside its rectangle and inside every mask above it.
        /// </summary>
        internal bool HitBy(Vector2 screenPoint, Camera eventCamera)
        {
            if (!m_RaycastTarget || !IsActive()) return false;
            if (!RectTransformUtility.RectangleContainsScreenPoint(rectTransform, screenPoint, eventCamera)) return false;
            if (!CanvasGroup.AllAllow(transform, g => g.blocksRaycasts)) return false;
            for (Transform t = transform.parent; t != null; t = t.parent)
            {
                if (!(t is RectTransform rt)) continue;
                bool clips = false;
                foreach (RectMask2D m in t.GetComponents<RectMask2D>()) clips |= m.IsActive();
                foreach (Mask m in t.GetComponents<Mask>()) clips |= m.IsActive();
                if (clips && !RectTransformUtility.RectangleContainsScreenPoint(rt, screenPoint, eventCamera)) return false;
            }
            return true;
        }
    }

    public abstract partial class MaskableGraphic : Graphic
    {
    }
}
