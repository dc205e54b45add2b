namespace Game.Windows
{
    /// <summary>
    /// Тип окна рабочего стола. Одно окно каждого типа открыто одновременно.
    /// </summary>
    public enum WindowType
    {
        /// <summary>
        /// Нет окна. Блокировка на этот тип запрещает все окна.
        /// </summary>
        None,

        /// <summary>
        /// Мессенджер.
        /// </summary>
        Messenger,

        /// <summary>
        /// Браузер.
        /// </summary>
        Browser,

        /// <summary>
        /// Переключатель VPN.
        /// </summary>
        VPN
    }
}
