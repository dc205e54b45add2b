namespace Game.Pointer
{
    /// <summary>
    /// Состояние программного курсора.
    /// </summary>
    public enum PointerState
    {
        /// <summary>
        /// Курсор ещё не выбран.
        /// </summary>
        None,

        /// <summary>
        /// Обычный курсор.
        /// </summary>
        Normal,

        /// <summary>
        /// Курсор над кнопкой.
        /// </summary>
        Hover,

        /// <summary>
        /// Однократная анимация нажатия.
        /// </summary>
        Click,

        /// <summary>
        /// Ожидание.
        /// </summary>
        Wait
    }
}
