// Stand-in for Unity UI's auto layout: LayoutElement, GridLayoutGroup, VerticalLayoutGroup, HorizontalLayoutGroup.
using System;
using System.Collections.Generic;
using UnityEngine.EventSystems;

namespace UnityEngine
{
    /// <summary>Where content sits inside a rect.</summary>
    public enum TextAnchor
    {
        UpperLeft,
        UpperCenter,
        UpperRight,
        MiddleLeft,
        MiddleCenter,
        MiddleRight,
        LowerLeft,
        LowerCenter,
        LowerRight
    }
}

namespace UnityEngine.UI
{
    /// <summary>Sizes a layout group gives its child (-1 = not set), or leaves it out of the layout.</summary>
    public class LayoutElement : UIBehaviour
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
        public float flexibleHeight { get => m_FlexibleHeight; set => m_FlexibleHeight = value; }
    }

    /// <summary>Places its active children (those not ignoring layout) inside its rect, after the padding.</summary>
    public abstract class LayoutGroup : UIBehaviour
    {
        [SerializeField] protected RectOffset m_Padding = new RectOffset(0, 0, 0, 0);
        [SerializeField] protected TextAnchor m_ChildAlignment = TextAnchor.UpperLeft;

        public RectOffset padding { get => m_Padding; set => m_Padding = value; }
        public TextAnchor childAlignment { get => m_ChildAlignment; set => m_ChildAlignment = value; }

        protected RectTransform Rect => transform as RectTransform;

        internal abstract void Arrange();

        protected List<RectTransform> LaidOutChildren()
        {
            var children = new List<RectTransform>();

            for (int i = 0; i < transform.childCount; i++)
            {
                if (transform.GetChild(i) is RectTransform child && child.gameObject.activeSelf)
                {
                    var element = child.GetComponent<LayoutElement>();

                    if (element == null || !element.enabled || !element.ignoreLayout)
                    {
                        children.Add(child);
                    }
                }
            }

            return children;
        }

        /// <summary>Where content of the given size starts along the axis (0 = x from the left, 1 = y from the top).</summary>
        protected float StartOffset(int axis, float requiredWithoutPadding)
        {
            var size = axis == 0 ? Rect.rect.width : Rect.rect.height;
            var required = requiredWithoutPadding + (axis == 0 ? padding.horizontal : padding.vertical);
            var alignment = axis == 0 ? (int)childAlignment % 3 * 0.5f : (int)childAlignment / 3 * 0.5f;
            return (axis == 0 ? padding.left : padding.top) + (size - required) * alignment;
        }

        /// <summary>Places the child at <paramref name="position"/> from the left (axis 0) or top (axis 1) edge with the given size.</summary>
        protected static void SetChild(RectTransform child, int axis, float position, float size)
        {
            var anchorMin = child.anchorMin;
            var anchorMax = child.anchorMax;
            var sizeDelta = child.sizeDelta;
            var anchored = child.anchoredPosition;

            if (axis == 0)
            {
                anchorMin.x = anchorMax.x = 0f;
                sizeDelta.x = size;
                anchored.x = position + size * child.pivot.x;
            }
            else
            {
                anchorMin.y = anchorMax.y = 1f;
                sizeDelta.y = size;
                anchored.y = -position - size * (1f - child.pivot.y);
            }

            child.anchorMin = anchorMin;
            child.anchorMax = anchorMax;
            child.sizeDelta = sizeDelta;
            child.anchoredPosition = anchored;
        }

        protected static LayoutElement Element(RectTransform child)
        {
            var element = child.GetComponent<LayoutElement>();
            return element != null && element.enabled ? element : null;
        }
    }

    /// <summary>Places children in a grid of equal cells, row by row from the upper left.</summary>
    public class GridLayoutGroup : LayoutGroup
    {
        /// <summary>
        /// This stub has only Flexible and FixedColumnCount; Unity's Constraint also has
        /// FixedRowCount.
        /// </summary>
        public enum Constraint
        {
            Flexible,
            FixedColumnCount
        }

        [SerializeField] private Vector2 m_CellSize = new Vector2(100f, 100f);
        [SerializeField] private Vector2 m_Spacing = Vector2.zero;
        [SerializeField] private Constraint m_Constraint = Constraint.Flexible;
        [SerializeField] private int m_ConstraintCount = 2;

        public Vector2 cellSize { get => m_CellSize; set => m_CellSize = value; }
        public Vector2 spacing { get => m_Spacing; set => m_Spacing = value; }
        public Constraint constraint { get => m_Constraint; set => m_Constraint = value; }
        public int constraintCount { get => m_ConstraintCount; set => m_ConstraintCount = Math.Max(1, value); }

        /// <summary>
        /// Cells are always filled row by row from the upper-left corner. Unity's GridLayoutGroup
        /// also has startCorner and startAxis settings, which this stub does not have.
        /// </summary>
        internal override void Arrange()
        {
            var children = LaidOutChildren();

            if (children.Count == 0)
            {
                return;
            }

            int columns;

            if (constraint == Constraint.FixedColumnCount)
            {
                columns = constraintCount;
            }
            else
            {
                var step = cellSize.x + spacing.x;
                columns = step <= 0f ? int.MaxValue : Math.Max(1, Mathf.FloorToInt((Rect.rect.width - padding.horizontal + spacing.x + 0.001f) / step));
            }

            columns = Math.Clamp(columns, 1, children.Count);
            var rows = Mathf.CeilToInt(children.Count / (float)columns);
            var startX = StartOffset(0, columns * cellSize.x + (columns - 1) * spacing.x);
            var startY = StartOffset(1, rows * cellSize.y + (rows - 1) * spacing.y);

            for (int i = 0; i < children.Count; i++)
            {
                SetChild(children[i], 0, startX + (cellSize.x + spacing.x) * (i % columns), cellSize.x);
                SetChild(children[i], 1, startY + (cellSize.y + spacing.y) * (i / columns), cellSize.y);
            }
        }
    }

    /// <summary>Base of the stacking layout groups.</summary>
    public abstract class HorizontalOrVerticalLayoutGroup : LayoutGroup
    {
        [SerializeField] private float m_Spacing;
        [SerializeField] private bool m_ChildForceExpandWidth = true;
        [SerializeField] private bool m_ChildForceExpandHeight = true;
        [SerializeField] private bool m_ChildControlWidth = true;
        [SerializeField] private bool m_ChildControlHeight = true;

        public float spacing { get => m_Spacing; set => m_Spacing = value; }
        /// <summary>Kept for the callers; the stand-in's stacking does not stretch children along the axis.</summary>
        public bool childForceExpandWidth { get => m_ChildForceExpandWidth; set => m_ChildForceExpandWidth = value; }
        public bool childForceExpandHeight { get => m_ChildForceExpandHeight; set => m_ChildForceExpandHeight = value; }
        public bool childControlWidth { get => m_ChildControlWidth; set => m_ChildControlWidth = value; }
        public bool childControlHeight { get => m_ChildControlHeight; set => m_ChildControlHeight = value; }

        /// <summary>
        /// Stacks the children along the axis (0 = left to right, 1 = top to bottom), each sized by
        /// its LayoutElement's preferred size if set (>= 0), else by its own sizeDelta. Across the
        /// axis a controlled child spans the rect minus padding; otherwise it keeps its size and is
        /// aligned by childAlignment.
        /// </summary>
        protected void Stack(int axis)
        {
            var children = LaidOutChildren();
            var cross = 1 - axis;
            var sizes = new float[children.Count];
            var total = spacing * Math.Max(0, children.Count - 1);

            for (int i = 0; i < children.Count; i++)
            {
                var element = Element(children[i]);
                var preferred = element == null ? -1f : axis == 0 ? element.preferredWidth : element.preferredHeight;
                sizes[i] = preferred >= 0f ? preferred : children[i].sizeDelta[axis];
                total += sizes[i];
            }

            var position = StartOffset(axis, total);
            var controlCross = axis == 1 ? childControlWidth : childControlHeight;
            var crossSpan = cross == 0 ? Rect.rect.width - padding.horizontal : Rect.rect.height - padding.vertical;

            for (int i = 0; i < children.Count; i++)
            {
                var crossSize = controlCross ? crossSpan : children[i].sizeDelta[cross];
                SetChild(children[i], cross, StartOffset(cross, crossSize), crossSize);
                SetChild(children[i], axis, position, sizes[i]);
                position += sizes[i] + spacing;
            }
        }
    }

    /// <summary>Stacks children from the top (or the bottom, with a Lower* alignment).</summary>
    public class VerticalLayoutGroup : HorizontalOrVerticalLayoutGroup
    {
        internal override void Arrange() => Stack(1);
    }

    /// <summary>Stacks children from the left.</summary>
    public class HorizontalLayoutGroup : HorizontalOrVerticalLayoutGroup
    {
        internal override void Arrange() => Stack(0);
    }

    /// <summary>Applies the layout groups, parents before children.</summary>
    internal static class UiLayout
    {
        public static void ApplyAll()
        {
            UiTree.Walk(null, (go, state) =>
            {
                var group = go.GetComponent<LayoutGroup>();

                if (group != null && group.enabled && go.transform is RectTransform)
                {
                    try
                    {
                        group.Arrange();
                    }
                    catch (Exception e)
                    {
                        Debug.LogException(e);
                    }
                }

                return true;
            });
        }
    }
}
