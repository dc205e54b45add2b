using System;

namespace Game.Windows
{
    /// <summary>
    /// Источник капч для страниц браузера.
    /// </summary>
    public interface IBrowserCaptchaProvider
    {
        /// <summary>
        /// Есть ли хотя бы одна капча.
        /// </summary>
        bool HasAvailableCaptcha { get; }

        /// <summary>
        /// Есть ли капча с указанным идентификатором.
        /// </summary>
        /// <param name="captchaId">Идентификатор капчи.</param>
        bool HasCaptcha(string captchaId);

        /// <summary>
        /// Показывает случайную капчу поверх страницы вкладки.
        /// </summary>
        /// <returns>Была ли капча показана.</returns>
        bool ShowCaptcha(BrowserTab tab, BrowserCaptchaHost host, Action onSolved, Action onCancelled);

        /// <summary>
        /// Показывает капчу с указанным идентификатором поверх страницы вкладки.
        /// </summary>
        /// <returns>Была ли капча показана.</returns>
        bool ShowCaptcha(BrowserTab tab, BrowserCaptchaHost host, string captchaId, Action onSolved, Action onCancelled);

        /// <summary>
        /// Убирает капчу, показанную для вкладки.
        /// </summary>
        /// <param name="tab">Вкладка капчи.</param>
        void ClearCaptcha(BrowserTab tab);
    }
}
