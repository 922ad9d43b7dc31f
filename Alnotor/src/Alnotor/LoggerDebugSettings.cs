/*
 * Holds the switches for debug logging of request and response headers and bodies, plus include
 * and exclude filter lists. It converts these to and from flat app-settings pairs, each keyed
 * "LoggerDebugSettings." plus the property name. Loading starts from the constructor defaults and
 * overrides only the values that parse. Each filter list is stored as one HTML-encoded string and
 * is replaced on every load.
 */
using System;
using System.Collections;
using System.Web;
using System.Collections.Generic;
using System.Collections.Specialized;

namespace Alnotor
{
    public class LoggerDebugSettings : ILoggerDebugSettings
    {
        public enum DebugType
        {
            DEBUG = 0,
            MIN = 1,
            WITHOUT_EXCHANGE = 2,
            CUSTOM = 3,
        }

        /// <summary>
        /// The defaults are DEBUG type, all header and body logging on, response body stream off,
        /// and empty filter lists. Loading keeps each default whose key is absent or cannot be
        /// parsed.
        /// </summary>
        public LoggerDebugSettings()
        {
            FilterInclude = new List<LoggerFilterSettings>();
            FilterExclude = new List<LoggerFilterSettings>();

            LoggerDebugType = DebugType.DEBUG;
            LogRequestHeader = true;
            LogRequestBody = true;
            LogResponseHeader = true;
            LogResponseBody = true;
            LogResponseBodyStream = false;
        }

        public DebugType LoggerDebugType { get; set; }

        public bool LogRequestHeader { get; set; }

        public bool LogRequestBody { get; set; }

        public bool LogResponseHeader { get; set; }

        public bool LogResponseBody { get; set; }

        public bool LogResponseBodyStream { get; set; }

        public List<LoggerFilterSettings> FilterInclude { get; set; }

        public List<LoggerFilterSettings> FilterExclude { get; set; }

        /// <summary>
        /// Values are written as strings: the enum and bools through ToString (for example "DEBUG"
        /// and "True"), and the lists through ListToString.
        /// </summary>
        public static void SaveToAppSettings(LoggerDebugSettings settings, Hashtable appSettings)
        {
            SaveProperties(settings, (string key, string value) => 
            {
                appSettings[key] = value;
            });
        }

        /// <summary>
        /// A missing key reads as null from a NameValueCollection; FillProperties treats null and
        /// empty alike.
        /// </summary>
        public static LoggerDebugSettings LoadFromAppSettings(NameValueCollection appSettings)
        {
            LoggerDebugSettings settings = new LoggerDebugSettings();

            FillProperties(settings, (string key) => 
            {
                return appSettings[key];
            });

            return settings;
        }

        /// <summary>
        /// Missing keys and null entries become an empty string, and non-string values are read
        /// through ToString.
        /// </summary>
        public static LoggerDebugSettings LoadFromAppSettings(Hashtable appSettings)
        {
            LoggerDebugSettings settings = new LoggerDebugSettings();

            FillProperties(settings, (string key) => 
            {
                return appSettings[key]?.ToString() ?? "";
            });

            return settings;
        }

        #region Private methods

        /// <summary>
        /// The filter lists are assigned whether or not their key is present, so a missing or empty
        /// key gives an empty list.
        /// </summary>
        private static void FillProperties(LoggerDebugSettings settings, Func<string, string> getValue)
        {
            string val = getValue("LoggerDebugSettings.LoggerDebugType");
            bool bval;

            if (!string.IsNullOrEmpty(val))
            {
                DebugType type;
                if (TryParseEnum(val, out type))
                    settings.LoggerDebugType = type;
            }
            if (TryGetBool(getValue("LoggerDebugSettings.LogRequestHeader"), out bval)) settings.LogRequestHeader = bval;
            if (TryGetBool(getValue("LoggerDebugSettings.LogRequestBody"), out bval)) settings.LogRequestBody = bval;
            if (TryGetBool(getValue("LoggerDebugSettings.LogResponseHeader"), out bval)) settings.LogResponseHeader = bval;
            if (TryGetBool(getValue("LoggerDebugSettings.LogResponseBody"), out bval)) settings.LogResponseBody = bval;
            if (TryGetBool(getValue("LoggerDebugSettings.LogResponseBodyStream"), out bval)) settings.LogResponseBodyStream = bval;

            settings.FilterInclude = StringToList(getValue("LoggerDebugSettings.FilterInclude"));
            settings.FilterExclude = StringToList(getValue("LoggerDebugSettings.FilterExclude"));
        }

        /// <summary>
        /// Parsing ignores case, and Enum.Parse also accepts numeric text: "2" gives
        /// WITHOUT_EXCHANGE, and a number with no named member is accepted as it is. Null, empty or
        /// unknown names throw inside the try, so it returns false with DEBUG in result.
        /// </summary>
        public static bool TryParseEnum(string value, out DebugType result)
        {            
            result = DebugType.DEBUG;
            try
            {
                result = (DebugType)Enum.Parse(typeof(DebugType), value, true);
            }
            catch
            {
                return false;
            }
            return true;
        }

        /// <summary>
        /// Only "true" or "false" in any case parse. "1", "yes", null or empty return false,
        /// leaving the setting unchanged.
        /// </summary>
        private static bool TryGetBool(string value, out bool val)
        {
            val = false;
            if (!string.IsNullOrEmpty(value))
                return bool.TryParse(value, out val);
            return false;
        }

        private static void SaveProperties(LoggerDebugSettings settings, Action<string, string> saveValue)
        {
            saveValue("LoggerDebugSettings.LoggerDebugType", settings.LoggerDebugType.ToString());
            saveValue("LoggerDebugSettings.LogRequestHeader", settings.LogRequestHeader.ToString());
            saveValue("LoggerDebugSettings.LogRequestBody", settings.LogRequestBody.ToString());
            saveValue("LoggerDebugSettings.LogResponseHeader", settings.LogResponseHeader.ToString());
            saveValue("LoggerDebugSettings.LogResponseBody", settings.LogResponseBody.ToString());
            saveValue("LoggerDebugSettings.LogResponseBodyStream", settings.LogResponseBodyStream.ToString());
            saveValue("LoggerDebugSettings.FilterInclude", ListToString(settings.FilterInclude));
            saveValue("LoggerDebugSettings.FilterExclude", ListToString(settings.FilterExclude));
        }

        /// <summary>
        /// Each filter becomes "TYPE:regex|=|"; an IP filter with regex ^10\. gives "IP:^10\.|=|".
        /// The whole string is then HTML-encoded, and a null list gives an empty string.
        /// </summary>
        private static string ListToString(List<LoggerFilterSettings> list)
        {
            string s = "";
            if (list != null)
            {
                foreach (LoggerFilterSettings f in list)
                    s += f.FilterType.ToString() + ":" + f.RegEx + "|=|";
            }
            return HttpUtility.HtmlEncode(s);
        }

        /// <summary>
        /// Entries without a colon, or with it first, are skipped. Any type other than "IP" becomes
        /// FUNCTION, so new filter types would load as FUNCTION.
        /// </summary>
        private static List<LoggerFilterSettings> StringToList(string value)
        {
            List<LoggerFilterSettings> list = new List<LoggerFilterSettings>();
            if (!string.IsNullOrEmpty(value))
            {
                string s = HttpUtility.HtmlDecode(value);
                // The trailing separator leaves an empty last element, which the colon check
                // drops.
                string[] p = s.Split(new string[] { "|=|" }, StringSplitOptions.None);

                if (p != null)
                {
                    foreach (string e in p)
                    {
                        // Only the first colon splits the entry, so a regex may contain colons; an
                        // entry like "IP:" gives an empty regex.
                        int idx = e.IndexOf(':');
                        if (idx > 0)
                        {
                            string ft = e.Substring(0, idx);
                            string regex = e.Length > (idx + 1) ? e.Substring(idx + 1) : "";
                            list.Add(new LoggerFilterSettings() { FilterType = (ft == "IP") ? LoggerFilterType.IP : LoggerFilterType.FUNCTION, RegEx = regex });
                        }
                    }
                }
            }
            return list;
        }
        #endregion Private methods
    }
}
