/*
 * Runs a two-button confirmation dialog as a captcha, and subclasses fill in its text and actions
 * through ShowDialog. On every show, OnShown fills any empty inspector slots by a case-insensitive
 * name search under this object, which happens only on the first show. It then resets the title,
 * the message and both buttons to defaults ("Да"/"Нет" with no actions), and only then calls the
 * subclass's ShowDialog. Each button's layout is captured at that first initialization into a
 * ButtonState, so RestoreButtonDefaults can undo MoveButtonInsidePanel, and the reset does this on
 * each show. OnHidden stops coroutines and strips all button listeners.
 */
using System;
using UnityEngine;
using UnityEngine.UI;
using TMPro;

namespace Game.Windows
{
    /// <summary>
    /// Базовый класс для капч с диалогом и кнопками.
    /// Добавляет поддержку перемещения кнопок
    /// и хранит состояние панели.
    /// </summary>
    public abstract class DialogBrowserCaptchaBase : BrowserCaptcha
    {
        /// <summary>
        /// Each text slot has a TextMeshPro field and a legacy Text field; either or both may be
        /// set, and the first show fills empty ones by object name.
        /// </summary>
        [Header("Dialog UI")]
        [SerializeField] private RectTransform panelRect;
        [SerializeField] private TMP_Text dialogTitleText;
        [SerializeField] private Text dialogTitleLegacyText;
        [SerializeField] private TMP_Text dialogMessageText;
        [SerializeField] private Text dialogMessageLegacyText;
        [SerializeField] private Button leftButton;
        [SerializeField] private Button rightButton;
        [SerializeField] private TMP_Text leftButtonLabelText;
        [SerializeField] private Text leftButtonLabelLegacyText;
        [SerializeField] private TMP_Text rightButtonLabelText;
        [SerializeField] private Text rightButtonLabelLegacyText;
        [SerializeField] private RectTransform movementBounds;

        /// <summary>
        /// Used whenever SetTitle gets a null or whitespace value, and by the reset on every show.
        /// </summary>
        [SerializeField] private string defaultTitle = "Подтверждение";
        /// <summary>
        /// Gap, in the bounds rect's units, kept between a moved button's edges and the edges of
        /// its bounds in MoveButtonInsidePanel.
        /// </summary>
        [SerializeField] private float movementPadding = 18f;

        /// <summary>
        /// Captured once, from the layout found at the first show, so later moves never change what
        /// RestoreButtonDefaults returns to.
        /// </summary>
        private ButtonState leftDefaultState;
        private ButtonState rightDefaultState;
        private bool initialized;

        protected override bool CanShow => true;
        protected override int ChallengeCount => 1;

        protected RectTransform PanelRect => panelRect;
        protected Button LeftButton => leftButton;
        protected Button RightButton => rightButton;

        /// <summary>
        /// References must be resolved before the reset writes any text, and the reset must run
        /// before ShowDialog so the subclass's settings override the defaults rather than the
        /// reverse.
        /// </summary>
        protected override void OnShown()
        {
            InitializeDialogReferences();
            ResetDialogFrame();
            ShowDialog();
        }

        protected override void OnHidden()
        {
            StopAllCoroutines();
            // Removing listeners stops a hidden dialog's buttons from firing last show's actions;
            // labels and positions stay as they are until the next reset.
            ClearButton(leftButton);
            ClearButton(rightButton);
        }

        protected void SetTitle(string value)
        {
            SetText(dialogTitleText, dialogTitleLegacyText,
                string.IsNullOrWhiteSpace(value) ? defaultTitle : value);
        }

        protected void SetMessage(string value)
        {
            // Re-shows the message object first, because some dialogs hide it and the reset shows
            // it again only on the next show.
            SetMessageVisible(true);
            SetText(dialogMessageText, dialogMessageLegacyText, value);
        }

        protected void SetMessageVisible(bool visible)
        {
            SetTextObjectVisible(dialogMessageText, dialogMessageLegacyText, visible);
        }

        /// <summary>
        /// A null or empty label hides that button (see ConfigureButton), and a null action leaves
        /// the button visible but with no listener.
        /// </summary>
        protected void ConfigureButtons(
            string leftText,
            Action leftAction,
            string rightText,
            Action rightAction)
        {
            ConfigureButton(leftButton, leftButtonLabelText, leftButtonLabelLegacyText,
                leftText, leftAction);
            ConfigureButton(rightButton, rightButtonLabelText, rightButtonLabelLegacyText,
                rightText, rightAction);
        }

        protected void SetButtonVisible(Button button, bool visible)
        {
            if (button != null && button.gameObject.activeSelf != visible)
                button.gameObject.SetActive(visible);
        }

        /// <summary>
        /// Reparents the button under movementBounds, or panelRect when that is unset, and places
        /// its centre at a random point where the whole button fits inside the padding.
        /// </summary>
        protected void MoveButtonInsidePanel(Button button)
        {
            if (button == null || !(button.transform is RectTransform rect))
                return;

            var targetParent = movementBounds != null ? movementBounds : panelRect;
            if (targetParent == null)
                return;

            // Forces a layout rebuild so the rect sizes read below reflect the current layout, not
            // last frame's.
            Canvas.ForceUpdateCanvases();

            Rect parentRect = targetParent.rect;
            // Half-sizes are clamped to at least 1, so a zero-size button still gets a range based
            // on a nonzero size.
            float halfWidth = Mathf.Max(1f, rect.rect.width * 0.5f);
            float halfHeight = Mathf.Max(1f, rect.rect.height * 0.5f);
            // Example: bounds xMin -200, xMax 200, button 100 wide, padding 18 gives minX = -200 +
            // 50 + 18 = -132 and maxX = 132.
            float minX = parentRect.xMin + halfWidth + movementPadding;
            float maxX = parentRect.xMax - halfWidth - movementPadding;
            float minY = parentRect.yMin + halfHeight + movementPadding;
            float maxY = parentRect.yMax - halfHeight - movementPadding;

            // When the bounds are too small for button plus padding, the range falls back to
            // centre ± half-size: bounds -50..50 with a 100-wide button give minX 18 > maxX -18,
            // so the range becomes -50..50.
            if (maxX < minX)
            {
                minX = parentRect.center.x - halfWidth;
                maxX = parentRect.center.x + halfWidth;
            }
            if (maxY < minY)
            {
                minY = parentRect.center.y - halfHeight;
                maxY = parentRect.center.y + halfHeight;
            }

            // worldPositionStays is false so the button keeps its local layout values; the
            // localPosition is set in the new parent's pivot space, the space of its rect, whatever
            // the button's anchors.
            rect.SetParent(targetParent, false);
            // Random.Range with floats can return either end, and returns minX itself when both
            // ends are equal.
            rect.localPosition = new Vector2(
                UnityEngine.Random.Range(minX, maxX),
                UnityEngine.Random.Range(minY, maxY));
        }

        /// <summary>
        /// Puts both buttons back under their captured parents with their captured anchors, pivot,
        /// position and size.
        /// </summary>
        protected void RestoreButtonDefaults()
        {
            RestoreButton(leftButton, leftDefaultState);
            RestoreButton(rightButton, rightDefaultState);
        }

        /// <summary>
        /// Gives subclasses the base class's FindComponent lookup; its search rules are the base
        /// class's, not FindChildRecursive's.
        /// </summary>
        protected T FindDialogComponent<T>(string objectName) where T : Component
        {
            return FindComponent<T>(objectName);
        }

        protected abstract void ShowDialog();

        /// <summary>
        /// The flag is set before any lookup, so a slot still empty after the first show is never
        /// searched again.
        /// </summary>
        private void InitializeDialogReferences()
        {
            if (initialized)
                return;
            initialized = true;

            // Unity's null check also counts an unassigned (fake-null) or destroyed reference, so
            // every empty inspector slot is filled by name lookup.
            if (panelRect == null)
                panelRect = FindDialogTransform("DialogPanel");
            if (dialogTitleText == null)
                dialogTitleText = FindComponent<TMP_Text>("DialogTitle");
            if (dialogTitleLegacyText == null)
                dialogTitleLegacyText = FindComponent<Text>("DialogTitle");
            if (dialogMessageText == null)
                dialogMessageText = FindComponent<TMP_Text>("DialogMessage");
            if (dialogMessageLegacyText == null)
                dialogMessageLegacyText = FindComponent<Text>("DialogMessage");
            if (leftButton == null)
                leftButton = FindComponent<Button>("LeftButton");
            if (rightButton == null)
                rightButton = FindComponent<Button>("RightButton");
            if (movementBounds == null)
                movementBounds = FindDialogTransform("MovementBounds");

            // Labels are searched only inside each button's own subtree under the name "Label",
            // and the layout snapshot is taken after the lookups, from wherever the button sits at
            // the first show.
            if (leftButton != null)
            {
                if (leftButtonLabelText == null)
                    leftButtonLabelText = FindChildComponent<TMP_Text>(leftButton.transform, "Label");
                if (leftButtonLabelLegacyText == null)
                    leftButtonLabelLegacyText = FindChildComponent<Text>(leftButton.transform, "Label");
                leftDefaultState = ButtonState.Capture(leftButton);
            }

            if (rightButton != null)
            {
                if (rightButtonLabelText == null)
                    rightButtonLabelText = FindChildComponent<TMP_Text>(rightButton.transform, "Label");
                if (rightButtonLabelLegacyText == null)
                    rightButtonLabelLegacyText = FindChildComponent<Text>(rightButton.transform, "Label");
                rightDefaultState = ButtonState.Capture(rightButton);
            }
        }

        /// <summary>
        /// Restoring layout before configuring puts a button moved during the last show back in
        /// place; the default labels come with null actions, so the buttons do nothing until
        /// ShowDialog wires them.
        /// </summary>
        private void ResetDialogFrame()
        {
            SetTitle(defaultTitle);
            SetMessageVisible(true);
            RestoreButtonDefaults();
            ConfigureButton(leftButton, leftButtonLabelText, leftButtonLabelLegacyText, "Да", null);
            ConfigureButton(rightButton, rightButtonLabelText, rightButtonLabelLegacyText, "Нет", null);
            SetButtonVisible(leftButton, true);
            SetButtonVisible(rightButton, true);
        }

        /// <summary>
        /// Every call removes all runtime listeners on the button, including any added outside this
        /// class, before setting its visibility and label.
        /// </summary>
        private static void ConfigureButton(
            Button button,
            TMP_Text tmpText,
            Text legacyText,
            string text,
            Action onClick)
        {
            if (button == null)
                return;

            button.onClick.RemoveAllListeners();
            // A null or empty label hides the button, while a whitespace label keeps it shown.
            button.gameObject.SetActive(!string.IsNullOrEmpty(text));
            SetText(tmpText, legacyText, text ?? string.Empty);
            if (onClick != null)
                button.onClick.AddListener(() => onClick());
        }

        private static void ClearButton(Button button)
        {
            if (button != null)
                button.onClick.RemoveAllListeners();
        }

        /// <summary>
        /// Both text systems are written, so a dialog built with either one shows the same value.
        /// </summary>
        private static void SetText(TMP_Text tmpText, Text legacyText, string value)
        {
            if (tmpText != null)
                tmpText.text = value;
            if (legacyText != null)
                legacyText.text = value;
        }

        /// <summary>
        /// Only one object is toggled: the TextMeshPro one when it is set, otherwise the legacy
        /// one, so a legacy object stays as it is whenever a TextMeshPro text exists.
        /// </summary>
        private static void SetTextObjectVisible(TMP_Text tmpText, Text legacyText, bool visible)
        {
            var obj = tmpText != null ? tmpText.gameObject
                : legacyText != null ? legacyText.gameObject
                : null;
            if (obj != null && obj.activeSelf != visible)
                obj.SetActive(visible);
        }

        private RectTransform FindDialogTransform(string objectName)
        {
            return FindChildRecursive(transform, objectName) as RectTransform;
        }

        private static T FindChildComponent<T>(Transform root, string objectName) where T : Component
        {
            var child = FindChildRecursive(root, objectName);
            return child != null ? child.GetComponent<T>() : null;
        }

        /// <summary>
        /// Depth-first, pre-order search that returns the first match; the root itself is never
        /// compared, and null is returned when nothing matches.
        /// </summary>
        private static Transform FindChildRecursive(Transform root, string objectName)
        {
            if (root == null)
                return null;

            for (int i = 0; i < root.childCount; i++)
            {
                var child = root.GetChild(i);
                // OrdinalIgnoreCase, so "dialogpanel" finds an object named "DialogPanel".
                if (child.name.Equals(objectName, StringComparison.OrdinalIgnoreCase))
                    return child;

                var nested = FindChildRecursive(child, objectName);
                if (nested != null)
                    return nested;
            }

            return null;
        }

        private static void RestoreButton(Button button, ButtonState state)
        {
            state.Restore(button);
        }

        /// <summary>
        /// Snapshot of a button's RectTransform parent and layout values, taken by Capture and
        /// reapplied by Restore.
        /// </summary>
        private readonly struct ButtonState
        {
            private readonly RectTransform parent;
            private readonly Vector2 anchorMin;
            private readonly Vector2 anchorMax;
            private readonly Vector2 pivot;
            private readonly Vector2 anchoredPosition;
            private readonly Vector2 sizeDelta;

            private ButtonState(RectTransform rect)
            {
                // The parent is null when the button has no RectTransform parent, and Restore then
                // leaves the button where it is.
                parent = rect.parent as RectTransform;
                anchorMin = rect.anchorMin;
                anchorMax = rect.anchorMax;
                pivot = rect.pivot;
                anchoredPosition = rect.anchoredPosition;
                sizeDelta = rect.sizeDelta;
            }

            public static ButtonState Capture(Button button)
            {
                return button != null && button.transform is RectTransform rect
                    ? new ButtonState(rect)
                    : default;
            }

            public void Restore(Button button)
            {
                if (button == null || !(button.transform is RectTransform rect))
                    return;

                // SetParent with false keeps the local values, and the fields below then overwrite
                // them all, so the result matches the snapshot relative to the captured parent.
                if (parent != null)
                    rect.SetParent(parent, false);

                rect.anchorMin = anchorMin;
                rect.anchorMax = anchorMax;
                rect.pivot = pivot;
                rect.anchoredPosition = anchoredPosition;
                rect.sizeDelta = sizeDelta;
            }
        }
    }
}
