/*
 * Launches external programs for the wizard. StartProc builds a quoted command line and sends
 * files ending in mstmpl through AppsManager when the platform has it installed. It then starts
 * the process and reports its exit to the wizard's ProcessEnd. OpenPage starts an exe directly or
 * hands any other target to explorer.exe.
 */
using System;
using System.Text;
using System.Windows.Forms;
using System.Diagnostics;
using System.Collections.Generic;

using Alnotor;
using Alnotor.Infrastructure;

namespace InstallWizard.SampleWizard
{
    internal class RunProcess
    {
        SampleWizard _wizard;

        public RunProcess(SampleWizard wizard)
        {
            _wizard = wizard;
        }

        /// <summary>
        /// A pair with an empty key becomes "value". Otherwise the whole "key=value" is quoted, or
        /// with quoteValuesOnly just the value is. For example, [("", "a b"), ("k", "v")] gives "a
        /// b" "k=v".
        /// </summary>
        public void StartProc(string fileName, List<KeyValuePair<string, string>> args, bool quoteValuesOnly = false)
        {
            StringBuilder sb = new StringBuilder();
            foreach (var item in args)
            {
                if (sb.Length > 0) sb.Append(" ");
                if (string.IsNullOrEmpty(item.Key)) sb.AppendFormat("\"{0}\"", item.Value);
                else if (quoteValuesOnly) sb.AppendFormat("{0}=\"{1}\"", item.Key, item.Value);
                else sb.AppendFormat("\"{0}={1}\"", item.Key, item.Value);
            }
            string arguments = sb.ToString();
            // When AppsManager.exe exists under the platform install directory, it is started
            // instead, with the template path as its first quoted argument. Otherwise the file
            // itself is started.
            if (fileName.ToLower().EndsWith("mstmpl"))
            {
                string installDir = PlatformRegistry.GetPlatformInstallDir();
                if (!string.IsNullOrEmpty(installDir))
                {
                    string appsMan = System.IO.Path.Combine(installDir, @"AppsManager\AppsManager.exe");                
                    if (System.IO.File.Exists(appsMan))
                    {
                        arguments = "\"" + fileName + "\" " + arguments;
                        fileName = appsMan;
                    }
                }
            }
            StartProc(fileName, arguments);
        }

        public void StartProc(string filename, string arguments = "")
        {
            Process process = new Process();
            process.StartInfo.FileName = filename;
            if (!string.IsNullOrEmpty(arguments)) process.StartInfo.Arguments = arguments;

            // Exited fires only when EnableRaisingEvents is set. The handler is attached before
            // Start, so a process that exits quickly is not missed.
            process.EnableRaisingEvents = true;
            process.Exited += new EventHandler(_wizard.ProcessEnd);

            process.Start();
        }

        public static void OpenPage(string url, string args = "")
        {
            try
            {
                ProcessStartInfo sInfo = null;
                // The "exe" suffix test is case-sensitive. Other targets go to explorer.exe, with
                // non-http paths quoted so that spaces survive. Launch failures are ignored.
                if (url.EndsWith("exe"))
                {
                    sInfo = new ProcessStartInfo(url, args);
                }
                else
                {
                    if (!url.StartsWith("http"))
                        url = "\"" + url + "\"";
                    sInfo = new ProcessStartInfo("explorer.exe", url);
                }
                Process.Start(sInfo);
            }
            catch{}
        }
    }
}
