using System;
using System.Runtime.InteropServices;

namespace Mitero.Utility
{
    /// <summary>
    /// The OLE interface through which a window object (an Outlook explorer or inspector) hands
    /// out its native window handle.
    /// </summary>
    [ComImport]
    [Guid("00000114-0000-0000-C000-000000000046")]
    [InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    public interface IOLEWindow
    {
        void GetWindow(out IntPtr phwnd);
    }
}
