using System;
using Core.Lifecycle;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace Game.Windows
{
    /// <summary>
    /// Модальный диалог поверх окна. Пока он открыт, родительское окно занято
    /// (<see cref="BaseWindow.IsModalOpen"/>). Результат сообщается один раз, после закрытия.
    /// </summary>
    public class ModalWindow : ManagedBehaviour
    {
        #region Type

        /// <summary>
        /// Вид диалога.
        /// </summary>
        public enum Type
        {
            /// <summary>
            /// Сообщение с одной кнопкой подтверждения.
            /// </summary>
            Message,

            /// <summary>
            /// Вопрос с кнопками подтверждения и отмены.
            /// </summary>
            Confirm
        }

        /// <summary>
        /// Результат диалога.
        /// </summary>
        public enum DialogResult
        {
            /// <summary>
            /// Подтверждено.
            /// </summary>
            Confirm,

            /// <summary>
            /// Отменено.
            /// </summary>
            Cancel
        }

        #endregion

        #region Field

        /// <summary>
        /// Текст заголовка.
        /// </summary>
        [SerializeField] private TMP_Text titleText;

        /// <summary>
        /// Текст сообщения.
        /// </summary>
        [SerializeField] private TMP_Text messageText;

        /// <summary>
        /// Кнопка подтверждения.
        /// </summary>
        [SerializeField] private Button confirmButton;

        /// <summary>
        /// Кнопка отмены.
        /// </summary>
        [SerializeField] private Button cancelButton;

        /// <summary>
        /// Надпись кнопки подтверждения.
        /// </summary>
        [SerializeField] private TMP_Text confirmLabel;

        /// <summary>
        /// Надпись кнопки отмены.
        /// </summary>
        [SerializeField] private TMP_Text cancelLabel;

        /// <summary>
        /// Родительское окно или null для диалога верхнего уровня.
        /// </summary>
        private BaseWindow parentWindow;

        /// <summary>
        /// Обработчик результата.
        /// </summary>
        private Action<DialogResult> resultHandler;

        /// <summary>
        /// Закрывается ли диалог.
        /// </summary>
        private bool closing;

        #endregion

        #region Initialization

        /// <summary>
        /// Подключает кнопки.
        /// </summary>
        protected override void Init()
        {
            confirmButton.onClick.AddListener(() => Close(DialogResult.Confirm));
            cancelButton.onClick.AddListener(() => Close(DialogResult.Cancel));
        }

        #endregion

        #region Public_Methodes

        /// <summary>
        /// Заполняет диалог.
        /// </summary>
        /// <param name="parent">Родительское окно или null.</param>
        /// <param name="type">Вид диалога.</param>
        /// <param name="title">Заголовок.</param>
        /// <param name="message">Сообщение.</param>
        /// <param name="confirmText">Надпись кнопки подтверждения.</param>
        /// <param name="cancelText">Надпись кнопки отмены.</param>
        /// <param name="onComplete">Обработчик результата.</param>
        public void Setup(BaseWindow parent, Type type, string title, string message, string confirmText,
            string cancelText, Action<DialogResult> onComplete)
        {
            parentWindow = parent;
            resultHandler = onComplete;

            titleText.text = title;
            messageText.text = message;
            confirmLabel.text = confirmText;
            cancelLabel.text = cancelText;

            // A message has a single button; only a question can be cancelled.
            cancelButton.gameObject.SetActive(type == Type.Confirm);
        }

        /// <summary>
        /// Снимает диалог с родительского окна и уничтожает его.
        /// </summary>
        public void RemoveFromParentWindow()
        {
            if (parentWindow != null)
            {
                parentWindow.RemoveModal(this);
            }

            Destroy(gameObject);
        }

        #endregion

        #region Private_Methodes

        /// <summary>
        /// Закрывает диалог и после закрытия сообщает результат.
        /// </summary>
        /// <param name="result">Результат диалога.</param>
        private void Close(DialogResult result)
        {
            // A second click during the close animation is ignored, so the result comes once.
            if (closing)
            {
                return;
            }

            closing = true;
            WindowSystem.I.CloseModalWindow(this, () => resultHandler?.Invoke(result));
        }

        #endregion
    }
}
