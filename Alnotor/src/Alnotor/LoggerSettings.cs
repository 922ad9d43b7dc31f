/*
 * Holds the logging settings container with its debug settings, and the filter entry type whose
 * pattern can be checked before use.
 */
using System.Text.RegularExpressions;
using System.ComponentModel.Design;

namespace Alnotor
{
    /// <summary>
    /// Настройки логирования
    /// </summary>
    public class LoggerSettings : ILoggerSettings
    {
        /// <summary>
        /// Настройки записи отладки
        /// </summary>
        public ILoggerDebugSettings DebugSettings { get; set; }
    }

    public class LoggerFilterSettings
    {
        public LoggerFilterType FilterType { get; set; }

        public string RegEx { get; set; }

        /// <summary>
        /// Returns false for a null or empty pattern and for any pattern Regex rejects with
        /// ArgumentException. The match against an empty string only forces the pattern to be
        /// parsed.
        /// </summary>
        public bool IsValidRegex()
        {
            if (string.IsNullOrEmpty(RegEx))
                return false;
            try
            {
                Regex.Match("", RegEx);
            }
            catch (System.ArgumentException)
            {
                return false;
            }
            return true;
        }
    }
}
