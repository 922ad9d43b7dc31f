using System.Runtime.InteropServices;
using _1C;
using AddIn;
using Alnotor;
using Alnotor.RFID.Printing.DataAccess;

namespace AddIn
{
    /// <summary>
    /// Компонента печати этикеток РФИД
    /// </summary>
    [ComVisible(true)]
    [ClassInterface(ClassInterfaceType.AutoDual)]
    [Guid("FA55ED1A-2E8E-4c48-A449-5902280A8A89")]
    [ProgId("AddIn.VelvaVik")]
    public class VelvaVik : AlnotorInterop
    {
        public VelvaVik()
            : base()
        {
        }

        /// <summary>
        /// Runs once per process before the first VelvaVik, so logging and the shared statics are
        /// set before any interop object is created.
        /// </summary>
        static VelvaVik()
        {
            RFIDPrintingApi.DetailedLog = false;
            Log.Initialize("VelvaVik.log");
            AlnotorInteropStatics.Instance = new RfidPrintingAlnotorInteropStatics();
        }

        protected override object CreateInteropObject()
        {
            var res = new RFIDPrintingApi();
            // The handler is static and is attached once however many objects the host creates, so
            // one printed label raises one host event.
            RFIDPrintingApi.Static_LabelPrinted -= StaticEvents_PrintingLabelsPrinted;
            RFIDPrintingApi.Static_LabelPrinted += StaticEvents_PrintingLabelsPrinted;
            return res;
        }

        protected override void DisposeImpl()
        {
            try
            {
                if (Object != null)
                {
                    // Dispose is called by reflection, and any exception is swallowed so shutdown
                    // always completes.
                    InvokeMember("Dispose", System.Reflection.BindingFlags.InvokeMethod
                        | System.Reflection.BindingFlags.Instance
                        | System.Reflection.BindingFlags.Public
                        | System.Reflection.BindingFlags.NonPublic,
                        null, Object, null, null, null, null);
                }
            }
            catch (System.Exception)
            {
            }
        }

        protected override void InitImpl()
        {

            // Init and Done do nothing when the interop object was never created.
            if (Object != null)
            {
                ((RFIDPrintingApi)Object).InitWaitLabelPrintedObj();
            }
        }

        protected override void DoneImpl()
        {
            if (Object != null)
            {
                ((RFIDPrintingApi)Object).DeInitWaitLabelPrintedObj();
            }
        }

        /// <summary>
        /// Событие печати этикетки
        /// </summary>
        private static void StaticEvents_PrintingLabelsPrinted()
        {
            // Without a host event sink the notification is dropped, and it is logged only in
            // detailed mode.
            if (Application.AsyncEvent == null)
            {
                if (RFIDPrintingApi.DetailedLog)
                {
                    Log.Write("Application.AsyncEvent is null!");
                }
                return;
            }

            // Locking the sink serializes notifications raised from other threads.
            lock (Application.AsyncEvent)
            {
                Application.AsyncEvent.ExternalEvent("VelvaVik", "ПечатьЭтикетокОкончена", "");
            }
        }
    }
}
