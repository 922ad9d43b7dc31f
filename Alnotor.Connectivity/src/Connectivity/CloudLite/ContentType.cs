namespace Alnotor.Connectivity.CloudLite
{

    /// <summary>
    /// Тип контента, с которым работает шлюз.
    /// </summary>
    public enum ContentType
    {
        /// <summary>
        /// The numeric values may be stored or sent, so existing numbers must stay as they are.
        /// </summary>
        Document = 0,
        /// <summary>
        /// Окружение.
        /// </summary>
        Environment = 1,

        /// <summary>
        /// Профиль "Товары".
        /// </summary>
        Products = 2,

        /// <summary>
        /// Профиль "Остатки".
        /// </summary>
        Tables = 3,

        /// <summary>
        /// Ключ шифрования.
        /// </summary>
        Key = 4,

        /// <summary>
        /// Лицензия продукта.
        /// </summary>
        License = 5,

        /// <summary>
        /// Лицензия на печать этикеток.
        /// </summary>
        Labels = 6,

        /// <summary>
        /// Журнал кассы.
        /// </summary>
        CashRegistersBook = 7,

        /// <summary>
        /// Журнал паллет.
        /// </summary>
        PalletsBook = 8,

        /// <summary>
        /// Журнал ячеек.
        /// </summary>
        CellsBook = 9

    }
    /// <summary>
    /// Direction of a data transfer relative to the device.
    /// </summary>
    public enum Direction
    {
        ToDevice = 0,
        FromDevice = 1
    }

    /// <summary>
    /// Стадия обмена данными с облаком.
    /// </summary>
    public enum ContentTypeEnum
    {
        /// <summary>
        /// На устройство (из облака).
        /// </summary>
        ToDevice = 0,

        /// <summary>
        /// С устройства (в облако).
        /// </summary>
        FromDevice = 1,

        /// <summary>
        /// Ключ дешифрования (на устройство).
        /// </summary>
        PublicKey = 2,

        /// <summary>
        /// Корнеьой ключ (на устройство).
        /// </summary>
        Root = 3
    }
}
