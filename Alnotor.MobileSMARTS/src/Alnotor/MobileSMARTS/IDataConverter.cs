using System;

using Alnotor.Warehouse;

namespace Alnotor.MobileSMARTS
{
    /// <summary>
    /// Интерфейс для конвертирования документов из вн. формата в DataCollect
    /// </summary>
    public interface IDataConverter
    {
        /// <summary>
        /// Справочник товаров
        /// </summary>
        /// <returns></returns>
        ProductsBook GetProductsBook();

        /// <summary>
        /// Справочник паллет
        /// </summary>
        /// <returns></returns>
        PalletsBook GetPalletsBook();

        /// <summary>
        /// Справочник ячеек
        /// </summary>
        /// <returns></returns>
        CellCollection GetCells();

        /// <summary>
        /// Документы
        /// </summary>
        /// <returns></returns>
        DocumentCollection GetDocuments();

        /// <summary>
        /// Начинает перенос данных документа
        /// </summary>
        void BeginConvertDocuments();
        /// <summary>
        /// Переносит данные документа
        /// </summary>
        /// <param name="doc">Документ</param>
        void ConvertDocument(Document doc);
        /// <summary>
        /// Заканчивает перенос данных документа
        /// </summary>
        void EndConvertDocuments();

        /// <summary>
        /// Расширение конвертируемого формата.
        /// </summary>
        /// <returns></returns>
        string GetExtension();
    }

    /// <summary>
    /// Событие изменения прогресса
    /// </summary>
    public delegate void ProgressEventHandler( Object sender, ProgressInfo e );

    /// <summary>
    /// Событие завершения работы.
    /// </summary>
    public delegate void WorkCompletedEventHandler( Object sender, WorkCompleteInfo e );
}
