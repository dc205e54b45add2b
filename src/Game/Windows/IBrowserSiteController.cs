namespace Game.Windows
{
    /// <summary>
    /// Контроллер страницы сайта, которому окно браузера передаёт контекст вкладки.
    /// </summary>
    public interface IBrowserSiteController
    {
        /// <summary>
        /// Привязывает страницу к вкладке, сервису браузера и капче.
        /// </summary>
        /// <param name="siteContext">Контекст открытой страницы.</param>
        void Bind(BrowserSiteContext siteContext);
    }
}
