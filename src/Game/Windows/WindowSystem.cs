using System.Collections.Generic;
using Core.Foundation;
using Game.ScriptableObjects;
using Game.Taskbar;
using UnityEngine;

namespace Game.Windows
{
    /// <summary>
    /// Управляет состоянием и жизненным циклом окон.
    /// Получает окна из реестра, открывает, закрывает и восстанавливает окна.
    /// Формирует события изменения окон.
    /// Регистрируется в <see cref="SingletonManaged{WindowSystem}"/>.
    /// </summary>
    public class WindowSystem : SingletonManaged<WindowSystem>
    {
        #region Field

        /// <summary>
        /// Реестр доступных окон.
        /// </summary>
        [SerializeField] private WindowRegistry windowRegistry;

        /// <summary>
        /// Контейнер, в котором создаются окна и модальные окна верхнего уровня.
        /// </summary>
        [SerializeField] private Transform container;

        /// <summary>
        /// Список открытых окон в порядке отображения.
        /// </summary>
        private List<BaseWindow> _windows = new List<BaseWindow>();

        /// <summary>
        /// Состояния взаимодействия окон до блокировки текущим окном.
        /// </summary>
        private readonly Dictionary<BaseWindow, WindowInteractionState> lockedWindowInteractionStates = new Dictionary<BaseWindow, WindowInteractionState>();

        /// <summary>
        /// Тип окна, открытого через команду окна.
        /// </summary>
        private WindowType lockedWindowType = WindowType.None;

        /// <summary>
        /// Включено ли ограничение взаимодействия только выбранным окном.
        /// </summary>
        private bool windowLockEnabled;

        #endregion

        #region Property

        /// <summary>
        /// Список активных окон в порядке добавления.
        /// </summary>
        public IReadOnlyList<BaseWindow> Windows => _windows;

        /// <summary>
        /// Окно, которое сейчас выбрано.
        /// </summary>
        public BaseWindow FocusWindow
        {
            get
            {
                // The list order is the stacking order, so the last active window is the top one.
                // Minimized windows are skipped, which relies on them being inactive.
                for (int i = _windows.Count - 1; i >= 0; i--)
                {
                    if (_windows[i].gameObject.activeSelf)
                    {
                        return _windows[i];
                    }
                }
                // Returns null when every window is minimized or none are open.
                return null;
            }
        }

        #endregion

        #region Event

        /// <summary>
        /// Событие, вызываемое после изменения состояния выбранного окна.
        /// </summary>
        public event System.Action OnFocusWindowChanged;

        /// <summary>
        /// Событие, вызываемое после анимации изменения окна.
        /// </summary>
        public event System.Action OnChangeWindow;

        #endregion

        #region Public_Methodes

        /// <summary>
        /// Ограничивает взаимодействие только окном указанного типа.
        /// </summary>
        /// <param name="windowType">Тип разрешенного окна.</param>
        public void LockToWindow(WindowType windowType)
        {
            // Earlier saved states are restored first, so switching the lock to another type never
            // saves already disabled states as the originals.
            RestoreLockedWindowInteractions();

            windowLockEnabled = true;
            lockedWindowType = windowType;

            // This runs before the locked window is opened, so only windows already in the list
            // get blocked. A window opened later stays fully interactive.
            ApplyWindowLockInteractions();

            BaseWindow window = GetWindow(windowType);

            if (window == null)
            {
                // The lock is already set to this type, so OpenWindow's lock check lets it
                // through.
                OpenWindow(windowType);
                return;
            }

            if (window.gameObject.activeInHierarchy)
            {
                SetFocusWindow(window);
                return;
            }

            // Reached when the window exists but is inactive, meaning it is minimized.
            RestoreWindow(window);
        }

        /// <summary>
        /// Снимает ограничение взаимодействия по окну.
        /// </summary>
        public void UnlockWindows()
        {
            windowLockEnabled = false;
            lockedWindowType = WindowType.None;

            // This runs after the flag is cleared, but restoring depends only on the saved
            // dictionary.
            RestoreLockedWindowInteractions();
        }

        /// <summary>
        /// Проверяет, можно ли использовать окно с учетом команды окна.
        /// </summary>
        /// <param name="window">Проверяемое окно.</param>
        /// <returns>Можно ли использовать окно.</returns>
        public bool CanUseWindow(BaseWindow window)
        {
            // A null window is never usable. With no lock set, every window is usable.
            return window != null && (!windowLockEnabled || window.WindowType == lockedWindowType);
        }

        /// <summary>
        /// Применяет ограничение взаимодействия к запрещенным окнам.
        /// </summary>
        private void ApplyWindowLockInteractions()
        {
            foreach (BaseWindow window in _windows)
            {
                // Null entries are skipped because windows in the list may already be destroyed.
                if (window == null || window.WindowType == lockedWindowType)
                {
                    continue;
                }

                CanvasGroup canvasGroup = window.GetComponent<CanvasGroup>();

                // Windows without a CanvasGroup cannot be blocked and stay interactive during the
                // lock.
                if (canvasGroup == null)
                {
                    continue;
                }

                // The first saved state is kept, so calling this again does not overwrite the
                // originals with false.
                if (!lockedWindowInteractionStates.ContainsKey(window))
                {
                    lockedWindowInteractionStates[window] = new WindowInteractionState
                    {
                        Interactable = canvasGroup.interactable,
                        BlocksRaycasts = canvasGroup.blocksRaycasts
                    };
                }

                canvasGroup.interactable = false;
                canvasGroup.blocksRaycasts = false;
            }
        }

        /// <summary>
        /// Возвращает взаимодействие окнам после снятия ограничения.
        /// </summary>
        private void RestoreLockedWindowInteractions()
        {
            foreach (KeyValuePair<BaseWindow, WindowInteractionState> pair in lockedWindowInteractionStates)
            {
                // Windows destroyed while locked are skipped. Their entries are still removed by
                // the Clear below.
                if (pair.Key == null)
                {
                    continue;
                }

                CanvasGroup canvasGroup = pair.Key.GetComponent<CanvasGroup>();

                if (canvasGroup == null)
                {
                    continue;
                }

                canvasGroup.interactable = pair.Value.Interactable;
                canvasGroup.blocksRaycasts = pair.Value.BlocksRaycasts;
            }

            lockedWindowInteractionStates.Clear();
        }

        /// <summary>
        /// Получает экземпляр окна по типу.
        /// </summary>
        /// <param name="windowType">Тип искомого окна.</param>
        /// <returns>Экземпляр окна или null.</returns>
        public BaseWindow GetWindow(WindowType windowType)
        {
            foreach (BaseWindow window in _windows)
            {
                // Returns the first match, which assumes there is at most one window of each type.
                if (window.WindowType == windowType)
                {
                    return window;
                }
            }
            return null;
        }

        /// <summary>
        /// Открывает обычное окно или переводит существующее окно в фокус.
        /// </summary>
        /// <param name="windowType">Тип окна для открытия.</param>
        public void OpenWindow(WindowType windowType)
        {
            // While a lock is on, only the locked type can be opened. Other requests are ignored
            // without any notice.
            if (windowLockEnabled && windowType != lockedWindowType)
            {
                return;
            }

            BaseWindow existing = GetWindow(windowType);

            // Only one instance per type is allowed. An existing window is focused if visible, or
            // restored if minimized.
            if (existing != null)
            {
                if (existing.gameObject.activeInHierarchy)
                {
                    SetFocusWindow(existing);
                    return;
                }

                RestoreWindow(existing);
                return;
            }

            BaseWindow windowPrefab = windowRegistry.GetWindow(windowType);

            if (windowPrefab == null)
            {
                return;
            }

            BaseWindow newWindow = Instantiate(windowPrefab, container, false);

            if (newWindow == null)
            {
                return;
            }

            RectTransform windowRect = newWindow.GetComponent<RectTransform>();

            if (windowRect != null)
            {
                // The prefab's layout is overridden so every new window opens centered at scale 1.
                windowRect.anchorMin = new Vector2(0.5f, 0.5f);
                windowRect.anchorMax = new Vector2(0.5f, 0.5f);
                windowRect.pivot = new Vector2(0.5f, 0.5f);
                windowRect.anchoredPosition = Vector2.zero;
                windowRect.localScale = Vector3.one;
            }

            // The new window is drawn on top and added to the end of the list, so it becomes
            // FocusWindow.
            newWindow.transform.SetAsLastSibling();

            _windows.Add(newWindow);

            WindowAnimation animation = newWindow.GetComponent<WindowAnimation>();

            if (animation == null)
            {
                // Without a WindowAnimation the window is still added, but no change events are
                // raised.
                return;
            }

            animation.PlayOpenAnimation(() =>
            {
                OnChangeWindow?.Invoke();
                OnFocusWindowChanged?.Invoke();
            });
        }

        /// <summary>
        /// Закрывает окно.
        /// </summary>
        /// <param name="window">Закрываемое окно.</param>
        public void CloseWindow(BaseWindow window)
        {
            // Closing is refused for the whole time a lock is on, even for the locked window
            // itself.
            if (window == null || !CanUseWindow(window) || windowLockEnabled)
            {
                return;
            }

            if(window.IsModalOpen )
            {
                return;
            }

            WindowAnimation animation = window.GetComponent<WindowAnimation>();

            if (animation == null)
            {
                return;
            }

            animation.PlayCloseAnimation(() =>
            {
                // The list entry is removed only after the animation, so FocusWindow still returns
                // this window while it closes.
                _windows.Remove(window);
                Destroy(window.gameObject);

                OnChangeWindow?.Invoke();
                OnFocusWindowChanged?.Invoke();
            });
        }

        /// <summary>
        /// Сворачивает окно в панель задач.
        /// </summary>
        /// <param name="window">Сворачиваемое окно.</param>
        public void MinimizeWindow(BaseWindow window)
        {
            if (window == null || !CanUseWindow(window) || windowLockEnabled)
            {
                return;
            }

            if (window.IsModalOpen)
            {
                return;
            }

            WindowAnimation animation = window.GetComponent<WindowAnimation>();

            if (animation == null)
            {
                return;
            }

            // No list or active-state change happens here. FocusWindow moves on only if the
            // animation deactivates the window.
            animation.PlayMinimizeAnimation(TaskBar.I.transform as RectTransform, () =>
            {
                OnFocusWindowChanged?.Invoke();
            });
        }

        /// <summary>
        /// Восстанавливает свёрнутое окно.
        /// </summary>
        /// <param name="window">Восстанавливаемое окно.</param>
        public void RestoreWindow(BaseWindow window)
        {
            if (window == null || !CanUseWindow(window))
            {
                return;
            }

            if (window.IsModalOpen)
            {
                return;
            }

            WindowAnimation animation = window.GetComponent<WindowAnimation>();

            if (animation == null)
            {
                return;
            }

            // Restore is allowed under a lock, unlike close and minimize, so LockToWindow can
            // bring the locked window back.
            animation.PlayRestoreAnimation(TaskBar.I.transform as RectTransform, () =>
            {
                // The window is moved to the end of the list to match its new top position, which
                // keeps FocusWindow in step with the drawing order.
                window.transform.SetAsLastSibling();

                _windows.Remove(window);
                _windows.Add(window);

                OnFocusWindowChanged?.Invoke();
            });
        }

        /// <summary>
        /// Переводит окно в фокус без анимации.
        /// </summary>
        /// <param name="window">Окно, которое должно быть активно сверху.</param>
        public void SetFocusWindow(BaseWindow window)
        {
            if (window == null || !CanUseWindow(window))
            {
                return;
            }

            // Activating the window here means focusing a minimized window also shows it, with no
            // restore animation.
            window.gameObject.SetActive(true);
            window.transform.SetAsLastSibling();

            _windows.Remove(window);
            _windows.Add(window);
            OnFocusWindowChanged?.Invoke();
        }

        /// <summary>
        /// Открывает модальное окно на уровне вложения родительского окна.
        /// </summary>
        /// <param name="parentWindow">Родительское окно для вложения модального окна.</param>
        /// <param name="type">Тип модального диалога.</param>
        /// <param name="message">Текст сообщения.</param>
        /// <param name="confirmText">Текст кнопки подтверждения.</param>
        /// <param name="cancelText">Текст кнопки отмены.</param>
        /// <param name="onComplete">Обработчик результата диалога.</param>
        public void OpenModalWindow(BaseWindow parentWindow, ModalWindow.Type type, string message, string confirmText,
            string cancelText, System.Action<ModalWindow.DialogResult> onComplete)
        {
            // A null parent is allowed and places the dialog in the top-level container, outside
            // any window.
            if (parentWindow != null && !CanUseWindow(parentWindow))
            {
                return;
            }

            ModalWindow modalWindow = windowRegistry.GetModalWindow();

            if (modalWindow == null)
            {
                return;
            }

            Transform modalContainer = container;

            if (parentWindow != null)
            {
                modalContainer = parentWindow.ContainerForModal;
            }

            ModalWindow newModalWindow = Instantiate(modalWindow, modalContainer, false);

            if (newModalWindow == null)
            {
                return;
            }

            RectTransform windowRect = newModalWindow.GetComponent<RectTransform>();

            if (windowRect != null)
            {
                windowRect.anchorMin = new Vector2(0.5f, 0.5f);
                windowRect.anchorMax = new Vector2(0.5f, 0.5f);
                windowRect.pivot = new Vector2(0.5f, 0.5f);
                windowRect.anchoredPosition = Vector2.zero;
                windowRect.localScale = Vector3.one;
            }

            // The title is passed as empty. Only the message and button texts come from the
            // caller.
            newModalWindow.Setup(parentWindow, type, "", message, confirmText, cancelText, onComplete);

            WindowAnimation animation = newModalWindow.GetComponent<WindowAnimation>();

            if (animation == null)
            {
                return;
            }

            if (parentWindow != null)
            {
                // The dialog is registered with its parent only once an animation exists. Without
                // one it stays instantiated but untracked.
                parentWindow.AddModal(newModalWindow);
            }

            animation.PlayOpenAnimation();
        }

        /// <summary>
        /// Открывает модальное окно на уровне шаблонного окна.
        /// </summary>
        /// <param name="type">Тип модального диалога.</param>
        /// <param name="message">Текст сообщения.</param>
        /// <param name="confirmText">Текст кнопки подтверждения.</param>
        /// <param name="cancelText">Текст кнопки отмены.</param>
        /// <param name="onComplete">Обработчик результата диалога.</param>
        public void OpenModalWindow(WindowType windowType, ModalWindow.Type type, string message, string confirmText,
            string cancelText, System.Action<ModalWindow.DialogResult> onComplete)
        {
            // Checked here too because GetWindow ignores the lock. The overload it calls checks
            // the lock again on the found window.
            if (windowLockEnabled && windowType != lockedWindowType)
            {
                return;
            }

            BaseWindow baseWindow = GetWindow(windowType);

            if (baseWindow == null)
            {
                return;
            }

            OpenModalWindow(baseWindow, type, message, confirmText, cancelText, onComplete);
        }

        /// <summary>
        /// Закрывает конкретное модальное окно.
        /// </summary>
        /// <param name="modalWindow">Закрываемое модальное окно.</param>
        /// <param name="onClosed">Событие после закрытия.</param>
        public void CloseModalWindow(ModalWindow modalWindow, System.Action onClosed = null)
        {
            if (modalWindow == null)
            {
                return;
            }

            WindowAnimation animation = modalWindow.GetComponent<WindowAnimation>();

            if (animation == null)
            {
                return;
            }

            animation.PlayCloseAnimation(() =>
            {
                // The dialog is detached only after the close animation, so the parent stays
                // blocked until the animation finishes.
                modalWindow.RemoveFromParentWindow();
                onClosed?.Invoke();
            });
        }
        #endregion

        #region Type

        /// <summary>
        /// Сохранённое состояние взаимодействия окна.
        /// </summary>
        private struct WindowInteractionState
        {
            /// <summary>
            /// Было ли окно интерактивным.
            /// </summary>
            public bool Interactable;

            /// <summary>
            /// Блокировало ли окно raycast.
            /// </summary>
            public bool BlocksRaycasts;
        }

        #endregion
    }
}
