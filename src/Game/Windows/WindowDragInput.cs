using Core.Lifecycle;
using UnityEngine;
using UnityEngine.EventSystems;

namespace Game.Windows
{
    /// <summary>
    /// Содержит в себе запрос на перетаскивание.
    /// </summary>
    public class WindowDragInput : ManagedBehaviour, IPointerDownHandler, IDragHandler
    {
        #region Field

        /// <summary>
        /// Трансформ окна, который будет перетаскиваться.
        /// </summary>
        [SerializeField] private RectTransform _windowTransform;

        /// <summary>
        /// Базовое окно для проверки модального состояния.
        /// </summary>
        [SerializeField] private BaseWindow _baseWindow;

        /// <summary>
        /// Смещение указателя.
        /// </summary>
        private Vector2 pointerOffset;

        #endregion

        #region Unity_Method

        /// <summary>
        /// Обрабатывает нажатие указателя на окне.
        /// </summary>
        /// <param name="eventData">Данные события указателя.</param>
        public void OnPointerDown(PointerEventData eventData)
        {
            // Если окно модальное, перетаскивание запрещено.
            if (_baseWindow != null && !WindowSystem.I.CanUseWindow(_baseWindow))
            {
                // A window outside the current lock gets no offset, so a later drag event cannot
                // move it.
                return;
            }

            // While a modal dialog is open on this window, the offset is not updated.
            if (_baseWindow != null && _baseWindow.IsModalOpen)
            {
                return;
            }

            // Stores where inside the window the press landed, so dragging keeps that point under
            // the pointer instead of snapping the window's pivot to it.
            RectTransformUtility.ScreenPointToLocalPointInRectangle(_windowTransform, eventData.position,
                eventData.pressEventCamera, out pointerOffset);
        }

        /// <summary>
        /// Перемещает окно при перетаскивании указателем.
        /// </summary>
        /// <param name="eventData">Данные события перетаскивания указателя.</param>
        public void OnDrag(PointerEventData eventData)
        {
            // Если окно модальное, перетаскивание запрещено.
            if (_baseWindow != null && !WindowSystem.I.CanUseWindow(_baseWindow))
            {
                // The lock and modal checks are repeated here because the lock or a dialog can
                // begin after the press.
                return;
            }

            if (_baseWindow != null && _baseWindow.IsModalOpen)
            {
                return;
            }

            // Only the left button drags, while OnPointerDown records the offset for any button.
            if (eventData.button != PointerEventData.InputButton.Left)
            {
                return;
            }

            // The pointer is converted into the parent's space because localPosition is measured
            // there. If the point cannot be mapped, the window stays where it is.
            if (RectTransformUtility.ScreenPointToLocalPointInRectangle(
                    _windowTransform.parent as RectTransform, eventData.position,
                    eventData.pressEventCamera, out Vector2 localPointerPosition))
            {
                // Example: pointer at (300,200) in the parent, pressed at (50,20) inside the
                // window, gives a position of (250,180).
                _windowTransform.localPosition = localPointerPosition - pointerOffset;
            }
        }

        #endregion
    }
}
