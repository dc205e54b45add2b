/*
 * The base for a step-by-step text challenge. A subclass supplies ChallengeCount, GetQuestion and
 * IsAnswerCorrect, and the base walks the player through the challenges in order. Show stores the
 * solved and cancelled callbacks, returns to the first challenge and activates the root. A wrong
 * answer shows the error text and clears the input; a right one moves to the next question, and
 * passing the last one calls CompleteCaptcha. Initialize runs once, from Awake or from Show: it
 * fills unset references from children with fixed names and wires the controls. Hide clears the
 * callbacks, so each Show needs its own.
 */
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace Game.Windows
{
    public class BrowserCaptcha : MonoBehaviour
    {
        [SerializeField] private string title = "Security check";
        [SerializeField] private string wrongAnswerMessage = "Wrong answer";
        [SerializeField] private bool hideOnStart = true;
        [SerializeField] private GameObject root;
        [SerializeField] private TMP_Text titleText;
        [SerializeField] private TMP_Text questionText;
        [SerializeField] private TMP_Text progressText;
        [SerializeField] private TMP_Text errorText;
        [SerializeField] private TMP_InputField answerInput;
        [SerializeField] private Button submitButton;
        [SerializeField] private Button cancelButton;
        [SerializeField] private string captchaId;

        private System.Action solvedCallback;
        private System.Action cancelledCallback;
        private int challengeIndex;
        private bool initialized;
        private bool shown;

        public bool HasChallenges => ChallengeCount > 0;
        public string CaptchaId => NormalizeCaptchaId(captchaId);
        /// <summary>
        /// With the base ChallengeCount of 0 this can never be true, so a subclass must override
        /// ChallengeCount. It may also override CanShow to add conditions of its own.
        /// </summary>
        protected virtual bool CanShow => HasChallenges;
        protected virtual int ChallengeCount => 0;

        /// <summary>
        /// Both ids are trimmed and compared ignoring case, so " Bank " matches "bank", and null or
        /// blank ids become empty strings that match each other.
        /// </summary>
        public bool MatchesCaptchaId(string id)
        {
            return string.Equals(CaptchaId, NormalizeCaptchaId(id), System.StringComparison.OrdinalIgnoreCase);
        }

        private void Awake()
        {
            // Show also calls Initialize, and the initialized flag makes whichever call comes
            // second do nothing.
            Initialize();

            if (hideOnStart)
                Hide();
        }

        private void OnDestroy()
        {
            // Removes the same three listeners that WireControls added. Each reference is checked
            // first because any of them may be missing.
            if (submitButton != null)
                submitButton.onClick.RemoveListener(SubmitInput);

            if (cancelButton != null)
                cancelButton.onClick.RemoveListener(Cancel);

            if (answerInput != null)
                answerInput.onSubmit.RemoveListener(SubmitAnswer);
        }

        /// <summary>
        /// Returns false and changes nothing when CanShow is false, so the caller can discard the
        /// instance.
        /// </summary>
        public bool Show(System.Action onSolved, System.Action onCancelled = null)
        {
            Initialize();

            if (!CanShow)
                return false;

            solvedCallback = onSolved;
            cancelledCallback = onCancelled;
            challengeIndex = 0;
            shown = true;

            SetRootActive(true);
            OnShown();
            return true;
        }

        public void Hide()
        {
            // OnHidden runs only after a real Show, so the Hide call from Awake does not trigger
            // subclass cleanup.
            if (shown)
                OnHidden();

            shown = false;
            solvedCallback = null;
            cancelledCallback = null;
            challengeIndex = 0;

            SetRootActive(false);
        }

        private void SubmitInput()
        {
            // The button path reads the field's text, while the input's own submit event passes
            // its value straight to SubmitAnswer.
            SubmitAnswer(answerInput != null ? answerInput.text : string.Empty);
        }

        private void SubmitAnswer(string value)
        {
            // Indexes outside 0..ChallengeCount-1 are ignored and never passed to the subclass
            // methods.
            if (!HasChallenges || challengeIndex < 0 || challengeIndex >= ChallengeCount)
                return;

            // A wrong answer leaves challengeIndex unchanged. Unlike ShowError, this path plays no
            // sound.
            if (!IsAnswerCorrect(challengeIndex, value))
            {
                if (errorText != null)
                    errorText.text = wrongAnswerMessage;

                FocusInput();
                return;
            }

            // With 3 challenges, correct answers move the index from 0 to 1 to 2, calling
            // ShowChallenge each time; the third correct answer makes it 3 and reaches
            // CompleteCaptcha.
            challengeIndex++;

            if (challengeIndex < ChallengeCount)
            {
                ShowChallenge();
                return;
            }

            CompleteCaptcha();
        }

        private void Cancel()
        {
            CancelCaptcha();
        }

        protected virtual void OnShown()
        {
            ShowChallenge();
        }

        protected virtual void OnHidden()
        {
        }

        protected void CompleteCaptcha()
        {
            // The callback is copied before Hide because Hide clears solvedCallback. Since it runs
            // after Hide, the callback can call Show again without its new callbacks being wiped.
            var onSolved = solvedCallback;
            Hide();
            onSolved?.Invoke();
        }

        protected void CancelCaptcha()
        {
            var onCancelled = cancelledCallback;
            Hide();
            onCancelled?.Invoke();
        }

        /// <summary>
        /// A helper for subclasses: it plays the Error sound and shows the given message, or
        /// wrongAnswerMessage when the message is null or blank.
        /// </summary>
        protected void ShowError(string message = null)
        {
            AudioManager.I.Play("Error");
            if (errorText != null)
                errorText.text = string.IsNullOrWhiteSpace(message) ? wrongAnswerMessage : message;
        }

        protected void ClearError()
        {
            if (errorText != null)
                errorText.text = string.Empty;
        }

        protected void ShowChallenge()
        {
            if (titleText != null)
                titleText.text = title;

            if (questionText != null)
                questionText.text = GetQuestion(challengeIndex);

            // The progress is 1-based, so index 0 of 3 reads "1/3".
            if (progressText != null)
                progressText.text = $"{challengeIndex + 1}/{ChallengeCount}";

            ClearError();
            FocusInput();
        }

        private void FocusInput()
        {
            if (answerInput == null)
                return;

            // Clears the field without raising its change events, then selects it and activates it
            // so the player can type again at once.
            answerInput.SetTextWithoutNotify(string.Empty);
            answerInput.Select();
            answerInput.ActivateInputField();
        }

        private void Initialize()
        {
            if (initialized)
                return;

            initialized = true;
            ResolveReferences();
            WireControls();
        }

        /// <summary>
        /// Only fields left empty are filled, by finding children with fixed names. The Unity null
        /// check also counts an unassigned (fake-null) or destroyed reference as empty.
        /// </summary>
        private void ResolveReferences()
        {
            if (root == null)
                root = gameObject;

            if (titleText == null)
                titleText = FindComponent<TMP_Text>("CaptchaTitle");

            if (questionText == null)
                questionText = FindComponent<TMP_Text>("CaptchaQuestion");

            if (progressText == null)
                progressText = FindComponent<TMP_Text>("CaptchaProgress");

            if (errorText == null)
                errorText = FindComponent<TMP_Text>("CaptchaError");

            if (answerInput == null)
                answerInput = FindComponent<TMP_InputField>("CaptchaAnswerInput");

            if (submitButton == null)
                submitButton = FindComponent<Button>("CaptchaSubmitButton");

            if (cancelButton == null)
                cancelButton = FindComponent<Button>("CaptchaCancelButton");
        }

        private void WireControls()
        {
            if (submitButton != null)
            {
                // Removing before adding leaves exactly one listener per control, even if the
                // wiring runs again.
                submitButton.onClick.RemoveListener(SubmitInput);
                submitButton.onClick.AddListener(SubmitInput);
            }

            if (cancelButton != null)
            {
                cancelButton.onClick.RemoveListener(Cancel);
                cancelButton.onClick.AddListener(Cancel);
            }

            if (answerInput != null)
            {
                answerInput.onSubmit.RemoveListener(SubmitAnswer);
                answerInput.onSubmit.AddListener(SubmitAnswer);
            }
        }

        protected void SetRootActive(bool active)
        {
            // SetActive is called only when the state actually differs. Because root defaults to
            // this object, hiding can deactivate the captcha itself.
            if (root != null && root.activeSelf != active)
                root.SetActive(active);
        }

        protected T FindComponent<T>(string objectName) where T : Component
        {
            // Inactive children are included, and so is this object. The first component whose
            // name matches, ignoring case, is returned, or null if none matches.
            var components = GetComponentsInChildren<T>(true);

            foreach (var component in components)
            {
                if (component != null && component.name.Equals(objectName, System.StringComparison.OrdinalIgnoreCase))
                    return component;
            }

            return null;
        }

        /// <summary>
        /// The base question is empty. Subclasses override this together with IsAnswerCorrect and
        /// ChallengeCount.
        /// </summary>
        protected virtual string GetQuestion(int index)
        {
            return string.Empty;
        }

        /// <summary>
        /// In the base class every answer is wrong.
        /// </summary>
        protected virtual bool IsAnswerCorrect(int index, string value)
        {
            return false;
        }

        /// <summary>
        /// Trims answers for subclass comparisons; null or whitespace-only input becomes an empty
        /// string.
        /// </summary>
        protected static string NormalizeAnswer(string value)
        {
            return string.IsNullOrWhiteSpace(value) ? string.Empty : value.Trim();
        }

        public static string NormalizeCaptchaId(string value)
        {
            return string.IsNullOrWhiteSpace(value) ? string.Empty : value.Trim();
        }
    }
}
