using System;
using System.Threading;

namespace Alnotor.RFID.Printing.DataAccess
{
    /// <summary>
    /// The add-in's interop object: waits on the named label-printed event that the printing side
    /// sets once for each printed label, and raises Static_LabelPrinted for each.
    /// </summary>
    public class RFIDPrintingApi : IDisposable
    {
        /// <summary>
        /// Name of the auto-reset event that is set when a label has been printed.
        /// </summary>
        public const string LabelPrintedEventName = "Alnotor.RFID.Printing.LabelPrinted";

        private EventWaitHandle _labelPrinted;
        private RegisteredWaitHandle _waiting;

        public static bool DetailedLog { get; set; }

        public static event Action Static_LabelPrinted;

        public void InitWaitLabelPrintedObj()
        {
            if (_labelPrinted == null)
                _labelPrinted = new EventWaitHandle(false, EventResetMode.AutoReset, LabelPrintedEventName);
            DeInitWaitLabelPrintedObj();
            _waiting = ThreadPool.RegisterWaitForSingleObject(_labelPrinted, (state, timedOut) =>
            {
                Action handler = Static_LabelPrinted;
                if (handler != null)
                    handler();
            }, null, Timeout.Infinite, false);
        }

        public void DeInitWaitLabelPrintedObj()
        {
            if (_waiting != null)
            {
                _waiting.Unregister(null);
                _waiting = null;
            }
        }

        public void Dispose()
        {
            DeInitWaitLabelPrintedObj();
            if (_labelPrinted != null)
            {
                _labelPrinted.Dispose();
                _labelPrinted = null;
            }
        }
    }
}
