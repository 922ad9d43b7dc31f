using System.Runtime.InteropServices;

namespace _1C
{
    /// <summary>
    /// The host's event sink (1C:Enterprise IAsyncEvent); the methods keep the host's order.
    /// </summary>
    [Guid("AB634004-F13D-11D0-A459-004095E1DAEA")]
    [InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    public interface IAsyncEvent
    {
        void SetEventBufferDepth(int depth);
        void GetEventBufferDepth(ref int depth);
        void ExternalEvent([MarshalAs(UnmanagedType.BStr)] string source, [MarshalAs(UnmanagedType.BStr)] string message, [MarshalAs(UnmanagedType.BStr)] string data);
        void CleanBuffer();
    }

    /// <summary>
    /// Start and end of an add-in (1C:Enterprise IInitDone).
    /// </summary>
    [Guid("AB634001-F13D-11D0-A459-004095E1DAEA")]
    [InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    public interface IInitDone
    {
        void Init([MarshalAs(UnmanagedType.IDispatch)] object connection);
        void Done();
        void GetInfo([MarshalAs(UnmanagedType.SafeArray, SafeArraySubType = VarEnum.VT_VARIANT)] ref object[] info);
    }

    /// <summary>
    /// What the host hands to the add-in.
    /// </summary>
    public static class Application
    {
        /// <summary>
        /// The host's event sink, set by Init.
        /// </summary>
        public static IAsyncEvent AsyncEvent { get; set; }
    }
}
