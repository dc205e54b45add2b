/*
 * One taskbar entry for a window. Setup stores the window and copies its two task icons. After
 * that, the active button minimizes the window, and the inactive button focuses it or restores it
 * through the window system. SetActive swaps which icon-and-button pair is visible. For messenger
 * windows, a notification marker follows the window's notified flag on each fixed tick.
 */
using Core.Helpers;
using Core.Lifecycle;
using Game.Windows;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace Game.Taskbar
{
    public class ItemTask : ManagedBehaviour
    {
        [SerializeField] private Image active;
        [SerializeField] private Image inactive;
        [SerializeField] private Button buttonActive;
        [SerializeField] private Button buttonInactive;
        [SerializeField] private GameObject notification;

        private BaseWindow _window;
        public BaseWindow Window => _window;
        private MessengerWindow messengerWindow;

        protected override void Ready()
        {
            // The cast gives null for a window that is not a messenger window, or when no window
            // has been set yet, and a null result turns off the notification update in FixedTick.
            messengerWindow = _window as MessengerWindow;
            buttonActive.onClick.AddListener(ClickActive);
            buttonInactive.onClick.AddListener(ClickInactive);
        }

        void ClickActive()
        {
            WindowSystem.I.MinimizeWindow(Window);
        }
        
        protected override void FixedTick()
        {
            if (messengerWindow != null)
            {
                notification.SetActive(messengerWindow.IsNotified());
            }
        }

        void ClickInactive()
        {
            // A window whose object is still active only needs focus. A window whose object is
            // inactive in the hierarchy is restored instead.
            if (Window.gameObject.activeInHierarchy)
                WindowSystem.I.SetFocusWindow(Window);
            else
                WindowSystem.I.RestoreWindow(Window);
        }

        public void Setup(BaseWindow window)
        {
            _window = window;
            active.sprite = _window.TaskIconActive;
            inactive.sprite = _window.TaskIconInactive;
        }

        public void SetActive(bool isActive)
        {
            active.gameObject.SetActive(isActive);
            inactive.gameObject.SetActive(!isActive);
        }
    }
}
