// Stand-in for TextMeshPro (TMPro): TMP_Text, TextMeshProUGUI, TMP_InputField, FontStyles, TextAlignmentOptions.
using System;
using System.Linq;
using System.Text.RegularExpressions;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace TMPro
{
    [Flags]
    public enum FontStyles
    {
        Normal = 0,
        Bold = 1,
        Italic = 2,
        Underline = 4,
        LowerCase = 8,
        UpperCase = 16,
        SmallCaps = 32,
        Strikethrough = 64,
        Superscript = 128,
        Subscript = 256,
        Highlight = 512
    }

    public enum TextAlignmentOptions
    {
        TopLeft = 257,
        Center = 514
    }

    /// <summary>A TextMeshPro text. There is no renderer: sizes are estimated from the visible characters.</summary>
    public abstract class TMP_Text : MaskableGraphic
    {
        private static readonly Regex Tag = new Regex("<[/#a-zA-Z][^<>]*>");

        [SerializeField] private string m_text = string.Empty;
        [SerializeField] private float m_fontSize = 36f;
        [SerializeField] private FontStyles m_fontStyle = FontStyles.Normal;
        [SerializeField] private bool m_isRichText = true;
        [SerializeField] private TextAlignmentOptions m_textAlignment = TextAlignmentOptions.TopLeft;
        [SerializeField] private bool m_enableAutoSizing;
        [SerializeField] private float m_fontSizeMin = 18f;
        [SerializeField] private float m_fontSizeMax = 72f;

        public virtual string text
        {
            get => m_text;
            set => m_text = value ?? string.Empty;
        }

        public float fontSize { get => m_fontSize; set => m_fontSize = value; }

        public FontStyles fontStyle { get => m_fontStyle; set => m_fontStyle = value; }

        public bool richText { get => m_isRichText; set => m_isRichText = value; }

        public TextAlignmentOptions alignment { get => m_textAlignment; set => m_textAlignment = value; }

        public bool enableAutoSizing { get => m_enableAutoSizing; set => m_enableAutoSizing = value; }

        public float fontSizeMin { get => m_fontSizeMin; set => m_fontSizeMin = value; }

        public float fontSizeMax { get => m_fontSizeMax; set => m_fontSizeMax = value; }

        /// <summary>The text as shown: rich-text tags removed when rich text is on.</summary>
        internal string Shown => StripTags(text, richText);

        internal static string StripTags(string value, bool richText = true)
        {
            return richText ? Tag.Replace(value ?? string.Empty, string.Empty) : value ?? string.Empty;
        }

        /// <summary>
        /// Estimated size of the text: each visible character is half the font size wide, each line
        /// 1.2 font sizes high; lines wider than <paramref name="width"/> wrap.
        /// </summary>
        public Vector2 GetPreferredValues(string text, float width, float height)
        {
            var charWidth = fontSize * 0.5f;
            var lines = StripTags(text, richText).Split('\n');
            var widest = lines.Max(l => l.Length) * charWidth;
            var count = lines.Sum(l => float.IsInfinity(width) || width <= 0f ? 1 : Math.Max(1, (int)Math.Ceiling(l.Length * charWidth / width)));
            return new Vector2(float.IsInfinity(width) ? widest : Math.Min(widest, width), count * fontSize * 1.2f);
        }
    }

    /// <summary>A TextMeshPro text on a canvas.</summary>
    public class TextMeshProUGUI : TMP_Text
    {
    }

    /// <summary>
    /// A text field. A click selects and focuses it; the keyboard types into the focused field and
    /// Enter submits its text.
    /// </summary>
    public class TMP_InputField : Selectable
    {
        [Serializable]
        public class OnChangeEvent : UnityEvent<string>
        {
        }

        [Serializable]
        public class SubmitEvent : UnityEvent<string>
        {
        }

        [SerializeField] private TMP_Text m_TextComponent;
        [SerializeField] private string m_Text = string.Empty;
        [SerializeField] private OnChangeEvent m_OnValueChanged = new OnChangeEvent();
        [SerializeField] private SubmitEvent m_OnSubmit = new SubmitEvent();

        private bool focused;

        /// <summary>The next typed text replaces the whole text.</summary>
        private bool selectAll;

        public TMP_Text textComponent
        {
            get => m_TextComponent;
            set
            {
                m_TextComponent = value;
                ShowText();
            }
        }

        /// <summary>Setting a new text invokes onValueChanged.</summary>
        public string text
        {
            get => m_Text;
            set => SetText(value, true);
        }

        public OnChangeEvent onValueChanged { get => m_OnValueChanged; set => m_OnValueChanged = value; }

        public SubmitEvent onSubmit { get => m_OnSubmit; set => m_OnSubmit = value; }

        /// <summary>Whether the keyboard types into this field.</summary>
        public bool isFocused => focused && isActiveAndEnabled && ReferenceEquals(EventSystem.Selected, gameObject);

        public void SetTextWithoutNotify(string input) => SetText(input, false);

        /// <summary>Selects and focuses the field.</summary>
        public void ActivateInputField()
        {
            if (!ReferenceEquals(EventSystem.Selected, gameObject))
            {
                Select();
            }

            selectAll |= !focused;
            focused = true;
        }

        public override void OnPointerDown(PointerEventData eventData)
        {
            base.OnPointerDown(eventData);

            if (eventData.button == PointerEventData.InputButton.Left && IsInteractable())
            {
                selectAll |= !focused;
                focused = true;
            }
        }

        internal override void OnDeselected()
        {
            focused = false;
        }

        /// <summary>The field the keyboard types into, if any.</summary>
        internal static TMP_InputField Focused
        {
            get
            {
                var selected = EventSystem.Selected;
                var input = selected != null ? selected.GetComponent<TMP_InputField>() : null;
                return input != null && input.isFocused && input.IsInteractable() ? input : null;
            }
        }

        /// <summary>Typing replaces the whole text when the field was just focused (Unity's default select-all on focus).</summary>
        internal void Append(string input)
        {
            SetText(selectAll ? input : m_Text + input, true);
            selectAll = false;
        }

        /// <summary>Enter: the field loses focus (a listener may focus it again) and submits its text.</summary>
        internal void Submit()
        {
            focused = false;
            onSubmit.Invoke(m_Text);
        }

        private void SetText(string value, bool notify)
        {
            value ??= string.Empty;

            if (value == m_Text)
            {
                ShowText();
                return;
            }

            m_Text = value;
            ShowText();

            if (notify)
            {
                onValueChanged.Invoke(value);
            }
        }

        private void ShowText()
        {
            if (m_TextComponent != null)
            {
                m_TextComponent.text = m_Text;
            }
        }
    }
}
