using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace Game.Windows
{
    /// <summary>
    /// Окно мессенджера: список чатов, сообщения открытого чата, строка набора текста собеседником
    /// и кнопки вариантов ответа. Строится из состояния <see cref="MessengerService"/> при запуске
    /// и обновляется по его событиям.
    /// </summary>
    public class MessengerWindow : BaseWindow
    {
        #region Field

        /// <summary>
        /// Контейнер кнопок чатов.
        /// </summary>
        [SerializeField] private RectTransform chatsContainer;

        /// <summary>
        /// Неактивный шаблон кнопки чата (UiScope: Nickname, Avatar, Unread, Selected).
        /// </summary>
        [SerializeField] private GameObject chatButtonTemplate;

        /// <summary>
        /// Контейнер сообщений открытого чата.
        /// </summary>
        [SerializeField] private RectTransform messagesContainer;

        /// <summary>
        /// Неактивный шаблон сообщения игрока (UiScope: Sender, Message).
        /// </summary>
        [SerializeField] private GameObject myMessageTemplate;

        /// <summary>
        /// Неактивный шаблон сообщения собеседника (UiScope: Sender, Message).
        /// </summary>
        [SerializeField] private GameObject companionMessageTemplate;

        /// <summary>
        /// Строка «печатает», видимая пока собеседник набирает ответ.
        /// </summary>
        [SerializeField] private TMP_Text typingText;

        /// <summary>
        /// Контейнер кнопок вариантов ответа.
        /// </summary>
        [SerializeField] private RectTransform variantsContainer;

        /// <summary>
        /// Неактивный шаблон кнопки варианта ответа (UiScope: Label).
        /// </summary>
        [SerializeField] private GameObject variantButtonTemplate;

        /// <summary>
        /// Кнопки чатов.
        /// </summary>
        private readonly Dictionary<MessengerService.Chat, UiScope> chatViews = new Dictionary<MessengerService.Chat, UiScope>();

        /// <summary>
        /// Сообщения открытого чата.
        /// </summary>
        private readonly List<GameObject> messageViews = new List<GameObject>();

        /// <summary>
        /// Кнопки вариантов ответа.
        /// </summary>
        private readonly List<GameObject> variantViews = new List<GameObject>();

        /// <summary>
        /// Непрочитанные чаты.
        /// </summary>
        private readonly HashSet<MessengerService.Chat> unreadChats = new HashSet<MessengerService.Chat>();

        /// <summary>
        /// Открытый чат.
        /// </summary>
        private MessengerService.Chat openChat;

        #endregion

        #region Unity_Methodes

        /// <summary>
        /// Подписывается на сервис и строит список чатов.
        /// </summary>
        protected override void Ready()
        {
            base.Ready();

            MessengerService service = MessengerService.I;
            service.OnMessageSent += MessageSent;
            service.OnChatAdded += AddChatView;
            service.OnChatVariantsChanged += ChatVariantsChanged;
            service.OnCompanionTypingStarted += CompanionTypingStarted;

            foreach (MessengerService.Chat chat in service.ChatsList)
            {
                AddChatView(chat);
            }

            RefreshTyping();
        }

        /// <summary>
        /// Отписывается от сервиса.
        /// </summary>
        private void OnDestroy()
        {
            MessengerService service = MessengerService.I;

            if (service == null)
            {
                return;
            }

            service.OnMessageSent -= MessageSent;
            service.OnChatAdded -= AddChatView;
            service.OnChatVariantsChanged -= ChatVariantsChanged;
            service.OnCompanionTypingStarted -= CompanionTypingStarted;
        }

        #endregion

        #region Public_Methodes

        /// <summary>
        /// Отмечает чат собеседника непрочитанным.
        /// </summary>
        /// <param name="nickname">Ник собеседника.</param>
        public void ShowNotification(string nickname)
        {
            // The story keeps this window after it may have been closed; a destroyed window
            // has nothing left to mark.
            if (this == null)
            {
                return;
            }

            foreach (MessengerService.Chat chat in MessengerService.I.ChatsList)
            {
                if (chat.To != null && chat.To.Nickname == nickname)
                {
                    unreadChats.Add(chat);
                }
            }

            RefreshChatViews();
        }

        /// <summary>
        /// Есть ли непрочитанный чат.
        /// </summary>
        public bool IsNotified()
        {
            return unreadChats.Count > 0;
        }

        #endregion

        #region Private_Methodes

        /// <summary>
        /// Добавляет кнопку чата.
        /// </summary>
        private void AddChatView(MessengerService.Chat chat)
        {
            if (chat == null || chatViews.ContainsKey(chat))
            {
                return;
            }

            GameObject view = Instantiate(chatButtonTemplate, chatsContainer);
            view.name = "Chat_" + chat.To.Nickname;
            view.SetActive(true);

            UiScope scope = view.GetComponent<UiScope>();
            scope.Text("Nickname").text = chat.To.Nickname;
            scope.Image("Avatar").sprite = chat.To.Avatar;
            view.GetComponent<Button>().onClick.AddListener(() => OpenChat(chat));

            chatViews.Add(chat, scope);
            RefreshChatViews();
        }

        /// <summary>
        /// Открывает чат и отмечает его прочитанным.
        /// </summary>
        private void OpenChat(MessengerService.Chat chat)
        {
            openChat = chat;
            unreadChats.Remove(chat);
            RefreshChatViews();

            ClearViews(messageViews);

            foreach (MessengerService.ChatMessage message in chat.Messages)
            {
                AddMessageView(message);
            }

            RefreshVariants();
            RefreshTyping();
        }

        /// <summary>
        /// Показывает точку непрочитанного и выбранный чат.
        /// </summary>
        private void RefreshChatViews()
        {
            foreach (KeyValuePair<MessengerService.Chat, UiScope> pair in chatViews)
            {
                pair.Value.Get("Unread").SetActive(unreadChats.Contains(pair.Key));
                pair.Value.Get("Selected").SetActive(pair.Key == openChat);
            }
        }

        /// <summary>
        /// Добавляет сообщение открытого чата снизу.
        /// </summary>
        private void AddMessageView(MessengerService.ChatMessage message)
        {
            GameObject view = Instantiate(message.IsMine ? myMessageTemplate : companionMessageTemplate, messagesContainer);
            view.SetActive(true);

            UiScope scope = view.GetComponent<UiScope>();
            scope.Text("Sender").text = message.IsMine ? "Я" : message.From?.Nickname;
            scope.Text("Message").text = message.Message;

            ChatBubbleSize bubbleSize = view.GetComponentInChildren<ChatBubbleSize>(true);

            if (bubbleSize != null)
            {
                bubbleSize.ForceUpdate();
            }

            messageViews.Add(view);
        }

        /// <summary>
        /// Перестраивает кнопки вариантов ответа открытого чата.
        /// </summary>
        private void RefreshVariants()
        {
            ClearViews(variantViews);

            if (openChat == null)
            {
                return;
            }

            MessengerService.Chat chat = openChat;

            foreach (MessengerService.ChatMessageVariant variant in MessengerService.I.GetAvailableMessageVariants(chat))
            {
                GameObject view = Instantiate(variantButtonTemplate, variantsContainer);
                view.name = "Variant_" + variant.Id;
                view.SetActive(true);
                view.GetComponent<UiScope>().Text("Label").text = variant.Message;
                view.GetComponent<Button>().onClick.AddListener(() => MessengerService.I.SendMessageVariant(chat, variant));
                variantViews.Add(view);
            }
        }

        /// <summary>
        /// Показывает строку набора, пока собеседник открытого чата печатает.
        /// </summary>
        private void RefreshTyping()
        {
            bool typing = openChat != null && openChat.CompanionIsTyping;
            typingText.gameObject.SetActive(typing);

            if (typing)
            {
                typingText.text = openChat.To.Nickname + " печатает...";
            }
        }

        /// <summary>
        /// Убирает созданные элементы сразу из раскладки и уничтожает их.
        /// </summary>
        private static void ClearViews(List<GameObject> views)
        {
            foreach (GameObject view in views)
            {
                view.SetActive(false);
                Destroy(view);
            }

            views.Clear();
        }

        /// <summary>
        /// Новое сообщение в чате.
        /// </summary>
        private void MessageSent(MessengerService.Chat chat, MessengerService.ChatMessage message)
        {
            if (chat != openChat)
            {
                return;
            }

            AddMessageView(message);
            RefreshTyping();
        }

        /// <summary>
        /// Изменились варианты ответа чата.
        /// </summary>
        private void ChatVariantsChanged(MessengerService.Chat chat)
        {
            if (chat != openChat)
            {
                return;
            }

            RefreshVariants();
            RefreshTyping();
        }

        /// <summary>
        /// Собеседник начал печатать.
        /// </summary>
        private void CompanionTypingStarted(MessengerService.Chat chat)
        {
            if (chat == openChat)
            {
                RefreshTyping();
            }
        }

        #endregion
    }
}
