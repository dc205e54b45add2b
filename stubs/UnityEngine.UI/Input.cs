// Stand-in for Unity's Input class (the mouse as latched for the frame) and RectTransformUtility.
using UnityEngine.UI;

namespace UnityEngine
{
    /// <summary>
    /// The mouse as seen during the current frame: the input phase latches the state that
    /// <see cref="StandIn.Mouse"/> set since the last frame.
    /// </summary>
    public static class Input
    {
        private static bool down;
        private static bool up;

        public static Vector3 mousePosition { get; private set; }

        /// <summary>True only during the frame in which the button was pressed.</summary>
        public static bool GetMouseButtonDown(int button) => button == 0 && down;

        /// <summary>True only during the frame in which the button was released.</summary>
        public static bool GetMouseButtonUp(int button) => button == 0 && up;

        internal static void Latch()
        {
            mousePosition = StandIn.Mouse.Position;
            StandIn.Mouse.Take(out down, out up);
        }

        internal static void Reset()
        {
            mousePosition = StandIn.Mouse.Position;
            down = up = false;
        }
    }

    /// <summary>Screen-point helpers for RectTransforms on an overlay canvas (world == screen pixels).</summary>
    public static class RectTransformUtility
    {
        /// <summary>Whether the screen point lies inside the rect (min edges included, max edges excluded).</summary>
        public static bool RectangleContainsScreenPoint(RectTransform rect, Vector2 screenPoint)
        {
            return rect != null && UiTree.Contains(rect, screenPoint);
        }

        /// <summary>The screen point in the rect's local space (relative to its pivot); false without a rect.</summary>
        public static bool ScreenPointToLocalPointInRectangle(RectTransform rect, Vector2 screenPoint, Camera cam, out Vector2 localPoint)
        {
            localPoint = rect != null ? UiTree.ToLocal(rect, screenPoint) : Vector2.zero;
            return rect != null;
        }
    }
}
