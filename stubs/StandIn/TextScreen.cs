// Stand-in for the screen: prints what is visible as indented lines of text (there is no renderer).
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Text;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace StandIn
{
    /// <summary>
    /// The visible screen as text, in hierarchy (drawing) order, one line per visible element,
    /// indented two spaces per printed element above it:
    /// a text as shown (rich-text tags stripped, "~text~" when struck through, one line per line);
    /// a button "[Label]" or "[Label] (disabled)" (label: its first text, else its picture's name, else its own);
    /// a toggle "[x] Label" or "[ ] Label"; an input field "Name &lt;text&gt;", with "|" after the
    /// text while it has the keyboard focus; a slider "Name value/max"; an image or raw image
    /// "{sprite or texture name}" when it has a named one. Last, for the whole screen, "cursor: name".
    /// Visible as for <see cref="Finder"/>; graphics that are disabled or fully transparent are not shown.
    /// </summary>
    public static class TextScreen
    {
        public static string Print(GameObject under = null)
        {
            var lines = new StringBuilder();
            var levels = new Dictionary<GameObject, int>(ReferenceEqualityComparer.Instance);
            var labels = new HashSet<GameObject>(ReferenceEqualityComparer.Instance);

            UiTree.Walk(under, (go, state) =>
            {
                if (state.Alpha <= 0f)
                {
                    return false;
                }

                var parent = go.transform.parent;
                var level = parent != null && levels.TryGetValue(parent.gameObject, out var l) ? l : 0;
                levels[go] = level;

                if (!(go.transform is RectTransform rect) || UiTree.VisibleRect(rect, state) == null || labels.Contains(go))
                {
                    return true;
                }

                var indent = new string(' ', level * 2);
                var descend = Describe(go, labels, out var shown);

                foreach (var line in shown)
                {
                    lines.Append(indent).Append(line).Append('\n');
                }

                if (shown.Count > 0)
                {
                    levels[go] = level + 1;
                }

                return descend;
            });

            if (under == null)
            {
                var cursor = Cursor.Current;
                lines.Append("cursor: ").Append(!Cursor.visible ? "hidden" : cursor != null ? cursor.name : "system").Append('\n');
            }

            return lines.ToString();
        }

        /// <summary>" (turned N°)" for an object turned N degrees clockwise, else nothing.</summary>
        private static string Turned(GameObject go)
        {
            var clockwise = (int)System.Math.Round(((-go.transform.localEulerAngles.z % 360f) + 360f) % 360f) % 360;
            return clockwise == 0 ? string.Empty : " (turned " + clockwise + "°)";
        }

        /// <summary>The lines of one object; false when its children are part of it and not shown.</summary>
        private static bool Describe(GameObject go, HashSet<GameObject> labels, out List<string> shown)
        {
            shown = new List<string>();
            var input = go.GetComponent<TMP_InputField>();

            if (input != null && input.enabled)
            {
                shown.Add(go.name + " <" + input.text + (input.isFocused ? "|" : "") + ">" + Disabled(input));
                return false;
            }

            var slider = go.GetComponent<Slider>();

            if (slider != null && slider.enabled)
            {
                shown.Add(go.name + " " + Number(slider.value) + "/" + Number(slider.maxValue));
                return false;
            }

            var toggle = go.GetComponent<Toggle>();

            if (toggle != null && toggle.enabled)
            {
                shown.Add((toggle.isOn ? "[x] " : "[ ] ") + LabelText(go, labels, "") + Disabled(toggle));
                return true;
            }

            var button = go.GetComponent<Button>();

            if (button != null)
            {
                shown.Add("[" + LabelText(go, labels, Finder.Picture(go) ?? go.name) + "]" + Turned(go) + Disabled(button));
                return true;
            }

            var graphic = go.GetComponent<Graphic>();

            var owner = go.transform.parent != null ? go.transform.parent.GetComponentInParent<Toggle>() : null;

            if (graphic == null || !graphic.enabled || graphic.color.a <= 0f || (owner != null && owner.graphic == graphic && !owner.isOn))
            {
                return true;
            }

            var text = Finder.ShownText(go);

            if (!string.IsNullOrEmpty(text))
            {
                var tmp = go.GetComponent<TMP_Text>();
                var struck = tmp != null && (tmp.fontStyle & FontStyles.Strikethrough) != 0;

                foreach (var line in text.Split('\n'))
                {
                    shown.Add(struck ? "~" + line.Trim() + "~" : line.Trim());
                }

                return true;
            }

            var picture = Finder.Picture(go);

            if (picture != null)
            {
                shown.Add("{" + picture + "}" + Turned(go));
            }

            return true;
        }

        private static string LabelText(GameObject control, HashSet<GameObject> labels, string fallback)
        {
            var own = Finder.ShownText(control);

            if (!string.IsNullOrEmpty(own))
            {
                return own;
            }

            var label = Finder.Label(control);

            if (label == null)
            {
                return fallback;
            }

            labels.Add(label);
            return Finder.ShownText(label).Replace('\n', ' ');
        }

        private static string Disabled(Selectable control)
        {
            return control.IsActive() && control.IsInteractable() ? "" : " (disabled)";
        }

        private static string Number(float value) => value.ToString("0.##", CultureInfo.InvariantCulture);
    }
}
