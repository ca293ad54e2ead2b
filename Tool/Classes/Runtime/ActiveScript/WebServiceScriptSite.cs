/*
 * Acts as the host side of a COM Active Script engine, giving scripts access to four objects named
 * ThisOperation, ThisService, ThisMultiService and HTTPUtilities. The engine calls GetItemInfo
 * when a script touches one of these names, and the site hands back the matching data model passed
 * to its constructor. Script errors reported to the site are turned into COMExceptions carrying
 * the engine's description and code; locale and document version queries are refused with
 * E_NOTIMPL.
 */
using System;
using System.Runtime.InteropServices;
using System.Runtime.InteropServices.ComTypes;
using renvono.Interfaces;
using Tool.Interfaces.Runtime.ActiveScript;

namespace Tool.Classes.Runtime.ActiveScript
{
    class WebServiceScriptSite : IActiveScriptSite
    {
        /// <summary>
        /// HRESULT returned to the engine for the callbacks this site does not support.
        /// </summary>
        private const int E_NOTIMPL = unchecked((int)0x80004001);

        /// <summary>
        /// Kept as references, so whatever these objects expose when a script runs is what the
        /// script sees.
        /// </summary>
        IThisOperationIDispatchDataModel _ThisOperationDataModel;
        IThisServiceIDispatchDataModel _ThisServiceDataModel;
        IThisMultiServiceIDispatchDataModel _ThisMultiServiceDataModel;
        IHTTPUtilitiesDispatchDataModel _HTTPUtilitiesDataModel;

        public WebServiceScriptSite(IThisOperationIDispatchDataModel thisOperationDataModel, IThisServiceIDispatchDataModel thisServiceDataModel, IThisMultiServiceIDispatchDataModel thisMultiServiceDataModel, IHTTPUtilitiesDispatchDataModel httputilitiesDataModel)
        {
            _ThisOperationDataModel = thisOperationDataModel;
            _ThisServiceDataModel = thisServiceDataModel;
            _ThisMultiServiceDataModel = thisMultiServiceDataModel;
            _HTTPUtilitiesDataModel = httputilitiesDataModel;
        }

        #region IActiveScriptSite Members

        public void GetLCID(out uint id)
        {
            throw new COMException("GetLCID is not supported", E_NOTIMPL);
        }

        public void GetItemInfo([In, MarshalAs(UnmanagedType.BStr)]String pstrName, [In, MarshalAs(UnmanagedType.U4)]UInt32 dwReturnMask, [MarshalAs(UnmanagedType.IDispatch)]out object item, IntPtr ppti)
        {
            // Any name other than the four matched below leaves item null.
            item = null;
            // Provide reference for ThisOperation object.
            if (pstrName == "ThisOperation")
            {
                item = _ThisOperationDataModel;
                // The engine passes a null pointer when it wants no type information, so type info
                // is written only when a slot was supplied.
                if (ppti != IntPtr.Zero)
                {
                    Marshal.WriteIntPtr(ppti, Marshal.GetITypeInfoForType(item.GetType()));
                }
            }
            else if (pstrName == "ThisService")
            {
                item = _ThisServiceDataModel;
                if (ppti != IntPtr.Zero)
                {
                    Marshal.WriteIntPtr(ppti, Marshal.GetITypeInfoForType(item.GetType()));
                }
            }
            else if (pstrName == "ThisMultiService")
            {
                item = _ThisMultiServiceDataModel;
                if (ppti != IntPtr.Zero)
                {
                    Marshal.WriteIntPtr(ppti, Marshal.GetITypeInfoForType(item.GetType()));
                }
            }
            else if (pstrName == "HTTPUtilities")
            {
                item = _HTTPUtilitiesDataModel;
                if (ppti != IntPtr.Zero)
                {
                    Marshal.WriteIntPtr(ppti, Marshal.GetITypeInfoForType(item.GetType()));
                }
            }
        }

        public void GetDocVersionString(out string version)
        {
            throw new COMException("GetDocVersionString is not supported", E_NOTIMPL);
        }

        /// <summary>
        /// Termination and state change notifications need no action here.
        /// </summary>
        public void OnScriptTerminate(ref object result, ref System.Runtime.InteropServices.ComTypes.EXCEPINFO info)
        {

        }
 
        public void OnStateChange(Tool.Enums.ScriptState state)
        {
            
        }
 
        /// <summary>
        /// Reads the engine's error details and rethrows them, so a failing script surfaces as a
        /// COMException whose message is the engine's description and whose error code is its
        /// wCode.
        /// </summary>
        public void OnScriptError([In, MarshalAs(UnmanagedType.IUnknown)]object err)
        {
            IActiveScriptError iScriptError = (IActiveScriptError)err;
            System.Runtime.InteropServices.ComTypes.EXCEPINFO exceptionInfo= new System.Runtime.InteropServices.ComTypes.EXCEPINFO();
            iScriptError.GetExceptionInfo(out exceptionInfo);
            throw new COMException(exceptionInfo.bstrDescription, exceptionInfo.wCode);
        }
   
        public void OnEnterScript()
        {
           
        }
 
        public void OnLeaveScript()
        {
            
        }
        #endregion
    }
}
