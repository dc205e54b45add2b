// Stand-in for the player at the keyboard and mouse: runs typed commands (wait, click, hover, drag, type, show).
using System;
using System.Globalization;
using System.Text.RegularExpressions;
using UnityEngine;

namespace StandIn
{
    /// <summary>
    /// Drives the game through the mouse and keyboard, as a player would. Targets are found with
    /// <see cref="Finder.Find"/>, and input goes through the raycast, so a covered or blocked
    /// object is not hit.
    /// </summary>
    public static class Driver
    {
        /// <summary>Runs the game for the given seconds.</summary>
        public static void Wait(float seconds)
        {
            Player.Run(seconds);
        }

        /// <summary>Moves onto the target (<see cref="Finder.PointOn"/>), then presses and releases the left button, a frame after each step.</summary>
        public static void Click(string target)
        {
            Hover(target);
            Mouse.Press();
            Player.Frame();
            Mouse.Release();
            Player.Frame();
        }

        /// <summary>Moves the mouse onto the target (<see cref="Finder.PointOn"/>) and runs a frame.</summary>
        public static void Hover(string target)
        {
            Mouse.MoveTo(Finder.PointOn(Finder.Find(target)));
            Player.Frame();
        }

        /// <summary>
        /// Presses on the target, moves by (dx, dy) pixels in five steps with a frame each, and
        /// releases. As in Unity, a drag begins only once the pointer is 10 pixels from the press.
        /// </summary>
        public static void Drag(string target, float dx, float dy)
        {
            var start = Finder.PointOn(Finder.Find(target));
            Mouse.MoveTo(start);
            Player.Frame();
            Mouse.Press();
            Player.Frame();

            for (int step = 1; step <= 5; step++)
            {
                Mouse.MoveTo(start + new Vector2(dx, dy) * (step / 5f));
                Player.Frame();
            }

            Mouse.Release();
            Player.Frame();
        }

        /// <summary>Clicks the input field, types the text, presses Enter and runs a frame.</summary>
        public static void Type(string target, string text)
        {
            Click(target);

            if (!Keyboard.HasFocus)
            {
                throw new InvalidOperationException($"clicking '{target}' focused no input field");
            }

            Keyboard.Type(text);
            Keyboard.Enter();
            Player.Frame();
        }

        /// <summary>The visible screen, or the part under the target, as text.</summary>
        public static string Show(string target = null)
        {
            return TextScreen.Print(string.IsNullOrWhiteSpace(target) ? null : Finder.Find(target));
        }

        /// <summary>
        /// Runs one command line: "wait S", "click T", "hover T", "drag T DX DY", "type T TEXT"
        /// (T is the first word, or a "quoted target"), "show [T]". Returns what to print: the
        /// screen for show, "error: ..." for a bad command or target, else an empty string.
        /// </summary>
        public static string Execute(string line)
        {
            try
            {
                var trimmed = (line ?? string.Empty).Trim();

                if (trimmed.Length == 0)
                {
                    return string.Empty;
                }

                var space = trimmed.IndexOfAny(new[] { ' ', '\t' });
                var command = space < 0 ? trimmed : trimmed.Substring(0, space);
                var rest = space < 0 ? string.Empty : trimmed.Substring(space + 1).Trim();

                switch (command.ToLowerInvariant())
                {
                    case "wait":
                        Wait(Number(rest));
                        return string.Empty;
                    case "click":
                        Click(Target(rest));
                        return string.Empty;
                    case "hover":
                        Hover(Target(rest));
                        return string.Empty;
                    case "drag":
                        var drag = Regex.Match(rest, @"^(.*\S)\s+(\S+)\s+(\S+)$");

                        if (!drag.Success)
                        {
                            return "error: usage: drag TARGET DX DY";
                        }

                        Drag(Target(drag.Groups[1].Value), Number(drag.Groups[2].Value), Number(drag.Groups[3].Value));
                        return string.Empty;
                    case "type":
                        string target;
                        string text;

                        if (rest.StartsWith("\""))
                        {
                            var close = rest.IndexOf('"', 1);

                            if (close < 0)
                            {
                                return "error: missing closing quote";
                            }

                            target = rest.Substring(1, close - 1);
                            text = rest.Substring(close + 1).Trim();
                        }
                        else
                        {
                            var end = rest.IndexOfAny(new[] { ' ', '\t' });
                            target = end < 0 ? rest : rest.Substring(0, end);
                            text = end < 0 ? string.Empty : rest.Substring(end + 1).Trim();
                        }

                        Type(Target(target), text);
                        return string.Empty;
                    case "show":
                        return Show(rest.Length == 0 ? null : Target(rest));
                    default:
                        return $"error: unknown command '{command}' (wait, click, hover, drag, type, show)";
                }
            }
            catch (Exception e)
            {
                return "error: " + e.Message;
            }
        }

        private static string Target(string text)
        {
            var target = text.Trim();

            if (target.Length >= 2 && target.StartsWith("\"") && target.EndsWith("\""))
            {
                target = target.Substring(1, target.Length - 2);
            }

            if (target.Length == 0)
            {
                throw new ArgumentException("missing target");
            }

            return target;
        }

        private static float Number(string text)
        {
            if (!float.TryParse(text.Trim(), NumberStyles.Float, CultureInfo.InvariantCulture, out var value))
            {
                throw new ArgumentException($"'{text.Trim()}' is not a number");
            }

            return value;
        }
    }
}
