using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;

namespace Alnotor
{
    /// <summary>
    /// Настройки логирования
    /// </summary>
    public interface ILoggerSettings
    {
        /// <summary>
        /// Настройки для лога запросов
        /// </summary>
        ILoggerDebugSettings DebugSettings { get; }
    }

    /// <summary>
    /// Настройки логирования
    /// </summary>
    public interface ILoggerDebugSettings
    {
        /// <summary>
        /// Страница лог. запроса хэдер
        /// </summary>
        bool LogRequestHeader { get; }
        /// <summary>
        /// Страница лог. запроса тело
        /// </summary>
        bool LogRequestBody { get; }
        /// <summary>
        /// Страница лог. ответ хэдер
        /// </summary>
        bool LogResponseHeader { get; }
        /// <summary>
        /// Страница лог. ответ тело
        /// </summary>
        bool LogResponseBody { get; }
        /// <summary>
        /// Страница лог. ответ тело поток
        /// </summary>
        bool LogResponseBodyStream { get; }
        /// <summary>
        /// Список включений
        /// </summary>
        List<LoggerFilterSettings> FilterInclude { get; }
        /// <summary>
        /// Список исключения
        /// </summary>
        List<LoggerFilterSettings> FilterExclude { get; }
    }

    /// <summary>
    /// Уровень лога
    /// </summary>
    public enum LevelLog
    {
        /// <summary>
        /// Важно. Ошибки критичные для работы сайта.
        /// </summary>
        [Description("Только фатальные ошибки")]
        Fatal = 0,
        /// <summary>
        /// Ошибки.
        /// </summary>
        [Description("Ошибки")]
        Error = 1,
        /// <summary>
        /// Предупреждения.
        /// </summary>
        [Description("Ошибки и предупреждения")]
        ErrorWarning = 2,
        /// <summary>
        /// Информация.
        /// </summary>
        [Description("Ошибки, предупреждения и информационные сообщения")]
        All = 3,
        /// <summary>
        /// Отладочные сообщения.
        /// </summary>
        [Description("Отладка (все сообщения)")]
        Debug = 4,
    }

    /// <summary>
    /// Decides what a filter entry is matched against: the client IP address or the called
    /// function.
    /// </summary>
    public enum LoggerFilterType
    {
        /// <summary>
        /// IP адрес
        /// </summary>
        [Description("IP адрес")]
        IP = 0,
        /// <summary>
        /// Вызываемая функция
        /// </summary>
        [Description("Вызываемая функция")]
        FUNCTION = 1,
    }
}
