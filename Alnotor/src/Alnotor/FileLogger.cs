/*
 * Formats log entries and appends them to files. Write builds the text with GetWritedString and
 * hands it to IntWrite. IntWrite stamps the text with the current time and appends it under
 * lockObj to Log.FilePath and, when set, to Log.SecondFilePath. Exceptions are laid out by
 * AddIndentedInfo: the top exception first, each inner exception one tab deeper, and each loader
 * exception of a ReflectionTypeLoadException at indent 1. ProcessMessage is a separate path that
 * writes one-line, thread-tagged entries to Log.MessagesPath under msgLock. Both writers swallow
 * their file I/O failures.
 */
using System;
using System.IO;
using System.Threading;
using System.Reflection;
using System.Collections;
using System.Diagnostics;
using System.Collections.Generic;

namespace Alnotor
{
    /// <summary>
    /// Класс описывает логгер
    /// </summary>
    internal class FileLogger : ILogProvider
    {
        #region ILogger Memberы
        
        /// <summary>
        /// Serializes appends to the main and second log files among threads of this process.
        /// msgLock guards the messages file separately, so the two kinds of writes never wait on
        /// each other.
        /// </summary>
        private static object lockObj = new object();
        private static object msgLock = new object();

        /// <summary>
        /// There is nothing to release, because each write opens and closes its own StreamWriter.
        /// </summary>
        public void Shutdown()
        {
            return;
        }

        /// <summary>
        /// Builds the entry body: a level header line, then either the plain text or the addition
        /// text plus the exception layout. Example: ("disk full", null, Warning) gives
        /// "WARNING\r\ndisk full". With forEvent the timestamp is added here, because text sent to
        /// the event does not pass through IntWrite.
        /// </summary>
        internal static string GetWritedString(string additionText, Exception ex, Log.LogType logType, bool forEvent = false)
        {
            string strMessage = "";
            int nIndent = 0;
            
            switch (logType)
            {
                case Log.LogType.Error:
                    strMessage = "ERROR";
                    break;
                case Log.LogType.Warning:
                    strMessage = "WARNING";
                    break;
                case Log.LogType.Information:
                    strMessage = "INFORMATION";
                    break;
                case Log.LogType.Debug:
                    strMessage = "DEBUG";
                    break;
                default:
                    strMessage = "UNKNOWN";
                    break;
            }
            strMessage += "\r\n";

            if (ex != null)
            {
                if (!string.IsNullOrEmpty(additionText))
                {
                    strMessage += "ADDITION TEXT:\t" + additionText + "\r\n";
                }
                strMessage = AddIndentedInfo(strMessage, ex, nIndent);

                // Each inner exception is laid out in full, one tab deeper than the one before it;
                // a chain of three gets indents 0, 1 and 2. The top exception's Message line
                // already holds a one-line summary of the whole chain.
                for (Exception existingEx = ex.InnerException; existingEx != null; existingEx = existingEx.InnerException)
                {
                    nIndent++;
                    strMessage += GetIndent(nIndent) + "--INNER EXCEPTION--\r\n";
                    strMessage = AddIndentedInfo(strMessage, existingEx, nIndent);
                }

                // Loader exceptions are not part of the InnerException chain, so they are listed
                // separately, always at indent 1.
                if (ex is ReflectionTypeLoadException)
                {
                    ReflectionTypeLoadException exType = ex as ReflectionTypeLoadException;
                    foreach (Exception x in exType.LoaderExceptions)
                    {
                        strMessage += GetIndent(1) + "--LOADER EXCEPTION--\r\n";
                        strMessage = AddIndentedInfo(strMessage, x, 1);
                    }
                }
            }
            else
                strMessage += additionText;

            if (forEvent)
            {
                strMessage = AddDateTime(strMessage);
            }

            return strMessage;
        }

        /// <summary>
        /// IntWrite adds the timestamp, so forEvent stays false here to avoid stamping the entry
        /// twice.
        /// </summary>
        public void Write(string additionText, Exception ex, Log.LogType logType)
        {
            IntWrite(GetWritedString(additionText, ex, logType));
        }

        /// <summary>
        /// Prefixes "dd/MM/yyyy HH:mm:ss.fff " and strips every trailing CR and LF, including any
        /// already at the end of strText. WriteLine then ends the entry with exactly one line
        /// break.
        /// </summary>
        private static string AddDateTime(string strText) 
        {
            string strDateTime = DateTime.Now.ToString("dd/MM/yyyy HH:mm:ss.fff") + " " + strText + "\r\n";
            try
            {
                if (!string.IsNullOrEmpty(strDateTime))
                    strDateTime = strDateTime.TrimEnd('\r', '\n');
            }
            catch
            {
            }
            return strDateTime;
        }

        /// <summary>
        /// Log.FilePath is recomputed on every write, so each entry goes to the current day and
        /// size slot that GetCurrentLogFileName picks. A failed write to the main file does not
        /// stop the write to the second file.
        /// </summary>
        private static void IntWrite(string strText)
        {
            string strDateTime = AddDateTime(strText);
            
            if (lockObj == null)
                lockObj = new object();
            
            lock (lockObj)
            {
                try
                {
                    using (StreamWriter sw = new StreamWriter(Log.FilePath, true))
                    {
                        sw.WriteLine(strDateTime);
                    }
                }
                catch { }

                string secondFile = Log.SecondFilePath;
                if (!string.IsNullOrEmpty(secondFile))
                {
                    try
                    {
                        using (StreamWriter sw = new StreamWriter(secondFile, true))
                        {
                            sw.WriteLine(strDateTime);
                        }
                    }
                    catch { }
                }
            }
        }

        /// <summary>
        /// Appends the standard fields of one exception and its stack trace, one frame per line
        /// between [STACK TRACE] markers. It then adds every other public property found by
        /// reflection and ends with a blank line. AddTabs upper-cases and tab-pads the labels.
        /// </summary>
        internal static string AddIndentedInfo(string strMessage, Exception ex, int nIndent)
        {
            string strIndent = GetIndent(nIndent);

            // The reflection loop skips these names because they are already written above or, for
            // InnerException, laid out by the caller; this keeps them from appearing twice.
            string[] arrInfoFilters = new string[] { "Message", "Type", "Source", "TargetSite", "StackTrace", "InnerException" };
            ArrayList arrList = new ArrayList(arrInfoFilters);

            if (!string.IsNullOrEmpty(ex.Message)) strMessage += strIndent + AddTabs("Message:") + GetSummarisedMessage(ex, nIndent);
            if (!string.IsNullOrEmpty(ex.GetType().FullName)) strMessage += strIndent + AddTabs("Type:") + ex.GetType().FullName + "\r\n";
            if (!string.IsNullOrEmpty(ex.Source)) strMessage += strIndent + AddTabs("Source:") + ex.Source + "\r\n";
            if (ex.TargetSite != null && !string.IsNullOrEmpty(ex.TargetSite.Name)) strMessage += strIndent + AddTabs("TargetSite:") + ex.TargetSite.Name + "\r\n";

            if (ex.StackTrace != null && ex.StackTrace != "")
            {
                strMessage += strIndent + "[STACK TRACE]\r\n";
                string strLine;
                string[] arrLines = ex.StackTrace.Split(new string[] { "\r\n" }, StringSplitOptions.RemoveEmptyEntries);
                foreach (string line in arrLines)
                {
                    // Frames from Exception.StackTrace begin with spaces; they are trimmed and
                    // re-indented with two tabs.
                    strLine = line.TrimStart(null);
                    strMessage += strIndent + "\t\t" + strLine + "\r\n";
                }

                strMessage += strIndent + "[STACK TRACE]\r\n";
            }

            PropertyInfo[] arrProperties = ex.GetType().GetProperties();
            foreach (PropertyInfo prop in arrProperties)
            {
                if (arrList.Contains(prop.Name)) continue;
                // Properties whose value converts to null or an empty string are left out. Other
                // values go through Convert.ToString, so a collection-valued property prints its
                // ToString result.
                string value = Convert.ToString(prop.GetValue(ex, null));

                if (string.IsNullOrEmpty(value)) continue;
                strMessage += strIndent + AddTabs(prop.Name + ":") + value + "\r\n";
            }
            strMessage += "\r\n";
            return strMessage;
        }

        /// <summary>
        /// Returns nIndent tab characters; zero or a negative count gives an empty string.
        /// </summary>
        private static string GetIndent(int nIndent)
        {
            string strIndent = "";

            for (int i = 0; i < nIndent; i++)
            {
                strIndent += "\t";
            }

            return strIndent;
        }

        /// <summary>
        /// Returns one line per exception in the chain, recursing through inner exceptions at the
        /// same indent. Each line is the message plus " STACK TOP: " and the first stack frame. An
        /// AdvancedLogInfoException wrapper is skipped and its inner exception is summarised in its
        /// place.
        /// </summary>
        private static string GetSummarisedMessage(Exception ex, int nIndent)
        {
            if (ex is AdvancedLogInfoException)
                return GetSummarisedMessage(ex.InnerException, nIndent);

            string indent = GetIndent(nIndent);
            string res = "";
            if (!string.IsNullOrEmpty(ex.Message)) res += indent + ex.Message;
            if (ex.StackTrace != null && ex.StackTrace != "")
            {
                string[] arrLines = ex.StackTrace.Split(new string[] { "\r\n" }, StringSplitOptions.RemoveEmptyEntries);
                if (arrLines != null && arrLines.Length != 0) res += " STACK TOP: " + arrLines[0].TrimStart(null);
            }
            res += "\r\n";
            if (ex.InnerException != null)
                res += GetSummarisedMessage(ex.InnerException, nIndent);

            return res;
        }

        /// <summary>
        /// Pads an upper-cased label with tabs to fill a 16-column field, counting 8 columns per
        /// tab. "Message:" (8 chars) gets 1 tab, "TargetSite:" (11) gets 1, and "Type:" (5) gets 2.
        /// A label of 16 or more characters gets no tab.
        /// </summary>
        private static string AddTabs(string strName)
        {
            string strResult = strName.ToUpper();
            int nSpace = 16 - strName.Length;
            int nTab = nSpace / 8;

            if (nSpace % 8 > 0) nTab++;

            for (int i = 0; i < nTab; i++)
            {
                strResult += "\t";
            }

            return strResult;
        }

        /// <summary>
        /// Writes one line, "timestamp; domainId; threadId(threadName); message", to the messages
        /// file; the thread name is added only when set. When stackTrace is true, the caller chain
        /// from GetStackTrace is appended. It does nothing when message writing is off or no
        /// messages path is set, and any failure inside the try is swallowed.
        /// </summary>
        public void ProcessMessage(string message, bool stackTrace)
        {
            if (!Log.WriteMessages || string.IsNullOrEmpty(Log.MessagesPath))
                return;
            string info = null;
            try
            {
                Thread thr = Thread.CurrentThread;
                info = System.AppDomain.CurrentDomain.Id.ToString() + "; " + thr.ManagedThreadId.ToString();
                if (!string.IsNullOrEmpty(thr.Name)) info += "(" + thr.Name + ")";
                info += "; ";
                if (info != null) message = info + message;
                if (stackTrace) message = message + "; Stack trace: " + GetStackTrace();

                if (msgLock == null) msgLock = new object();
                lock (msgLock)
                {
                    // MessagesPath is read again inside the lock because each read recomputes the
                    // current file name.
                    if (!string.IsNullOrEmpty(Log.MessagesPath))
                    {
                        using (StreamWriter sw = new StreamWriter(Log.MessagesPath, true))
                        {
                            string currDateTime = DateTime.Now.ToString("dd/MM/yyyy HH:mm:ss.fff");
                            sw.WriteLine(currDateTime + "; " + message);
                        }
                    }
                }
            }
            catch
            {
            }
        }



        /// <summary>
        /// Produces "Type::Method, Type::Method" from the innermost frame outward. Frames of any
        /// method named GetStackTrace or ProcessMessage are skipped, so the logging calls
        /// themselves are not listed. The trailing ", " is trimmed, and on failure whatever was
        /// built so far is returned.
        /// </summary>
        private static string GetStackTrace(StackTrace st = null)
        {
            string stackTrace = "";
            try
            {
                StackTrace stackTraceInfo;
                if (st == null)
                {
                    stackTraceInfo = new StackTrace();
                }
                else
                {
                    stackTraceInfo = st;
                }
                foreach (StackFrame stackFrame in stackTraceInfo.GetFrames())
                {
                    MethodBase method = stackFrame.GetMethod();
                    if (method.Name.Equals("GetStackTrace") || method.Name.Equals("ProcessMessage"))
                    {
                        continue;
                    }
                    string cMethod = string.Format("{0}::{1}", method.ReflectedType != null ? method.ReflectedType.Name : string.Empty, method.Name);
                    stackTrace += cMethod + ", ";
                }
            }
            catch
            {
            }
            stackTrace = stackTrace.TrimEnd(' ', ',');
            return stackTrace;
        }
        #endregion
    }
}
