// Stand-in for the player's mouse: the device whose state the engine's input phase reads each frame.
using UnityEngine;

namespace StandIn
{
    /// <summary>
    /// The mouse (left button). Moves and presses take effect in the next frame's input phase,
    /// which latches them into <see cref="Input"/> and sends the UI's pointer events.
    /// </summary>
    public static class Mouse
    {
        private static readonly Vector2 Away = new Vector2(-1f, -1f);
        private static bool pressedSinceFrame;
        private static bool releasedSinceFrame;

        /// <summary>Screen position in pixels from the bottom left; starts off screen at (-1, -1).</summary>
        public static Vector2 Position { get; private set; } = Away;

        /// <summary>Whether the left button is held.</summary>
        public static bool IsPressed { get; private set; }

        public static void MoveTo(Vector2 position)
        {
            Position = position;
        }

        /// <summary>Presses the left button (nothing if it is already held).</summary>
        public static void Press()
        {
            if (!IsPressed)
            {
                IsPressed = true;
                pressedSinceFrame = true;
            }
        }

        /// <summary>Releases the left button (nothing if it is not held).</summary>
        public static void Release()
        {
            if (IsPressed)
            {
                IsPressed = false;
                releasedSinceFrame = true;
            }
        }

        internal static void Take(out bool pressed, out bool released)
        {
            pressed = pressedSinceFrame;
            released = releasedSinceFrame;
            pressedSinceFrame = releasedSinceFrame = false;
        }

        internal static void Reset()
        {
            Position = Away;
            IsPressed = pressedSinceFrame = releasedSinceFrame = false;
        }
    }
}
