/*
 * Declares the Windows Active Scripting IActiveScript COM interface for managed callers. Through
 * it an engine is given a host site, moved between script states, given named items and type
 * libraries, and asked for its dispatch object and script threads. ScriptState and
 * ScriptThreadState come from Tool.Enums.
 */
using System;
using System.Runtime.InteropServices;
using Tool.Enums;

namespace Tool.Interfaces.Runtime.ActiveScript
{
    /// <summary>
    /// For a ComImport interface based on IUnknown, calls are bound by method order in the vtable.
    /// The methods must therefore stay in this order, and none may be added or removed between
    /// them.
    /// </summary>
    [ComImport]
    [Guid("BB1A2AE1-A4F9-11cf-8F20-00805F2CD064")]
    [InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    internal interface IActiveScript
    {
        void SetScriptSite([In, MarshalAs(UnmanagedType.Interface)] IActiveScriptSite site);

        void GetScriptSite(
            [In] ref Guid riid,
            [Out] out IntPtr ppvObject);

        void SetScriptState(
            [In] ScriptState ss);

        void GetScriptState(
            [Out] out ScriptState ss);

        void Close();

        void AddNamedItem(
            [In, MarshalAs(UnmanagedType.BStr)]string name,
            [In, MarshalAs(UnmanagedType.U4)]uint flags);


        void AddTypeLib(
            [In] ref Guid rguidTypeLib,
            [In] uint major,
            [In] uint minor,
            [In] uint flags);

        void GetScriptDispatch(
            [In] string itemName,
            [Out] out object ppdisp);

        void GetCurrentScriptThreadID(
            [Out] out uint id);

        void GetScriptThreadID(
            [In] uint threadID,
            [Out] out uint id);

        void GetScriptThreadState(
            [In] uint id,
            [Out] out ScriptThreadState state);

        void InterruptScriptThread(
            [In] uint id,
            [In] ref System.Runtime.InteropServices.ComTypes.EXCEPINFO info,
            [In] uint flags);

        void Clone(
            [Out] out IActiveScript item);
    }
}
