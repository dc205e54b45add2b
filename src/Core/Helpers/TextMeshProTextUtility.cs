using System;
using System.Text;

namespace Core.Helpers
{
    /// <summary>
    /// Вспомогательный класс для работы с текстом TextMeshPro.
    /// </summary>
    public static class TextMeshProTextUtility
    {
        #region Public_Methodes

        /// <summary>
        /// Оборачивает все цифры в строке в тег <c>mspace</c> для фиксированной ширины шрифта.
        /// </summary>
        /// <param name="size_em">Ширина каждого символа в единицах em.</param>
        /// <param name="text">Исходная строка для обработки.</param>
        /// <returns>Строка с тегами <c>mspace</c> вокруг каждой цифры.</returns>
        public static string MakeDigitsMonospace(float size_em, string text)
        {
            // Invariant formatting keeps the decimal point a dot, so 0.5 becomes "0.5em" and not
            // "0,5em" under a comma locale.
            string open = FormattableString.Invariant($"<mspace={size_em}em>");
            string close = "</mspace>";

            StringBuilder sb = new StringBuilder();

            bool inDigitBlock = false;

            // A run of digits shares one tag pair: "a12b" becomes "a<mspace=…em>12</mspace>b".
            // Only ASCII 0–9 count as digits.
            foreach (char ch in text)
            {
                bool isDigit = ch >= '0' && ch <= '9';

                if (isDigit && !inDigitBlock)
                {
                    sb.Append(open);
                    inDigitBlock = true;
                }
                else if (!isDigit && inDigitBlock)
                {
                    sb.Append(close);
                    inDigitBlock = false;
                }

                sb.Append(ch);
            }

            // Closes the tag when the text ends in a digit. An empty string comes back empty,
            // while a null text throws.
            if (inDigitBlock)
            {
                sb.Append(close);
            }

            return sb.ToString();
        }
        #endregion
    }
}
