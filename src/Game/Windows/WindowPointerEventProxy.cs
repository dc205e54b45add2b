using System;
using Core.Lifecycle;
using UnityEngine.EventSystems;

namespace Game.Windows
{
    /// <summary>
    /// Прокси-обработчик указательных событий окна.
    /// </summary>
    public class WindowPointerEventProxy : ManagedBehaviour, IPointerDownHandler, IDragHandler
    {
        #region Event

        /// <summary>
        /// Событие нажатия указателя.
        /// </summary>
        public event Action<PointerEventData> OnMouseDown;

        /// <summary>
        /// Событие перетаскивания указателя.
        /// </summary>
        public event Action<PointerEventData> OnMouseDrag;

        #endregion

        #region Unity_Method

        /// <summary>
        /// Обрабатывает нажатие указателя.
        /// </summary>
        /// <param name="eventData">Данные события указателя.</param>
        public void OnPointerDown(PointerEventData eventData)
        {
            // This only relays the event, so with no subscribers the press is dropped.
            OnMouseDown?.Invoke(eventData);
        }

        /// <summary>
        /// Обрабатывает перетаскивание указателя.
        /// </summary>
        /// <param name="eventData">Данные события указателя.</param>
        public void OnDrag(PointerEventData eventData)
        {
            // Drag events are relayed the same way, without any lock or modal checks.
            OnMouseDrag?.Invoke(eventData);
        }

        #endregion
    }
}
