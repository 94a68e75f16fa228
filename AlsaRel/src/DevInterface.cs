namespace AlsaRel
{
    /// <summary>
    /// Интерфейс подключения устройства.
    /// </summary>
    public enum DevInterface
    {
        /// <summary>
        /// Физические COM-порт.
        /// </summary>
        ComPort = 0,

        /// <summary>
        /// Интерфейс nLink.
        /// </summary>
        nLink = 1,

        /// <summary>
        /// Последовательный интерфейс nCom.
        /// </summary>
        nCom_485 = 2,
    }
}
