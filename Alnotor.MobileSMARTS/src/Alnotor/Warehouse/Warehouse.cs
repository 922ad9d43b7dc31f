using System.Collections.Generic;

namespace Alnotor.Warehouse
{
    /// <summary>
    /// Справочник товаров
    /// </summary>
    public class ProductsBook { }

    /// <summary>
    /// Справочник паллет
    /// </summary>
    public class PalletsBook { }

    /// <summary>
    /// Справочник ячеек
    /// </summary>
    public class CellCollection { }

    /// <summary>
    /// Документы
    /// </summary>
    public class DocumentCollection { }

    /// <summary>
    /// Документ
    /// </summary>
    public class Document { }

    /// <summary>
    /// Строка таблицы: значения полей по их именам.
    /// </summary>
    public class Row
    {
        private readonly IDictionary<string, object> _fields;

        public Row(IDictionary<string, object> fields)
        {
            _fields = fields ?? new Dictionary<string, object>();
        }

        /// <summary>
        /// Значение поля; null для неизвестного поля.
        /// </summary>
        public object GetField(string name)
        {
            object value;
            return _fields.TryGetValue(name, out value) ? value : null;
        }
    }
}
