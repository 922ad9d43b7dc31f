/*
 * Tests the desktop upload helper against a local WebStandIn server, and the diagnostics view
 * model against a temporary folder and a machine registry key. Each upload test points every web
 * request at WebStandIn through a proxy, hooks QServerHelper's static events, and unhooks them in
 * finally so no handler is left for the next test. The default proxy and the certificate callback
 * are process-wide state, so Dispose restores the proxy, clears the callback and deletes the
 * temporary folder after each test.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Security.Cryptography.X509Certificates;
using System.Threading;
using Alnotor;
using Alnotor.Infrastructure;
using Alnotor.Requirements.GUI;
using Alnotor.Requirements.Problems;
using Alnotor.Warehouse.SupportHelpers;
using Microsoft.Win32;
using Xunit;

namespace Tests
{
    public class DesktopTests : IDisposable
    {
        /// <summary>
        /// A new folder name for each test instance keeps runs apart; the constructor creates it
        /// and Dispose removes it with everything inside.
        /// </summary>
        private readonly string _dir = Path.Combine(Path.GetTempPath(), "alnotor-desktop-" + Guid.NewGuid().ToString("N"));
        /// <summary>
        /// Captured when the instance is built, before any test swaps in its own proxy, so Dispose
        /// can put it back.
        /// </summary>
        private readonly IWebProxy _oldProxy = WebRequest.DefaultWebProxy;
        /// <summary>
        /// The certificate callback sets this to true only when the server's certificate hash
        /// equals that of standin.pfx, so a test can check that the upload went over TLS.
        /// </summary>
        private bool _tls;

        public DesktopTests()
        {
            Directory.CreateDirectory(_dir);
        }

        public void Dispose()
        {
            WebRequest.DefaultWebProxy = _oldProxy;
            // Null returns certificate checks to the .NET default for whatever runs next.
            ServicePointManager.ServerCertificateValidationCallback = null;
            Directory.Delete(_dir, true);
        }

        /// <summary>
        /// Takes a free port, sends every WebRequest through a proxy on that port so it reaches
        /// WebStandIn, and starts the server storing uploads under folder; the caller owns the
        /// result and stops the server by disposing it.
        /// </summary>
        private WebStandIn.WebStandIn StartStandIn(string folder)
        {
            int port = WebStandIn.WebStandIn.FreePort();
            WebRequest.DefaultWebProxy = new WebProxy("http://127.0.0.1:" + port);
            var certificate = new X509Certificate2(Path.Combine(ConnectivityTests.StandInFolder(folder), "standin.pfx"), "standin");
            // The uploads go over TLS: this test trusts the stand-in's own certificate and no other.
            ServicePointManager.ServerCertificateValidationCallback = (s, c, chain, errors) => _tls = c.GetCertHashString() == certificate.GetCertHashString();
            return new WebStandIn.WebStandIn(port, folder);
        }

        /// <summary>
        /// Seeding Random with the size makes the content repeatable: size 1000 always gives the
        /// same 1000 bytes, so a failing comparison can be reproduced.
        /// </summary>
        private string MakeFile(string name, int size)
        {
            var data = new byte[size];
            new Random(size).NextBytes(data);
            string path = Path.Combine(_dir, name);
            File.WriteAllBytes(path, data);
            return path;
        }

        [Fact]
        public void FilesSentInPartsComeBackCommitted()
        {
            string small = MakeFile("small.txt", 1000);
            // 12 * 1024 * 1024 = 12,582,912 bytes, so the batch holds both a tiny file and a large
            // one.
            string big = MakeFile("big.bin", 12 * 1024 * 1024);
            string server = Path.Combine(_dir, "server");
            var completed = new List<string>();
            int started = 0, progress = 0;
            EventHandler onStarted = (s, e) => started++;
            // The sender of UploadFileComplete is the file name, so completed records the order in
            // which files finished.
            EventHandler onComplete = (s, e) => completed.Add((string)s);
            QServerHelper.UploadProgressChangedEventHandler1 onProgress = (s, e) => progress++;
            QServerHelper.UploadFileStarted += onStarted;
            QServerHelper.UploadFileComplete += onComplete;
            QServerHelper.UploadingFileProgress += onProgress;
            try
            {
                string id;
                // The server is disposed right after the send, so the checks below only read what
                // it had already stored.
                using (StartStandIn(server))
                    id = QServerHelper.SendFilesToQServer(new[] { small, big });
                Assert.False(string.IsNullOrEmpty(id));
                // Uploads land under server/id/name, where id is the value the send returned.
                Assert.Equal(File.ReadAllBytes(small), File.ReadAllBytes(Path.Combine(server, id, "small.txt")));
                Assert.Equal(File.ReadAllBytes(big), File.ReadAllBytes(Path.Combine(server, id, "big.bin")));
                // One UploadFileStarted for the whole batch, but one UploadFileComplete per file,
                // in the order they were passed.
                Assert.Equal(1, started);
                Assert.Equal(new[] { "small.txt", "big.bin" }, completed);
                Assert.True(progress > 0);
                Assert.True(_tls);
            }
            finally
            {
                QServerHelper.UploadFileStarted -= onStarted;
                QServerHelper.UploadFileComplete -= onComplete;
                QServerHelper.UploadingFileProgress -= onProgress;
            }
        }

        [Fact]
        public void BrokenUploadIsCancelled()
        {
            string file = MakeFile("a.txt", 100);
            string server = Path.Combine(_dir, "server");
            int breaked = 0;
            // Breaking the upload as soon as it starts should give an empty id, no upload folder
            // on the server and one UploadFileBreaked.
            EventHandler onStarted = (s, e) => QServerHelper.BreakUpload();
            EventHandler onBreaked = (s, e) => breaked++;
            QServerHelper.UploadFileStarted += onStarted;
            QServerHelper.UploadFileBreaked += onBreaked;
            try
            {
                using (StartStandIn(server))
                    Assert.Equal("", QServerHelper.SendFilesToQServer(new[] { file }));
                Assert.Empty(Directory.GetDirectories(server));
                Assert.Equal(1, breaked);
            }
            finally
            {
                QServerHelper.UploadFileStarted -= onStarted;
                QServerHelper.UploadFileBreaked -= onBreaked;
            }
            // No stand-in: the id request fails and nothing is sent.
            WebRequest.DefaultWebProxy = new WebProxy("http://127.0.0.1:" + WebStandIn.WebStandIn.FreePort());
            Assert.Equal("", QServerHelper.SendFilesToQServer(new[] { file }));
        }

        [Fact]
        public void FailedPartOrCommitGivesEmptyId()
        {
            string[] files = { MakeFile("a.txt", 100), MakeFile("b.txt", 200) };
            var completed = new List<string>();
            int errors = 0;
            // Declared outside the loop so the completion handler can stop the current round's
            // server partway through a send.
            WebStandIn.WebStandIn standIn = null;
            // The stand-in goes away once the named file is sent: the next part, or the commit, fails.
            string stopAfter = null;
            EventHandler onComplete = (s, e) => { completed.Add((string)s); if ((string)s == stopAfter) standIn.Dispose(); };
            EventHandler onError = (s, e) => errors++;
            QServerHelper.UploadFileComplete += onComplete;
            QServerHelper.UploadFileError += onError;
            try
            {
                // Round a.txt fails while sending b.txt; round b.txt fails only at the commit,
                // after both files completed.
                foreach (string last in new[] { "a.txt", "b.txt" })
                {
                    completed.Clear();
                    stopAfter = last;
                    standIn = StartStandIn(Path.Combine(_dir, "server-" + last));
                    Assert.Equal("", QServerHelper.SendFilesToQServer(files));
                    Assert.Equal(last, completed.Last());
                }
                // Both rounds fail, yet UploadFileError fires once in all, so one of the two kinds
                // of failure gives an empty id without raising it.
                Assert.Equal(1, errors);
            }
            finally
            {
                QServerHelper.UploadFileComplete -= onComplete;
                QServerHelper.UploadFileError -= onError;
            }
        }

        /// <summary>
        /// Executes FixCommand and blocks on the event until FixExecutionCompleted fires, so
        /// completion may come from another thread; the 10-second limit fails the test rather than
        /// hanging it.
        /// </summary>
        private static string RunFixes(ProblemsViewModel model)
        {
            var done = new ManualResetEvent(false);
            // Hooked before Execute so that a completion raised at once is not missed.
            model.FixExecutionCompleted += (s, e) => done.Set();
            Assert.True(model.FixCommand.CanExecute(null));
            model.FixCommand.Execute(null);
            Assert.True(done.WaitOne(10000));
            return model.DiagnosticsVerdict;
        }

        [Fact]
        public void DiagnosticsFixLogFolderAndGiveVerdict()
        {
            string logFolder = Path.Combine(_dir, "logs");
            Log.Initialize(Path.Combine(logFolder, "desk.log"), true);
            // Removing the platform key first makes the install-folder check fail; false
            // suppresses the error when the key is already absent.
            Registry.LocalMachine.DeleteSubKeyTree(PlatformRegistry.DEFAULT_PLATFORM_PATH_X86, false);
            var model = new ProblemsViewModel(ProblemsFactory.GetBaseAndCommonProblemsWrappers("desk"));
            string verdict = RunFixes(model);
            Assert.True(Directory.Exists(logFolder));
            // Two problems in order: the log-folder one now passes because its fix created the
            // folder, while the platform install folder one still fails.
            Assert.Equal(new bool?[] { true, false }, model.Problems.Select(p => p.IsOk));
            Assert.StartsWith("Problems left: Platform install folder", verdict);
            Assert.Contains("Diagnostics: Problems left", File.ReadAllText(Log.FilePath));

            try
            {
                // With InstallDir set to an existing folder, a fresh model should find nothing
                // left to report.
                using (var key = Registry.LocalMachine.CreateSubKey(PlatformRegistry.DEFAULT_PLATFORM_PATH_X86))
                    key.SetValue("InstallDir", _dir);
                Assert.Equal("All checks passed.", RunFixes(new ProblemsViewModel(ProblemsFactory.GetBaseAndCommonProblemsWrappers("desk"))));
            }
            finally
            {
                // Runs even if the assertion fails, so no test leaves the key behind.
                Registry.LocalMachine.DeleteSubKeyTree(PlatformRegistry.DEFAULT_PLATFORM_PATH_X86, false);
            }
        }
    }
}
