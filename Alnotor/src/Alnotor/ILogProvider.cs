using System;

namespace Alnotor
{
    /// <summary>
    /// Интерфейс провайдера записи сообщений в лог
    /// </summary>
    public interface ILogProvider
    {
        /// <summary>
        /// Записывает ошибку, предупреждение или информацию в лог
        /// </summary>
        /// <param name="additionText"></param>
        /// <param name="ex"></param>
        /// <param name="logType"></param>
        void Write(string additionText, Exception ex, Log.LogType logType);

        /// <summary>
        /// Завершает работу
        /// </summary>
        void Shutdown();

        /// <summary>
        /// Записывает сообщение
        /// </summary>
        /// <param name="message"></param>
        /// <param name="stackTrace"></param>
        void ProcessMessage(string message, bool stackTrace);
    }
}
