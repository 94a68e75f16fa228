namespace AlsaRel
{
    using System;

    /// <summary>
    /// Интерфейс для представления объектов команд nLink и nCom в виде массива байтов и обратно.
    /// </summary>
    public interface ISelreroConverter
    {
        /// <summary>
        /// Размер массива байтов в байтах.
        /// </summary>
        int ByteBuffSize { get; }

        /// <summary>
        /// Представление объекта в виде массива байтов.
        /// </summary>
        /// <returns>Массив байтов.</returns>
        byte[] ToByteBuff();

        /// <summary>
        /// Создание команды из массива байтов.
        /// </summary>
        /// <param name="buff">Массив байтов.</param>
        /// <param name="startIndex">Индекс начала в массиве байтов.</param>
        /// <returns>Объект команды.</returns>
        /// <exception cref="ArgumentNullException">Массив байтов не может быть ссылкой null.</exception>
        /// <exception cref="IndexOutOfRangeException">Выход индекса за пределы массива.</exception>
        object FromByteBuff(byte[] buff, int startIndex);
    }
}
