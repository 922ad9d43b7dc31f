// STAND-IN, not product code. It stands in for 1C:Enterprise, the host program that loads the COM add-in,
// and for the label printer's side that signals each printed label. It does what the host does with an
// add-in and no more: loads the add-in assembly, creates the class whose ProgId is AddIn.VelvaVik, calls
// GetInfo and Init with a connection that implements IAsyncEvent and prints every ExternalEvent, calls a
// member of the interop object by name through the add-in, sets the named label-printed event once for
// each label, then calls Done and sets the event once more, which must reach no one.
//   OneCHost.exe <AddIn.dll> <labels> [member]
using System;
using System.Linq;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Text;
using System.Threading;
using _1C;
using Alnotor.RFID.Printing.DataAccess;

namespace OneCHost
{
    public class HostConnection : IAsyncEvent
    {
        private readonly SemaphoreSlim _received = new SemaphoreSlim(0);

        public void SetEventBufferDepth(int depth) { }

        public void GetEventBufferDepth(ref int depth) { }

        public void ExternalEvent(string source, string message, string data)
        {
            Console.WriteLine("ExternalEvent({0}, {1}, {2})", source, message, data);
            _received.Release();
        }

        public void CleanBuffer() { }

        public bool WaitEvent(int milliseconds)
        {
            return _received.Wait(milliseconds);
        }
    }

    public static class Program
    {
        public static int Main(string[] args)
        {
            Console.OutputEncoding = new UTF8Encoding(false);
            if (args.Length < 2)
            {
                Console.Error.WriteLine("Usage: OneCHost.exe <add-in.dll> <labels> [member]");
                return 1;
            }
            Assembly addIn = Assembly.LoadFrom(args[0]);
            Type type = addIn.GetTypes().First(t => t.GetCustomAttributes(typeof(ProgIdAttribute), false)
                .Any(a => ((ProgIdAttribute)a).Value == "AddIn.VelvaVik"));
            object component = Activator.CreateInstance(type);
            var initDone = (IInitDone)component;

            var info = new object[1];
            initDone.GetInfo(ref info);
            Console.WriteLine("GetInfo: " + info[0]);
            var connection = new HostConnection();
            initDone.Init(connection);

            string member = args.Length > 2 ? args[2] : "ToString";
            object result = ((IReflect)component).InvokeMember(member, BindingFlags.InvokeMethod | BindingFlags.Instance | BindingFlags.Public,
                null, component, null, null, null, null);
            Console.WriteLine(member + "() = " + result);

            int labels = int.Parse(args[1]);
            using (var printer = EventWaitHandle.OpenExisting(RFIDPrintingApi.LabelPrintedEventName))
            {
                for (int i = 1; i <= labels; i++)
                {
                    Console.WriteLine("Label " + i + " printed");
                    printer.Set();
                    if (!connection.WaitEvent(5000))
                        Console.WriteLine("No event for label " + i);
                }
                initDone.Done();
                Console.WriteLine("Done");
                printer.Set();
                Console.WriteLine(connection.WaitEvent(1000) ? "An event came after Done" : "No event after Done");
            }
            return 0;
        }
    }
}
