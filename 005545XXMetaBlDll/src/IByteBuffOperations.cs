namespace _005545.XX_MetaBlDll
{
    /// <summary>
    /// Интерфейс для сериализации/десериализации
    /// </summary>
    public interface IByteBuffOperations{

        /// <summary>
        /// Задекларирована, только для того, что бы она была описана в интерфейсе.
        /// однако некоторые объекты могут объявлять ее как константу. Или как обратный вызов!
        /// </summary>
        int ByteBuffSize { get; }

        /// <summary>
        /// Заполнение объекта из буфера
        /// </summary>
        /// <param name="buff">Откуда заполняться</param>
        /// <param name="startIndex">Смещение начала</param>
        void FromByteBuff(byte[] buff, int startIndex);

        /// <summary>
        /// Приведение объекта к буферу
        /// </summary>
        /// <param name="buff">
        /// Если равен null - происходит формирование буфера, без его записи
        /// </param>
        /// <param name="startIndex"></param>
        /// <returns>Формированный буфер</returns>
        byte[] ToByteBuff(byte[] buff, int startIndex);
    }
}
