using System;
using System.Windows.Forms;
using System.Collections.Generic;

namespace InstallWizard
{
    static class Program
    {
        /// <summary>
        /// InstallWizard.exe &lt;file&gt; [key=value ...]
        /// </summary>
        [STAThread]
        static int Main(string[] args)
        {
            if (args.Length == 0)
            {
                Console.Error.WriteLine("Usage: InstallWizard.exe <file> [key=value ...]");
                return 1;
            }
            var pairs = new List<KeyValuePair<string, string>>();
            for (int i = 1; i < args.Length; i++)
            {
                // Each argument after the file is split at its first '=', so "a=b=c" gives key "a"
                // and value "b=c". An argument without '=' gets an empty key and is kept whole as
                // the value.
                int idx = args[i].IndexOf('=');
                pairs.Add(idx < 0 ? new KeyValuePair<string, string>("", args[i])
                                  : new KeyValuePair<string, string>(args[i].Substring(0, idx), args[i].Substring(idx + 1)));
            }
            Application.EnableVisualStyles();
            Application.Run(new SampleWizard.SampleWizard(args[0], pairs));
            // This is 0 whenever the window closes normally, whatever exit code the step itself
            // returned.
            return 0;
        }
    }
}
