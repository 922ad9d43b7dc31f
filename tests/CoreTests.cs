/*
 * Tests the shared logging helpers and the 1C platform lookups. Log is checked for dated, rolling
 * files, level filtering and a pluggable provider; LevelLogHelper for its level rules and the
 * common config file; LoggerDebugSettings for saving to and loading from app settings. The lookups
 * cover the 1C installation found through the registry, ibases.v8i files and platform search, and
 * the sample install wizard runs a script. Parallel runs are off for the assembly because these
 * tests change process-wide state: static Log settings, environment variables, the registry and
 * shared folders. xUnit creates a new CoreTests for each test, so each test gets its own temporary
 * folder, which Dispose removes.
 */
using System;
using System.IO;
using System.Linq;
using System.Threading;
using System.Collections;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Windows.Forms;
using Microsoft.Win32;
using Alnotor;
using Alnotor.Infrastructure;
using Alnotor.MobileSMARTS.Desktop;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Tests
{
    public class CoreTests : IDisposable
    {
        private readonly string _dir = Path.Combine(Path.GetTempPath(), "alnotor-tests-" + Guid.NewGuid().ToString("N"));

        public CoreTests() { Directory.CreateDirectory(_dir); }

        public void Dispose()
        {
            // Log state is static, so the provider and temporary debug mode are reset here;
            // otherwise they would leak into the next test.
            Log.Provider = null;
            Log.ResetTempDebug();
            Directory.Delete(_dir, true);
        }

        private string InitLog(string level)
        {
            // The returned FilePath differs from the path given: for app.log the test expects
            // app_<day>_<month>_<year>_1.log in the same folder.
            Log.Initialize(Path.Combine(_dir, "app.log"), true, level);
            return Log.FilePath;
        }

        [Fact]
        public void WritesToDatedFileAndFiltersByLevel()
        {
            string file = InitLog("ErrorWarning");
            Assert.Equal(Path.Combine(_dir, "app_" + DateTime.Now.ToString("dd_MM_yyyy") + "_1.log"), file);
            Log.Write("kept warning", Log.LogType.Warning);
            // At ErrorWarning, a Write without a type is filtered out, while the exception
            // overload is written as ERROR with the exception's message.
            Log.Write("dropped info");
            Log.Write("failed", new InvalidOperationException("boom"));
            string text = File.ReadAllText(file);
            // Each entry is written as its type in capitals, a CRLF, then the text.
            Assert.Contains("WARNING\r\nkept warning", text);
            Assert.DoesNotContain("dropped info", text);
            Assert.Contains("ERROR", text);
            Assert.Contains("boom", text);
        }

        [Fact]
        public void LevelRulesAndDebugPrefix()
        {
            // Ignore returns true for a type that the level drops. Fatal drops warnings, and All,
            // despite its name, drops Debug, which only the Debug level keeps.
            Assert.True(LevelLogHelper.Ignore(LevelLog.Fatal, Log.LogType.Warning));
            Assert.False(LevelLogHelper.Ignore(LevelLog.ErrorWarning, Log.LogType.Warning));
            Assert.True(LevelLogHelper.Ignore(LevelLog.All, Log.LogType.Debug));
            Assert.False(LevelLogHelper.Ignore(LevelLog.Debug, Log.LogType.Debug));
            LevelLog level;
            // An unknown name fails but still sets the level to ErrorWarning; names match without
            // regard to case.
            Assert.False(LevelLogHelper.TryParseLevelLog("verbose", out level));
            Assert.Equal(LevelLog.ErrorWarning, level);
            Assert.True(LevelLogHelper.TryParseLevelLog("aLL", out level));

            string file = InitLog("All");
            // A message starting with #Debug stays out even at level All and with another type,
            // until temporary debug mode is on. Then it is written as DEBUG, and WriteMessages
            // follows that mode.
            Log.Write("#Debug hidden", Log.LogType.Error);
            Log.SetTempDebug();
            Log.Write("#Debug shown");
            Assert.True(Log.WriteMessages);
            Log.ResetTempDebug();
            Assert.False(Log.WriteMessages);
            string text = File.ReadAllText(file);
            Assert.DoesNotContain("hidden", text);
            Assert.Contains("DEBUG\r\n#Debug shown", text);
        }

        [Fact]
        public void RollsOverToNextFileWhenFull()
        {
            string first = InitLog("All");
            // A file that already holds FILE_SIZE_BYTE_MAX bytes makes the next Write move on to
            // the file numbered 2.
            File.WriteAllBytes(first, new byte[Log.FILE_SIZE_BYTE_MAX]);
            Log.Write("next");
            Assert.EndsWith("_2.log", Log.FilePath);
            Assert.Contains("next", File.ReadAllText(Log.FilePath));
        }

        private class ListProvider : ILogProvider
        {
            public readonly List<string> Lines = new List<string>();
            public void Write(string additionText, Exception ex, Log.LogType logType) { Lines.Add((int)logType + ":" + additionText); }
            public void Shutdown() { Lines.Add("shutdown"); }
            public void ProcessMessage(string message, bool stackTrace) { Lines.Add("msg:" + message); }
        }

        [Fact]
        public void ProviderEventAndAdvancedInfo()
        {
            InitLog("All");
            var provider = new ListProvider();
            Log.Provider = provider;
            string evented = null;
            Action<string> handler = s => evented = evented ?? s;
            Log.WriteLogEvent += handler;
            try
            {
                Log.Write("outer", new AdvancedLogInfoException("extra", new Exception("inner")));
                Log.ProcessMessage("not written");
                Log.SetTempDebug();
                Log.ProcessMessage("profiled");
                Log.Shutdown();
            }
            finally { Log.WriteLogEvent -= handler; }
            Assert.Contains("extra", evented);
            // The exception entry reaches the provider with type value 0. Its text is the message,
            // the AdvancedLogInfoException's extra text and the inner message, each ending in
            // CRLF.
            Assert.Equal("0:outer\r\nextra\r\ninner\r\n", provider.Lines[0]);
            // ProcessMessage reaches the provider only in temporary debug mode. Shutdown first
            // writes "Log stopping." with type value 2, then calls the provider's Shutdown.
            Assert.Equal(new[] { "msg:profiled", "2:Log stopping.", "shutdown" }, provider.Lines.Skip(1));
        }

        [Fact]
        public void DebugSettingsRoundTripWithFilters()
        {
            var settings = new LoggerDebugSettings { LoggerDebugType = LoggerDebugSettings.DebugType.CUSTOM, LogRequestBody = false };
            settings.FilterInclude.Add(new LoggerFilterSettings { FilterType = LoggerFilterType.IP, RegEx = "^10\\." });
            settings.FilterExclude.Add(new LoggerFilterSettings { FilterType = LoggerFilterType.FUNCTION, RegEx = "a:b<c>" });
            var table = new Hashtable();
            // The filter patterns hold a colon and angle brackets, so the round trip shows that
            // these survive saving.
            LoggerDebugSettings.SaveToAppSettings(settings, table);

            var nvc = new NameValueCollection();
            foreach (DictionaryEntry e in table) nvc[(string)e.Key] = (string)e.Value;
            // The Hashtable and a NameValueCollection holding the same strings must load alike.
            // LogResponseHeader was never set and must come back true.
            foreach (var loaded in new[] { LoggerDebugSettings.LoadFromAppSettings(table), LoggerDebugSettings.LoadFromAppSettings(nvc) })
            {
                Assert.Equal(LoggerDebugSettings.DebugType.CUSTOM, loaded.LoggerDebugType);
                Assert.False(loaded.LogRequestBody);
                Assert.True(loaded.LogResponseHeader);
                Assert.Equal(LoggerFilterType.IP, loaded.FilterInclude.Single().FilterType);
                Assert.Equal("^10\\.", loaded.FilterInclude.Single().RegEx);
                Assert.Equal(LoggerFilterType.FUNCTION, loaded.FilterExclude.Single().FilterType);
                Assert.Equal("a:b<c>", loaded.FilterExclude.Single().RegEx);
            }
        }

        [Fact]
        public void BadSettingsKeepDefaultsAndRegexChecks()
        {
            var loaded = LoggerDebugSettings.LoadFromAppSettings(new Hashtable
            {
                { "LoggerDebugSettings.LoggerDebugType", "nonsense" },
                { "LoggerDebugSettings.LogRequestBody", "maybe" },
                { "LoggerDebugSettings.FilterInclude", "nocolon|=|:first|=|X:y" },
            });
            // Values that do not parse leave the defaults in place, DEBUG and true.
            Assert.Equal(LoggerDebugSettings.DebugType.DEBUG, loaded.LoggerDebugType);
            Assert.True(loaded.LogRequestBody);
            // Of the three filter entries, only X:y loads, with its unknown type read as FUNCTION;
            // the entry without a colon and the one with an empty type are dropped.
            Assert.Equal("y", loaded.FilterInclude.Single().RegEx);
            Assert.Equal(LoggerFilterType.FUNCTION, loaded.FilterInclude.Single().FilterType);

            Assert.True(new LoggerFilterSettings { RegEx = "^a+$" }.IsValidRegex());
            Assert.False(new LoggerFilterSettings { RegEx = "" }.IsValidRegex());
            Assert.False(new LoggerFilterSettings { RegEx = "(" }.IsValidRegex());
        }

        [Fact]
        public void CommonLogLevelFromCommonConfig()
        {
            // This is a machine-wide folder rather than the test folder, so only the file is
            // removed afterwards.
            string folder = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), "Alnotor", "Common");
            string file = Path.Combine(folder, "common.config");
            Directory.CreateDirectory(folder);
            try
            {
                File.WriteAllText(file, "<?xml version=\"1.0\"?><configuration><appSettings><add key=\"LogLevel\" value=\"Error\"/></appSettings></configuration>");
                Assert.Equal("Error", LevelLogHelper.GetCommonLogLevel());
                File.WriteAllText(file, "<?xml version=\"1.0\"?><configuration><appSettings/></configuration>");
                Assert.Equal("", LevelLogHelper.GetCommonLogLevel());
                File.WriteAllText(file, "not xml");
                // A config without the LogLevel key and a file that is not XML both give an empty
                // string, as does the missing file below.
                Assert.Equal("", LevelLogHelper.GetCommonLogLevel());
            }
            finally { File.Delete(file); }
            Assert.Equal("", LevelLogHelper.GetCommonLogLevel());
        }

        [Fact]
        public void PlatformInstallDirFromRegistry()
        {
            try
            {
                // The value goes into the local-machine registry under the platform's key, and the
                // finally block removes the whole key; once it is gone, the lookup gives an empty
                // string.
                using (var key = Registry.LocalMachine.CreateSubKey(PlatformRegistry.DEFAULT_PLATFORM_PATH_X86))
                    key.SetValue("InstallDir", _dir);
                Assert.Equal(_dir, PlatformRegistry.GetPlatformInstallDir());
                using (var key = PlatformRegistry.GetPlatformRegistryKey())
                    Assert.Equal(_dir, key.GetValue("InstallDir"));
            }
            finally
            {
                Registry.LocalMachine.DeleteSubKeyTree(PlatformRegistry.DEFAULT_PLATFORM_PATH_X86, false);
            }
            Assert.Equal("", PlatformRegistry.GetPlatformInstallDir());
        }

        [Fact]
        public void InfobasesReadFromIbasesFiles()
        {
            string old = Environment.GetEnvironmentVariable("XDG_CONFIG_HOME");
            // Under Mono on Unix, SpecialFolder.ApplicationData follows XDG_CONFIG_HOME, so this
            // points the 1C settings folders into the test folder; the finally block restores the
            // old value.
            Environment.SetEnvironmentVariable("XDG_CONFIG_HOME", _dir);
            try
            {
                string appData = Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData);
                Directory.CreateDirectory(Path.Combine(appData, "1C", "1Cv81"));
                Directory.CreateDirectory(Path.Combine(appData, "1C", "1CEStart"));
                File.WriteAllText(Path.Combine(appData, "1C", "1Cv81", "ibases.v8i"), "[Old]\r\nConnect=File=\"C:\\Old\";\r\n");
                File.WriteAllText(Path.Combine(appData, "1C", "1CEStart", "ibases.v8i"),
                    "[Trade]\r\nConnect=Srvr=\"srv1\";Ref=\"trade\";\r\nVersion=8.3.10\r\n[Web]\r\nDefaultVersion=8.3.20\r\nConnect=ws=\"http://h/b\";\r\n");

                List<OneCBase> bases = OneCBase.GetInstalledBases();
                // Bases from the 1Cv81 list come first and get version 8.1. In 1CEStart the
                // version comes from a Version line, or from a DefaultVersion line even when it
                // stands before Connect. Passing false below leaves out the 1Cv81 list.
                Assert.Equal(new[] { "Old", "Trade", "Web" }, bases.Select(b => b.Name));
                Assert.Equal(new[] { "8.1", "8.3.10", "8.3.20" }, bases.Select(b => b.OneCVersion));
                Assert.Equal("C:\\Old", bases[0].ConnectionString);
                Assert.True(bases[1].IsServer);
                // A server base's connection string is the Srvr value, a backslash, then the Ref
                // value.
                Assert.Equal("srv1\\trade", bases[1].ConnectionString);
                Assert.True(bases[2].IsWeb);
                Assert.Equal(new[] { "Trade", "Web" }, OneCBase.GetInstalledBases(false).Select(b => b.Name));
            }
            finally { Environment.SetEnvironmentVariable("XDG_CONFIG_HOME", old); }
        }

        [Fact]
        public void ServerAndFilePathsSplit()
        {
            string server, db;
            OneCBase.GetServerAndDataBase("File=\"C:\\Db\";", out server, out db);
            Assert.Equal(new[] { "", "C:\\Db" }, new[] { server, db });
            OneCBase.GetServerAndDataBase("Srvr=\"host\";Ref=\"base\";", out server, out db);
            Assert.Equal(new[] { "host", "base" }, new[] { server, db });
            // An unquoted Ref value is not accepted, so both parts come back empty; a Srvr without
            // Ref below also gives an empty connection string.
            OneCBase.GetServerAndDataBase("Srvr=\"host\";Ref=base;", out server, out db);
            Assert.Equal(new[] { "", "" }, new[] { server, db });
            Assert.Equal("", new OneCBase("x", "Srvr=\"host\";").ConnectionString);
            // Equality goes by the connection string, not the name.
            Assert.Equal(new OneCBase("a", "p"), new OneCBase("b", "p"));
            Assert.NotEqual(new OneCBase("a", "p"), new OneCBase("a", "q"));
        }

        [Fact]
        public void PlatformDiscoveryFindsNothingHere()
        {
            InitLog("All");
            // No 1C platform is installed where the tests run, so each lookup comes back empty.
            Assert.Empty(OneCInstance.LoadV8PlatformsList());
            Assert.Null(OneCInstance.LoadCurrentPlatform(8, 3));
            Assert.Equal("", OneCInstance.Find1CEStartPath());
        }

        [Fact]
        public void WizardRunsStepAndShowsItsEnd()
        {
            string script = Path.Combine(_dir, "step.sh");
            string output = Path.Combine(_dir, "out.txt");
            // The script records its arguments in out.txt and exits with code 3, which the wizard
            // must report.
            File.WriteAllText(script, "#!/bin/sh\necho \"$@\" > '" + output + "'\nexit 3\n");
            System.Diagnostics.Process.Start("chmod", "+x " + script).WaitForExit();

            var pairs = new List<KeyValuePair<string, string>> { new KeyValuePair<string, string>("a", "1"), new KeyValuePair<string, string>("b", "x y") };
            using (var wizard = new InstallWizard.SampleWizard.SampleWizard(script, pairs))
            {
                wizard.Show();
                var deadline = DateTime.Now.AddSeconds(30);
                // Application.DoEvents lets the form process its updates while the test waits up
                // to 30 seconds for the text that ends with the exit code.
                while (!wizard.Controls[0].Text.Contains("код выхода") && DateTime.Now < deadline)
                {
                    Application.DoEvents();
                    Thread.Sleep(20);
                }
                Assert.EndsWith("код выхода 3", wizard.Controls[0].Text);
            }
            // The pairs are passed as key=value arguments. echo joins its arguments with spaces,
            // so this does not show whether x y arrived as one argument.
            Assert.Equal("a=1 b=x y\n", File.ReadAllText(output));
        }
    }
}
