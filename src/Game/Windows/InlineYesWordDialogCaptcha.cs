/*
 * Shows a dialog whose two buttons both read "Нет" and cancel the captcha; only a separate inline
 * button inside the message area completes it. ShowDialog hides the standard message, shows the
 * inline message, and wires the inline button, and OnHidden undoes that before the base cleanup.
 */
using UnityEngine;
using UnityEngine.UI;

namespace Game.Windows
{
    /// <summary>
    /// Диалоговая капча с inline-кнопкой подтверждения.
    /// Обе кнопки диалога отменяют его, inline-кнопка завершает.
    /// </summary>
    public sealed class InlineYesWordDialogCaptcha : DialogBrowserCaptchaBase
    {
        [SerializeField] private GameObject inlineMessageRoot;
        [SerializeField] private Button inlineYesButton;

        protected override void ShowDialog()
        {
            ResolveInlineReferences();
            SetMessageVisible(false);
            if (inlineMessageRoot != null)
                inlineMessageRoot.SetActive(true);

            ConfigureButtons(
                "Нет", CancelCaptcha,
                "Нет", CancelCaptcha);

            if (inlineYesButton != null)
            {
                // Removing before adding keeps exactly one completion listener across repeated
                // shows.
                inlineYesButton.onClick.RemoveListener(CompleteCaptcha);
                inlineYesButton.onClick.AddListener(CompleteCaptcha);
            }
        }

        protected override void OnHidden()
        {
            // The base cleanup clears only the two dialog buttons, so the inline button's listener
            // is removed here.
            if (inlineYesButton != null)
                inlineYesButton.onClick.RemoveListener(CompleteCaptcha);
            if (inlineMessageRoot != null)
                inlineMessageRoot.SetActive(false);
            base.OnHidden();
        }

        private void ResolveInlineReferences()
        {
            if (inlineMessageRoot == null)
                inlineMessageRoot = FindDialogComponent<RectTransform>("InlineMessage")?.gameObject;
            if (inlineYesButton == null)
                inlineYesButton = FindDialogComponent<Button>("InlineYesButton");
        }
    }
}
