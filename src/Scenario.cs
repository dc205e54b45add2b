/*
 * Plays a scripted messenger story and its endings. Ready subscribes to post and photo removal
 * events and starts two coroutines that run side by side: Scenario1 plays the conversation, and
 * CheckBedEnd waits for the suspicion ending. The conversation locks the window system to the
 * messenger and waits for that window to take focus. It then plays two chats one step at a time,
 * and each step blocks until the player sends a reply variant in that chat. Missions are created
 * between dialogue blocks, and removal events turn into mission progress or a mistake penalty.
 */
using System;
using System.Collections;
using System.Linq;
using UnityEngine;
using Game;
using Game.Windows;
using _Game.Code.Runtime.Game.Mission;

public class Scenario : Core.Lifecycle.ManagedBehaviour
{
    /// <summary>
    /// Shown for six seconds at the start of Scenario1 and then hidden, before the first sound
    /// plays.
    /// </summary>
    [SerializeField] private GameObject runWidows;
    /// <summary>
    /// Activated only by CheckBedEnd, once MissionController reports the suspicion ending.
    /// </summary>
    [SerializeField] private GameObject bedEnd;
    [SerializeField] private int deletedYPostsBeforeCaptcha = 2;

    private int deletedYPosts;

    /// <summary>
    /// Each subscription is made only when its service instance exists, and OnDestroy removes them
    /// with the same checks. Both coroutines start here and nothing links them, so the ending can
    /// fire while the conversation is still running.
    /// </summary>
    protected override void Ready()
    {
        if (YSiteService.I != null)
            YSiteService.I.OnPostRemoved += OnYPostRemoved;

        if (InstaSiteService.I != null)
            InstaSiteService.I.OnPhotoRemoved += OnInstaPhotoRemoved;

        StartCoroutine(Scenario1());
        StartCoroutine(CheckBedEnd());
    }

    /// <summary>
    /// WaitUntil checks IsSuspicionEnd once per frame. After that the "End" sound plays, and 15
    /// seconds later the windows are locked to WindowType.None and bedEnd is shown; Scenario1 is
    /// not stopped here.
    /// </summary>
    private IEnumerator CheckBedEnd()
    {
        yield return new WaitUntil(() => MissionController.I.IsSuspicionEnd);

        AudioManager.I.Play("End");
        yield return new WaitForSeconds(15f);
        WindowSystem.I.LockToWindow(WindowType.None);
        bedEnd.SetActive(true);
    }

    /// <summary>
    /// UnlockWindows runs whenever the window system still exists, so any lock set by either
    /// coroutine does not outlive this object.
    /// </summary>
    private void OnDestroy()
    {
        if (YSiteService.I != null)
            YSiteService.I.OnPostRemoved -= OnYPostRemoved;

        if (InstaSiteService.I != null)
            InstaSiteService.I.OnPhotoRemoved -= OnInstaPhotoRemoved;

        if (WindowSystem.I != null)
            WindowSystem.I.UnlockWindows();
    }

    public IEnumerator Scenario1()
    {
        runWidows.SetActive(true);
        yield return new WaitForSeconds(6f);
        runWidows.SetActive(false);
        AudioManager.I.Play("RunWindows");
        MessengerService.I.TestData();

        yield return new WaitForSeconds(3f);
        // The lock is set before the wait below, so the wait ends only once the messenger window
        // has taken focus.
        WindowSystem.I.LockToWindow(WindowType.Messenger);

        yield return new WaitUntil(() => WindowSystem.I.FocusWindow != null &&
                                         WindowSystem.I.FocusWindow is MessengerWindow);

        var messenger = WindowSystem.I.FocusWindow as MessengerWindow;
        // If the focused window cannot be cast or no chat has this nickname, the windows are
        // unlocked and the whole story ends here, so no later chat or mission starts.
        if (messenger == null || !TryFindChat("Мама", out var momChat))
        {
            WindowSystem.I.UnlockWindows();
            yield break;
        }

        yield return new WaitForSeconds(2f);
        messenger.ShowNotification("Мама");
        yield return AskPlayer(momChat, "mama_test",
            Reply("answer_momid1", "Это был стресс-тест."));

        // AskPlayer fills answer through its callback before it finishes, so answer is already set
        // when this yield returns.
        MessengerService.ChatMessageVariant answer = null;
        yield return AskPlayer(momChat, "mom_start", variant => answer = variant,
            Reply("mom_ate", "Да, я нормально поел"),
            Reply("mom_later", "Поем чуть позже"),
            Reply("mom_soup", "Где именно суп?"));

        yield return new WaitForSeconds(1f);
        // Stays empty for any id the switch does not list, and then the follow-up message and its
        // wait below are skipped.
        var momAnswer = string.Empty;
        switch (answer.Id)
        {
            case "mom_ate":
                momAnswer = "Ну хорошо. Но суп всё равно съешь потом.";
                break;
            case "mom_later":
                momAnswer = "Через 10 минут проверю.";
                break;
            case "mom_soup":
                momAnswer = "В холодильнике, на второй полке.";
                break;
        }

        if (!string.IsNullOrEmpty(momAnswer))
        {
            MessengerService.I.ReceiveCompanionMessage(momChat, momAnswer);
            // Finishes only when OnMessageSent reports this exact text from the companion (not
            // IsMine) in momChat.
            yield return WaitForCompanionMessage(momChat, momAnswer);
        }


        WindowSystem.I.UnlockWindows();
        AudioManager.I.PlayMusic("MainMusic", true);

        // If this chat is missing, the story stops with the windows already unlocked.
        if (!TryFindChat("Макс", out var maxChat))
            yield break;

        messenger.ShowNotification("Макс");
        // These lines are sent at once through SendMessage with chat.To as the sender, so no reply
        // step is attached and nothing waits for them.
        SendCompanionMessagesNow(maxChat,
            "Бро",
            "Ты видел новости?");

        yield return AskPlayer(maxChat, "max_news",
            Reply("answer_id1", "Нет, я только проснулся"));

        // From here on, each block adds the reply step first and then delivers the companion
        // lines. Only the last line carries the step index, so the replies show up after the whole
        // block.
        yield return AskAfterCompanionMessages(maxChat, "max_old_posts",
            Replies(Reply("answer_id2", "За какие ещё посты?")),
            "Повезло. Я бы тоже хотел не видеть.",
            "Короче, теперь за старые посты могут быть проблемы.");

        yield return AskAfterCompanionMessages(maxChat, "max_carrot_meme",
            Replies(Reply("answer_id3", "Какой из 48?")),
            "Помнишь мем с морковкой?");

        yield return AskAfterCompanionMessages(maxChat, "friend_start",
            Replies(
                Reply("friend_panic", "Я в панике"),
                Reply("friend_help", "Ого, пойду удалять"),
                Reply("friend_calm", "Спокойно, сейчас разберёмся")),
            "Вот именно.",
            "Удаляй всё, что хоть немного оранжевое.");

        // Removal events sent through HandleRemovedMissionTarget are what move the mission toward
        // completion. The story waits here until it is complete.
        MissionController.I.CreateMission("Carrot");
        yield return new WaitUntil(() => MissionController.I.IsMissionCompleted("Carrot"));
        AudioManager.I.Play("CrossOut");
        messenger.ShowNotification("Макс");
        yield return AskAfterCompanionMessages(maxChat, "max_carrot_mission2",
            Replies(Reply("answer_id4", "Удалял оранжевую улику)))")),
            "Ты куда пропал?");

        yield return AskAfterCompanionMessages(maxChat, "max_popovich_remember",
            Replies(
                Reply("max_popovich_no", "Нет"),
                Reply("max_popovich_definitely_no", "Точно нет")),
            "Помнишь доктора Поповича?");

        yield return AskAfterCompanionMessages(maxChat, "max_popovich_medicine",
            Replies(
                Reply("max_popovich_forget", "Я хотел забыть..."),
                Reply("max_popovich_no_salads", "Я с тех пор не ем салаты")),
            "Ну, того, с народной ректальной огуречной медициной.");

        yield return AskAfterCompanionMessages(maxChat, "max_cucumber_ban",
            Replies(
                Reply("max_cucumber_again", "Что, опять?!"),
                Reply("max_cucumber_posts", "Кажется, я постил что-то с огурцами...")),
            "Короче, ему дали 11 суток, а всё, что связано с огурцами, объявили вне закона!");

        yield return AskAfterCompanionMessages(maxChat, "max_cucumber_hurry",
            Replies(Reply("max_cucumber_search", "Что происходит... Пойду искать.")),
            "Ты только поспеши — говорят, они очень быстро находят «запрещёнку» в соцсетях. Ты же не хочешь, чтобы за тобой пришли?");

        // This mission is not awaited here: the joke dialogue that follows runs while it is open,
        // and completion is only checked further down.
        MissionController.I.CreateMission("Cucumber");

        yield return new WaitForSeconds(3f);
        messenger.ShowNotification("Макс");
        yield return AskAfterCompanionMessages(maxChat, "max_cucumber_joke_urgent",
            Replies(
                Reply("max_cucumber_joke_aa", "аа??"),
                Reply("max_cucumber_joke_what", "Что!?")),
            "СРОЧНО! БРОСАЙ ВСЕ И СЛУШАЙ");

        yield return AskAfterCompanionMessages(maxChat, "max_cucumber_joke_sitting",
            Replies(
                Reply("max_cucumber_joke_yes", "да"),
                Reply("max_cucumber_joke_what_happened", "Да что случилось!?")),
            "Сидишь?");

        yield return AskAfterCompanionMessages(maxChat, "max_cucumber_joke_news",
            Replies(Reply("max_cucumber_joke_no_time", "НЕТ Я НЕ УСПЕВАЮ С ЭТИМИ УДАЛЕНИЯМИ ПОСТОВ!")),
            "Не видел новости?");

        yield return AskAfterCompanionMessages(maxChat, "max_cucumber_joke_stinky",
            Replies(
                Reply("max_cucumber_joke_no_time_short", "Чел, у меня нет на это времени!"),
                Reply("max_cucumber_joke_smile", "=))")),
            "Ладно, я расскажу. Там сказали, что ты вонючка.");

        // If the player finished the mission during the joke dialogue, this wait passes on its
        // first check.
        yield return new WaitUntil(() => MissionController.I.IsMissionCompleted("Cucumber"));
        AudioManager.I.Play("CrossOut");
        messenger.ShowNotification("Макс");
        yield return AskAfterCompanionMessages(maxChat, "max_cabbage_origin",
            Replies(
                Reply("max_cabbage_what", "Что?"),
                Reply("max_cabbage_scientist", "Меня вырастил из пробирки обезумевший учёный")),
            "Тебя родители нашли в капусте или аист принёс?");

        yield return AskAfterCompanionMessages(maxChat, "max_cabbage_foundling",
            Replies(Reply("max_cabbage_silence", "...")),
            "В любом случае ты подкидыш. ))");

        yield return AskAfterCompanionMessages(maxChat, "max_cabbage_banned",
            Replies(Reply("max_cabbage_why", "ЗА ЧТО?!")),
            "В общем, о капусте. Её запретили.");

        yield return AskAfterCompanionMessages(maxChat, "max_cabbage_delete",
            Replies(Reply("max_cabbage_idiotism", "Вот бы запретили идиотизм...")),
            "Это многослойная история, долго рассказывать. Но ты уже знаешь, что делать, — срочно удаляй посты!");

        MissionController.I.CreateMission("Cabbage");

        yield return new WaitUntil(() => MissionController.I.IsMissionCompleted("Cabbage"));
        AudioManager.I.Play("CrossOut");
        messenger.ShowNotification("Макс");
        yield return AskAfterCompanionMessages(maxChat, "max_final_news",
            Replies(Reply("max_final_confused", "...?")),
            "Последние новости! Государство Цензории что-то там напутали с очередным запретом и случайно запретили...");

        yield return AskAfterCompanionMessages(maxChat, "max_final_forbidden",
            Replies(Reply("max_final_what_forbidden", "ДА ЧТО ЗАПРЕТИЛИ!?")),
            "Запретили....");

        yield return AskAfterCompanionMessages(maxChat, "max_final_self",
            Replies(Reply("max_final_question_marks", "???")),
            "Себя!)");

        yield return AskAfterCompanionMessages(maxChat, "max_final_freedom",
            Replies(Reply("max_final_won_question", "Мы победили..?")),
            "Да! Теперь мы свободны. Соцсети свободны. Запреты не работают и можно снова постить что хочешь!");

        MessengerService.I.ReceiveCompanionMessage(maxChat, "Мы победили, бро)");
        yield return WaitForCompanionMessage(maxChat, "Мы победили, бро)");

        // This is the same lock that CheckBedEnd applies before showing its ending.
        WindowSystem.I.LockToWindow(WindowType.None);
    }

    private IEnumerator AskPlayer(MessengerService.Chat chat, string stepId,
        params MessengerService.ChatMessageVariant[] variants)
    {
        // Passes a null callback, so the chosen variant is not returned to the caller.
        yield return AskPlayer(chat, stepId, null, variants);
    }

    /// <summary>
    /// The step is opened straight away, with no companion messages before it. The index returned
    /// by AddMessageStep is what OpenMessageStep needs.
    /// </summary>
    private IEnumerator AskPlayer(MessengerService.Chat chat, string stepId,
        Action<MessengerService.ChatMessageVariant> onSelected,
        params MessengerService.ChatMessageVariant[] variants)
    {
        var stepIndex = MessengerService.I.AddMessageStep(chat, stepId, variants);
        MessengerService.I.OpenMessageStep(chat, stepIndex);
        yield return WaitForMessageVariant(chat, onSelected);
    }

    /// <summary>
    /// Unlike AskPlayer, the step is not opened here. Its index is handed to the last companion
    /// message, which delivers it.
    /// </summary>
    private IEnumerator AskAfterCompanionMessages(MessengerService.Chat chat, string stepId,
        MessengerService.ChatMessageVariant[] variants, params string[] companionMessages)
    {
        var stepIndex = MessengerService.I.AddMessageStep(chat, stepId, variants);
        ReceiveCompanionMessages(chat, stepIndex, companionMessages);
        yield return WaitForMessageVariant(chat);
    }

    /// <summary>
    /// Returns the first chat whose recipient's nickname equals the given string exactly, skipping
    /// chats with a null To. When none matches, chat is null and the result is false.
    /// </summary>
    private static bool TryFindChat(string nickname, out MessengerService.Chat chat)
    {
        chat = MessengerService.I.ChatsList.FirstOrDefault(item => item.To != null && item.To.Nickname == nickname);
        return chat != null;
    }

    private static void SendCompanionMessagesNow(MessengerService.Chat chat, params string[] messages)
    {
        foreach (var message in messages)
            MessengerService.I.SendMessage(chat, chat.To, message);
    }

    /// <summary>
    /// Only Id and Message are set. The Id is what callers compare against, as in the switch in
    /// Scenario1.
    /// </summary>
    private static MessengerService.ChatMessageVariant Reply(string id, string message)
    {
        return new MessengerService.ChatMessageVariant
        {
            Id = id,
            Message = message
        };
    }

    /// <summary>
    /// Lets a variant array come before the params string[] companion lines in
    /// AskAfterCompanionMessages, because only the last parameter can be params.
    /// </summary>
    private static MessengerService.ChatMessageVariant[] Replies(params MessengerService.ChatMessageVariant[] variants)
    {
        return variants;
    }

    private void OnYPostRemoved(YSiteService.Post post)
    {
        // A null post gives a null missionId, which is still passed on.
        HandleRemovedMissionTarget(post?.MissionId);
    }

    private void OnInstaPhotoRemoved(InstaSiteService.Photo photo)
    {
        HandleRemovedMissionTarget(photo?.MissionId);
    }

    /// <summary>
    /// For three messages the step indexes are -1, -1 and nextStepIndex. With no messages,
    /// nextStepIndex is never passed on.
    /// </summary>
    private static void ReceiveCompanionMessages(MessengerService.Chat chat, int nextStepIndex, params string[] messages)
    {
        for (var i = 0; i < messages.Length; i++)
        {
            var stepIndex = i == messages.Length - 1 ? nextStepIndex : -1;
            MessengerService.I.ReceiveCompanionMessage(chat, messages[i], stepIndex);
        }
    }

    /// <summary>
    /// Does nothing without a MissionController. Any removal that TryAddMissionProgress rejects
    /// (returns false for) costs a mistake penalty.
    /// </summary>
    private static void HandleRemovedMissionTarget(string missionId)
    {
        if (MissionController.I == null)
            return;

        if (!MissionController.I.TryAddMissionProgress(missionId))
            MissionController.I.AddMistakePenalty();
    }

    /// <summary>
    /// The local handler ignores variants from other chats. The handler is removed before
    /// onSelected runs, so the callback sees the variant that ended the wait.
    /// </summary>
    private IEnumerator WaitForMessageVariant(MessengerService.Chat targetChat,
        Action<MessengerService.ChatMessageVariant> onSelected = null)
    {
        MessengerService.ChatMessageVariant selectedVariant = null;

        void OnVariantSent(MessengerService.Chat chat, MessengerService.ChatMessageVariant variant)
        {
            if (chat != targetChat)
                return;

            selectedVariant = variant;
        }

        MessengerService.I.OnMessageVariantSent += OnVariantSent;
        yield return new WaitUntil(() => selectedVariant != null);
        MessengerService.I.OnMessageVariantSent -= OnVariantSent;

        onSelected?.Invoke(selectedVariant);
    }

    /// <summary>
    /// A message counts only if it is in the target chat, is not null, is not the player's own, and
    /// matches the target text exactly.
    /// </summary>
    private IEnumerator WaitForCompanionMessage(MessengerService.Chat targetChat, string targetMessage)
    {
        var received = false;

        void OnMessageSent(MessengerService.Chat chat, MessengerService.ChatMessage message)
        {
            if (chat != targetChat ||
                message == null ||
                message.IsMine)
            {
                return;
            }

            if (message.Message != targetMessage)
                return;

            received = true;
        }

        MessengerService.I.OnMessageSent += OnMessageSent;
        yield return new WaitUntil(() => received);
        MessengerService.I.OnMessageSent -= OnMessageSent;
    }
}
