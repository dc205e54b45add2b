// Stand-in for the engine's walk over the loaded UI (used by raycasts, layout, the finder and the text screen).
using System;
using System.Collections.Generic;

namespace UnityEngine.UI
{
    /// <summary>What the parents of a UI object impose on it.</summary>
    internal struct UiState
    {
        /// <summary>A CanvasGroup on the object or above lets raycasts through.</summary>
        public bool Unblocking;

        /// <summary>Product of the CanvasGroup alphas.</summary>
        public float Alpha;

        /// <summary>Whether a RectMask2D above clips the object, and to which screen rect.</summary>
        public bool Clipped;

        public Rect Clip;

        /// <summary>Depth under the object where the walk started.</summary>
        public int Depth;

        public static UiState Initial => new UiState { Alpha = 1f };
    }

    /// <summary>
    /// Depth-first walk over active loaded objects in hierarchy order (roots in load order), the
    /// order in which the UI is drawn: later means more to the front.
    /// </summary>
    internal static class UiTree
    {
        /// <summary>
        /// Visits the active objects under <paramref name="start"/> (all roots when null); the
        /// visitor returns false to skip an object's children.
        /// </summary>
        public static void Walk(GameObject start, Func<GameObject, UiState, bool> visit)
        {
            if (start == null)
            {
                foreach (var root in new List<GameObject>(StandIn.Player.Roots))
                {
                    if (root != null)
                    {
                        Visit(root, UiState.Initial, visit);
                    }
                }

                return;
            }

            if (!start.activeInHierarchy)
            {
                return;
            }

            var chain = new List<Transform>();

            for (var t = start.transform.parent; t != null; t = t.parent)
            {
                chain.Insert(0, t);
            }

            var state = UiState.Initial;

            foreach (var t in chain)
            {
                state = ForChildren(t.gameObject, Apply(t.gameObject, state));
                state.Depth = 0;
            }

            Visit(start, state, visit);
        }

        private static void Visit(GameObject go, UiState parent, Func<GameObject, UiState, bool> visit)
        {
            if (!go.activeSelf)
            {
                return;
            }

            var state = Apply(go, parent);

            if (!visit(go, state))
            {
                return;
            }

            var childState = ForChildren(go, state);
            childState.Depth++;
            var transform = go.transform;

            for (int i = 0; i < transform.childCount; i++)
            {
                Visit(transform.GetChild(i).gameObject, childState, visit);
            }
        }

        /// <summary>Applies the object's own CanvasGroup.</summary>
        private static UiState Apply(GameObject go, UiState state)
        {
            var group = go.GetComponent<CanvasGroup>();

            if (group != null && group.enabled)
            {
                state.Unblocking |= !group.blocksRaycasts;
                state.Alpha *= group.alpha;
            }

            return state;
        }

        /// <summary>Adds the object's RectMask2D, which clips its children.</summary>
        private static UiState ForChildren(GameObject go, UiState state)
        {
            var mask = go.GetComponent<RectMask2D>();

            if (mask != null && mask.enabled && go.transform is RectTransform rect)
            {
                var bounds = WorldRect(rect);
                state.Clip = state.Clipped ? Intersect(state.Clip, bounds) : bounds;
                state.Clipped = true;
            }

            return state;
        }

        /// <summary>The screen rect holding the object's four world corners.</summary>
        public static Rect WorldRect(RectTransform rect)
        {
            var corners = new Vector3[4];
            rect.GetWorldCorners(corners);
            float xMin = corners[0].x, xMax = corners[0].x, yMin = corners[0].y, yMax = corners[0].y;

            foreach (var c in corners)
            {
                xMin = Math.Min(xMin, c.x);
                xMax = Math.Max(xMax, c.x);
                yMin = Math.Min(yMin, c.y);
                yMax = Math.Max(yMax, c.y);
            }

            return Rect.MinMaxRect(xMin, yMin, xMax, yMax);
        }

        public static Rect Intersect(Rect a, Rect b)
        {
            float xMin = Math.Max(a.xMin, b.xMin), yMin = Math.Max(a.yMin, b.yMin);
            return Rect.MinMaxRect(xMin, yMin, Math.Max(xMin, Math.Min(a.xMax, b.xMax)), Math.Max(yMin, Math.Min(a.yMax, b.yMax)));
        }

        /// <summary>Whether two rects touch (edges included).</summary>
        public static bool Touches(Rect a, Rect b) => a.xMin <= b.xMax && b.xMin <= a.xMax && a.yMin <= b.yMax && b.yMin <= a.yMax;

        public static Rect ScreenRect => new Rect(0f, 0f, Screen.width, Screen.height);

        /// <summary>
        /// The part of the object that is on screen and not clipped, or null when nothing of it is
        /// (a scaled-away object counts as nothing).
        /// </summary>
        public static Rect? VisibleRect(RectTransform rect, UiState state)
        {
            var world = WorldRect(rect);
            var local = rect.rect;

            if ((world.width < 0.01f && local.width >= 0.01f) || (world.height < 0.01f && local.height >= 0.01f))
            {
                return null;
            }

            var area = ScreenRect;

            if (state.Clipped)
            {
                if (!Touches(area, state.Clip))
                {
                    return null;
                }

                area = Intersect(area, state.Clip);
            }

            // Touching an edge is not enough for an object with an area; a point or line may lie on it.
            var visible = Intersect(world, area);
            var seen = Touches(world, area) && (visible.width > 0f || world.width <= 0f) && (visible.height > 0f || world.height <= 0f);
            return seen ? visible : null;
        }

        /// <summary>Maps a screen point into the rect's local space (as an overlay canvas does).</summary>
        public static Vector2 ToLocal(RectTransform rect, Vector2 screenPoint)
        {
            return rect.InverseTransformPoint(new Vector3(screenPoint.x, screenPoint.y, 0f));
        }

        /// <summary>Whether the screen point falls inside the rect (min edges included, max edges excluded).</summary>
        public static bool Contains(RectTransform rect, Vector2 screenPoint)
        {
            return rect.rect.Contains(ToLocal(rect, screenPoint));
        }
    }
}
