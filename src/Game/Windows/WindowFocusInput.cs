using System.Collections.Generic;
using UnityEngine;
using UnityEngine.EventSystems;

namespace Game.Windows
{
    /// <summary>
    /// Содержит в себе запрос на фокус.
    /// </summary>
    public class WindowFocusInput : MonoBehaviour
    {
        #region Field

        /// <summary>
        /// Данные события указателя, используемые для операций raycast.
        /// </summary>
        private PointerEventData pointerEventData;

        /// <summary>
        /// Буфер результатов raycast для повторного использования в кадре.
        /// </summary>
        private readonly List<RaycastResult> raycastResults = new List<RaycastResult>();

        #endregion

        #region Unity_Method

        /// <summary>
        /// Проверяет нажатия и переключает фокус окна.
        /// </summary>
        private void Update()
        {
            // Фокус запрашивается по клику мыши.
            if (!Input.GetMouseButtonDown(0))
            {
                // Focus changes only on the frame the left button goes down, not while it is held.
                return;
            }

            // Фокус переключается только при наличии системы событий UI.
            if (EventSystem.current == null)
            {
                return;
            }

            // The event data is created once and reused, so this per-frame check does not allocate
            // each time.
            if (pointerEventData == null)
            {
                pointerEventData = new PointerEventData(EventSystem.current);
            }

            pointerEventData.Reset();
            pointerEventData.position = Input.mousePosition;

            raycastResults.Clear();

            // RaycastAll also finds objects under windows that do not block raycasts, for example
            // windows disabled by a lock.
            EventSystem.current.RaycastAll(pointerEventData, raycastResults);

            if (raycastResults.Count == 0)
            {
                return;
            }

            foreach (RaycastResult result in raycastResults)
            {
                // A hit on a child control still resolves to the window that contains it.
                BaseWindow window = result.gameObject.GetComponentInParent<BaseWindow>();

                if (window == null)
                {
                    continue;
                }

                // Фокус получает ближайшее к указателю окно из найденных выше по иерархии.
                WindowSystem.I.SetFocusWindow(window);
                // Only the first hit that belongs to a window gets focus. Results come sorted from
                // the front, so windows lower down are ignored.
                break;
            }
        }

        #endregion
    }
}
