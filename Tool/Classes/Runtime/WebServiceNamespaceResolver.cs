/*
 * Evaluates brace markers in text, either by looking them up in a string dictionary or by running
 * them as VBScript expressions in a hosted script engine. The constructor creates one dispatch
 * wrapper per object, passes them to a WebServiceScriptSite, registers their names with the
 * engine, and only then attaches the managed data models that the public properties expose.
 * ExpandText and its URL-encoded variants scan the text for each marker and send it through
 * ResolveMarker, which chooses between dictionary lookup and ResolveExpression. AddFunction lets
 * callers load VBScript functions that later "{=...}" markers can call.
 */
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using System.Runtime.InteropServices.ComTypes;
using System.Text;
using renvono;
using renvono.Interfaces;
using Tool.Classes.Runtime.ActiveScript;
using Tool.Enums;
using Tool.Interfaces.Runtime;
using Tool.Interfaces.Runtime.ActiveScript;
using TIAPI.StrongTypes;

namespace Tool.Classes.Runtime
{
    /// <summary>
    /// Supports the dataflow between this and the script engine whilst allowing
    /// the actual runtime resolver to be tested independently
    /// </summary>
    public class WebServiceNamespaceResolver : IWebServiceNamespaceResolver, INamespaceResolver
    {
        /// <summary>
        /// Characters additionally percent-encoded after Uri.EscapeDataString, for example "a(b)"
        /// becomes "a%28b%29".
        /// </summary>
        private static readonly string[] UriRfc3986CharsToEscape = new[] { "!", "*", "'", "(", ")" };

        #region Constructor and private members

        private ThisServiceIDispatchDataModelWrapper _thisServiceDispatchWrapper;
        private ThisOperationIDispatchDataModelWrapper _thisOperationDispatchWrapper;
        private ThisMultiServiceIDispatchDataModelWrapper _thisMultiServiceDispatchWrapper;
        private HTTPUtilitiesDispatchDataModelWrapper _HTTPUtilitiesDispatchWrapper;
        private ThisServiceManagedDataModel _thisServiceManagedData;
        private ThisOperationManagedDataModel _thisOperationManagedData;
        private ThisMultiServiceManagedDataModel _thisMultiServiceManagedData;
        private HTTPUtilitiesManagedDataModel _HTTPUtilitiesManagedData;

        private VBScript _vbEngine;
        private IActiveScript _activeScript;
        private IActiveScriptParse _activeScriptParse;
        private WebServiceScriptSite _scriptSite;

        /// <summary>
        /// Dictionary used for plain "{name}" markers; replaceable through SetCustomMarkerResolver.
        /// </summary>
        private Dictionary<string, string> _customMarkerResolver;
        private Dictionary<string, string> _thisServiceMarkerResolver;

        public WebServiceNamespaceResolver()
        {
            //Create all the parts needed
            _thisOperationDispatchWrapper = new ThisOperationIDispatchDataModelWrapper();
            _thisServiceDispatchWrapper = new ThisServiceIDispatchDataModelWrapper();
            _thisMultiServiceDispatchWrapper = new ThisMultiServiceIDispatchDataModelWrapper();
            _HTTPUtilitiesDispatchWrapper = new HTTPUtilitiesDispatchDataModelWrapper();
            // The site keeps these wrapper references, so setting their DataModel later in the
            // constructor is still visible to scripts.
            _scriptSite = new WebServiceScriptSite(_thisOperationDispatchWrapper, _thisServiceDispatchWrapper, _thisMultiServiceDispatchWrapper, _HTTPUtilitiesDispatchWrapper);
            _vbEngine = new VBScript();
            _activeScript = (IActiveScript)_vbEngine;
            _activeScriptParse = (IActiveScriptParse)_vbEngine;

            //Set relationships
            _activeScript.SetScriptSite(_scriptSite);
            // The engine must have its site and be initialised before named items are added and it
            // is connected.
            _activeScriptParse.InitNew();

            //make script engine
            uint addItemFlags = (uint)(ScriptItemFlags.SCRIPTITEM_ISVISIBLE | ScriptItemFlags.SCRIPTITEM_ISPERSISTENT);
            _activeScript.AddNamedItem("ThisMultiService", (uint)(addItemFlags));
            _activeScript.AddNamedItem("ThisService", (uint)(addItemFlags | (uint)ScriptItemFlags.SCRIPTITEM_GLOBALMEMBERS));
            _activeScript.AddNamedItem("HTTPUtilities", (uint)(addItemFlags | (uint)ScriptItemFlags.SCRIPTITEM_GLOBALMEMBERS));

            addItemFlags = (uint)(ScriptItemFlags.SCRIPTITEM_ISVISIBLE | ScriptItemFlags.SCRIPTITEM_ISPERSISTENT);
            _activeScript.AddNamedItem("ThisOperation", (uint)(addItemFlags));
            _activeScript.AddNamedItem("HTTPUtilities", (uint)(addItemFlags | (uint)ScriptItemFlags.SCRIPTITEM_GLOBALMEMBERS));

            // Make script engine active
            _activeScript.SetScriptState(ScriptState.SCRIPTSTATE_CONNECTED);

            //create data models
            _thisMultiServiceManagedData = new ThisMultiServiceManagedDataModel();
            _thisServiceManagedData = new ThisServiceManagedDataModel();
            _thisOperationManagedData = new ThisOperationManagedDataModel();
            _HTTPUtilitiesManagedData = new HTTPUtilitiesManagedDataModel();

            //Set up dispatch wrappers
            _thisMultiServiceDispatchWrapper.DataModel = _thisMultiServiceManagedData;
            _thisServiceDispatchWrapper.DataModel = _thisServiceManagedData;
            _thisOperationDispatchWrapper.DataModel = _thisOperationManagedData;
            _HTTPUtilitiesDispatchWrapper.DataModel = _HTTPUtilitiesManagedData;

            //Set custom marker resolver to ThisOperation by default as most likely to be using predominantly predefined inputs
            _customMarkerResolver = _thisOperationManagedData.Parameters;
        }

        #endregion

        #region Service/Operation/HTTP/TransformationFunctions Runtime Data API surface

        /// <summary>
        /// These return the same instances that the dispatch wrappers expose, so values set here
        /// are what scripts read.
        /// </summary>
        public IThisOperationManagedDataModel ThisOperation { get { return _thisOperationManagedData; } }
        public IThisServiceManagedDataModel ThisService { get { return _thisServiceManagedData; } }
        public IThisMultiServiceManagedDataModel ThisMultiService { get { return _thisMultiServiceManagedData; } }

        /// <summary>
        /// An alternative method to call the details and reply expressions through Script Engine
        /// </summary>
        /// <param name="script">A VB script function - identical structure to Transform and Details methods, returning a std marker string/reply expression</param>
        public void AddFunction(String script)
        {
            // Parsed as ordinary script rather than as an expression, so functions it defines stay
            // in the engine for later "{=...}" markers.
            AddScript(script);
        }

        public string ResolveMarker(string markerString)
        {
            String expression = String.Empty;
            int startRemoveIndex = 0;
            int endRemoveIndex = 0;

            //test for sub script
            if (markerString.StartsWith("{="))
            {
                // The expression ends at the first "}", so it cannot itself contain one; for
                // "{=1+2}" the start is 2, the end is 5 and the expression is "1+2".
                startRemoveIndex = markerString.IndexOf("{=") + "{=".Length;
                endRemoveIndex = markerString.IndexOf("}");
                expression = markerString.Substring(startRemoveIndex, endRemoveIndex - startRemoveIndex);

                return ResolveExpression(expression);
            }

            //test for simples
            startRemoveIndex = markerString.IndexOf("{") + 1;
            endRemoveIndex = markerString.IndexOf("}");
            expression = markerString.Substring(startRemoveIndex, endRemoveIndex - startRemoveIndex);

            return _customMarkerResolver[expression];
        }

        /// <summary>
        /// Scans the original text for each "{" and the next "}" after it; each
        /// marker is replaced throughout the result, so a repeated marker is resolved once per
        /// occurrence but every copy is replaced on the first pass.
        /// </summary>
        public string ExpandText(string sourceText)
        {
            string resolvedText = sourceText;
            string markerString;

            int startRemoveIndex = 0;
            int openBraceIndex = 0;
            int endRemoveIndex = 0;

            // Scanning always reads the unchanged sourceText while replacements go into
            // resolvedText, so braces inside a resolved value are never resolved again.
            while (startRemoveIndex < sourceText.Length)
            {
                openBraceIndex = sourceText.IndexOf("{", startRemoveIndex);
                // Math.Max keeps the "}" search from starting before the open brace, and adding
                // the length turns the exclusive end into one past "}", so a missing "}" yields 0.
                // For "a{x}b{y}" the first pass finds 1 and 4, giving "{x}", and the next pass
                // starts at 4 and finds "{y}".
                endRemoveIndex = sourceText.IndexOf("}", Math.Max(openBraceIndex, startRemoveIndex)) + "}".Length;

                //test for no more braces
                if (openBraceIndex == -1 || endRemoveIndex == 0) { break; }

                markerString = sourceText.Substring(openBraceIndex, endRemoveIndex - openBraceIndex);

                //build string
                resolvedText = resolvedText.Replace(markerString, ResolveMarker(markerString));

                //incrment pointer
                startRemoveIndex = endRemoveIndex;
            }

            return resolvedText;
        }

        /// <summary>
        /// Like the single-argument ExpandTextUrlEncoded, but each escaped value is passed by
        /// reference to expandCallback, when one is given, before it is substituted.
        /// </summary>
        public string ExpandTextUrlEncoded(string sourceText, ExpandTextCallback expandCallback)
        {
            string resolvedText = sourceText;
            string markerString;

            int startRemoveIndex = 0;
            int openBraceIndex = 0;
            int endRemoveIndex = 0;

            while (startRemoveIndex < sourceText.Length)
            {
                openBraceIndex = sourceText.IndexOf("{", startRemoveIndex);
                endRemoveIndex = sourceText.IndexOf("}", Math.Max(openBraceIndex, startRemoveIndex)) + "}".Length;

                //test for no more braces
                if (openBraceIndex == -1 || endRemoveIndex == 0) { break; }

                markerString = sourceText.Substring(openBraceIndex, endRemoveIndex - openBraceIndex);

                //build string
                string resolved = EscapeUriDataStringRfc3986(ResolveMarker(markerString));

                if (expandCallback != null)
                    expandCallback(ref resolved);

                resolvedText = resolvedText.Replace(markerString, resolved);

                //incrment pointer
                startRemoveIndex = endRemoveIndex;
            }

            return resolvedText;
        }

        /// <summary>
        /// Same scan as ExpandText, except that every resolved value is percent-encoded before it
        /// replaces the marker.
        /// </summary>
        public string ExpandTextUrlEncoded(string sourceText)
        {
            string resolvedText = sourceText;
            string markerString;

            int startRemoveIndex = 0;
            int openBraceIndex = 0;
            int endRemoveIndex = 0;

            while (startRemoveIndex < sourceText.Length)
            {
                openBraceIndex = sourceText.IndexOf("{", startRemoveIndex);
                endRemoveIndex = sourceText.IndexOf("}", Math.Max(openBraceIndex, startRemoveIndex)) + "}".Length;

                //test for no more braces
                if (openBraceIndex == -1 || endRemoveIndex == 0) { break; }

                markerString = sourceText.Substring(openBraceIndex, endRemoveIndex - openBraceIndex);

                //build string with escape
                string tmp = EscapeUriDataStringRfc3986(ResolveMarker(markerString));
                resolvedText = resolvedText.Replace(markerString, tmp);

                //incrment pointer
                startRemoveIndex = endRemoveIndex;
            }

            return resolvedText;
        }

        public void SetCustomMarkerResolver(Dictionary<string, string> customMarkerResolver)
        {
            // Replaces the dictionary used for plain markers, including the ThisOperation
            // parameters default set in the constructor.
            _customMarkerResolver = customMarkerResolver;
        }

        public void SetThisServiceMarkerResolver(Dictionary<string, string> customMarkerResolver)
        {
            _thisServiceMarkerResolver = customMarkerResolver;
        }

        internal static string EscapeUriDataStringRfc3986(string value)
        {
            StringBuilder result = new StringBuilder(Uri.EscapeDataString(value));

            for (int i = 0; i < UriRfc3986CharsToEscape.Length; ++i)
            {
                // Uri.HexEscape is given the first character of each entry, so "!" becomes "%21".
                result.Replace(UriRfc3986CharsToEscape[i], Uri.HexEscape(UriRfc3986CharsToEscape[i][0]));
            }

            return result.ToString();
        }

        #endregion

        #region Private Functions

        private void AddScript(String script)
        {
            IntPtr pcookie = IntPtr.Zero;
            System.Runtime.InteropServices.ComTypes.EXCEPINFO exceptionInfo = new System.Runtime.InteropServices.ComTypes.EXCEPINFO();
            object vResult = new object();

            // Any script error is reported through exceptionInfo, which is then turned into a
            // COMException.
            _activeScriptParse.ParseScriptText(script, null, pcookie, null, 0, 0, 0, ref vResult, out exceptionInfo);

            //test the exception info
            if (exceptionInfo.wCode != 0)
            {
                throw new COMException(exceptionInfo.bstrDescription, exceptionInfo.wCode);
            }
        }

        private String ResolveExpression(String markerString)
        {
            IntPtr pcookie = IntPtr.Zero;
            System.Runtime.InteropServices.ComTypes.EXCEPINFO exceptionInfo = new System.Runtime.InteropServices.ComTypes.EXCEPINFO();

            //note the use of SCRIPTTEXT_ISEXPRESSION. This marks a single statement
            // When using VBScript the results are returned in the result field.
            // When using JavaScript there is a result just be careful of the return statement and the eval function in JavaScript
            object vResult = new object();

            try
            {
                // SCRIPTTEXT_ISEXPRESSION makes the engine evaluate the text and put its value
                // into vResult.
                _activeScriptParse.ParseScriptText(markerString, null, pcookie, null, 0, 0, (uint)ScriptText.SCRIPTTEXT_ISEXPRESSION, ref vResult, out exceptionInfo);
            }
            catch (COMException comException)
            {
                // Rethrown with the expression text added, keeping the original error code.
                throw new COMException(String.Format("Expression {0} caused: {1}", markerString, comException.Message), comException.ErrorCode);
            }            

            //test the exception info
            if (exceptionInfo.wCode != 0)
            {
                throw new COMException(String.Format("Expression {0} caused {1}", markerString, exceptionInfo.bstrDescription), exceptionInfo.wCode);
            }

            //return the expression
            if (vResult != null)
            {
                // Only Int16, Int32, Boolean, the fractional, currency and date types, String and
                // the two name-value pair types are turned into text; any other result type falls
                // through to an empty string.
                Type resultType = vResult.GetType();

                if (resultType == typeof(Int16))
                {
                    return String.Format("{0}", (Int16)vResult);
                }
                if (resultType == typeof(Int32))
                {
                    return String.Format("{0}", (Int32)vResult);
                }
                if (resultType == typeof(Boolean))
                {
                    return String.Format("{0}", (Boolean)vResult);
                }
                if (resultType == typeof(Single) || resultType == typeof(Double) || resultType == typeof(Decimal) || resultType == typeof(DateTime))
                {
                    return String.Format("{0}", vResult);
                }
                if (resultType == typeof(String))
                {
                    return (String)vResult;
                }
                if (resultType == typeof(ReadOnlyNameValuePair))
                {
                    // Name-value pairs resolve to their Value only, not the name.
                    return ((ReadOnlyNameValuePair)vResult).Value;
                }
                if (resultType == typeof(ReadWriteNameValuePair))
                {
                    return ((ReadWriteNameValuePair)vResult).Value;
                }
            }

            //no value return nothing
            return String.Empty;
        }

        #endregion

        /// <summary>
        /// Objects that are not IDisposable, and null, are left alone.
        /// </summary>
        public void DisposeResolvedObject(object markerObject)
        {
            IDisposable disposable = markerObject as IDisposable;

            if (disposable != null)
                disposable.Dispose();
        }

        #region INameSpaceResolver Implementation

        object INamespaceResolver.ResolveMarker(string markerString)
        {
            // Returns the resolved string as an object, so callers through INamespaceResolver get
            // the same text as the public overload.
            return ResolveMarker(markerString);

        }

        public string ExpandText(string sourceText, bool failTaskOnError)
        {
            //The failTaskOnError flag is just a passthrough here since we don't actually use it.
            return ExpandText(sourceText);
        }

        #endregion
    }
}
