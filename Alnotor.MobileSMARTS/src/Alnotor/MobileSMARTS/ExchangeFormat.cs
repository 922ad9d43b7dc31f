namespace Alnotor.MobileSMARTS
{
    /// <summary>
    /// Формат файлов обмена
    /// </summary>
    public enum ExchangeFormat
    {
        /// <summary>
        /// Excel
        /// </summary>
        Xls = 0,
        /// <summary>
        /// CSV
        /// </summary>
        Csv = 1,
        /// <summary>
        /// CSV с разделителем-запятой
        /// </summary>
        CsvComma = 2
    }
}
