/*
 * Keeps the messenger's chats and drives their scripted dialogue. Each chat holds a message
 * history and a list of steps whose variants the player can pick from. Picking a variant through
 * SendMessageVariant adds the player's message, completes the current step and blocks further
 * choices until a companion reply arrives. ReceiveCompanionMessage queues replies, and a single
 * coroutine plays them in order with a typing delay, then moves the chat to the step index given
 * with the reply; OpenMessageStep jumps to a step directly. UI code follows changes through the
 * Action callbacks, chiefly OnMessageSent, OnChatAdded and OnChatVariantsChanged.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Core.Foundation;
using UnityEngine;

namespace Game.Windows
{
    public class MessengerService : SingletonManaged<MessengerService>
    {
        [Serializable]
        public class Friend
        {
            public string Nickname;
            public Sprite Avatar;
        }

        [Serializable]
        public class ChatMessage
        {
            /// <summary>
            /// True for messages the player sent; SendMessage sets it when no sender is given, and
            /// From is then null.
            /// </summary>
            public bool IsMine;
            public Friend From;
            public string Message;
        }

        [Serializable]
        public class ChatMessageVariant
        {
            public string Id;
            public string Message;
            /// <summary>
            /// Set once the player picks this variant; sent variants drop out of
            /// GetAvailableMessageVariants and are what WasMessageVariantSent looks for.
            /// </summary>
            public bool WasSent;
        }

        [Serializable]
        public class ChatMessageStep
        {
            public string Id;
            public List<ChatMessageVariant> MyMessageVariants = new List<ChatMessageVariant>();
            /// <summary>
            /// Set when any variant of this step is sent, which closes the step to further choices
            /// even if other variants remain unsent.
            /// </summary>
            public bool Completed;
        }

        [Serializable]
        public class Chat
        {
            public Friend To;
            public List<ChatMessage> Messages;
            public List<ChatMessageStep> Steps;
            /// <summary>
            /// Index into Steps of the step whose variants are offered; any value outside the list
            /// means there is no current step, so nothing is offered.
            /// </summary>
            public int CurrentStepIndex;
            /// <summary>
            /// While true no variants are offered; set on sending a variant or queueing a reply,
            /// cleared when the last queued reply for this chat is shown or by OpenMessageStep.
            /// </summary>
            public bool WaitingForCompanionResponse;
            public bool CompanionIsTyping;
        }

        /// <summary>
        /// One queued companion reply: the chat, its text, and the step to make current once it is
        /// shown, or a negative value to keep the current step.
        /// </summary>
        private class CompanionMessageRequest
        {
            public Chat Chat;
            public string Message;
            public int NextStepIndex;
        }

        [SerializeField]
        private List<Chat> Chats = new List<Chat>();
        [SerializeField]
        private float companionTypingDelay = 1.2f;

        public IReadOnlyList<Chat> ChatsList => Chats;
        public Action<Chat, ChatMessage> OnMessageSent;
        public event Action<Chat, ChatMessageVariant> OnMessageVariantSent;
        public Action<Chat> OnChatAdded;
        public Action<Chat> OnChatVariantsChanged;
        public Action<Chat> OnCompanionTypingStarted;
        public Sprite AvatarMom;
        public Sprite AvatarMax;
        public Sprite AvatarSister;
        public Sprite AvatarNone;
        /// <summary>
        /// True while the reply coroutine runs, so further ReceiveCompanionMessage calls only
        /// enqueue instead of starting a second coroutine.
        /// </summary>
        private bool isProcessingCompanionMessages;
        private Queue<CompanionMessageRequest> companionMessageQueue = new Queue<CompanionMessageRequest>();

        protected override void Ready()
        {
            // Paired with the removal in OnDestroy so the handler does not stay attached to the
            // event after the object is destroyed.
            OnMessageVariantSent += TestMessageVariantHandler;
        }

        protected override void OnDestroy()
        {
            OnMessageVariantSent -= TestMessageVariantHandler;
            base.OnDestroy();
        }

        /// <summary>
        /// Fills five sample chats. Each SendMessage call targets the chat added last, so the
        /// fourth chat gets no messages because the fifth is added right after it. Passing chat.To
        /// makes a companion message, and null makes the player's.
        /// </summary>
        public void TestData()
        {
            AddChat(new Friend() { Nickname = "Даша(Сестра)", Avatar = AvatarSister});
            var chat = Chats[Chats.Count-1];
            SendMessage(chat, chat.To, "Ты дома?");
            SendMessage(chat, null, "Почти");
            SendMessage(chat, chat.To, "Это значит нет?");
            SendMessage(chat, null, "Это значит философски почти");
            SendMessage(chat, chat.To, "Мама спрашивает, ел ли ты.");
            SendMessage(chat, null, "Она уже спрашивала");
            SendMessage(chat, chat.To, "Она не верит твоему ответу.");
            SendMessage(chat, chat.To, "И правильно делает.");
            SendMessage(chat, null, "Вы что, семейный античит включили?");

            AddChat(new Friend() { Nickname = "Мама", Avatar = AvatarMom});
            var chatMom = Chats[Chats.Count-1];
            SendMessage(chatMom, chatMom.To, "Денис, ты ел?");
            SendMessage(chatMom, null, "Да, мам");
            SendMessage(chatMom, chatMom.To, "Что именно?");
            SendMessage(chatMom, null, "Кофе");
            SendMessage(chatMom, chatMom.To, "Кофе — это не еда.");
            SendMessage(chatMom, chatMom.To, "Я оставила тебе суп. Только не грей его прямо в кастрюле, как в прошлый раз.");
            SendMessage(chatMom, null, "Я программист, я умею греть суп");
            SendMessage(chatMom, chatMom.To, "Ты в прошлый раз грел ложку вместе с супом.");

            AddChat(new Friend() { Nickname = "Катя PM", Avatar = AvatarNone});
            var chatWork = Chats[Chats.Count-1];
            SendMessage(chatWork, chatWork.To, "Привет! Как там билд?");
            SendMessage(chatWork, null, "Собирается");
            SendMessage(chatWork, chatWork.To, "Это хорошо или плохо?");
            SendMessage(chatWork, null, "Это стадия отрицания");
            SendMessage(chatWork, chatWork.To, "QA пишет, что кнопка иногда нажимается два раза.");
            SendMessage(chatWork, null, "Это не баг, это энтузиазм кнопки.");
            SendMessage(chatWork, chatWork.To, "Я так и передам платформе.");
            SendMessage(chatWork, null, "Нет, не надо");
            SendMessage(chatWork, chatWork.To, "Поздно. Уже звучит как feature.");
            SendMessage(chatWork, chatWork.To, "Но серьёзно, можешь сегодня поправить?");

            AddChat(new Friend() { Nickname = "Макс", Avatar = AvatarMax});
            AddChat(new Friend() { Nickname = "Неизвестный", Avatar = AvatarNone});
            var chatHacker = Chats[Chats.Count-1];
            SendMessage(chatHacker, chatHacker.To, "Здравствуйте.");
            SendMessage(chatHacker, null, "Здравствуйте, кто это?");
            SendMessage(chatHacker, chatHacker.To, "Служба безопасности вашего аккаунта.");
            SendMessage(chatHacker, null, "Какого аккаунта?");
            SendMessage(chatHacker, chatHacker.To, "Того самого.");
            SendMessage(chatHacker, chatHacker.To, "Мы зафиксировали подозрительную активность, связанную с овощным контентом.");
            SendMessage(chatHacker, null, "Что значит овощным контентом?");
            SendMessage(chatHacker, chatHacker.To, "Не переживайте. Мы можем помочь удалить следы до проверки.");
            SendMessage(chatHacker, null, "Какие еще следы?");
            SendMessage(chatHacker, chatHacker.To, "Для подтверждения личности отправьте код, который сейчас придет.");
            SendMessage(chatHacker, chatHacker.To, "Только быстро. У вас осталось мало времени.");
        }

        public void TestCompanionResponse()
        {
            // With no chats there is nothing to reply in; otherwise a reply is queued in the first
            // chat and step 1 becomes current once it is shown.
            if (Chats.Count == 0)
                return;

            ReceiveCompanionMessage(Chats[0], "Тестовый ответ собеседника", 1);
        }

        /// <summary>
        /// Starts a chat with an empty history and no steps, at step 0 and not waiting. friend must
        /// not be null because its Nickname is logged, and listeners get the new chat, which is the
        /// last in the list.
        /// </summary>
        public void AddChat(Friend friend)
        {
            Chats.Add(new Chat()
            {
                To = friend,
                Messages = new List<ChatMessage>(),
                Steps = new List<ChatMessageStep>(),
                CurrentStepIndex = 0,
                WaitingForCompanionResponse = false,
                CompanionIsTyping = false
            });
            Debug.Log("Added chat with " + friend.Nickname);
            OnChatAdded?.Invoke(Chats[Chats.Count - 1]);
        }

        /// <summary>
        /// Same as the overload below, with the sender and text arguments in the other order.
        /// </summary>
        public void SendMessage(Chat chat, string message, Friend friend)
        {
            SendMessage(chat, friend, message);
        }

        /// <summary>
        /// A null friend marks the message as the player's. The message only goes into the history
        /// and to OnMessageSent; steps and waiting flags stay as they are.
        /// </summary>
        public void SendMessage(Chat chat, Friend friend, string message)
        {
            ChatMessage chatMessage = new ChatMessage()
            {
                IsMine = friend == null,
                From = friend,
                Message = message
            };
            chat.Messages.Add(chatMessage);
            OnMessageSent?.Invoke(chat, chatMessage);
        }

        /// <summary>
        /// Appends a step holding a new list of the given variants and returns its index, usable as
        /// CurrentStepIndex or as a reply's nextStepIndex; the first step added to a new chat
        /// returns 0, and a null chat returns -1. The variant objects stay shared with the caller,
        /// so a later WasSent change is visible through the caller's references.
        /// </summary>
        public int AddMessageStep(Chat chat, string id, params ChatMessageVariant[] variants)
        {
            if (chat == null)
                return -1;

            if (chat.Steps == null)
                chat.Steps = new List<ChatMessageStep>();

            chat.Steps.Add(new ChatMessageStep()
            {
                Id = id,
                MyMessageVariants = new List<ChatMessageVariant>(variants)
            });

            OnChatVariantsChanged?.Invoke(chat);
            return chat.Steps.Count - 1;
        }

        /// <summary>
        /// Searches every step, not only the current one, for a sent variant with this id.
        /// </summary>
        public bool WasMessageVariantSent(Chat chat, string id)
        {
            if (chat.Steps == null)
                return false;

            foreach (var step in chat.Steps)
            {
                if (step.MyMessageVariants == null)
                    continue;

                if (step.MyMessageVariants.Exists(variant => variant.Id == id && variant.WasSent))
                    return true;
            }

            return false;
        }

        /// <summary>
        /// Returns nothing while a reply is pending, when CurrentStepIndex is out of range or once
        /// the step is completed; otherwise returns a new list of the step's unsent variants. After
        /// SendMessageVariant completes a step, that step offers nothing more.
        /// </summary>
        public IReadOnlyList<ChatMessageVariant> GetAvailableMessageVariants(Chat chat)
        {
            if (chat == null || chat.WaitingForCompanionResponse || chat.Steps == null)
                return Array.Empty<ChatMessageVariant>();

            ChatMessageStep currentStep = GetCurrentStep(chat);
            if (currentStep == null || currentStep.Completed || currentStep.MyMessageVariants == null)
                return Array.Empty<ChatMessageVariant>();

            return currentStep.MyMessageVariants.FindAll(variant => !variant.WasSent);
        }

        /// <summary>
        /// Accepts only an unsent variant that belongs to the current open step, matched by
        /// reference. Example: with steps [A, B] at index 0, sending a variant of A marks it sent,
        /// completes A and sets the waiting flag, so nothing is offered until something moves the
        /// chat on, for instance ReceiveCompanionMessage(chat, text, 1) making B current.
        /// </summary>
        public void SendMessageVariant(Chat chat, ChatMessageVariant variant)
        {
            if (chat == null || variant == null || variant.WasSent)
                return;

            ChatMessageStep currentStep = GetCurrentStep(chat);
            if (currentStep == null || currentStep.Completed || !currentStep.MyMessageVariants.Contains(variant))
                return;

            variant.WasSent = true;
            currentStep.Completed = true;
            chat.WaitingForCompanionResponse = true;
            // The player's text goes through SendMessage first, so OnMessageSent listeners see it
            // before OnMessageVariantSent and the variant refresh fire.
            SendMessage(chat, null, variant.Message);
            OnMessageVariantSent?.Invoke(chat, variant);
            OnChatVariantsChanged?.Invoke(chat);
        }

        /// <summary>
        /// Blocks variants at once and queues the reply; nextStepIndex defaults to -1, which keeps
        /// the current step after delivery. A coroutine is started only if none is running, and a
        /// running one picks up the new request because its loop checks the queue again on each
        /// pass.
        /// </summary>
        public void ReceiveCompanionMessage(Chat chat, string message, int nextStepIndex = -1)
        {
            if (chat == null)
                return;

            chat.WaitingForCompanionResponse = true;
            OnChatVariantsChanged?.Invoke(chat);
            companionMessageQueue.Enqueue(new CompanionMessageRequest()
            {
                Chat = chat,
                Message = message,
                NextStepIndex = nextStepIndex
            });

            if (!isProcessingCompanionMessages)
                StartCoroutine(ProcessCompanionMessagesRoutine());
        }

        /// <summary>
        /// Opens a step without a reply: clears the waiting and typing flags and, for a
        /// non-negative index, makes that step current. A negative index only reopens choices on
        /// the current step, and replies still queued for the chat stay in the queue.
        /// </summary>
        public void OpenMessageStep(Chat chat, int stepIndex)
        {
            if (chat == null)
                return;

            chat.WaitingForCompanionResponse = false;
            chat.CompanionIsTyping = false;

            if (stepIndex >= 0)
                chat.CurrentStepIndex = stepIndex;

            OnChatVariantsChanged?.Invoke(chat);
        }

        /// <summary>
        /// Plays queued replies one at a time, each with its own typing delay, across all chats.
        /// Example: with the default 1.2 s delay and two queued replies, the second appears about
        /// 2.4 s after the first typing starts.
        /// </summary>
        private IEnumerator ProcessCompanionMessagesRoutine()
        {
            isProcessingCompanionMessages = true;

            while (companionMessageQueue.Count > 0)
            {
                CompanionMessageRequest request = companionMessageQueue.Dequeue();
                // A request without a chat is dropped with no delay.
                if (request.Chat == null)
                    continue;

                request.Chat.CompanionIsTyping = true;
                OnCompanionTypingStarted?.Invoke(request.Chat);
                yield return new WaitForSeconds(Mathf.Max(0f, companionTypingDelay));

                request.Chat.CompanionIsTyping = false;
                SendMessage(request.Chat, request.Chat.To, request.Message);
                // The current request has already been dequeued, so this stays true only if
                // another reply for the same chat is still waiting behind it.
                request.Chat.WaitingForCompanionResponse = HasQueuedCompanionMessageFor(request.Chat);

                if (request.NextStepIndex >= 0)
                    request.Chat.CurrentStepIndex = request.NextStepIndex;

                OnChatVariantsChanged?.Invoke(request.Chat);
            }

            // Cleared only once the queue is empty, so the next ReceiveCompanionMessage starts a
            // new coroutine.
            isProcessingCompanionMessages = false;
        }

        private bool HasQueuedCompanionMessageFor(Chat chat)
        {
            foreach (CompanionMessageRequest request in companionMessageQueue)
            {
                if (request.Chat == chat)
                    return true;
            }

            return false;
        }

        private ChatMessageStep GetCurrentStep(Chat chat)
        {
            // Null for a missing step list or any index outside 0..Count-1, which callers treat as
            // having no step to offer or send from.
            if (chat.Steps == null || chat.CurrentStepIndex < 0 || chat.CurrentStepIndex >= chat.Steps.Count)
                return null;

            return chat.Steps[chat.CurrentStepIndex];
        }

        private void TestMessageVariantHandler(Chat chat, ChatMessageVariant variant)
        {
            // Only this one variant id is logged; every other variant is ignored.
            if (variant.Id != "test1_yes")
                return;

            Debug.Log("Test handler: player selected '" + variant.Id + "' in chat with " + chat.To.Nickname);
        }
    }
}
