/*
 * Asks the player to type each configured word backwards, one challenge per entry in words. The
 * typed text passes through NormalizeAnswer and is compared, ignoring case, with the reversed
 * word; e.g. browser must be entered as resworb.
 */
using System;
using UnityEngine;

namespace Game.Windows
{
	public sealed class ReverseTextBrowserCaptcha : BrowserCaptcha
	{
		[SerializeField]
		private string[] words = new string[] { "level", "browser" };

		protected override int ChallengeCount
		{
			get
			{
				if (words != null)
				{
					return words.Length;
				}
				return 0;
			}
		}

		protected override string GetQuestion(int index)
		{
			return "Type backwards: " + words[index];
		}

		protected override bool IsAnswerCorrect(int index, string value)
		{
			return string.Equals(NormalizeAnswer(value), Reverse(words[index]), StringComparison.OrdinalIgnoreCase);
		}

		/// <summary>
		/// Reverses char by char; null or empty input gives an empty string.
		/// </summary>
		private static string Reverse(string value)
		{
			if (string.IsNullOrEmpty(value))
			{
				return string.Empty;
			}
			char[] chars = value.ToCharArray();
			Array.Reverse(chars);
			return new string(chars);
		}
	}
}
