// Stand-in for Unity's Transform and RectTransform: hierarchy, sibling order, positions and UI rect geometry.
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    /// <summary>
    /// Position, rotation (kept as Euler angles, not applied to geometry) and scale of an object,
    /// and its place in the hierarchy.
    /// </summary>
    public class Transform : Component
    {
        internal Transform ParentField;
        internal readonly List<Transform> Children = new List<Transform>();
        internal Vector3 LocalPositionField;
        internal Vector3 LocalEulerField;
        internal Vector3 LocalScaleField = Vector3.one;

        internal Transform()
        {
        }

        public Transform parent
        {
            get => ParentField;
            set => SetParent(value, true);
        }

        public int childCount => Children.Count;

        public Transform GetChild(int index) => Children[index];

        public virtual Vector3 localPosition
        {
            get => LocalPositionField;
            set => LocalPositionField = value;
        }

        /// <summary>World position (with an overlay canvas: screen pixels).</summary>
        public Vector3 position
        {
            get => ParentField is null ? localPosition : ParentField.TransformPoint(localPosition);
            set => localPosition = ParentField is null ? value : ParentField.InverseTransformPoint(value);
        }

        public Vector3 localScale
        {
            get => LocalScaleField;
            set => LocalScaleField = value;
        }

        public Vector3 lossyScale => ParentField is null ? LocalScaleField : Vector3.Scale(ParentField.lossyScale, LocalScaleField);

        public Vector3 localEulerAngles
        {
            get => LocalEulerField;
            set => LocalEulerField = value;
        }

        /// <summary>
        /// Rotation is ignored: the point is only scaled by lossyScale and offset by position,
        /// whereas Unity's TransformPoint also rotates it; InverseTransformPoint, lossyScale and
        /// the RectTransform corners share this.
        /// </summary>
        public Vector3 TransformPoint(Vector3 point) => position + Vector3.Scale(lossyScale, point);

        public Vector3 InverseTransformPoint(Vector3 point) => Divide(point - position, lossyScale);

        internal static Vector3 Divide(Vector3 a, Vector3 b) =>
            new Vector3(b.x == 0f ? 0f : a.x / b.x, b.y == 0f ? 0f : a.y / b.y, b.z == 0f ? 0f : a.z / b.z);

        public void SetParent(Transform p) => SetParent(p, true);

        /// <summary>Moves the object under a new parent (null: a root), keeping its world position if asked.</summary>
        public void SetParent(Transform p, bool worldPositionStays)
        {
            if (p is not null && p.IsDestroyed)
            {
                p = null;
            }

            for (var t = p; t is not null; t = t.ParentField)
            {
                if (ReferenceEquals(t, this))
                {
                    Debug.LogError("Cannot make a transform a child of itself or of its own children.", this);
                    return;
                }
            }

            if (ReferenceEquals(p, ParentField))
            {
                return;
            }

            var worldPosition = position;
            var worldScale = lossyScale;
            Detach();
            Attach(p, -1);

            if (worldPositionStays)
            {
                position = worldPosition;
                localScale = p is null ? worldScale : Divide(worldScale, p.lossyScale);
            }

            Engine.Sync(gameObject);
        }

        internal void Attach(Transform p, int index)
        {
            ParentField = p;

            if (p is null)
            {
                Engine.AddRoot(gameObject);
            }
            else if (index < 0 || index >= p.Children.Count)
            {
                p.Children.Add(this);
            }
            else
            {
                p.Children.Insert(index, this);
            }
        }

        internal void Detach()
        {
            if (ParentField is null)
            {
                Engine.Roots.Remove(gameObject);
            }
            else
            {
                ParentField.Children.Remove(this);
            }

            ParentField = null;
        }

        public void SetSiblingIndex(int index)
        {
            if (ParentField is null)
            {
                Engine.Roots.Remove(gameObject);
                Engine.Roots.Insert(Mathf.Clamp(index, 0, Engine.Roots.Count), gameObject);
            }
            else
            {
                ParentField.Children.Remove(this);
                ParentField.Children.Insert(Mathf.Clamp(index, 0, ParentField.Children.Count), this);
            }
        }

        public void SetAsLastSibling() => SetSiblingIndex(int.MaxValue);

        public void SetAsFirstSibling() => SetSiblingIndex(0);

        /// <summary>Finds a descendant by a path of child names ("a/b"), inactive ones included.</summary>
        public Transform Find(string path)
        {
            var current = this;

            foreach (var part in path.Split('/'))
            {
                current = current.Children.FirstOrDefault(child => child.name == part);

                if (current is null)
                {
                    return null;
                }
            }

            return current;
        }

        internal virtual void CopyFrom(Transform source)
        {
            LocalPositionField = source.LocalPositionField;
            LocalEulerField = source.LocalEulerField;
            LocalScaleField = source.LocalScaleField;
        }

        /// <summary>Replaces this Transform by a RectTransform in place (as adding a UI component does).</summary>
        internal RectTransform BecomeRect()
        {
            if (this is RectTransform self)
            {
                return self;
            }

            var rect = new RectTransform { GameObjectField = GameObjectField, ParentField = ParentField };
            rect.LocalEulerField = LocalEulerField;
            rect.LocalScaleField = LocalScaleField;
            rect.LocalPositionField = LocalPositionField;

            if (ParentField is not null)
            {
                ParentField.Children[ParentField.Children.IndexOf(this)] = rect;
            }

            rect.Children.AddRange(Children);
            Children.ForEach(child => child.ParentField = rect);
            GameObjectField.ComponentList[0] = rect;
            IsDestroyed = true;
            return rect;
        }
    }

    /// <summary>
    /// A UI rectangle placed by anchors, pivot, anchored position and size delta against its parent's
    /// rect. Without a RectTransform parent it is a root canvas: the whole screen, screen point (0,0)
    /// at its bottom-left corner.
    /// </summary>
    public sealed class RectTransform : Transform
    {
        private Vector2 anchorMinField = new Vector2(0.5f, 0.5f);
        private Vector2 anchorMaxField = new Vector2(0.5f, 0.5f);
        private Vector2 pivotField = new Vector2(0.5f, 0.5f);
        private Vector2 anchoredPositionField;
        private Vector2 sizeDeltaField = new Vector2(100f, 100f);

        internal RectTransform()
        {
        }

        private static Vector2 ScreenSize => new Vector2(Screen.width, Screen.height);

        /// <summary>True for a root canvas (no RectTransform parent).</summary>
        internal bool IsRootCanvas => ParentField is not RectTransform;

        public Vector2 anchorMin { get => anchorMinField; set => anchorMinField = value; }

        public Vector2 anchorMax { get => anchorMaxField; set => anchorMaxField = value; }

        public Vector2 pivot { get => pivotField; set => pivotField = value; }

        public Vector2 anchoredPosition { get => anchoredPositionField; set => anchoredPositionField = value; }

        /// <summary>Size beyond the anchors' span (a root canvas: the screen size).</summary>
        public Vector2 sizeDelta
        {
            // Any RectTransform whose parent is not a RectTransform reads as screen-sized here,
            // with or without a Canvas, and the value set is ignored; in Unity a root
            // RectTransform without a screen-space Canvas keeps its own sizeDelta.
            get => IsRootCanvas ? ScreenSize : sizeDeltaField;
            set => sizeDeltaField = value;
        }

        public Vector2 offsetMin
        {
            get => anchoredPosition - Vector2.Scale(sizeDelta, pivot);
            set
            {
                var offset = value - offsetMin;
                sizeDelta -= offset;
                anchoredPosition += Vector2.Scale(offset, Vector2.one - pivot);
            }
        }

        public Vector2 offsetMax
        {
            get => anchoredPosition + Vector2.Scale(sizeDelta, Vector2.one - pivot);
            set
            {
                var offset = value - offsetMax;
                sizeDelta += offset;
                anchoredPosition += Vector2.Scale(offset, pivot);
            }
        }

        /// <summary>The rectangle in local space (its pivot at the origin).</summary>
        public Rect rect
        {
            get
            {
                var size = IsRootCanvas
                    ? ScreenSize
                    : Vector2.Scale(((RectTransform)ParentField).rect.size, anchorMax - anchorMin) + sizeDeltaField;
                return new Rect(-pivot.x * size.x, -pivot.y * size.y, size.x, size.y);
            }
        }

        /// <summary>The pivot's position in the parent: anchor reference point plus anchoredPosition.</summary>
        public override Vector3 localPosition
        {
            get
            {
                if (IsRootCanvas)
                {
                    // A root RectTransform reads as sitting with its pivot at the matching screen
                    // point, whatever position was set; in Unity only a screen-space canvas is
                    // placed this way, and other root RectTransforms keep their own position.
                    var canvas = new Vector3(pivot.x * Screen.width, pivot.y * Screen.height, LocalPositionField.z);
                    return ParentField is null ? canvas : ParentField.InverseTransformPoint(canvas);
                }

                var point = AnchorReference() + anchoredPosition;
                return new Vector3(point.x, point.y, LocalPositionField.z);
            }
            set
            {
                LocalPositionField = value;

                if (!IsRootCanvas)
                {
                    anchoredPosition = (Vector2)value - AnchorReference();
                }
            }
        }

        private Vector2 AnchorReference()
        {
            var parentRect = ((RectTransform)ParentField).rect;
            return parentRect.min + Vector2.Scale(parentRect.size, anchorMin + Vector2.Scale(anchorMax - anchorMin, pivot));
        }

        /// <summary>World corners: bottom-left, top-left, top-right, bottom-right.</summary>
        public void GetWorldCorners(Vector3[] fourCornersArray)
        {
            var r = rect;
            fourCornersArray[0] = TransformPoint(new Vector2(r.xMin, r.yMin));
            fourCornersArray[1] = TransformPoint(new Vector2(r.xMin, r.yMax));
            fourCornersArray[2] = TransformPoint(new Vector2(r.xMax, r.yMax));
            fourCornersArray[3] = TransformPoint(new Vector2(r.xMax, r.yMin));
        }

        internal override void CopyFrom(Transform source)
        {
            base.CopyFrom(source);

            if (source is RectTransform rect)
            {
                anchorMinField = rect.anchorMinField;
                anchorMaxField = rect.anchorMaxField;
                pivotField = rect.pivotField;
                anchoredPositionField = rect.anchoredPositionField;
                sizeDeltaField = rect.sizeDeltaField;
            }
        }
    }
}
