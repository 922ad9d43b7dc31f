/*
 * Finds 1C databases and installed 1C platform executables on this machine. OneCBase parses the
 * ibases.v8i list files in the user's application data folder into records of name, connection
 * path and version. It also splits a connection path into its server and database parts.
 * OneCInstance reads installer folder entries through native calls against the 64-bit registry
 * view and caches them in a static list after the first call. It then matches COM registrations
 * against that list to find 1cv8.exe, and reads a shell command to find the launcher. The lookups
 * swallow errors and return empty strings, empty lists or null.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Microsoft.Win32;
using System.Runtime.InteropServices;
using System.IO;

namespace Alnotor.MobileSMARTS.Desktop
{
    /// <summary>
    /// Работа с отдельными базами 1С
    /// </summary>
    public class OneCBase
    {
        /// <summary>
        /// Имя базы
        /// </summary>
        public string Name { get; private set; }
        /// <summary>
        /// Путь к базе
        /// </summary>
        public string Path { get; private set; }

        /// <summary>
        /// Lets code in the same assembly replace the path after construction. Because Equals and
        /// GetHashCode use Path, changing it changes the instance's identity in sets and
        /// dictionaries.
        /// </summary>
        internal void SetPath(string thePath)
        {
            this.Path = thePath;
        }

        /// <summary>
        /// Признак серверной базы 1С
        /// </summary>
        public bool IsServer
        {
            get
            {
                // The test looks only at the path prefix, ignoring case. A path starting with
                // srvr= counts as a server base; anything else, including null, does not.
                if (this.Path == null) return false;
                else if (this.Path.StartsWith("srvr=", StringComparison.OrdinalIgnoreCase)) return true;
                else return false;
            }
        }
        /// <summary>
        /// Признак веб-базы 1С
        /// </summary>
        public bool IsWeb
        {
            get
            {
                // This uses the same prefix test as IsServer, but with ws=. A path can match
                // neither prefix, and that is what a file base's path looks like.
                if (this.Path == null) return false;
                else if (this.Path.StartsWith("ws=", StringComparison.OrdinalIgnoreCase)) return true;
                else return false;
            }
        }
        /// <summary>
        /// Takes values out of the quoted parts of a connection path. For example,
        /// srvr="host";ref="db"; gives server host and database db, while File="C:\Shop"; gives an
        /// empty server and database C:\Shop. A server path takes the first two quoted values
        /// whatever their keys are.
        /// </summary>
        public static void GetServerAndDataBase(string path, out string server, out string dataBase)
        {
            if (string.IsNullOrEmpty(path))
            {
                server = "";
                dataBase = "";
            } else 
            {
                int posFirstQuote = path.IndexOf('"');
                int posLastQuote = -1;
                if (posFirstQuote >= 0)
                {
                    // Steps past the opening quote, so the substring starts at the value and the
                    // search for the closing quote cannot find the same quote again.
                    posFirstQuote++;
                    posLastQuote = path.IndexOf('"', posFirstQuote); 
                    if (posLastQuote >= 0)
					{
						// Это файловая база
						if (!path.StartsWith("srvr=", StringComparison.OrdinalIgnoreCase))
						{
							server = "";
	                        dataBase = path.Substring(posFirstQuote, posLastQuote - posFirstQuote);
	                        return;
						}
						// Это серверная база
                        string strServer = path.Substring(posFirstQuote, posLastQuote - posFirstQuote);
                        // Moves past the server's closing quote, so the next search finds the
                        // opening quote of the second value.
                        posLastQuote++;
                        posFirstQuote = path.IndexOf('"', posLastQuote);
                        if (posFirstQuote >= 0)
                        {
                            posFirstQuote++;
                            posLastQuote = path.IndexOf('"', posFirstQuote);
                            if (posLastQuote >= 0)
                            {
                                string strDb = path.Substring(posFirstQuote, posLastQuote - posFirstQuote);

                                server = strServer;
                                dataBase = strDb;
                                return;
                            }
                        }
                    }
                }
                // Reached whenever a quote is missing, including a server path with only one
                // quoted value. Both outputs are assigned here because out parameters must be set
                // on every path.
                server = "";
                dataBase = "";
            }  
        }
		/// <summary>
		/// A path that is not a server path returns its first quoted value, for example the file
		/// folder, or empty if nothing parses. A server path returns server\database, such as
		/// host\db, or empty if either part is missing.
		/// </summary>
		public string ConnectionString 
        {
            get 
            {
                string server = "";
                string dataBase = "";
                GetServerAndDataBase(this.Path, out server, out dataBase);
                if (!this.IsServer) return dataBase;
                if (string.IsNullOrEmpty(server) || string.IsNullOrEmpty(dataBase)) return "";

                return server + "\\" + dataBase;
            }
        }
        /// <summary>
        /// Версия 1С
        /// </summary>
        public string OneCVersion { get; set; }

        /// <summary>
        /// Создает новый инстанс параметров базы.
        /// </summary>
        /// <param name="strName"></param>
        /// <param name="strPath"></param>
        public OneCBase(string strName, string strPath)
        {
            Name = strName;
            Path = strPath;
        }

        /// <summary>
        /// Puts the version in parentheses before the name, giving for example (8.2/8.3) Shop when
        /// the default label applies. A null version leaves the parentheses empty.
        /// </summary>
        public override string ToString()
        {
            return string.Format("({0}) {1}", this.OneCVersion, this.Name);
        }

        /// <summary>
        /// Two bases are equal when their paths match exactly, with case counted; names and
        /// versions are ignored. This keeps Equals in line with GetHashCode.
        /// </summary>
        public override bool Equals(object obj)
        {
            if (!(obj is OneCBase)) return false;

            if (this.Path == (obj as OneCBase).Path) return true;
            else return false;
        }
        /// <summary>
        /// Uses the same Path as Equals, so Path must be non-null when this is called.
        /// </summary>
        public override int GetHashCode()
        {
            return this.Path.GetHashCode();
        }


        /// <summary>
        /// получение списка установленных баз 1С
        /// </summary>
        public static List<OneCBase> GetInstalledBases(bool with81 = true)
        { 
            // Ищем файл со списком информационных баз 1С
            string strDir = Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData);
            // The older launcher's list lives under 1Cv81 in the roaming application data folder,
            // and it is read only when with81 is true.
            string strBasesFile = System.IO.Path.Combine(strDir, "1C\\1Cv81\\ibases.v8i");

            List<OneCBase> bases = null;
            // Для 8.1 
            if (with81)
            {
                if (File.Exists(strBasesFile))
                {
                    // Read errors in either file are swallowed, so an unreadable file adds no
                    // bases instead of failing the whole call.
                    try
                    {
                        bases = GetBasesList(strBasesFile, "8.1"); 
                    }
                    catch
                    {
                    }
                }
            }
            // Makes sure the newer list has a list to append to when the older file was skipped,
            // missing or unreadable.
            if (bases == null) bases = new List<OneCBase>();
            
            strBasesFile = System.IO.Path.Combine(strDir, "1C\\1CEStart\\ibases.v8i");
            // для 8.2 и выше
            if (File.Exists(strBasesFile))
            {
                try
                {
                    // Bases from the newer file are appended after the older ones and labelled
                    // 8.2/8.3 unless their own Version lines say otherwise. A base listed in both
                    // files appears twice.
                    List<OneCBase> basesEx = GetBasesList(strBasesFile, "8.2/8.3");
                    bases.AddRange(basesEx);
                }
                catch
                {
                }
            }
            // The result is never null; it is empty when neither file yields a base.
            return bases;
        }
        
        /// <summary>
        /// получение списка установленных баз 1С из файла ibases
        /// </summary>
        private static List<OneCBase> GetBasesList(string strBasesFile, string defOneC)
        {
            // Reads the INI-like list line by line. A [section] line starts a new base name, a
            // Version or DefaultVersion line sets the version, and a Connect= line creates the
            // base. For example, the lines [Shop], Connect=File="C:\Shop"; and Version=8.3 give
            // one base named Shop with version 8.3.
            List<OneCBase> bases = new List<OneCBase>();
            string strName = null;
            OneCBase theBase = null;
            string version = defOneC;

            // Считываем базы 1С
            using (TextReader tr = File.OpenText(strBasesFile))
            {
                string strLine = null;
                while ((strLine = tr.ReadLine()) != null)
                {
                    // Имя базы
                    if (strLine.StartsWith("[")) 
                    {
                        int startPos = 1;
                        // If the closing bracket is missing, strName keeps the previous section's
                        // name, and a following Connect line reuses that name.
                        int endPos = strLine.IndexOf(']', startPos);
                        if (endPos > 0) strName = strLine.Substring(startPos, endPos - startPos);
                        // Resetting these values stops a later Version line from changing the
                        // previous section's base, and it restores the file's default label.
                        theBase = null;
                        version = defOneC;
                        continue;
                    } 
                    
                    // версия базы
                    if (strLine.Contains("Version=")) 
                    {
                        // Any line that contains Version= matches here. A DefaultVersion= line is
                        // cut after its own prefix, and any other matching line is cut after eight
                        // characters, the length of Version=. Empty values are ignored.
                        string strVersion = strLine.StartsWith("DefaultVersion=") ? strLine.Substring("DefaultVersion=".Length).Trim() : strLine.Substring(8).Trim();
                        if (!string.IsNullOrEmpty(strVersion))
                        {
                            // The new version applies to the current base if its Connect line came
                            // earlier, and to any base created later in this section.
                            version = strVersion;
                            // Обновляем версию уже созданной базы
                            if (theBase != null)
                                theBase.OneCVersion = version; 
                        }
                        continue;
                    }

                    // Строка подключения
                    if (strLine.StartsWith("Connect=")) 
                    {
                        // Substring(8) drops the eight-character Connect= prefix. A section with
                        // two Connect lines adds two bases.
                        theBase = new OneCBase(strName, strLine.Substring(8)) { OneCVersion = version };
                        bases.Add(theBase);
                        continue;
                    }
                }
            }
            return bases;
        }
    }


    /// <summary>
    /// работа с установленными экземплярами 1С
    /// </summary>
    public class OneCInstance
    {
        #region Const
        /// <summary>
        /// These access mask values are passed to RegOpenKeyEx. Combined, they ask for read access
        /// through the 64-bit registry view, so a 32-bit process still sees the 64-bit installer
        /// entries.
        /// </summary>
        private const int KEY_READ = 131097;
        private const int KEY_WOW64_64KEY = 256;
        #endregion

        #region Methods

        /// <summary>
        /// These native calls take the raw key handle as a UIntPtr. LoadV8PlatformsList uses them
        /// on one key in this order: open, query, enumerate, close.
        /// </summary>
        [DllImport("advapi32.dll", SetLastError = true, CharSet = CharSet.Auto)]
        public static extern int RegOpenKeyEx(
            UIntPtr hKey,
            string subKey,
            int ulOptions,
            int samDesired,
            out UIntPtr hkResult);

        /// <summary>
        /// Only the number of values is requested; every other output pointer is passed as
        /// IntPtr.Zero.
        /// </summary>
        [DllImport("advapi32.dll", SetLastError = true, CharSet = CharSet.Auto)]
        public static extern int RegQueryInfoKey(
            UIntPtr hkey,
            IntPtr pNull1,
            IntPtr pNull2,
            IntPtr pNull3,
            IntPtr pNull4,
            IntPtr pNull5,
            IntPtr pNull6,
            out uint lpcValues,
            IntPtr pNull8,
            IntPtr pNull9,
            IntPtr pNull10,
            IntPtr pNull11);

        /// <summary>
        /// Only value names are read, since the type and data pointers are zero. lpcValueName
        /// carries the buffer size in and the length of the name out.
        /// </summary>
        [DllImport("advapi32.dll", SetLastError = true, CharSet = CharSet.Auto)]
        public static extern uint RegEnumValue(
            UIntPtr hKey,
            uint dwIndex,
            System.Text.StringBuilder lpValueName,
            ref uint lpcValueName,
            IntPtr lpReserved,
            IntPtr lpType,
            IntPtr lpData,
            IntPtr lpcbData );

        [DllImport("Advapi32.dll", SetLastError = true, CharSet = CharSet.Auto)]
        public static extern uint RegCloseKey(
            UIntPtr hKey);
		#endregion

		#region Properties
        /// <summary>
        /// The predefined handle for the local machine hive, used by RegOpenKeyEx.
        /// </summary>
        private static UIntPtr HKEY_LOCAL_MACHINE = new UIntPtr(0x80000002u);

		/// <summary>
		/// Версия платформы 1С, вида 8.3.8.1832
		/// </summary>
		public Version Version { get; set; }
		/// <summary>
		/// Путь к 1cv8.exe
		/// </summary>
		public string Path { get; set; }
        #endregion

        /// <summary>
        /// Returns an empty string when no version is set.
        /// </summary>
        public override string  ToString()
        {
 	        if (Version != null)
                return Version.ToString();
            else
                return "";
        }

        #region Получение версий платформы 1С
        /// <summary>
		/// Для кеширования при поиске версий платформы 1С, чтобы не перечитывать каждый раз нужные значение из реестра.
		/// </summary>
        private static List<OneCInstance> v8PlatformsList = null;
		
		/// <summary>
		/// Дополнительный метод получения установленных версий платформы 1С:Предприятие.
		/// Ищет по записи "SOFTWARE\\Microsoft\\Windows\\CurrentVersion\\Installer\\Folders"
		/// </summary>
		/// <returns></returns>
        public static List<OneCInstance> LoadV8PlatformsList()
        {
            // The results are cached in a static field for the rest of the process. The list is
            // assigned before reading, so if the read fails, the partial or empty list is returned
            // from then on and the read is not retried.
            if (v8PlatformsList != null) return v8PlatformsList;
            v8PlatformsList = new List<OneCInstance>();

			try
            {
			
            // The value names of this key are treated as folder paths, and those names are what
            // the loop below collects and filters.
            UIntPtr newKey;
            // Открываем ключ Installer\Folders
            RegOpenKeyEx(
				HKEY_LOCAL_MACHINE, 
				"SOFTWARE\\Microsoft\\Windows\\CurrentVersion\\Installer\\Folders", 
				0, 
				KEY_READ | KEY_WOW64_64KEY, 
				out newKey);

            // Определяем число вхождения
            uint numVals;
            RegQueryInfoKey(
				newKey,     
                IntPtr.Zero,
                IntPtr.Zero,
                IntPtr.Zero,
                IntPtr.Zero,
                IntPtr.Zero,
                IntPtr.Zero,
                out numVals, 
                IntPtr.Zero,
                IntPtr.Zero,
                IntPtr.Zero,
                IntPtr.Zero);

            // Читаем вхождения
            System.Text.StringBuilder buffer = new StringBuilder(1024);
            // There is one slot for each value that RegQueryInfoKey reported.
            string[] keys = new string[numVals];
            for(uint index=0;index<numVals;index++)
                {
                // The length is reset to the buffer capacity before each call because RegEnumValue
                // overwrites it with the length of the name just read.
                uint cchValLen = (uint)buffer.Capacity;
                RegEnumValue(newKey, index, buffer, ref cchValLen, IntPtr.Zero, IntPtr.Zero, IntPtr.Zero, IntPtr.Zero);

                // Передаем полный путь к экземпляру
                keys[index] = buffer.ToString();
				}

            RegCloseKey(newKey); // Закрываем ключ

            // Формируем список найденных версий 
			foreach(string key in keys)
            {
                // Keeps only folders whose path ends in bin\ and contains 1cv8. For example,
                // C:\Program Files\1cv8\8.3.18.1208\bin\ gives the text from the first "8." up to
                // the next backslash, 8.3.18.1208, which is then parsed as a Version.
                if (!key.EndsWith("bin\\") || !key.Contains("1cv8")) continue;
                int startIndex = key.IndexOf("8.");
                if (startIndex < 0) continue;
                int endIndex = key.IndexOf("\\", startIndex);
                if (endIndex < 0) continue;
                string strVersion = key.Substring(startIndex, endIndex - startIndex);
                Version version = null;
                // Text that Version cannot parse, such as a single number, makes the loop skip
                // that folder.
                try
                {
                    version = new Version(strVersion);
                }
                catch { continue; }

                OneCInstance instance = new OneCInstance();
                instance.Version = version;
                // The executable path is only built here; whether the file exists is not checked.
                instance.Path = System.IO.Path.Combine(key, "1cv8.exe");
                v8PlatformsList.Add(instance);
            }
            }
            catch(Exception ex)
            {
                // Any failure in the native calls or in parsing is logged, and whatever was
                // gathered so far stays in the cache.
                Log.Write("Получение установленных версий 1С 8.х", ex);
            }

            return v8PlatformsList;
        }

        /// <summary>
		/// Ищет сначала по записям "V" + major + minor + ".Application" в реестре "HKEY_CLASSES_ROOT", затем через результат сверяем с LoadV8PlatformsList()
		/// </summary>
		/// <returns></returns>
		public static OneCInstance LoadCurrentPlatform(int major, int minor)
        {
			string onecpath = "";
            // Major and minor are joined without a separator, so 8 and 3 give 83 and the ProgID
            // looked up is V83.Application.
            string strKeyVersion = string.Format("{0}{1}", major, minor);

            OneCInstance theInstance;
            try
            {

            // Определяем путь
            RegistryKey key = Registry.ClassesRoot;
            RegistryKey clsIdKey = key.OpenSubKey("V" + strKeyVersion + ".Application\\CLSID");
            if (clsIdKey != null)
            {
                // The default value of the CLSID key holds the class id used to find the
                // registration of the COM local server.
                string clsId = clsIdKey.GetValue("").ToString();
                clsIdKey.Close();
                RegistryKey subKey = null;
                try
                {
                    // An error while opening the native path is ignored, so the Wow6432Node path
                    // below can still be tried.
                    subKey = key.OpenSubKey(string.Format("CLSID\\{0}\\LocalServer32", clsId));
                }
                catch { } 
                
                // Если 32 - битная библиотека регистрируется, например в Windows 7 x64
                if (subKey == null)
                    subKey = key.OpenSubKey(string.Format("Wow6432Node\\CLSID\\{0}\\LocalServer32", clsId));
                
                // The default value of LocalServer32 is taken as the path to the executable. An
                // empty path, or one that does not exist on disk, is cleared.
                if (subKey != null)
                    onecpath = subKey.GetValue("").ToString();
                subKey?.Close();

				if (string.IsNullOrEmpty(onecpath) || !System.IO.File.Exists(onecpath)) onecpath = "";
            }

            }
            catch(Exception ex)
            {
				Log.Write(string.Format("Ошибка поиска пути 1С:{0}", strKeyVersion), ex);
                onecpath = "";
            }

			// Не найден или не существует
            if (string.IsNullOrEmpty(onecpath) || !System.IO.File.Exists(onecpath))
                return null;

			// Сравниваем по LoadV8PlatformsList()
			LoadV8PlatformsList();
			// Compares the registry path with the cached installer entries, ignoring case, to get
			// the full four-part version. For example, a path ending in 8.3.18.1208\bin\1cv8.exe
			// returns that entry.
			theInstance = v8PlatformsList.Where(o => o.Path.ToLower() == onecpath.ToLower()).FirstOrDefault();
			if (theInstance != null) return theInstance;
			
			// Если отсутствует запись в LoadV8PlatformsList(), то возвращаем только Path
			theInstance = new OneCInstance();
			// Without a match, only the requested two parts are known, so the version becomes, for
			// example, 8.3.
			theInstance.Version = new Version(major, minor);
			theInstance.Path = onecpath;
			return theInstance;
        }

        /// <summary>
        /// получение пути запуска 1С из системного реестра
        /// </summary>
        /// <returns></returns>
        public static string Find1CEStartPath()
        {
            // Определяем путь
            string cmdStr = ""; // command string
            string findPath = "";
            try
            {
                RegistryKey key = Registry.ClassesRoot;
                key = key.OpenSubKey("Applications\\1cestart.exe\\shell\\open\\command");
                // If the key is missing, OpenSubKey returns null and the call here throws. The
                // catch then clears the path, and the fallback search runs.
                cmdStr = key.GetValue("").ToString();

                // Splitting on quotes picks out the first quoted part of a command such as
                // "C:\P\1cestart.exe" "%1", which lands at index 1. An unquoted command is used
                // whole.
                string[] splitted = cmdStr.Split(new char[] { '"' });
                if (splitted.Length >= 2)
                    findPath = splitted[1];
                else
                    findPath = cmdStr;

                if (!File.Exists(findPath))
                    findPath = "";
            }
            catch (Exception)
            {
                findPath = "";
            }

            // Falls back to the standard Program Files locations when the registry gives nothing
            // usable.
            if (string.IsNullOrEmpty(findPath))
                findPath = TryFindCEStartPath();

			// Only a failure of both lookups is logged, with the raw command string added to the
			// message. The method then returns an empty string.
			if (string.IsNullOrEmpty(findPath))
				Log.Write("Путь к 1cestart.exe не найден в реестре 'HKEY_CLASSES_ROOT\\Applications\\1cestart.exe\\shell\\open\\command' и по стандартным путям в Program Files." + cmdStr);
            
			return findPath;
        }

        /// <summary>
        /// попытка найти 1cestart по стандартным путям
        /// </summary>
        /// <returns></returns>
        private static string TryFindCEStartPath()
        {
            // The 32-bit Program Files folder is checked before the native one.
            string folderx86 = ProgramFilesx86();
            string path;

            if (!string.IsNullOrEmpty(folderx86))
            {
                // Пробуем в 86-битной папке
                path = System.IO.Path.Combine(folderx86, @"1cv8\common\1cestart.exe");
                if (File.Exists(path)) return path;
            }

            // Пробуем обычную папку программ
            string folderProgFiles = Environment.GetFolderPath(Environment.SpecialFolder.ProgramFiles);
            path = System.IO.Path.Combine(folderProgFiles, @"1cv8\common\1cestart.exe");
            if (File.Exists(path)) return path;

            return "";
        }

        /// <summary>
        /// возвращает путь к папке Program Files для 32-битных программ
        /// </summary>
        /// <returns></returns>
        private static string ProgramFilesx86()
        {
            // A 64-bit process, where pointer size is 8, or a 32-bit process on 64-bit Windows,
            // where PROCESSOR_ARCHITEW6432 is set, reads ProgramFiles(x86). Otherwise the plain
            // ProgramFiles variable is returned.
            if (8 == IntPtr.Size
                || (!String.IsNullOrEmpty(Environment.GetEnvironmentVariable("PROCESSOR_ARCHITEW6432"))))
            {
                return Environment.GetEnvironmentVariable("ProgramFiles(x86)");
            }
            return Environment.GetEnvironmentVariable("ProgramFiles");
        }

        #endregion
    }

}
