/*
 * Checks the VelvaVik add-in the way a host uses it. Sink stands in for the host connection: it
 * records each ExternalEvent and releases a semaphore that the tests wait on with a timeout.
 * PrintLabel plays the printer by setting the named label-printed event, which the tests open only
 * after an add-in's Init, because OpenExisting needs the event to exist already. Recorder takes
 * the place of the shared AlnotorInteropStatics instance to collect failures, and a finally block
 * swaps the old instance back.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Threading;
using _1C;
using AddIn;
using Alnotor.RFID.Printing.DataAccess;
using Xunit;

namespace Tests
{
    public class AddInTests
    {
        private class Sink : IAsyncEvent
        {
            public readonly SemaphoreSlim Received = new SemaphoreSlim(0);
            public readonly List<string> Events = new List<string>();
            public void SetEventBufferDepth(int depth) { }
            public void GetEventBufferDepth(ref int depth) { }
            public void CleanBuffer() { }
            public void ExternalEvent(string source, string message, string data)
            {
                lock (Events) Events.Add(source + "|" + message + "|" + data);
                Received.Release();
            }
        }

        private class Recorder : AlnotorInteropStatics
        {
            public readonly List<Exception> Exceptions = new List<Exception>();
            public override bool DetailedLog { get { return false; } }
            public override void SetStaticException(Exception ex) { Exceptions.Add(ex); }
        }

        private static void PrintLabel()
        {
            using (var printed = EventWaitHandle.OpenExisting(RFIDPrintingApi.LabelPrintedEventName))
                printed.Set();
        }

        [Fact]
        public void LabelPrintedReachesHostOnceUntilDone()
        {
            var sink = new Sink();
            IInitDone addIn = new VelvaVik();
            var info = new object[1];
            addIn.GetInfo(ref info);
            Assert.Equal(2000, info[0]);
            addIn.Init(sink);
            // This handle is opened before Done and held until after it, so the named event still
            // exists when it is set again below; a named event lives only while some handle to it
            // is open.
            var printer = EventWaitHandle.OpenExisting(RFIDPrintingApi.LabelPrintedEventName);
            try
            {
                // Calling ToString by name through IReflect is expected to reach the interop
                // object, so its type name comes back rather than the add-in's.
                Assert.Equal("Alnotor.RFID.Printing.DataAccess.RFIDPrintingApi",
                    ((IReflect)addIn).InvokeMember("ToString", BindingFlags.InvokeMethod | BindingFlags.Instance | BindingFlags.Public, null, addIn, null, null, null, null));
                PrintLabel();
                Assert.True(sink.Received.Wait(5000));
                Assert.Equal(new[] { "VelvaVik|ПечатьЭтикетокОкончена|" }, sink.Events);
            }
            finally
            {
                addIn.Done();
            }
            printer.Set();
            printer.Dispose();
            // After Done the add-in must pass nothing on, so no event may arrive within 300 ms.
            Assert.False(sink.Received.Wait(300));
        }

        [Fact]
        public void SecondAddInObjectDoesNotDoubleEvents()
        {
            var sink = new Sink();
            var first = new VelvaVik();
            var second = new VelvaVik();
            first.Init(sink);
            try
            {
                PrintLabel();
                Assert.True(sink.Received.Wait(5000));
                // The second wait must time out: the second object was never initialized and must
                // not add its own copy of the event.
                Assert.False(sink.Received.Wait(500));
                Assert.Single(sink.Events);
            }
            finally
            {
                first.Done();
                second.Done();
            }
        }

        private class FailingVelvaVik : VelvaVik
        {
            protected override object CreateInteropObject()
            {
                throw new InvalidOperationException("no printer");
            }
        }

        private class Thrower
        {
            public int Boom() { throw new NotSupportedException("boom"); }
        }

        private class ThrowingInterop : AlnotorInterop
        {
            protected override object CreateInteropObject() { return new Thrower(); }
            protected override void InitImpl() { }
            protected override void DoneImpl() { }
            protected override void DisposeImpl() { }
        }

        [Fact]
        public void FailuresReachStaticException()
        {
            // Runs VelvaVik's static constructor now, so whatever it does has happened before the
            // recorder is swapped in.
            RuntimeHelpers.RunClassConstructor(typeof(VelvaVik).TypeHandle);
            var old = AlnotorInteropStatics.Instance;
            var recorder = new Recorder();
            AlnotorInteropStatics.Instance = recorder;
            try
            {
                var sink = new Sink();
                var failed = new FailingVelvaVik();
                // Construction already tries to create the interop object; the failure is expected
                // to leave Object null and to reach the recorder exactly once, without throwing.
                Assert.Null(failed.Object);
                Assert.Equal("no printer", Assert.Single(recorder.Exceptions).Message);
                failed.Init(sink);
                Assert.Same(sink, Application.AsyncEvent);
                failed.Done();

                var interop = new ThrowingInterop();
                Assert.Equal(typeof(Thrower), interop.UnderlyingSystemType);
                Assert.NotNull(interop.GetMethod("Boom", BindingFlags.Instance | BindingFlags.Public));
                // The call's own exception is expected to come out unwrapped and to be recorded as
                // well, at index 1 because index 0 holds the no-printer failure.
                Assert.Throws<NotSupportedException>(() => interop.InvokeMember("Boom", BindingFlags.InvokeMethod | BindingFlags.Instance | BindingFlags.Public, null, interop, null, null, null, null));
                Assert.IsType<NotSupportedException>(recorder.Exceptions[1]);
            }
            finally
            {
                AlnotorInteropStatics.Instance = old;
            }
        }
    }
}
