using System;

namespace Alnotor
{
    /// <summary>
    /// Эксепшн, для которого будет добавлено детальная информация в лог
    /// </summary>
    public class AdvancedLogInfoException : Exception
    {
        private string _additionalInfo;

        public string AdditionalInfo
        {
            get { return _additionalInfo; }
        }

        /// <summary>
        /// Создает новый экземпляр с указанной детальной информацией
        /// </summary>
        /// <param name="additionalInfo">Детальная информационная строка</param>
        /// <param name="originalException">Конкретный екземпляр эксепшна</param>
        public AdvancedLogInfoException(string additionalInfo, Exception originalException) : base(originalException.Message, originalException)
        {
            this._additionalInfo = additionalInfo;
        }
    }
}
