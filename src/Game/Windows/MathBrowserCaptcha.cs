/*
 * Math captcha in which each serialized example supplies a question and its integer answer. The
 * challenge count equals the number of examples, and the base class asks for questions and answers
 * by index.
 */
using System;
using UnityEngine;

namespace Game.Windows
{
    /// <summary>
    /// Капча с решением математических примеров.
    /// Игрок вводит числовой ответ.
    /// </summary>
    public sealed class MathBrowserCaptcha : BrowserCaptcha
    {
        [Serializable]
        private struct Example
        {
            public string Question;
            public int Answer;
        }

        [SerializeField] private Example[] examples = new Example[0];

        protected override int ChallengeCount => examples != null ? examples.Length : 0;

        protected override string GetQuestion(int index)
        {
            return examples[index].Question;
        }

        protected override bool IsAnswerCorrect(int index, string value)
        {
            // The answer must parse as an int and match the example: "07" counts as 7, while "7.0"
            // or an empty input fails.
            return int.TryParse(value, out int answer) &&
                   answer == examples[index].Answer;
        }
    }
}
