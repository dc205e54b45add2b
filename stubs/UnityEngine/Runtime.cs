// Stand-in for Unity's runtime services: Debug, Time, Screen, Cursor, PlayerPrefs.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    /// <summary>Log output: printed and kept in <see cref="StandIn.Log"/>.</summary>
    public static class Debug
    {
        public static void Log(object message) => StandIn.Log.Write(Text(message));

        public static void Log(object message, Object context) => StandIn.Log.Write(Text(message));

        public static void LogWarning(object message) => StandIn.Log.Write("Warning: " + Text(message));

        public static void LogWarning(object message, Object context) => StandIn.Log.Write("Warning: " + Text(message));

        public static void LogError(object message) => StandIn.Log.Write("Error: " + Text(message));

        public static void LogError(object message, Object context) => StandIn.Log.Write("Error: " + Text(message));

        public static void LogException(Exception exception) => LogException(exception, null);

        /// <summary>Prints the exception and records it in <see cref="StandIn.Log.Exceptions"/>.</summary>
        public static void LogException(Exception exception, Object context)
        {
            StandIn.Log.Exceptions.Add(exception);
            StandIn.Log.Write("Exception: " + exception);
        }

        private static string Text(object message) => message?.ToString() ?? "Null";
    }

    /// <summary>The engine clock, advanced by <see cref="StandIn.Player.Frame"/>.</summary>
    public static class Time
    {
        internal static double TimeExact;
        internal static double UnscaledTimeExact;
        internal static float FrameDelta;
        internal static float FrameUnscaledDelta;
        internal static bool InFixedStep;

        /// <summary>Scaled seconds since the start.</summary>
        public static float time => (float)TimeExact;

        /// <summary>Scaled length of the frame (fixedDeltaTime inside FixedUpdate).</summary>
        public static float deltaTime => InFixedStep ? fixedDeltaTime : FrameDelta;

        public static float unscaledDeltaTime => FrameUnscaledDelta;

        public static float fixedDeltaTime { get; set; } = 0.02f;

        public static float timeScale { get; set; } = 1f;

        public static int frameCount { get; internal set; }

        internal static void Reset()
        {
            TimeExact = 0;
            UnscaledTimeExact = 0;
            FrameDelta = 0f;
            FrameUnscaledDelta = 0f;
            InFixedStep = false;
            timeScale = 1f;
            frameCount = 0;
        }
    }

    /// <summary>The screen: 1280x720 pixels.</summary>
    public static class Screen
    {
        public static int width => 1280;

        public static int height => 720;
    }

    public enum CursorMode { Auto, ForceSoftware }

    public enum CursorLockMode { None, Locked, Confined }

    /// <summary>The mouse cursor; the current texture is kept for the text screen.</summary>
    public static class Cursor
    {
        /// <summary>The texture last set by <see cref="SetCursor"/> (null: the system arrow).</summary>
        public static Texture2D Current { get; private set; }

        public static bool visible { get; set; } = true;

        public static CursorLockMode lockState { get; set; }

        public static void SetCursor(Texture2D texture, Vector2 hotspot, CursorMode cursorMode)
        {
            Current = texture;
        }

        internal static void Reset()
        {
            Current = null;
            visible = true;
            lockState = CursorLockMode.None;
        }
    }

    /// <summary>Player preferences, kept in memory for the running process.</summary>
    public static class PlayerPrefs
    {
        private static readonly Dictionary<string, object> Values = new Dictionary<string, object>();

        public static float GetFloat(string key, float defaultValue = 0f) => Values.TryGetValue(key, out var v) && v is float f ? f : defaultValue;

        public static void SetFloat(string key, float value) => Values[key] = value;

    }
}
