// Stand-in for Unity's EventSystem with its graphic raycaster and standalone pointer input module.
using System;
using System.Collections.Generic;
using UnityEngine.UI;

namespace UnityEngine.EventSystems
{
    /// <summary>
    /// Raycasts the UI and sends pointer events. The enabled one is <see cref="current"/>; the input
    /// phase of each frame sends the mouse's events through it.
    /// </summary>
    public class EventSystem : UIBehaviour
    {
        /// <summary>How far (pixels) the pointer must move while held before a drag begins, as in Unity.</summary>
        internal const float DragThreshold = 10f;

        private static readonly List<EventSystem> systems = new List<EventSystem>();

        private static GameObject selected;

        public static EventSystem current => systems.Count > 0 ? systems[0] : null;

        private void OnEnable()
        {
            systems.Add(this);
        }

        private void OnDisable()
        {
            systems.RemoveAll(s => ReferenceEquals(s, this));
        }

        /// <summary>Selects the object (null clears the selection); the selectable left hears of it.</summary>
        internal static void Select(GameObject selection)
        {
            if (ReferenceEquals(selection, selected))
            {
                return;
            }

            var old = selected;
            selected = selection;

            if (old != null)
            {
                Safe(() => old.GetComponent<Selectable>()?.OnDeselected());
            }
        }

        internal static GameObject Selected => selected != null ? selected : null;

        /// <summary>
        /// Fills the list with the graphics under the event's position, front-most first: active,
        /// enabled graphics with raycastTarget whose rect holds the point, not clipped by a
        /// RectMask2D and not under a CanvasGroup that lets raycasts through.
        /// </summary>
        public void RaycastAll(PointerEventData eventData, List<RaycastResult> raycastResults)
        {
            raycastResults.Clear();
            var point = eventData.position;
            var hits = new List<GameObject>();

            UiTree.Walk(null, (go, state) =>
            {
                if (state.Unblocking || (state.Clipped && !state.Clip.Contains(point)))
                {
                    return true;
                }

                var graphic = go.GetComponent<Graphic>();

                if (graphic != null && graphic.enabled && graphic.raycastTarget && UiTree.Contains(graphic.rectTransform, point))
                {
                    hits.Add(go);
                }

                return true;
            });

            for (int i = hits.Count - 1; i >= 0; i--)
            {
                raycastResults.Add(new RaycastResult { gameObject = hits[i] });
            }
        }

        /// <summary>Sends the event to the object's enabled handlers of T; false when it has none.</summary>
        internal static bool Execute<T>(GameObject go, Action<T> send) where T : class, IEventSystemHandler
        {
            if (go == null || !go.activeInHierarchy)
            {
                return false;
            }

            var handled = false;

            foreach (var component in go.GetComponents<Component>())
            {
                if (component is T handler && (component is not Behaviour behaviour || behaviour.isActiveAndEnabled))
                {
                    handled = true;
                    Safe(() => send(handler));
                }
            }

            return handled;
        }

        /// <summary>The nearest object from <paramref name="go"/> up that handles T.</summary>
        internal static GameObject HandlerOf<T>(GameObject go) where T : class, IEventSystemHandler
        {
            for (var t = go != null ? go.transform : null; t != null; t = t.parent)
            {
                foreach (var component in t.GetComponents<Component>())
                {
                    if (component is T && (component is not Behaviour behaviour || behaviour.isActiveAndEnabled))
                    {
                        return t.gameObject;
                    }
                }
            }

            return null;
        }

        /// <summary>Sends the event to the nearest handler up the parents and returns its object.</summary>
        internal static GameObject ExecuteHierarchy<T>(GameObject go, Action<T> send) where T : class, IEventSystemHandler
        {
            var target = HandlerOf<T>(go);
            Execute(target, send);
            return target;
        }

        private static void Safe(Action action)
        {
            try
            {
                action();
            }
            catch (Exception e)
            {
                Debug.LogException(e);
            }
        }

        internal static void ResetAll()
        {
            systems.Clear();
            selected = null;
        }
    }

    /// <summary>
    /// The standalone input module: turns the latched mouse state into hover, press, click and drag
    /// events, as Unity's does for the left button.
    /// </summary>
    internal static class PointerInput
    {
        private static readonly List<RaycastResult> results = new List<RaycastResult>();
        private static readonly List<GameObject> hovered = new List<GameObject>();
        private static PointerEventData data;
        private static GameObject pointerEnter;
        private static GameObject press;
        private static GameObject drag;
        private static bool dragging;
        private static bool eligibleForClick;
        private static Vector2 lastPosition;

        public static void Process()
        {
            var system = EventSystem.current;

            if (system == null)
            {
                return;
            }

            data ??= new PointerEventData(system);
            var position = (Vector2)Input.mousePosition;
            data.Reset();
            data.button = PointerEventData.InputButton.Left;
            data.position = position;
            data.delta = position - lastPosition;
            lastPosition = position;

            system.RaycastAll(data, results);
            var over = results.Count > 0 ? results[0].gameObject : null;

            if (Input.GetMouseButtonDown(0))
            {
                Press(over, position);
            }

            if (Input.GetMouseButtonUp(0))
            {
                Release(over);
            }

            Hover(over);
            Drag(position);
        }

        private static void Press(GameObject over, Vector2 position)
        {
            eligibleForClick = true;
            dragging = false;
            data.delta = Vector2.zero;
            data.pressPosition = position;

            // A press outside the selected object clears the selection.
            var selectable = over != null ? over.GetComponentInParent<Selectable>() : null;

            if (selectable == null || !ReferenceEquals(selectable.gameObject, EventSystem.Selected))
            {
                EventSystem.Select(null);
            }

            press = EventSystem.ExecuteHierarchy<IPointerDownHandler>(over, h => h.OnPointerDown(data))
                    ?? EventSystem.HandlerOf<IPointerClickHandler>(over);
            drag = EventSystem.HandlerOf<IDragHandler>(over);
        }

        private static void Release(GameObject over)
        {
            EventSystem.Execute<IPointerUpHandler>(press, h => h.OnPointerUp(data));
            var clickHandler = EventSystem.HandlerOf<IPointerClickHandler>(over);

            if (press != null && ReferenceEquals(press, clickHandler) && eligibleForClick)
            {
                EventSystem.Execute<IPointerClickHandler>(press, h => h.OnPointerClick(data));
            }

            if (drag != null && dragging)
            {
                EventSystem.Execute<IEndDragHandler>(drag, h => h.OnEndDrag(data));
            }

            press = null;
            drag = null;
            dragging = false;
        }

        /// <summary>Exit to the objects left, enter to those entered, up to their common parent.</summary>
        private static void Hover(GameObject over)
        {
            if (over == null || pointerEnter == null)
            {
                foreach (var go in hovered.ToArray())
                {
                    EventSystem.Execute<IPointerExitHandler>(go, h => h.OnPointerExit(data));
                }

                hovered.Clear();

                if (over == null)
                {
                    pointerEnter = null;
                    return;
                }
            }

            if (ReferenceEquals(pointerEnter, over))
            {
                return;
            }

            var common = CommonRoot(pointerEnter, over);

            for (var t = pointerEnter != null ? pointerEnter.transform : null; t != null && t != common; t = t.parent)
            {
                var go = t.gameObject;
                EventSystem.Execute<IPointerExitHandler>(go, h => h.OnPointerExit(data));
                hovered.RemoveAll(h => ReferenceEquals(h, go));
            }

            pointerEnter = over;

            for (var t = over.transform; t != null && t != common; t = t.parent)
            {
                EventSystem.Execute<IPointerEnterHandler>(t.gameObject, h => h.OnPointerEnter(data));
                hovered.Add(t.gameObject);
            }
        }

        private static Transform CommonRoot(GameObject a, GameObject b)
        {
            if (a == null || b == null)
            {
                return null;
            }

            for (var t = a.transform; t != null; t = t.parent)
            {
                for (var u = b.transform; u != null; u = u.parent)
                {
                    if (t == u)
                    {
                        return t;
                    }
                }
            }

            return null;
        }

        private static void Drag(Vector2 position)
        {
            if (drag == null || data.delta.sqrMagnitude <= 0f)
            {
                return;
            }

            if (!dragging && (position - data.pressPosition).sqrMagnitude >= EventSystem.DragThreshold * EventSystem.DragThreshold)
            {
                EventSystem.Execute<IBeginDragHandler>(drag, h => h.OnBeginDrag(data));
                dragging = true;
            }

            if (!dragging)
            {
                return;
            }

            // Dragging something other than the pressed object cancels its click.
            if (!ReferenceEquals(press, drag))
            {
                EventSystem.Execute<IPointerUpHandler>(press, h => h.OnPointerUp(data));
                eligibleForClick = false;
                press = null;
            }

            EventSystem.Execute<IDragHandler>(drag, h => h.OnDrag(data));
        }

        public static void Reset()
        {
            hovered.Clear();
            data = null;
            pointerEnter = null;
            press = null;
            drag = null;
            dragging = false;
            lastPosition = Vector2.zero;
        }
    }
}
