/*
 * Finds this product's installation key under HKEY_LOCAL_MACHINE and reads the install folder from
 * it. The lookup tries the native path first and the Wow6432Node path second.
 * GetPlatformInstallDir builds on GetPlatformRegistryKey and turns every failure into an empty
 * string.
 */
using System;

using Alnotor;
using Microsoft.Win32;

namespace Alnotor.Infrastructure
{
    public class PlatformRegistry
    {
        public const string DEFAULT_PLATFORM_PATH_X86 = @"SOFTWARE\Alnotor Soft\Mobile SMARTS";
        public const string DEFAULT_PLATFORM_PATH_X64 = @"SOFTWARE\Wow6432Node\Alnotor Soft\Mobile SMARTS";

        public const string DEFAULT_DBSECURITY_PATH_X86 = @"SOFTWARE\Alnotor Soft\SEC";
        public const string DEFAULT_DBSECURITY_PATH_X64 = @"SOFTWARE\Wow6432Node\Alnotor Soft\SEC";

        /// <summary>
        /// Возвращает ключ платформы
        /// </summary>
        /// <param name="writeable">Если нужно записать, то <code>true</code></param>
        /// <returns></returns>
        public static RegistryKey GetPlatformRegistryKey(bool writeable = false)
        {
            // The native key is kept only when it has an InstallDir value. Otherwise it is closed
            // before the Wow6432Node path is tried, so no handle is left open.
            RegistryKey key = Registry.LocalMachine.OpenSubKey(DEFAULT_PLATFORM_PATH_X86, writeable);
            if (key != null && key.GetValue("InstallDir") != null)
                return key;
            key?.Close();

            // This second key is returned as is, which can be null or lack InstallDir, so callers
            // must check it.
            key = Registry.LocalMachine.OpenSubKey(DEFAULT_PLATFORM_PATH_X64, writeable);
            return key;
        }

        public static RegistryKey GetDBSecurityRegistryKey()
        {
            // The presence of Wow6432Node is taken as a sign of a 64-bit registry, and the choice
            // of path follows from it.
            RegistryKey key = Registry.LocalMachine.OpenSubKey(@"SOFTWARE\Wow6432Node");
            if (key != null)
            {
                key.Close();

                // CreateSubKey opens the key if it exists and creates it otherwise, so the caller
                // always receives a writable key here.
                key = Registry.LocalMachine.CreateSubKey(DEFAULT_DBSECURITY_PATH_X64);
            }
            else
            {
                key = Registry.LocalMachine.CreateSubKey(DEFAULT_DBSECURITY_PATH_X86);
            }

            return key;
        }
        public static string GetPlatformInstallDir()
        {
            try
            {
                // The using block disposes the key on every return path, including the early empty
                // returns.
                using (var key = GetPlatformRegistryKey(false))
                {
                    if (key == null)
                       return "";

                    string ret = key.GetValue("InstallDir") as string;
                    if (string.IsNullOrEmpty(ret))
                        return "";

                    return ret;
                }
            }
            catch (Exception ex)
            {
                // Any registry exception goes to Log.Write and ends in the same empty string as a
                // missing key, so callers cannot tell the two cases apart.
                Log.Write("Не удалось получить путь установки Mobile SMARTS по реестру 'HKEY_LOCAL_MACHINE\\SOFTWARE\\Alnotor Soft\\Mobile SMARTS'", ex);
                return "";
            }
        }
    }
}
