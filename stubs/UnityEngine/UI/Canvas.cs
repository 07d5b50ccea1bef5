// Stand-in for Unity's Canvas and CanvasGroup: the root of a UI tree (render mode, sorting, scale) and group alpha/raycast/interactable flags.
using System;

namespace UnityEngine
{
    public enum RenderMode { ScreenSpaceOverlay = 0, ScreenSpaceCamera = 1, WorldSpace = 2 }

    public sealed partial class Canvas : Behaviour
    {
        [SerializeField] private RenderMode m_RenderMode = RenderMode.ScreenSpaceOverlay;
        [SerializeField] private Camera m_Camera;
        [SerializeField] private float m_PlaneDistance = 100f;
        [SerializeField] private float m_ScaleFactor = 1f;
        [SerializeField] private int m_SortingOrder;
        [SerializeField] private bool m_OverrideSorting;

        public RenderMode renderMode
        {
            get => m_RenderMode;
            set { m_RenderMode = value; Drive(); }
        }

        public Camera worldCamera
        {
            get => m_Camera;
            set { m_Camera = value; Drive(); }
        }

        public float scaleFactor
        {
            get => m_ScaleFactor;
            set { m_ScaleFactor = value > 0f ? value : 1f; Drive(); }
        }

        private bool IsRoot => ParentCanvas(this) == null;

        /// <summary>The outermost enabled canvas above (or at) this one.</summary>
        public Canvas rootCanvas
        {
            get
            {
                Canvas root = this;
                for (Canvas c = ParentCanvas(this); c != null; c = ParentCanvas(c)) root = c;
                return root;
            }
        }

        /// <summary>The camera that sees this canvas's events and drawing: none for an overlay canvas.</summary>
        internal Camera EventCamera
        {
            get
            {
                Canvas root = rootCanvas;
                return root.m_RenderMode == RenderMode.ScreenSpaceOverlay ? null : root.m_Camera;
            }
        }

        /// <summary>The sorting order this canvas draws with: its own when it is a root or overrides, else its parent's.</summary>
        internal int EffectiveSortingOrder
        {
            get
            {
                for (Canvas c = this; c != null; c = ParentCanvas(c))
                    if (c.m_OverrideSorting || ParentCanvas(c) == null) return c.m_SortingOrder;
                return m_SortingOrder;
            }
        }

        private void OnEnable() => Drive();

        /// <summary>The nearest enabled canvas strictly above this one.</summary>
        private static Canvas ParentCanvas(Canvas c)
        {
            for (Transform t = c.transform?.parent; t != null; t = t.parent)
            {
                Canvas p = t.GetComponent<Canvas>();
                if (p != null && p.enabled) return p;
            }
            return null;
        }

        /// <summary>The enabled canvas on this object or the nearest one above it.</summary>
        internal static Canvas Of(Transform t)
        {
            for (; t != null; t = t.parent)
            {
                Canvas c = t.GetComponent<Canvas>();
                if (c != null && c.enabled) return c;
            }
            return null;
        }

        /// <summary>
        /// A root screen-space canvas covers the screen, as Unity drives it: its rectangle is the screen divided by the
        /// scale factor. An overlay canvas (or a camera canvas without a camera) is scaled back up by it and centred on
        /// the screen, so its world space is screen pixels; a camera canvas stands planeDistance in front of its camera,
        /// turned as it is, and scaled to fill its view there.
        /// </summary>
        internal void Drive()
        {
            if (m_RenderMode == RenderMode.WorldSpace || !IsRoot) return;
            // A canvas needs a RectTransform; Unity turns the Transform into one when the component is added.
            var rt = transform as RectTransform ?? (RectTransform)gameObject.AddComponentShell(typeof(RectTransform));
            float s = m_ScaleFactor;
            rt.anchorMin = rt.anchorMax = rt.pivot = new Vector2(0.5f, 0.5f);
            rt.sizeDelta = new Vector2(Screen.width / s, Screen.height / s);
            Camera cam = m_RenderMode == RenderMode.ScreenSpaceCamera ? m_Camera : null;
            if (cam == null)
            {
                rt.rotation = Quaternion.identity;
                rt.localScale = new Vector3(s, s, s);
                rt.position = new Vector3(Screen.width * 0.5f, Screen.height * 0.5f, 0f);
                return;
            }
            Transform ct = cam.transform;
            float viewHeight = 2f * m_PlaneDistance * Mathf.Tan(cam.fieldOfView * 0.5f * Mathf.Deg2Rad);
            float scale = viewHeight / (cam.pixelHeight / s);
            rt.rotation = ct.rotation;
            rt.localScale = new Vector3(scale, scale, scale);
            rt.position = ct.position + ct.forward * m_PlaneDistance;
        }
    }

    public sealed partial class CanvasGroup : Behaviour
    {
        [SerializeField] private float m_Alpha = 1f;
        [SerializeField] private bool m_Interactable = true;
        [SerializeField] private bool m_BlocksRaycasts = true;

        public float alpha
        {
            get => m_Alpha;
            set => m_Alpha = Mathf.Clamp01(value);
        }

        public bool interactable
        {
            get => m_Interactable;
            set => m_Interactable = value;
        }

        public bool blocksRaycasts
        {
            get => m_BlocksRaycasts;
            set => m_BlocksRaycasts = value;
        }

        /// <summary>Whether every enabled group on this object and above it passes the test.</summary>
        internal static bool AllAllow(Transform t, Func<CanvasGroup, bool> test)
        {
            for (; t != null; t = t.parent)
                foreach (CanvasGroup g in t.GetComponents<CanvasGroup>())
                    if (g.enabled && !test(g)) return false;
            return true;
        }
    }
}
