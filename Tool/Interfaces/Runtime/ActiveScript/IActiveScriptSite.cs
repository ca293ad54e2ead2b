/*
 * COM interop declarations for Windows Active Scripting: a site that the engine calls back, a
 * parser that feeds script text into the engine, and the error object the engine passes to the
 * site. Each interface is declared as IUnknown-based, so calls go through the vtable in
 * declaration order.
 */
using System;
using System.Runtime.InteropServices;
using Tool.Enums;

namespace Tool.Interfaces.Runtime.ActiveScript
{
    /// <summary>
    /// COM import of the site that a Windows Active Scripting engine calls back. The order of the
    /// methods must match the vtable order exactly.
    /// </summary>
    [ComImport]
    [Guid("DB01A1E3-A42B-11cf-8F20-00805F2CD064")]
    [InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    internal interface IActiveScriptSite
    {
        /// <summary>
        /// The engine asks the site for the locale it should use; the id comes back through the out
        /// parameter.
        /// </summary>
        void GetLCID(out uint id);

        /// <summary>
        /// Resolves a named item to its IDispatch object; dwReturnMask tells which results are
        /// requested, and ppti stays a raw pointer, so no type info is marshalled.
        /// </summary>
        void GetItemInfo(
            [In, MarshalAs(UnmanagedType.BStr)] string pstrName,
            [In, MarshalAs(UnmanagedType.U4)] uint dwReturnMask,
            [MarshalAs(UnmanagedType.IDispatch)] out object item,
            IntPtr ppti);

        void GetDocVersionString(out string version);

        /// <summary>
        /// Gets the script's final result and exception info, both passed by reference.
        /// </summary>
        void OnScriptTerminate(ref object result, ref System.Runtime.InteropServices.ComTypes.EXCEPINFO info);

        /// <summary>
        /// ScriptState from Tool.Enums is marshalled as its underlying integer value.
        /// </summary>
        void OnStateChange(ScriptState state);

        /// <summary>
        /// err arrives as IUnknown; casting it to IActiveScriptError gives access to its exception
        /// info.
        /// </summary>
        void OnScriptError([In, MarshalAs(UnmanagedType.IUnknown)] object err);

        void OnEnterScript();

        void OnLeaveScript();
    }

    /// <summary>
    /// COM import of the engine's parser of script text and expressions.
    /// </summary>
    [ComImport]
    [Guid("BB1A2AE2-A4F9-11cf-8F20-00805F2CD064")]
    [InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    internal interface IActiveScriptParse
    {
        /// <summary>
        /// Under Active Scripting this must be called before any scriptlet or script text is added.
        /// </summary>
        void InitNew();

        void AddScriptlet(
            [In, MarshalAs(UnmanagedType.BStr)] string defaultName,
            [In, MarshalAs(UnmanagedType.BStr)] string code,
            [In, MarshalAs(UnmanagedType.BStr)] string itemName,
            [In, MarshalAs(UnmanagedType.BStr)] string subItemName,
            [In, MarshalAs(UnmanagedType.BStr)] string eventName,
            [In, MarshalAs(UnmanagedType.BStr)] string delimiter,
            [In] IntPtr sourceContextCookie,
            [In] uint startingLineNumber,
            [In] uint flags,
            [Out, MarshalAs(UnmanagedType.BStr)] out string name,
            [Out] out System.Runtime.InteropServices.ComTypes.EXCEPINFO info);

        /// <summary>
        /// Parses code into the engine; result receives a value when flags ask for the text to be
        /// evaluated as an expression.
        /// </summary>
        void ParseScriptText(
            [In, MarshalAs(UnmanagedType.BStr)] string code,
            [In, MarshalAs(UnmanagedType.BStr)] string itemName,
            [In] IntPtr context,
            [In, MarshalAs(UnmanagedType.BStr)] string delimiter,
            [In] uint sourceContextCookie,
            [In] uint startingLineNumber,
            [In] uint flags,
            [In, Out] ref object result,
            [Out] out System.Runtime.InteropServices.ComTypes.EXCEPINFO info);
    }

    /// <summary>
    /// COM import of the error that the engine hands to the site's OnScriptError.
    /// </summary>
    [ComImport]
    [Guid("EAE1BA61-A4ED-11cf-8F20-00805F2CD064")]
    [InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    internal interface IActiveScriptError
    {
        /// <summary>
        /// Fills an EXCEPINFO describing the script error.
        /// </summary>
        void GetExceptionInfo(out System.Runtime.InteropServices.ComTypes.EXCEPINFO info);
    }
}
