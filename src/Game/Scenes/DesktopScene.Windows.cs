/*
 * Builds the desktop's window prefabs in code. WindowFrame makes each window's root under the
 * inactive prefabs holder, with a title bar and a content transform. Each Build method then lays
 * out its own widgets inside that content transform. Finally, Set writes the created objects into
 * the window component's serialized fields by name. Row and button templates are built inside
 * their containers, switched off, and passed in fields named as templates. A field name that does
 * not match the component throws MissingFieldException while the scene is being built.
 */
using Game.Windows;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace Game.Scenes
{
    /// <summary>
    /// The window prefabs: the messenger, the VPN switch, the browser and the modal dialog, each
    /// with the same frame (title bar with its drag input, close button, content area).
    /// </summary>
    public partial class DesktopScene
    {
        #region Windows

        /// <summary>
        /// Высота заголовка окна.
        /// </summary>
        private const float TitleBarHeight = 28f;

        /// <summary>
        /// The messenger: the chat list on the left; on the right the open chat's messages (newest
        /// at the bottom), the typing line and the reply buttons.
        /// </summary>
        private BaseWindow BuildMessengerWindow()
        {
            // The content area gets the full 640-pixel width of the window and its height minus
            // the title bar. The insets below are measured against that area.
            var window = WindowFrame<MessengerWindow>("MessengerWindow", WindowType.Messenger, "Мессенджер", "Messenger",
                new Vector2(640f, 440f), out var content);

            var chats = Node("Chats", content, typeof(Image));
            // The right inset of 460 leaves the chat list 640 - 460 = 180 pixels wide, which
            // matches the 180-pixel left inset of the Chat panel below.
            Stretch(chats, 0f, 0f, 460f, 0f);
            var chatsLayout = StackLayout(chats, TextAnchor.UpperLeft);

            // The zero width in sizeDelta is left to the stack layout, which sets the width of its
            // children. The 44-pixel height stays as written, because the layout does not control
            // height.
            var chatButton = MakeButton("ChatButton", chats.transform, string.Empty);
            chatButton.gameObject.AddComponent<UiScope>();
            ((RectTransform)chatButton.transform).sizeDelta = new Vector2(0f, 44f);
            // Find depends on MakeButton naming its text child "Label". After the rename on the
            // next line, that lookup no longer finds it.
            var nickname = chatButton.transform.Find("Label").GetComponent<TMP_Text>();
            nickname.gameObject.name = "Nickname";
            nickname.gameObject.AddComponent<UiNode>();
            // The left inset of 48 clears the avatar, which spans 6 + 36 = 42 pixels. The right
            // inset of 16 clears the unread dot, which spans 4 + 10 = 14 pixels.
            Stretch(nickname.gameObject, 48f, 0f, 16f, 0f);
            var avatar = Picture("Avatar", chatButton.transform);
            // With raycasts off, clicks on the avatar fall through to the button's own image.
            avatar.raycastTarget = false;
            avatar.gameObject.AddComponent<UiNode>();
            Place(avatar.gameObject, new Vector2(0f, 0.5f), new Vector2(6f, 0f), new Vector2(36f, 36f));
            var unread = Picture("Unread", chatButton.transform, "UnreadDot");
            unread.raycastTarget = false;
            unread.gameObject.AddComponent<UiNode>();
            // With anchor and pivot both at the right-middle edge, the -4 offset keeps the
            // 10-pixel dot 4 pixels inside the button's right edge.
            Place(unread.gameObject, new Vector2(1f, 0.5f), new Vector2(-4f, 0f), new Vector2(10f, 10f));
            unread.gameObject.SetActive(false);
            var selected = Picture("Selected", chatButton.transform, "ChatSelected");
            selected.raycastTarget = false;
            selected.gameObject.AddComponent<UiNode>();
            // A 3-pixel bar over the full 44-pixel height, pinned to the button's left edge.
            Place(selected.gameObject, new Vector2(0f, 0.5f), Vector2.zero, new Vector2(3f, 44f));
            selected.gameObject.SetActive(false);
            // The template is inactive, so the layout group skips it when it stacks the live chat
            // buttons.
            chatButton.gameObject.SetActive(false);
            chatsLayout.spacing = 2f;

            var chat = Node("Chat", content);
            Stretch(chat, 180f, 0f, 0f, 0f);

            var view = Node("MessagesView", chat.transform, typeof(RectMask2D));
            // The bottom inset of 114 leaves room for the reply band (0 to 90) and the typing line
            // (92 to 112) below the message view.
            Stretch(view, 0f, 114f, 0f, 0f);
            var messages = Node("Messages", view.transform);
            Stretch(messages);
            // With LowerLeft alignment and no forced height, the rows gather at the bottom of the
            // view. The RectMask2D on the view clips whatever rises above its top.
            StackLayout(messages, TextAnchor.LowerLeft).spacing = 4f;

            var typing = Label("Typing", chat.transform, string.Empty, 12f);
            // Anchor and pivot are both at the bottom-left, so the line covers y 92 to 112 and x 8
            // to 448. That fits inside the chat panel, which is 640 - 180 = 460 wide.
            Place(typing.gameObject, Vector2.zero, new Vector2(8f, 92f), new Vector2(440f, 20f));

            var variants = Node("Variants", chat.transform);
            // After the stretch, setting the top anchor to 0 with an offset of 90 turns this into
            // a full-width band 90 pixels high along the chat's bottom edge.
            var variantsRect = Stretch(variants);
            variantsRect.anchorMax = new Vector2(1f, 0f);
            variantsRect.offsetMax = new Vector2(0f, 90f);
            StackLayout(variants, TextAnchor.LowerLeft).spacing = 2f;

            var variantButton = MakeButton("VariantButton", variants.transform, string.Empty);
            variantButton.gameObject.AddComponent<UiScope>();
            variantButton.transform.Find("Label").gameObject.AddComponent<UiNode>();
            ((RectTransform)variantButton.transform).sizeDelta = new Vector2(0f, 26f);
            // Like the chat button, this template stays inactive inside the container it serves.
            variantButton.gameObject.SetActive(false);

            Set(window, "chatsContainer", chats.transform);
            Set(window, "chatButtonTemplate", chatButton.gameObject);
            Set(window, "messagesContainer", messages.transform);
            // Both message templates sit inactive inside the messages container, so the stack
            // layout ignores them.
            Set(window, "myMessageTemplate", MessageTemplate("MyMessage", messages.transform, true));
            Set(window, "companionMessageTemplate", MessageTemplate("CompanionMessage", messages.transform, false));
            Set(window, "typingText", typing);
            Set(window, "variantsContainer", variants.transform);
            Set(window, "variantButtonTemplate", variantButton.gameObject);
            return window;
        }

        /// <summary>
        /// The VPN switch: a track (LineOff / LineOn) with the knob CircleOff sliding to CircleOn's
        /// spot, and the connection status below.
        /// </summary>
        private BaseWindow BuildVpnWindow()
        {
            var window = WindowFrame<VPNWindow>("VPNWindow", WindowType.VPN, "VPN-клиент", "VPN", new Vector2(320f, 240f),
                out var content);

            var switchButton = MakeButton("SwitchVPN", content, string.Empty);
            Place(switchButton.gameObject, new Vector2(0.5f, 0.6f), Vector2.zero, new Vector2(120f, 48f));

            // The order of the names fixes the indices read back below: 0 is LineOff, 1 is LineOn,
            // 2 is CircleOff and 3 is CircleOn.
            var parts = new Image[4];
            var names = new[] { "LineOff", "LineOn", "CircleOff", "CircleOn" };

            for (var i = 0; i < parts.Length; i++)
            {
                // Each sprite is named "Vpn" plus the part name, for example "VpnCircleOn".
                parts[i] = Picture(names[i], switchButton.transform, "Vpn" + names[i]);
                parts[i].raycastTarget = false;
                // Indices 0 and 1 are the track, centred at zero and 100 by 20 pixels. Index 2 is
                // a 36-pixel knob at -36 and index 3 one at +36, so the knob pair sits at the two
                // ends of the track.
                var position = i < 2 ? Vector2.zero : new Vector2(i == 2 ? -36f : 36f, 0f);
                var size = i < 2 ? new Vector2(100f, 20f) : new Vector2(36f, 36f);
                Place(parts[i].gameObject, new Vector2(0.5f, 0.5f), position, size);
            }

            var status = Label("TextConnection", content, "Не подключено", 16f);
            Place(status.gameObject, new Vector2(0.5f, 0.25f), Vector2.zero, new Vector2(280f, 28f));

            Set(window, "SwitchVPN", switchButton);
            Set(window, "LineOff", parts[0]);
            Set(window, "LineOn", parts[1]);
            Set(window, "CircleOff", parts[2]);
            Set(window, "CircleOn", parts[3]);
            Set(window, "TextConnection", status);
            return window;
        }

        /// <summary>
        /// The browser: the tab strip with its new-tab button, the navigation bar with the address
        /// field, and the page view with its error view; the captcha host and provider sit on the
        /// window.
        /// </summary>
        private BaseWindow BuildBrowserWindow()
        {
            var window = WindowFrame<BrowserWindow>("BrowserWindow", WindowType.Browser, "Браузер", "Browser",
                new Vector2(800f, 520f), out var content);

            var strip = Node("TabStrip", content, typeof(Image));
            // The strip takes the top 30 pixels of the content. The nav bar takes the next 32, so
            // the page view below is inset 30 + 32 = 62 from the top.
            TopBand(strip, 0f, 30f);
            var tabs = Node("Tabs", strip.transform).AddComponent<HorizontalLayoutGroup>();
            // The right inset of 36 keeps the tabs clear of the + button, which spans 4 + 28 = 32
            // pixels from the strip's right edge.
            Stretch(tabs.gameObject, 4f, 3f, 36f, 3f);
            tabs.spacing = 4f;
            tabs.childAlignment = TextAnchor.MiddleLeft;
            // Width control and force-expand are off, so each tab keeps its own 130-pixel width
            // instead of being spread across the strip.
            tabs.childControlWidth = false;
            tabs.childForceExpandWidth = false;

            var tab = MakeButton("Tab", tabs.transform, string.Empty);
            tab.gameObject.AddComponent<UiScope>();
            ((RectTransform)tab.transform).sizeDelta = new Vector2(130f, 24f);
            var tabLabel = tab.transform.Find("Label").gameObject;
            tabLabel.AddComponent<UiNode>();
            // The right inset of 24 leaves room for the tab's close button, which spans 2 + 20 =
            // 22 pixels.
            Stretch(tabLabel, 6f, 0f, 24f, 0f);
            var active = Picture("Active", tab.transform, "TabActive");
            active.raycastTarget = false;
            active.gameObject.AddComponent<UiNode>();
            var activeRect = Stretch(active.gameObject);
            // The anchor and offset turn the stretched image into a 3-pixel bar along the tab's
            // bottom edge.
            activeRect.anchorMax = new Vector2(1f, 0f);
            activeRect.offsetMax = new Vector2(0f, 3f);
            var close = MakeButton("Close", tab.transform, "x");
            close.gameObject.AddComponent<UiNode>();
            Place(close.gameObject, new Vector2(1f, 0.5f), new Vector2(-2f, 0f), new Vector2(20f, 20f));
            // The tab template is inactive, so the horizontal layout skips it.
            tab.gameObject.SetActive(false);

            var newTab = MakeButton("NewTabButton", strip.transform, "+");
            Place(newTab.gameObject, new Vector2(1f, 0.5f), new Vector2(-4f, 0f), new Vector2(28f, 24f));

            var navigation = Node("NavBar", content);
            TopBand(navigation, 30f, 32f);
            var back = MakeButton("BackButton", navigation.transform, "<");
            // The back, forward and refresh buttons start at 4, 36 and 68, each 28 wide with
            // 4-pixel gaps. The refresh button ends at 96.
            Place(back.gameObject, new Vector2(0f, 0.5f), new Vector2(4f, 0f), new Vector2(28f, 26f));
            var forward = MakeButton("ForwardButton", navigation.transform, ">");
            Place(forward.gameObject, new Vector2(0f, 0.5f), new Vector2(36f, 0f), new Vector2(28f, 26f));
            var refresh = MakeButton("RefreshButton", navigation.transform, "⟳");
            Place(refresh.gameObject, new Vector2(0f, 0.5f), new Vector2(68f, 0f), new Vector2(28f, 26f));
            var address = MakeInput("AddressInput", navigation.transform);
            // The address field starts at 104, which is 8 pixels past the refresh button, and
            // stretches to 4 pixels from the right edge.
            Stretch(address.gameObject, 104f, 3f, 4f, 3f);

            var page = Node("PageView", content, typeof(Image), typeof(RectMask2D));
            // The top inset of 62 is the height of the tab strip plus the nav bar.
            Stretch(page, 0f, 0f, 0f, 62f);
            var error = Picture("ErrorView", page.transform, "BrowserError");
            Stretch(error.gameObject);
            var errorText = Label("ErrorText", error.transform, string.Empty, 20f);
            Place(errorText.gameObject, new Vector2(0.5f, 0.5f), Vector2.zero, new Vector2(600f, 40f));
            // The error view, with its text, starts hidden inside the page view.
            error.gameObject.SetActive(false);

            // The captcha host and provider are added to the window root, and their references are
            // set on the window below.
            var host = window.gameObject.AddComponent<BrowserCaptchaHost>();
            var provider = window.gameObject.AddComponent<BrowserCaptchaProvider>();
            Set(provider, "captchas", BuildCaptchas());

            Set(window, "tabsContainer", tabs.transform);
            Set(window, "tabTemplate", tab.gameObject);
            Set(window, "newTabButton", newTab);
            Set(window, "addressInput", address);
            Set(window, "backButton", back);
            Set(window, "forwardButton", forward);
            Set(window, "refreshButton", refresh);
            Set(window, "pageView", page.transform);
            Set(window, "errorView", error.gameObject);
            Set(window, "errorText", errorText);
            Set(window, "homePagePrefab", BuildHomePage());
            Set(window, "captchaHost", host);
            Set(window, "captchaProvider", provider);
            return window;
        }

        /// <summary>
        /// The modal dialog: a see-through blocker the size of a window with the dialog panel in the
        /// middle (title, message, confirm and cancel buttons).
        /// </summary>
        private ModalWindow BuildModalWindow()
        {
            // This root is built directly, not through WindowFrame, so it has no CanvasGroup,
            // title bar, close button or windowType. Its 640 by 440 size matches the messenger
            // window.
            var root = Node("ModalWindow", prefabs, typeof(Image), typeof(WindowAnimation));
            Place(root, new Vector2(0.5f, 0.5f), Vector2.zero, new Vector2(640f, 440f));
            // A black fill at 30% alpha dims what lies behind it. As an Image, it also receives
            // raycasts by default.
            root.GetComponent<Image>().color = new Color(0f, 0f, 0f, 0.3f);
            var modal = root.AddComponent<ModalWindow>();

            var panel = Node("Panel", root.transform, typeof(Image));
            Place(panel, new Vector2(0.5f, 0.5f), Vector2.zero, new Vector2(360f, 170f));
            var title = Label("Title", panel.transform, string.Empty, 16f);
            Place(title.gameObject, new Vector2(0.5f, 1f), new Vector2(0f, -8f), new Vector2(340f, 24f));
            var message = Label("Message", panel.transform, string.Empty);
            Place(message.gameObject, new Vector2(0.5f, 0.5f), new Vector2(0f, 10f), new Vector2(340f, 60f));
            var confirm = MakeButton("ConfirmButton", panel.transform, "OK");
            // Anchored at the bottom centre, 70 pixels either side and 12 pixels up. The two
            // 120-pixel buttons leave a 20-pixel gap between them.
            Place(confirm.gameObject, new Vector2(0.5f, 0f), new Vector2(-70f, 12f), new Vector2(120f, 30f));
            var cancel = MakeButton("CancelButton", panel.transform, "Отмена");
            Place(cancel.gameObject, new Vector2(0.5f, 0f), new Vector2(70f, 12f), new Vector2(120f, 30f));

            Set(modal, "titleText", title);
            Set(modal, "messageText", message);
            Set(modal, "confirmButton", confirm);
            Set(modal, "cancelButton", cancel);
            // The label references depend on MakeButton's child being named "Label".
            Set(modal, "confirmLabel", confirm.transform.Find("Label").GetComponent<TMP_Text>());
            Set(modal, "cancelLabel", cancel.transform.Find("Label").GetComponent<TMP_Text>());
            return modal;
        }

        /// <summary>
        /// The frame shared by the windows: the root (background, CanvasGroup, WindowAnimation and
        /// the window component with its type and taskbar icons), the title bar with its title, drag
        /// input and close button, and the content area below it.
        /// </summary>
        private T WindowFrame<T>(string name, WindowType type, string title, string icon, Vector2 size, out Transform content)
            where T : BaseWindow
        {
            // The root is created under the inactive prefabs holder, so the components added here
            // do not run Awake until a copy is made under an active parent.
            var root = Node(name, prefabs, typeof(Image), typeof(CanvasGroup), typeof(WindowAnimation));
            Place(root, new Vector2(0.5f, 0.5f), Vector2.zero, size);
            var window = root.AddComponent<T>();
            // Set also searches base types, which lets it fill fields declared privately on
            // BaseWindow.
            Set(window, "windowType", type);
            // The icon sprites are named after the icon argument, for example
            // "MessengerTaskActive" and "MessengerTaskInactive".
            Set(window, "taskIconActive", Blank(icon + "TaskActive"));
            Set(window, "taskIconInactive", Blank(icon + "TaskInactive"));

            var titleBar = Node("TitleBar", root.transform, typeof(Image));
            TopBand(titleBar, 0f, TitleBarHeight);
            // The right inset of 36 keeps the title clear of the close button, which spans 3 + 24
            // = 27 pixels.
            Stretch(Label("Title", titleBar.transform, title).gameObject, 8f, 0f, 36f, 0f);
            var drag = titleBar.AddComponent<WindowDragInput>();
            // The drag input moves the whole root, not just the title bar.
            Set(drag, "_windowTransform", root.transform);
            Set(drag, "_baseWindow", window);

            var close = MakeButton("CloseButton", titleBar.transform, "x");
            Place(close.gameObject, new Vector2(1f, 0.5f), new Vector2(-3f, 0f), new Vector2(24f, 22f));
            Set(window, "closeButton", close);

            var contentNode = Node("Content", root.transform);
            // The content starts exactly below the title bar. Changing TitleBarHeight moves the
            // bar and the content together.
            Stretch(contentNode, 0f, 0f, 0f, TitleBarHeight);
            content = contentNode.transform;
            return window;
        }

        /// <summary>
        /// A message row of the messenger: a bubble on the right for the player's messages, on the
        /// left for the companion's, with the sender's name above the text.
        /// </summary>
        private static GameObject MessageTemplate(string name, Transform parent, bool mine)
        {
            var row = Node(name, parent, typeof(UiScope), typeof(LayoutElement));
            ((RectTransform)row.transform).sizeDelta = new Vector2(0f, 44f);
            var layout = row.GetComponent<LayoutElement>();
            // The row starts at 44 pixels. The ChatBubbleSize component gets this LayoutElement
            // and a maxWidth of 300 through its fields.
            layout.preferredHeight = 44f;
            var bubbleSize = row.AddComponent<ChatBubbleSize>();
            bubbleSize.layoutElement = layout;
            Set(bubbleSize, "maxWidth", 300f);

            var bubble = Node("Bubble", row.transform, typeof(Image));
            var bubbleRect = Stretch(bubble);
            // Mine spans anchors 0.3 to 1, the right 70% of the row. Others span 0 to 0.7, the
            // left 70%.
            bubbleRect.anchorMin = new Vector2(mine ? 0.3f : 0f, 0f);
            bubbleRect.anchorMax = new Vector2(mine ? 1f : 0.7f, 1f);
            bubble.GetComponent<Image>().color = mine ? new Color(0.8f, 0.9f, 1f) : Color.white;

            var sender = Label("Sender", bubble.transform, string.Empty, 11f);
            sender.gameObject.AddComponent<UiNode>();
            var senderRect = Stretch(sender.gameObject, 6f, 0f, 6f, 0f);
            // After the stretch with 6-pixel side insets, the bottom anchor moves to the top and
            // the offset -16 turns the sender into a 16-pixel band along the bubble's top.
            senderRect.anchorMin = new Vector2(0f, 1f);
            senderRect.offsetMin = new Vector2(6f, -16f);
            var text = Label("Message", bubble.transform, string.Empty, 13f);
            text.gameObject.AddComponent<UiNode>();
            // The top inset of 16 keeps the message text below the sender band.
            Stretch(text.gameObject, 6f, 2f, 6f, 16f);

            // The row is returned inactive, to serve as a template.
            row.SetActive(false);
            return row;
        }

        /// <summary>
        /// A vertical stack whose children span its width.
        /// </summary>
        private static VerticalLayoutGroup StackLayout(GameObject node, TextAnchor alignment)
        {
            var layout = node.AddComponent<VerticalLayoutGroup>();
            layout.childAlignment = alignment;
            // Width is controlled and forced to expand, so each child spans the container minus
            // the 4-pixel padding. Height is not controlled, so children keep their own sizeDelta
            // heights, such as 44 or 26.
            layout.childControlWidth = true;
            layout.childControlHeight = false;
            layout.childForceExpandWidth = true;
            layout.childForceExpandHeight = false;
            layout.padding = new RectOffset(4, 4, 4, 4);
            return layout;
        }

        /// <summary>
        /// Stretches the object over its parent's width as a band of the given height, the given
        /// distance below the parent's top.
        /// </summary>
        private static void TopBand(GameObject node, float top, float height)
        {
            var rect = Stretch(node);
            rect.anchorMin = new Vector2(0f, 1f);
            // Offsets are measured from the top edge. For the nav bar, top = 30 and height = 32
            // give a bottom at -62 and a top at -30.
            rect.offsetMin = new Vector2(0f, -top - height);
            rect.offsetMax = new Vector2(0f, -top);
        }

        #endregion
    }
}
