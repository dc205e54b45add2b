/*
 * Switches the shared pointer to its hover look while the pointer is over this UI element and back
 * to normal on exit. A left press plays the click animation, which then returns to hover or normal
 * depending on whether the pointer is still over the element.
 */
using Core.Lifecycle;
using UnityEngine.EventSystems;

namespace Game.Pointer
{
    public class PointerButtonTarget : ManagedBehaviour, IPointerEnterHandler, IPointerExitHandler, IPointerDownHandler
    {
        private bool isHover;
    
        public void OnPointerEnter(PointerEventData eventData)
        {
            isHover = true;
            PointerController.I.SetState(PointerState.Hover);
        }

        public void OnPointerExit(PointerEventData eventData)
        {
            isHover = false;
            PointerController.I.SetState(PointerState.Normal);
        }
        
        public void OnPointerDown(PointerEventData eventData)
        {
            if (eventData.button != PointerEventData.InputButton.Left)
                return;

            PointerController.I.PlayClick(isHover
                ? PointerState.Hover
                : PointerState.Normal);
        }
        
        /// <summary>
        /// This resets the pointer only if this element had set the hover look, so disabling an
        /// element that was not hovered does not override another element's hover state.
        /// </summary>
        private void OnDisable()
        {
            if (!isHover)
                return;

            isHover = false;
            PointerController.I.SetState(PointerState.Normal);
        }
    }
}
