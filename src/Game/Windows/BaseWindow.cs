using System.Collections.Generic;
using Core.Lifecycle;
using UnityEngine;
using UnityEngine.UI;

namespace Game.Windows
{
    /// <summary>
    /// Базовое окно рабочего стола: тип окна, иконки панели задач, кнопка закрытия и открытые
    /// на нём модальные окна. Блокировка окон выключает его CanvasGroup.
    /// </summary>
    public class BaseWindow : ManagedBehaviour
    {
        #region Field

        /// <summary>
        /// Тип окна.
        /// </summary>
        [SerializeField] private WindowType windowType;

        /// <summary>
        /// Иконка на панели задач, когда окно в фокусе.
        /// </summary>
        [SerializeField] private Sprite taskIconActive;

        /// <summary>
        /// Иконка на панели задач, когда окно не в фокусе.
        /// </summary>
        [SerializeField] private Sprite taskIconInactive;

        /// <summary>
        /// Контейнер для модальных окон. Если не задан, используется само окно.
        /// </summary>
        [SerializeField] private Transform containerForModal;

        /// <summary>
        /// Кнопка закрытия в заголовке окна.
        /// </summary>
        [SerializeField] private Button closeButton;

        /// <summary>
        /// Модальные окна, открытые на этом окне.
        /// </summary>
        private readonly List<ModalWindow> modals = new List<ModalWindow>();

        #endregion

        #region Property

        /// <summary>
        /// Тип окна.
        /// </summary>
        public WindowType WindowType => windowType;

        /// <summary>
        /// Иконка на панели задач, когда окно в фокусе.
        /// </summary>
        public Sprite TaskIconActive => taskIconActive;

        /// <summary>
        /// Иконка на панели задач, когда окно не в фокусе.
        /// </summary>
        public Sprite TaskIconInactive => taskIconInactive;

        /// <summary>
        /// Контейнер для модальных окон.
        /// </summary>
        public Transform ContainerForModal => containerForModal != null ? containerForModal : transform;

        /// <summary>
        /// Открыто ли на окне модальное окно.
        /// </summary>
        public bool IsModalOpen
        {
            get
            {
                // Dialogs destroyed without RemoveFromParentWindow no longer count.
                modals.RemoveAll(modal => modal == null);
                return modals.Count > 0;
            }
        }

        #endregion

        #region Unity_Methodes

        /// <summary>
        /// Unity OnEnable.
        /// </summary>
        protected virtual void OnEnable()
        {
        }

        /// <summary>
        /// Unity OnDisable.
        /// </summary>
        protected virtual void OnDisable()
        {
        }

        /// <summary>
        /// Подключает кнопку закрытия.
        /// </summary>
        protected override void Ready()
        {
            if (closeButton != null)
            {
                closeButton.onClick.AddListener(() => WindowSystem.I.CloseWindow(this));
            }
        }

        #endregion

        #region Public_Methodes

        /// <summary>
        /// Регистрирует модальное окно, открытое на этом окне.
        /// </summary>
        /// <param name="modalWindow">Модальное окно.</param>
        public void AddModal(ModalWindow modalWindow)
        {
            if (modalWindow != null && !modals.Contains(modalWindow))
            {
                modals.Add(modalWindow);
            }
        }

        /// <summary>
        /// Снимает модальное окно с этого окна.
        /// </summary>
        /// <param name="modalWindow">Модальное окно.</param>
        public void RemoveModal(ModalWindow modalWindow)
        {
            modals.Remove(modalWindow);
        }

        #endregion
    }
}
