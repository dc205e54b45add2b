/*
 * Asks the player to retype each configured word. Both the typed value and the word pass through
 * NormalizeAnswer, so any normalization applies to each side alike before the case-insensitive
 * comparison.
 */
using System;
using UnityEngine;

namespace Game.Windows
{
	public sealed class TextBrowserCaptcha : BrowserCaptcha
	{
		[SerializeField]
		private string[] words = new string[] { "verify", "human" };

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
			return "Type: " + words[index];
		}

		protected override bool IsAnswerCorrect(int index, string value)
		{
			return string.Equals(NormalizeAnswer(value), NormalizeAnswer(words[index]), StringComparison.OrdinalIgnoreCase);
		}
	}
}
