// Stand-in for the player's keyboard: typing goes to the focused TMP_InputField.
using TMPro;

namespace StandIn
{
    /// <summary>The keyboard: text and Enter go to the focused input field at once (nothing when none is focused).</summary>
    public static class Keyboard
    {
        /// <summary>Whether an input field would receive typing.</summary>
        public static bool HasFocus => TMP_InputField.Focused != null;

        /// <summary>Appends the text to the focused field (its onValueChanged runs).</summary>
        public static void Type(string text)
        {
            TMP_InputField.Focused?.Append(text ?? string.Empty);
        }

        /// <summary>Submits the focused field: it loses focus (a listener may focus it again), then onSubmit gets its text.</summary>
        public static void Enter()
        {
            TMP_InputField.Focused?.Submit();
        }
    }
}
