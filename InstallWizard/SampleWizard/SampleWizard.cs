using System;
using System.Diagnostics;
using System.Windows.Forms;
using System.Collections.Generic;

namespace InstallWizard.SampleWizard
{
    /// <summary>
    /// Окно мастера установки: запускает шаг установки через RunProcess и показывает, когда он
    /// завершился и с каким кодом.
    /// </summary>
    public class SampleWizard : Form
    {
        private readonly string _fileName;
        private readonly List<KeyValuePair<string, string>> _args;
        private readonly Label _status = new Label { Dock = DockStyle.Fill, TextAlign = System.Drawing.ContentAlignment.MiddleCenter };

        public SampleWizard(string fileName, List<KeyValuePair<string, string>> args)
        {
            _fileName = fileName;
            _args = args;
            Text = "Install Wizard";
            Width = 480;
            Height = 160;
            Controls.Add(_status);
            // Starting on Shown rather than in the constructor means the window handle exists
            // before ProcessEnd calls BeginInvoke, which needs one.
            Shown += (s, e) => Start();
        }

        private void Start()
        {
            _status.Text = "Выполняется: " + _fileName;
            try
            {
                new RunProcess(this).StartProc(_fileName, _args);
            }
            catch (Exception ex)
            {
                // A step that cannot be started leaves the window open with the reason shown,
                // instead of ending the program.
                _status.Text = "Не удалось запустить " + _fileName + ": " + ex.Message;
            }
        }

        /// <summary>
        /// Вызывается из потока процесса при его завершении.
        /// </summary>
        public void ProcessEnd(object sender, EventArgs e)
        {
            // The sender must be the finished Process. The label is touched only through
            // BeginInvoke, because this runs off the UI thread.
            int exitCode = ((Process)sender).ExitCode;
            BeginInvoke(new Action(() => _status.Text = "Шаг завершён: " + _fileName + ", код выхода " + exitCode));
        }
    }
}
