/*
 * Maps log level names to LevelLog values and decides which message types each level filters out.
 * Log.Initialize parses its level string with TryParseLevelLog, and Log.Write asks Ignore before
 * writing. GetCommonLogLevel reads a level string from a machine-wide config file.
 */
using System;
using System.IO;
using System.Configuration;
using System.Collections.Generic;

namespace Alnotor
{
    public class LevelLogHelper
    {
        public const string KEY_NAME_LOGLEVEL = "logLevel";
        public const LevelLog LEVEL_LOG_DEFAULT = LevelLog.All;
        
        private static Dictionary<string, LevelLog> _levelLogNames;

        /// <summary>
        /// Fixed path CommonApplicationData\Alnotor\Common\common.config, shared by every
        /// application using this helper.
        /// </summary>
        private static string GetCommonLogLevelSettingsFileName()
        {
            string commonApp = Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData);
            string alnotorFolder = Path.Combine(commonApp, "Alnotor");
            string folder = Path.Combine(alnotorFolder, "Common");
            string file = Path.Combine(folder, "common.config");

            return file;
        }

        /// <summary>
        /// Returns the "LogLevel" app setting from the shared config file. It returns an empty
        /// string when the file or the key is missing or reading fails.
        /// </summary>
        public static string GetCommonLogLevel()
        {
            try
            {
                string fileName = GetCommonLogLevelSettingsFileName();
                if (!File.Exists(fileName)) return "";
                
                ExeConfigurationFileMap map = new ExeConfigurationFileMap();
                map.ExeConfigFilename = fileName;
                Configuration cfg = ConfigurationManager.OpenMappedExeConfiguration(map, ConfigurationUserLevel.None);
                if (cfg.AppSettings.Settings["LogLevel"] == null) return "";
                return cfg.AppSettings.Settings["LogLevel"].Value;
            }
            catch
            {
                return "";
            }
        }

        /// <summary>
        /// Looks up the enum member name without regard to case; for example, "errorwarning" gives
        /// ErrorWarning. On null, empty or unknown text it returns false and leaves ErrorWarning in
        /// levelLog. Log.Initialize keeps that value because it ignores the result.
        /// </summary>
        public static bool TryParseLevelLog(string value, out LevelLog levelLog)
        {
            levelLog = LevelLog.ErrorWarning;

            if (string.IsNullOrEmpty(value)) return false;

            // The name table is built lazily on first call and not locked, so two threads may both
            // build it; it is published only when full, so no thread reads a half-built table.
            if (_levelLogNames == null)
            {
                string[] names = Enum.GetNames(typeof(LevelLog));
                var levelLogNames = new Dictionary<string, LevelLog>();
                for (int i = 0; i < names.Length; i++)
                {
                    string name = names[i];
                    LevelLog ll = (LevelLog)Enum.Parse(typeof(LevelLog), name);
                    levelLogNames[name.ToLower()] = ll;
                }
                _levelLogNames = levelLogNames;
            }

            string temp = value.ToLower();
            if (_levelLogNames.ContainsKey(temp))
            {
                levelLog = _levelLogNames[temp];
                return true;
            }
            else return false;
        }

        /// <summary>
        /// Returns true when a message of this type should be dropped. Fatal and Error keep only
        /// errors, ErrorWarning keeps errors and warnings, and All keeps every type but Debug. Any
        /// other level drops nothing. Log.Write skips this check while tempDebug is set.
        /// </summary>
        public static bool Ignore(LevelLog level, Log.LogType type)
        {
            switch (level)
            {
                case LevelLog.Fatal:
                    return type != Log.LogType.Error;
                case LevelLog.Error:
                    return type != Log.LogType.Error;
                case LevelLog.ErrorWarning:
                    return type != Log.LogType.Error && type != Log.LogType.Warning;
                case LevelLog.All:
                    return type == Log.LogType.Debug;//{По умолчанию отладочная информация не пишется}
                default:
                    return false;
            }
        }
    }
}
