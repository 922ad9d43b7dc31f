using System;
using System.IO;
using System.Threading;
using System.Collections.Generic;
using System.Runtime.InteropServices;

namespace Alnotor
{
    [ComVisible(false)]
    public class Log
    {
        #region Private Fields
        //логи будут писаться в папку CommonApplicationData\Alnotor\Logs
        private static bool isInitialized = false;
        private static string filePath;
        /// <summary>
        /// Empty means no second copy is written by FileLogger.
        /// </summary>
        private static string secondfilePath = "";
        private static bool _outputCurrentCoreInfo = true;        

        /// <summary>
        /// Последнее ошибочное сообщение
        /// </summary>
        private static string lastError = "";
               
        private static LevelLog _levelLog;

        /// <summary>
        /// Максимальный размер лог-файла в байтах
        /// </summary>
        public const int FILE_SIZE_BYTE_MAX = 5000000;

        private static string messagesFilePath = string.Empty;
        private static bool writeMessages = false;
        private static ILoggerSettings loggerSettings;
        private static ILoggerSettings tempDebugLoggerSettings;
        private static ILogProvider s_provider;
        private static ILogProvider _defaultProvider = new FileLogger();

        public static bool IsInitialized
        {
            get { return isInitialized; }
        }        
        
        public static bool OutputCurrentCoreInfo
        {
            get { return _outputCurrentCoreInfo; }
        }
        #endregion Private Fields

        #region Properties

        /// <summary>
        /// Путь (полный) к текущему лог-файлу
        /// </summary>
        public static string FilePath
        {
            // Recomputed on each read, so the date and size roll-over apply without
            // reinitializing.
            get { return GetCurrentLogFileName(filePath); }
        }     
   
        /// <summary>
        /// путь до второго лог-файла, если 
        /// первый лог-файл не установлен или в него нельзя писать, то при инициализации записываем во второй лог-файл
        /// </summary>
        public static string SecondFilePath
        {
            get
            {
                return GetCurrentLogFileName(secondfilePath);
            }
            set
            {
                secondfilePath = value;
            }
        }        

        /// <summary>
        /// Режим отладка
        /// </summary>
        public static bool Debug
        {
            // Setting false picks Fatal, which Ignore treats like Error, so only errors are
            // written.
            get { return tempDebug || _levelLog == LevelLog.All; }
            set 
            { 
                if (value) 
                    _levelLog = LevelLog.All;
                else
                {
                    _levelLog = LevelLog.Fatal; //чтобы не писались информационные сообщения
                }
            }
        }

        /// <summary>
        /// Включает логирование дебагового уровня в лог, независимо от Debug флага.
        /// Пока этот режим включен, запись лога производится согласно LoggerSettings.
        /// </summary>
        public static void SetTempDebug()
        {
            // SetTempDebug and ResetTempDebug must be paired: a second Set before Reset overwrites
            // the saved WriteMessages value with true.
            tempDebug = true;
            oldWriteMessages = writeMessages;
            writeMessages = true;
        }

        /// <summary>
        /// После вызова этого метода дебаговое логирование выключается,
        /// подстройки записи лога работают по Debug флагу
        /// </summary>
        public static void ResetTempDebug()
        {
            tempDebug = false;
            writeMessages = oldWriteMessages;
        }

        [ObsoleteAttribute]
        public static string LastError
        {
            get { return lastError; }
        }

        /// <summary>
        /// Путь к файлу сообщений
        /// </summary>
        public static string MessagesPath
        {
            get { return GetCurrentLogFileName(messagesFilePath); }
            set { messagesFilePath = value; }
        }
        /// <summary>
        /// Флаг записи сообщений процесса
        /// </summary>
        public static bool WriteMessages
        {
            get { return writeMessages; }
        }        

        /// <summary>
        /// Получить настройки логгера на данный момент
        /// </summary>
        public static ILoggerSettings LoggerSettings
        {
            // While temp debug is on, a fixed full-debug settings object replaces the configured
            // one.
            get { return tempDebug ? GetTempDebugLoggerSettings() : loggerSettings; }
        }
        #endregion Properties

        #region Private methods
        private static ILoggerSettings GetTempDebugLoggerSettings()
        {
            if (tempDebugLoggerSettings == null)
            {
                // Double-checked creation so concurrent callers share one instance.
                lock (tempLoggerSettingsLock)
                {
                    if (tempDebugLoggerSettings == null)
                    {
                        tempDebugLoggerSettings = new LoggerSettings()
                        {
                            DebugSettings = new LoggerDebugSettings
                            {
                                LoggerDebugType = LoggerDebugSettings.DebugType.DEBUG,
                                LogRequestBody = true,
                                LogRequestHeader = true,
                                LogResponseBody = true,
                                LogResponseBodyStream = false,
                                LogResponseHeader = true
                            }
                        };
                    }
                }
            }
            return tempDebugLoggerSettings;
        }
        #endregion Private methods

        #region Static methods and fields

        /// <summary>
        /// Сеттер провайдера, для возможности использовать своего провайдера записи в лог
        /// </summary>
        public static ILogProvider Provider
        {
            get
            {
                return s_provider ?? _defaultProvider;
            }
            set { s_provider = value; }
        }

        /// <summary>
        /// true - используется временный дебаг флаг
        /// </summary>
        internal static bool tempDebug = false;
        /// <summary>
        /// Запоминаем значение флага WriteMessages, чтобы восстановиться при срабатывании ResetTempDebug
        /// </summary>
        private static bool oldWriteMessages;
        /// <summary>
        /// Лок на создание настроек логгера для временного дебаг флага
        /// </summary>
        private static object tempLoggerSettingsLock = new object();

        /// <summary>
        /// Инициализация лога
        /// </summary>
        /// <param name="filePath">Полный путь к файлу лога</param>
        /// <param name="reinitialize">Переинициализовать</param>
        /// <param name="logLevel">Уровень логирования</param>
        /// <param name="writeMessages">Включить расширенное логирование в файл сообщений (далее названо профайлингом)</param>
        /// <param name="loggerSett">Настройки логирования</param>
        public static void Initialize(string filePath, bool reinitialize = false, string logLevel = "All",
            bool writeMessages = false, ILoggerSettings loggerSett = null)
        {
            // Only the first call takes effect unless reinitialize is true; settings and
            // WriteMessages set earlier are kept, never cleared.
            if (isInitialized && !reinitialize) return;

            if (loggerSettings == null)
                loggerSettings = loggerSett;
            
            if (!Log.writeMessages)
                Log.writeMessages = writeMessages;

            // An unrecognised logLevel leaves the level at ErrorWarning.
            LevelLogHelper.TryParseLevelLog(logLevel, out _levelLog);

            string folder = "";

            // Relative names go under CommonApplicationData\Alnotor\Logs, with ".log" added when
            // there is no extension; rooted paths are used unchanged.
            if (!Path.IsPathRooted(filePath))
            {
                if (!Path.HasExtension(filePath))
                    filePath += ".log";

                folder = Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData);
                folder = Path.Combine(folder, @"Alnotor\Logs");
                folder = Path.Combine(folder, filePath);
                Log.filePath = folder;
            }
            else
                Log.filePath = filePath;
            
            isInitialized = true;
        }

        /// <summary>
        /// Записать таймаут лока
        /// </summary>
        /// <param name="strText"></param>
        /// <param name="ex"></param>
        public static void LockTimeout(string strText, Exception ex)
        {
            Write(strText, ex);
            Write("Current thread ID: " + Thread.CurrentThread.ManagedThreadId.ToString());
        }

        public static bool WriteNullReference(string additionText, object obj, string objName)
        {
            if (obj == null)
            {
                additionText = string.Format("{0} {1} == null!", additionText, objName);
                Log.Write(additionText);
                return true;
            }
            return false;
        }

        #region Получение пути до файла лога 

        /// <summary>
        /// Turns "C:\L\app.log" into "C:\L\app_dd_MM_yyyy_N.log", taking the first N from 1 that is
        /// missing or under FILE_SIZE_BYTE_MAX bytes. Empty path gives empty string.
        /// </summary>
        internal static string GetCurrentLogFileName(string path)
        {
            if (string.IsNullOrEmpty(path))
                return "";

            string folder = Path.GetDirectoryName(path);
            string nameWoExt = Path.GetFileNameWithoutExtension(path);
            string ext = Path.GetExtension(path);

            string currDate = DateTime.Now.ToString("dd_MM_yyyy");

            string nameWoExt2 = Path.Combine(folder, nameWoExt + "_" + currDate);
            string fn;

            int i = 1;
            while (true)
            {
                fn = nameWoExt2 + "_" + i.ToString() + ext;
                FileInfo fi = new FileInfo(fn);
                if (!fi.Exists)
                {
                    break;
                }
                else if (fi.Length < FILE_SIZE_BYTE_MAX)
                {
                    break;
                }
                i++;
            }
            return fn;
        }

        #endregion Получение пути до файла лога

        #region Запись в лог

        /// <summary>
        /// Записывает лог-файл с уровнем Information
        /// </summary>
        /// <param name="text">Текст сообщения</param>
        public static void Write(string text)
        {
            Log.Write(text, Log.LogType.Information);
        }

        /// <summary>
        /// Записывает лог-файл с указаным уровнем
        /// </summary>
        /// <param name="text">Текст сообщения</param>
        /// <param name="logType">Тип сообщения</param>
        public static void Write(string text, LogType logType)
        {
            Log.Write(text, null, logType);
        }

        /// <summary>
        /// Записывает эксепшен в лог-файл
        /// </summary>
        /// <param name="text">Текст сообщения</param>
        /// <param name="exp">Ошибка</param>
        public static void Write(string text, Exception exp)
        {
            Write(text, exp, LogType.Error);
        }

        public static event Action<string> WriteLogEvent;

        /// <summary>
        /// Записывает лог-файл с эксепшеном, если он задан. Название "Add" = добавил текст к эксепшену
        /// </summary>
        /// <param name="additionText">Добавочный текст (можно пустую строку)</param>
        /// <param name="exp">Эксепшен, если NULL - то только добавочный текст запишет</param>
        /// <param name="logType">Тип сообщения</param>
        public static void Write(string additionText, Exception exp, LogType logType)
        {
            // A text starting with "#Debug" is always treated as Debug, whatever type was passed.
            if (additionText != null && additionText.StartsWith("#Debug"))
                logType = LogType.Debug;
            
            // Level filtering happens before the initialization check; temp debug bypasses the
            // filter entirely.
            if (!tempDebug && LevelLogHelper.Ignore(_levelLog, logType))
                return;
            
            if (!isInitialized) return;

            //Автоматическая запись дополнительного уровня логов
            if (OutputCurrentCoreInfo && AdvancedInfoLogProvider.Instance != null)
            {
                string additionalInfo = AdvancedInfoLogProvider.Instance.CurrentAdditionalInfo;
                if (!string.IsNullOrEmpty(additionalInfo))
                    additionText = additionText + "\r\nCore info:" + additionalInfo + "\r\n";
            }
            //Проверяем, если наш эксепшн расширенный, то добавляем его текст в лог, затем из него получаем реальный эксепшн (inner) и перекидываем его
            if (exp is AdvancedLogInfoException)
            {
                additionText = additionText + "\r\n" + (exp as AdvancedLogInfoException).AdditionalInfo + "\r\n";
                if (exp.InnerException != null) //на всякий случай;
                    exp = exp.InnerException;
            }
            
            // Subscribers get the formatted text with date before exception messages are merged
            // in; their exceptions are swallowed so logging never throws from here.
            if (WriteLogEvent != null)
            {
                try
                {
                    WriteLogEvent(FileLogger.GetWritedString(additionText, exp, logType, true));
                }
                catch
                {
                    
                }
            }

            // additionText must be non-null here when exp is set, since AddExceptionMessages
            // calls EndsWith on it.
            additionText = AddExceptionMessages(additionText, exp);
            Log.Provider.Write(additionText, exp, logType);
        }

        /// <summary>
        /// Записывает эксепшен в лог-файл с уровнем Error
        /// </summary>
        /// <param name="exp">Ошибка</param>
        public static void Write(Exception exp)
        {
            Write(string.Empty, exp, LogType.Error);
        }

        /// <summary>
        /// Записывает эксепшен в лог-файл с указаным уровнем
        /// </summary>
        /// <param name="exp">Ошибка</param>
        /// <param name="logType">Тип сообщения</param>
        public static void Write(Exception exp, LogType logType)
        {
            Write(string.Empty, exp, logType);
        }
        
        #endregion Запись в лог

        #region Запись в файл сообщений

        /// <summary>
        /// Запись сообщения в файл сообщений
        /// </summary>
        /// <param name="message">Сообщение для записи</param>
        public static void ProcessMessage(string message)
        {
            ProcessMessage(message, false);
        }

        /// <summary>
        /// Запись сообщения в файл сообщений
        /// </summary>
        /// <param name="message">Сообщение для записи</param>
        /// <param name="stackTrace">Записывать ли инфу об исключении</param>
        public static void ProcessMessage(string message, bool stackTrace)
        {
            // Dropped unless WriteMessages is on, via Initialize or SetTempDebug.
            if (!WriteMessages) return;
            Log.Provider.ProcessMessage(message, stackTrace);
        }
        #endregion Запись в файл сообщений

        #region Дополнительные функции

        /// <summary>
        /// Запись в лог-файл данных о закрытии программы
        /// </summary>
        public static void Shutdown()
        {
            Log.Write("Log stopping.");
            Log.Provider.Shutdown();
        }

        /// <summary>
        /// Возвращает читабельный текст об ошибке, на анализ которой тратить время не стоит
        /// </summary>
        public static string GetUIExceptionMessage(Exception ex)
        {
            return GetUIExceptionMessage(ex, false);
        }

        /// <summary>
        /// Возвращает читабельный текст об ошибке, на анализ которой тратить время не стоит
        /// </summary>
        public static string GetUIExceptionMessage(Exception ex, bool onlyTopLevel)
        {
            //Меняем порядок сообщений об ошибках
            List<string> messages = new List<string>();
            for (Exception currentEx = ex; currentEx != null; currentEx = currentEx.InnerException)
            {
                messages.Add(currentEx.Message);
            }
            messages.Reverse();

            if (onlyTopLevel && messages.Count > 0)
                return messages[messages.Count - 1];
            else
                return string.Join(" ", (messages.ToArray()));
        }

        /// <summary>
        /// Appends the exception message chain on a new line, keeping a trailing CRLF if the text
        /// already had one.
        /// </summary>
        private static string AddExceptionMessages(string additionText, Exception exp)
        {
            if (exp == null)
                return additionText;
            
            bool additionTextEndsWithNewLine = additionText.EndsWith("\r\n");
            additionText = additionText + (additionTextEndsWithNewLine ? "" : "\r\n") + Log.GetUIExceptionMessage(exp) + (additionTextEndsWithNewLine ? "\r\n" : "");
            return additionText;
        }

        #endregion Дополнительные функции

        #endregion Static methods and fields

        /// <summary>
        /// Объявления типов логирований
        /// </summary>
        public enum LogType
        {
            /// <summary>
            /// Ошибка
            /// </summary>
            Error = 0,
            /// <summary>
            /// Предупреждение
            /// </summary>
            Warning = 1,
            /// <summary>
            /// Инфо
            /// </summary>
            Information = 2,
            /// <summary>
            /// Отладка
            /// </summary>
            Debug = 3,
            
            /// <summary>
            /// Ошибка
            /// </summary>
            Err = 0,
            /// <summary>
            /// Предупреждение
            /// </summary>
            Warn = 1,
            /// <summary>
            /// Инфо
            /// </summary>
            Info = 2,

        }
    }
}
