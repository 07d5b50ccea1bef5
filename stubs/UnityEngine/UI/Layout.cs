// Stand-in for Unity's auto layout (LayoutElement, layout groups, ContentSizeFitter, AspectRatioFitter, LayoutRebuilder): plain stacking and grids.
using System.Collections.Generic;
using TMPro;
using UnityEngine.EventSystems;

namespace UnityEngine
{
    public enum TextAnchor { UpperLeft = 0, UpperCenter, UpperRight, MiddleLeft, MiddleCenter, MiddleRight, LowerLeft, LowerCenter, LowerRight }
}

namespace UnityEngine.UI
{
    /// <summary>Sizes a layout asks of one child; a negative value means "not set".</summary>
    public partial class LayoutElement : UIBehaviour
    {
        [SerializeField] private bool m_IgnoreLayout;
        [SerializeField] private float m_MinWidth = -1f;
        [SerializeField] private float m_MinHeight = -1f;
        [SerializeField] private float m_PreferredWidth = -1f;
        [SerializeField] private float m_PreferredHeight = -1f;
        [SerializeField] private float m_FlexibleWidth = -1f;
        [SerializeField] private float m_FlexibleHeight = -1f;

        public bool ignoreLayout { get => m_IgnoreLayout; set => m_IgnoreLayout = value; }
        public float minWidth { get => m_MinWidth; set => m_MinWidth = value; }
        public float minHeight { get => m_MinHeight; set => m_MinHeight = value; }
        public float preferredWidth { get => m_PreferredWidth; set => m_PreferredWidth = value; }
        public float preferredHeight { get => m_PreferredHeight; set => m_PreferredHeight = value; }
        public float flexibleWidth { get => m_FlexibleWidth; set => m_FlexibleWidth = value; }

        internal float Min(int axis) => axis == 0 ? m_MinWidth : m_MinHeight;
        internal float Preferred(int axis) => axis == 0 ? m_PreferredWidth : m_PreferredHeight;
        internal float Flexible(int axis) => axis == 0 ? m_FlexibleWidth : m_FlexibleHeight;
    }

    public abstract partial class LayoutGroup : UIBehaviour
    {
        [SerializeField] private RectOffset m_Padding = new RectOffset();
        [SerializeField] private TextAnchor m_ChildAlignment = TextAnchor.UpperLeft;

        public RectOffset padding { get => m_Padding; set => m_Padding = value ?? new RectOffset(); }
        public TextAnchor childAlignment { get => m_ChildAlignment; set => m_ChildAlignment = value; }

        /// <summary>The children that take part: active, and not marked ignoreLayout.</summary>
        internal List<RectTransform> Children()
        {
            var list = new List<RectTransform>();
            foreach (Transform t in transform)
            {
                if (!(t is RectTransform rt) || !t.gameObject.activeInHierarchy) continue;
                bool ignored = false;
                foreach (LayoutElement le in t.GetComponents<LayoutElement>())
                    ignored |= le.isActiveAndEnabled && le.ignoreLayout;
                if (!ignored) list.Add(rt);
            }
            return list;
        }

        /// <summary>Where surplus space goes along an axis: 0 start (left/top), 0.5 middle, 1 end (right/bottom).</summary>
        internal float Alignment(int axis) => axis == 0 ? (int)m_ChildAlignment % 3 * 0.5f : (int)m_ChildAlignment / 3 * 0.5f;

        internal float PaddingStart(int axis) => axis == 0 ? m_Padding.left : m_Padding.top;
        internal float PaddingTotal(int axis) => axis == 0 ? m_Padding.horizontal : m_Padding.vertical;

        internal abstract void Sizes(int axis, out float min, out float preferred, out float flexible);

        internal abstract void Arrange(int axis);

        /// <summary>Layouts are redone each frame from their outermost controlled object, as Unity redoes dirty layouts before drawing.</summary>
        private void LateUpdate() => LayoutRebuilder.RebuildIfRoot(OwnRect);
    }

    public abstract partial class HorizontalOrVerticalLayoutGroup : LayoutGroup
    {
        [SerializeField] private float m_Spacing;
        [SerializeField] private bool m_ChildForceExpandWidth = true;
        [SerializeField] private bool m_ChildForceExpandHeight = true;
        [SerializeField] private bool m_ChildControlWidth = true;
        [SerializeField] private bool m_ChildControlHeight = true;

        public float spacing { get => m_Spacing; set => m_Spacing = value; }
        public bool childForceExpandWidth { get => m_ChildForceExpandWidth; set => m_ChildForceExpandWidth = value; }
        public bool childForceExpandHeight { get => m_ChildForceExpandHeight; set => m_ChildForceExpandHeight = value; }
        public bool childControlWidth { get => m_ChildControlWidth; set => m_ChildControlWidth = value; }
        public bool childControlHeight { get => m_ChildControlHeight; set => m_ChildControlHeight = value; }

        /// <summary>0 for a horizontal stack, 1 for a vertical one.</summary>
        internal abstract int MainAxis { get; }

        private bool Controls(int axis) => axis == 0 ? m_ChildControlWidth : m_ChildControlHeight;
        private bool Expands(int axis) => axis == 0 ? m_ChildForceExpandWidth : m_ChildForceExpandHeight;

        /// <summary>A child's sizes as this group sees them: its current size when the group does not control it.</summary>
        private void ChildSizes(RectTransform child, int axis, out float min, out float preferred, out float flexible)
        {
            if (Controls(axis))
            {
                min = LayoutCalc.Min(child, axis);
                preferred = LayoutCalc.Preferred(child, axis);
                flexible = LayoutCalc.Flexible(child, axis);
            }
            else
            {
                // Unity reads an uncontrolled child's sizeDelta here rather than its rect size;
                // the two differ only for stretched anchors.
                min = preferred = child.rect.size[axis];
                flexible = 0f;
            }
            if (Expands(axis)) flexible = Mathf.Max(flexible, 1f);
        }

        internal override void Sizes(int axis, out float min, out float preferred, out float flexible)
        {
            List<RectTransform> children = Children();
            bool along = axis == MainAxis;
            min = preferred = flexible = 0f;
            foreach (RectTransform c in children)
            {
                ChildSizes(c, axis, out float cMin, out float cPref, out float cFlex);
                if (along)
                {
                    min += cMin;
                    preferred += cPref;
                    flexible += cFlex;
                }
                else
                {
                    min = Mathf.Max(min, cMin);
                    preferred = Mathf.Max(preferred, cPref);
                    flexible = Mathf.Max(flexible, cFlex);
                }
            }
            if (along && children.Count > 1)
            {
                min += m_Spacing * (children.Count - 1);
                preferred += m_Spacing * (children.Count - 1);
            }
            min += PaddingTotal(axis);
            preferred += PaddingTotal(axis);
        }

        internal override void Arrange(int axis)
        {
            List<RectTransform> children = Children();
            float size = OwnRect.rect.size[axis];
            float inner = size - PaddingTotal(axis);
            float align = Alignment(axis);

            if (axis != MainAxis)
            {
                foreach (RectTransform c in children)
                {
                    ChildSizes(c, axis, out float cMin, out float cPref, out float cFlex);
                    float childSize = Mathf.Clamp(inner, cMin, cFlex > 0f ? size : cPref);
                    float start = PaddingStart(axis) + (inner - childSize) * align;
                    if (Controls(axis)) LayoutCalc.SetChildAlongAxis(c, axis, start, childSize);
                    else LayoutCalc.SetChildAlongAxis(c, axis, start + (childSize - c.rect.size[axis]) * align, c.rect.size[axis]);
                }
                return;
            }

            Sizes(axis, out float totalMin, out float totalPref, out float totalFlex);
            float pos = PaddingStart(axis);
            if (totalFlex == 0f && totalPref < size) pos += (size - totalPref) * align;
            // Between the minimum and the preferred totals, children grow together from min to preferred; past the
            // preferred total, the rest goes to the flexible ones in proportion.
            float lerp = totalMin == totalPref ? 1f : Mathf.Clamp01((size - totalMin) / (totalPref - totalMin));
            float perFlexible = size > totalPref && totalFlex > 0f ? (size - totalPref) / totalFlex : 0f;
            foreach (RectTransform c in children)
            {
                ChildSizes(c, axis, out float cMin, out float cPref, out float cFlex);
                float childSize = Mathf.Lerp(cMin, cPref, lerp) + cFlex * perFlexible;
                if (Controls(axis)) LayoutCalc.SetChildAlongAxis(c, axis, pos, childSize);
                else LayoutCalc.SetChildAlongAxis(c, axis, pos + (childSize - c.rect.size[axis]) * align, c.rect.size[axis]);
                pos += childSize + m_Spacing;
            }
        }
    }

    public partial class HorizontalLayoutGroup : HorizontalOrVerticalLayoutGroup
    {
        internal override int MainAxis => 0;
    }

    public partial class VerticalLayoutGroup : HorizontalOrVerticalLayoutGroup
    {
        internal override int MainAxis => 1;
    }

    public partial class GridLayoutGroup : LayoutGroup
    {
        public enum Constraint { Flexible = 0, FixedColumnCount = 1, FixedRowCount = 2 }

        [SerializeField] private Vector2 m_CellSize = new Vector2(100f, 100f);
        [SerializeField] private Vector2 m_Spacing = Vector2.zero;
        [SerializeField] private Constraint m_Constraint = Constraint.Flexible;
        [SerializeField] private int m_ConstraintCount = 2;

        public Vector2 cellSize { get => m_CellSize; set => m_CellSize = value; }
        public Vector2 spacing { get => m_Spacing; set => m_Spacing = value; }
        public Constraint constraint { get => m_Constraint; set => m_Constraint = value; }
        public int constraintCount { get => m_ConstraintCount; set => m_ConstraintCount = Mathf.Max(1, value); }

        /// <summary>Columns and rows for this many children: fixed by the constraint, or as many columns as fit the width.</summary>
        private void Grid(int count, out int columns, out int rows)
        {
            if (m_Constraint == Constraint.FixedColumnCount)
            {
                columns = m_ConstraintCount;
                rows = Mathf.Max(1, Mathf.CeilToInt(count / (float)columns));
            }
            else if (m_Constraint == Constraint.FixedRowCount)
            {
                rows = m_ConstraintCount;
                columns = Mathf.Max(1, Mathf.CeilToInt(count / (float)rows));
            }
            else
            {
                float width = OwnRect.rect.width - padding.horizontal;
                columns = Mathf.Max(1, Mathf.FloorToInt((width + m_Spacing.x + 0.001f) / (m_CellSize.x + m_Spacing.x)));
                rows = Mathf.Max(1, Mathf.CeilToInt(count / (float)columns));
            }
        }

        private float Span(int axis, int cells) => cells * m_CellSize[axis] + Mathf.Max(0, cells - 1) * m_Spacing[axis] + PaddingTotal(axis);

        internal override void Sizes(int axis, out float min, out float preferred, out float flexible)
        {
            int count = Children().Count;
            Grid(count, out int columns, out int rows);
            flexible = 0f;
            if (axis == 0 && m_Constraint == Constraint.Flexible)
            {
                min = Span(0, 1);
                preferred = Span(0, Mathf.CeilToInt(Mathf.Sqrt(count)));
                return;
            }
            min = preferred = Span(axis, axis == 0 ? columns : rows);
        }

        internal override void Arrange(int axis)
        {
            List<RectTransform> children = Children();
            Grid(children.Count, out int columns, out int rows);
            // When it aligns the block, Unity counts no more columns than there are children; here
            // a short single row spans every column that fits the width.
            float used = Span(axis, axis == 0 ? columns : rows) - PaddingTotal(axis);
            float inner = OwnRect.rect.size[axis] - PaddingTotal(axis);
            float start = PaddingStart(axis) + (inner - used) * Alignment(axis);
            for (int i = 0; i < children.Count; i++)
            {
                // Cells always fill row by row from the top-left here; Unity's GridLayoutGroup
                // also offers other start corners and column-first filling.
                int cell = axis == 0 ? i % columns : i / columns;
                LayoutCalc.SetChildAlongAxis(children[i], axis, start + cell * (m_CellSize[axis] + m_Spacing[axis]), m_CellSize[axis]);
            }
        }
    }

    /// <summary>Sets its own object's size to its content's minimum or preferred size.</summary>
    public partial class ContentSizeFitter : UIBehaviour
    {
        public enum FitMode { Unconstrained = 0, MinSize = 1, PreferredSize = 2 }

        [SerializeField] private FitMode m_HorizontalFit = FitMode.Unconstrained;
        [SerializeField] private FitMode m_VerticalFit = FitMode.Unconstrained;

        public FitMode horizontalFit { get => m_HorizontalFit; set => m_HorizontalFit = value; }
        public FitMode verticalFit { get => m_VerticalFit; set => m_VerticalFit = value; }

        internal void Fit(int axis)
        {
            FitMode mode = axis == 0 ? m_HorizontalFit : m_VerticalFit;
            if (mode == FitMode.Unconstrained) return;
            RectTransform rt = OwnRect;
            float size = mode == FitMode.MinSize ? LayoutCalc.Min(rt, axis) : LayoutCalc.Preferred(rt, axis);
            rt.SetSizeWithCurrentAnchors((RectTransform.Axis)axis, size);
        }

        private void LateUpdate() => LayoutRebuilder.RebuildIfRoot(OwnRect);
    }

    /// <summary>Keeps its own object's rectangle at an aspect ratio (width / height).</summary>
    public partial class AspectRatioFitter : UIBehaviour
    {
        public enum AspectMode { None = 0, WidthControlsHeight = 1, HeightControlsWidth = 2, FitInParent = 3, EnvelopeParent = 4 }

        [SerializeField] private AspectMode m_AspectMode = AspectMode.None;
        [SerializeField] private float m_AspectRatio = 1f;

        public AspectMode aspectMode { get => m_AspectMode; set => m_AspectMode = value; }

        internal void Fit(int axis)
        {
            RectTransform rt = OwnRect;
            switch (m_AspectMode)
            {
                case AspectMode.WidthControlsHeight:
                    if (axis == 1) rt.SetSizeWithCurrentAnchors(RectTransform.Axis.Vertical, rt.rect.width / m_AspectRatio);
                    break;
                case AspectMode.HeightControlsWidth:
                    if (axis == 0) rt.SetSizeWithCurrentAnchors(RectTransform.Axis.Horizontal, rt.rect.height * m_AspectRatio);
                    break;
                case AspectMode.FitInParent:
                case AspectMode.EnvelopeParent:
                    if (axis != 0 || !(rt.parent is RectTransform parent)) break;
                    // Stretched over the parent, then grown or shrunk so the ratio holds: inside it (fit) or covering it (envelope).
                    Vector2 p = parent.rect.size;
                    float width = m_AspectMode == AspectMode.FitInParent ? Mathf.Min(p.x, p.y * m_AspectRatio) : Mathf.Max(p.x, p.y * m_AspectRatio);
                    rt.anchorMin = Vector2.zero;
                    rt.anchorMax = Vector2.one;
                    rt.anchoredPosition = Vector2.zero;
                    rt.sizeDelta = new Vector2(width - p.x, width / m_AspectRatio - p.y);
                    break;
            }
        }

        private void LateUpdate() => LayoutRebuilder.RebuildIfRoot(OwnRect);
    }

    public static partial class LayoutRebuilder
    {
        /// <summary>Lays out this object and everything under it now: widths first, then heights (which may depend on widths).</summary>
        public static void ForceRebuildLayoutImmediate(RectTransform layoutRoot)
        {
            if (layoutRoot == null) return;
            LayoutAxis(layoutRoot, 0);
            LayoutAxis(layoutRoot, 1);
        }

        /// <summary>Rebuilds from this object when no layout group above controls it (that group's rebuild covers it).</summary>
        internal static void RebuildIfRoot(RectTransform rt)
        {
            if (rt.parent != null && rt.parent.GetComponent<LayoutGroup>() is LayoutGroup g && g.isActiveAndEnabled) return;
            ForceRebuildLayoutImmediate(rt);
        }

        private static void LayoutAxis(RectTransform rt, int axis)
        {
            if (!rt.gameObject.activeInHierarchy) return;
            foreach (ContentSizeFitter f in rt.GetComponents<ContentSizeFitter>())
                if (f.isActiveAndEnabled) f.Fit(axis);
            foreach (AspectRatioFitter f in rt.GetComponents<AspectRatioFitter>())
                if (f.isActiveAndEnabled) f.Fit(axis);
            foreach (LayoutGroup g in rt.GetComponents<LayoutGroup>())
                if (g.isActiveAndEnabled) g.Arrange(axis);
            foreach (Transform child in rt)
                if (child is RectTransform c) LayoutAxis(c, axis);
        }
    }

    /// <summary>The minimum, preferred and flexible sizes of a rect transform, from its layout element, layout group and text.</summary>
    internal static class LayoutCalc
    {
        internal static float Min(RectTransform rt, int axis) => Size(rt, axis, 0);
        internal static float Preferred(RectTransform rt, int axis) => Mathf.Max(Size(rt, axis, 0), Size(rt, axis, 1));
        internal static float Flexible(RectTransform rt, int axis) => Size(rt, axis, 2);

        /// <summary>kind 0 = minimum, 1 = preferred, 2 = flexible. A LayoutElement value that is set wins; else the largest computed one.</summary>
        private static float Size(RectTransform rt, int axis, int kind)
        {
            foreach (LayoutElement le in rt.GetComponents<LayoutElement>())
            {
                if (!le.isActiveAndEnabled) continue;
                float v = kind == 0 ? le.Min(axis) : kind == 1 ? le.Preferred(axis) : le.Flexible(axis);
                // The first enabled LayoutElement with the value set decides here; Unity compares
                // layoutPriority, which is 1 by default, and takes the largest value among the
                // elements of the top priority.
                if (v >= 0f) return v;
            }
            float best = 0f;
            foreach (LayoutGroup g in rt.GetComponents<LayoutGroup>())
            {
                if (!g.isActiveAndEnabled) continue;
                g.Sizes(axis, out float min, out float preferred, out float flexible);
                best = Mathf.Max(best, kind == 0 ? min : kind == 1 ? preferred : flexible);
            }
            if (kind == 1)
            {
                foreach (TMP_Text t in rt.GetComponents<TMP_Text>())
                    if (t.isActiveAndEnabled) best = Mathf.Max(best, axis == 0 ? t.preferredWidth : t.preferredHeight);
                foreach (Image i in rt.GetComponents<Image>())
                    if (i.isActiveAndEnabled) best = Mathf.Max(best, NativeSize(i, axis));
                // RawImage adds its texture's size here, while Unity's RawImage is not a layout
                // element and adds nothing.
                foreach (RawImage r in rt.GetComponents<RawImage>())
                    if (r.isActiveAndEnabled && r.texture != null) best = Mathf.Max(best, axis == 0 ? r.texture.width : r.texture.height);
            }
            return best;
        }

        /// <summary>
        /// An image's own size: its sprite's pixels at the canvas's 100 pixels per unit (a sliced or tiled image asks
        /// only for its borders).
        /// </summary>
        private static float NativeSize(Image image, int axis)
        {
            Sprite s = image.sprite;
            if (s == null) return 0f;
            // The 100 stands for the canvas's reference pixels per unit, which Unity takes from
            // the canvas and which is 100 only by default.
            float pixelsPerUnit = s.pixelsPerUnit / 100f * image.pixelsPerUnitMultiplier;
            if (image.type == Image.Type.Sliced || image.type == Image.Type.Tiled)
                return (axis == 0 ? s.border.x + s.border.z : s.border.y + s.border.w) / pixelsPerUnit;
            return s.rect.size[axis] / pixelsPerUnit;
        }

        /// <summary>Puts a child at a distance from its parent's left (x) or top (y) edge, with a size, anchored at the top-left.</summary>
        internal static void SetChildAlongAxis(RectTransform child, int axis, float pos, float size)
        {
            Vector2 anchorMin = child.anchorMin, anchorMax = child.anchorMax;
            anchorMin[axis] = anchorMax[axis] = axis == 0 ? 0f : 1f;
            child.anchorMin = anchorMin;
            child.anchorMax = anchorMax;
            Vector2 sizeDelta = child.sizeDelta;
            sizeDelta[axis] = size;
            child.sizeDelta = sizeDelta;
            Vector2 p = child.anchoredPosition;
            p[axis] = axis == 0 ? pos + size * child.pivot.x : -pos - size * (1f - child.pivot.y);
            child.anchoredPosition = p;
        }
    }
}
