using Alnotor;
using System;
using System.Collections.Generic;
using System.Text;

namespace Alnotor.Infrastructure
{
    /// <summary>
    /// Обработка возникающих при попытке соединения с МС ошибок.
    /// </summary>
    public class MSConnectionError
    {
        /// <summary>
        /// Заголовок ошибка.
        /// </summary>
        public string Caption
        {
            get;
            set;
        }

        /// <summary>
        /// Точные детали ошибки.
        /// </summary>
        public string Info
        {
            get;
            set;
        }

        /// <summary>
        /// Варьирует вывод в поле текста УРЛ.
        /// </summary>
        private readonly int URL_LENGTH_LIMIT = 100;

        /// <summary>
        /// Отсутствует ошибка.
        /// </summary>
        public bool NoTrouble
        {
            get
            {
                // An error counts as present when either a caption is set or at least one detail
                // has been added.
                return String.IsNullOrEmpty(Caption) && (this.details == null || this.details.Count == 0);
            }
        }
        public string OriginalURL
        {
            get;
            internal set;
        }
        /// <summary>
        /// Сокращенная ссылка для вывода в поле текста. 
        /// </summary>
        public string ShortURL
        {
            get
            {
                // Long URLs keep 50 characters from each end around "...". For example, a
                // 180-character URL shows characters 0–49 and 130–179, then the log hint.
                // OriginalURL must be set before this is read.
                if (this.OriginalURL.Length > URL_LENGTH_LIMIT)
                {
                    StringBuilder result = new StringBuilder();
                    result.AppendLine(this.OriginalURL.Substring(0, URL_LENGTH_LIMIT / 2));
                    result.AppendLine("...");
                    result.AppendLine(this.OriginalURL.Substring(this.OriginalURL.Length - URL_LENGTH_LIMIT / 2));
                    result.AppendLine(LR.Get("</b>(for full text, see log)<b>"));
                    return result.ToString();
                }
                else
                {
                    return OriginalURL;
                }
            }
        }
        /// <summary>
        /// Добавление описание ошибки.
        /// </summary>
        /// <param name="text">Описание ошибки</param>
        public void AddDetail(string text)
        {
            this.AddDetail(text, null);
        }

        /// <summary>
        /// Добавление описание ошибки.
        /// </summary>
        /// <param name="text">Описание ошибки</param>
        /// <param name="caption">Заголовок ошибки</param>
        public void AddDetail(string text, string caption)
        {
            // The list is created on first use, so NoTrouble treats a null list as having no
            // details.
            if (this.details == null)
                this.details = new List<KeyValuePair<string, string>>();

            this.details.Add(new KeyValuePair<string, string>(text, caption));
        }

        /// <summary>
        /// Записываем список деталей
        /// </summary>
        private List<KeyValuePair<string, string>> details;

        internal Exception GetException()
        {
            // The message is the caption followed by the scanned URL; the error object itself is
            // attached as Trouble.
            var result = new MSConnectionExcetion(this.Caption + " " + this.OriginalURL);
            result.Trouble = this;
            return result;
        }

        /// <summary>
        /// Включает диагностику полученных в результате ошибок.
        /// </summary>
        internal void AddDiagnostics()
        {
            this.diagnostics = true;
        }
        /// <summary>
        /// Инициализация диагностики = false.
        /// </summary>
        bool diagnostics;
    }
}
