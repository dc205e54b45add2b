// Stand-in for the player's eyes: finds a visible UI object by its name, path or shown text.
using System;
using System.Collections.Generic;
using System.Text.RegularExpressions;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace StandIn
{
    /// <summary>
    /// Finds visible objects. Visible: active in the hierarchy, with a RectTransform that is (partly)
    /// inside the screen and not clipped away by a RectMask2D, under no CanvasGroup with alpha 0.
    /// </summary>
    public static class Finder
    {
        private static readonly Regex Numbered = new Regex(@"^(.*)#(\d+)$");

        /// <summary>
        /// The visible object matching the target, in hierarchy order (parents before children,
        /// earlier siblings first). A target matches an object's name, a path suffix "Parent/Child",
        /// the text shown on the object, the name of the sprite or texture its image shows, or the
        /// text of a control's label (the first text under a Button, Toggle or input field; that
        /// label text is then not matched again by itself).
        /// Text matches are exact (case-sensitive) after trimming and stripping rich-text tags.
        /// "target#N" takes the N-th match. Throws when there is none. Layout is brought up to date
        /// first, so objects placed or removed this frame are where the screen shows them.
        /// </summary>
        public static GameObject Find(string target)
        {
            Canvas.ForceUpdateCanvases();
            var wanted = (target ?? string.Empty).Trim();
            var index = 1;
            var numbered = Numbered.Match(wanted);

            if (numbered.Success)
            {
                wanted = numbered.Groups[1].Value.Trim();
                index = int.Parse(numbered.Groups[2].Value);
            }

            var matches = new List<GameObject>();
            var labels = new HashSet<GameObject>(ReferenceEqualityComparer.Instance);

            UiTree.Walk(null, (go, state) =>
            {
                if (state.Alpha <= 0f)
                {
                    return false;
                }

                if (go.transform is RectTransform rect && !labels.Contains(go) && UiTree.VisibleRect(rect, state) != null && Matches(go, wanted, labels))
                {
                    matches.Add(go);
                }

                return true;
            });

            if (index < 1 || matches.Count < index)
            {
                throw new InvalidOperationException(matches.Count == 0
                    ? $"no visible object matches '{wanted}'"
                    : $"only {matches.Count} visible object(s) match '{wanted}', not {index}");
            }

            return matches[index - 1];
        }

        /// <summary>
        /// Where a player would point at the object: the point nearest the centre of its visible
        /// part (centre first, then a 7 x 7 grid) where the raycast's front-most hit is the object,
        /// one of its children or one of its parents; the centre when no point is (the object is
        /// covered, so the press goes to what covers it). Throws when the object is not visible.
        /// </summary>
        public static Vector2 PointOn(GameObject go)
        {
            Rect? visible = null;

            UiTree.Walk(go, (g, state) =>
            {
                if (g.transform is RectTransform rect)
                {
                    visible = UiTree.VisibleRect(rect, state);
                }

                return false;
            });

            if (visible == null)
            {
                throw new InvalidOperationException($"'{go.name}' is not visible");
            }

            var area = visible.Value;
            var system = EventSystem.current;

            if (system == null)
            {
                return area.center;
            }

            var points = new List<Vector2> { area.center };

            for (int i = 1; i < 8; i++)
            {
                for (int j = 1; j < 8; j++)
                {
                    points.Add(new Vector2(area.xMin + area.width * i / 8f, area.yMin + area.height * j / 8f));
                }
            }

            points.Sort((a, b) => (a - area.center).sqrMagnitude.CompareTo((b - area.center).sqrMagnitude));
            var data = new PointerEventData(system);
            var hits = new List<RaycastResult>();

            foreach (var point in points)
            {
                data.position = point;
                system.RaycastAll(data, hits);

                if (hits.Count > 0 && (Under(hits[0].gameObject, go) || Under(go, hits[0].gameObject)))
                {
                    return point;
                }
            }

            return area.center;
        }

        private static bool Under(GameObject child, GameObject parent)
        {
            for (var t = child.transform; t != null; t = t.parent)
            {
                if (t == parent.transform)
                {
                    return true;
                }
            }

            return false;
        }

        private static bool Matches(GameObject go, string wanted, HashSet<GameObject> labels)
        {
            if (go.name == wanted || ShownText(go) == wanted || Picture(go) == wanted)
            {
                return true;
            }

            if (wanted.Contains('/') && (Path(go) == wanted || Path(go).EndsWith("/" + wanted, StringComparison.Ordinal)))
            {
                return true;
            }

            var label = go.GetComponent<Selectable>() != null ? Label(go) : null;

            if (label != null && ShownText(label) == wanted)
            {
                labels.Add(label);
                return true;
            }

            return false;
        }

        private static string Path(GameObject go)
        {
            var path = go.name;

            for (var t = go.transform.parent; t != null; t = t.parent)
            {
                path = t.name + "/" + path;
            }

            return path;
        }

        /// <summary>The trimmed text shown by the object's own enabled text component (tags stripped), or null.</summary>
        internal static string ShownText(GameObject go)
        {
            var tmp = go.GetComponent<TMP_Text>();

            if (tmp != null && tmp.enabled)
            {
                return tmp.Shown.Trim();
            }

            var legacy = go.GetComponent<Text>();
            return legacy != null && legacy.enabled ? TMP_Text.StripTags(legacy.text).Trim() : null;
        }

        /// <summary>The name of the sprite or texture shown by the object's enabled image, or null.</summary>
        internal static string Picture(GameObject go)
        {
            var graphic = go.GetComponent<Graphic>();

            if (graphic == null || !graphic.enabled)
            {
                return null;
            }

            var name = graphic is Image image && image.sprite != null ? image.sprite.name
                : graphic is RawImage raw && raw.texture != null ? raw.texture.name
                : null;
            return string.IsNullOrEmpty(name) ? null : name;
        }

        /// <summary>The first active object under the control (depth-first) showing a non-empty text.</summary>
        internal static GameObject Label(GameObject control)
        {
            var transform = control.transform;

            for (int i = 0; i < transform.childCount; i++)
            {
                var child = transform.GetChild(i).gameObject;

                if (!child.activeSelf)
                {
                    continue;
                }

                if (!string.IsNullOrEmpty(ShownText(child)))
                {
                    return child;
                }

                var below = Label(child);

                if (below != null)
                {
                    return below;
                }
            }

            return null;
        }
    }
}
