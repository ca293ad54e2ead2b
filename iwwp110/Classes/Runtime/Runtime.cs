/*
 * Runs one configured web service operation step and gathers its output XML.
 * WebServiceOperationCall reads the operation and web service ids from the step data and resolves
 * them through LanrinexRuntimeUtils. It then picks a wrapper by the operation's runtime type and
 * forwards calls, output properties and call counters to that wrapper. It also collects the
 * suite's constants into a dictionary. InitialiseOp must run before DoCall, LoadCallData or the
 * forwarding getters, because until then the wrapper field is null. The combiner classes build an
 * XmlDocument under a single root element and append caller-supplied XML fragments to it, either
 * directly or inside a new element for each append.
 */
using System;
using System.Collections.Generic;
using System.IO;
using solvelio.Interfaces;
using System.Xml;
using System.Xml.Schema;
using solvelio.Shared;
using solvelio.Shared.Interfaces;
using Tool.Interfaces;
using Tool.Interfaces.Runtime;
using System.Linq;
using TIAPI.StrongTypes;
using System.Text.RegularExpressions;

namespace Tool.Classes.Runtime
{
    public class WebServiceOperationCall : IWebServiceOperationCaller, ISendWebServiceMessage, IWebServiceOperationCall, IWebServiceRuntimeStatusInformation, ITransformData, ISharedDatabaseConnections, IExposeConstants
    {
        /// <summary>
        /// The wrapper chosen in InitialiseOp that does the actual work. It is null until then, and
        /// stays null if the operation is not a multiple, HTTP or WSDL operation.
        /// </summary>
        private ISendWebServiceMessage _internalCall;
        /// <summary>
        /// Constant name to value, filled by InitialiseOp. Suite-level constants keep their own
        /// names, and service-level ones get a service-name prefix. Dictionary.Add throws
        /// ArgumentException on a repeated key, so two constants resolving to the same name stop
        /// initialisation.
        /// </summary>
        private Dictionary<string, string> _constants;

        public WebServiceOperationCall()
        {
            this._internalCall = null;
            this._constants = new Dictionary<string, string>();
        }

        #region ISendWebServiceMessage Members

        public void DoCall()
        {
            this._internalCall.DoCall();
        }

        #endregion

        #region IWebServiceOperationCall Members

        /// <summary>
        /// Resolves the suite configuration and the operation from the step's ids, builds and
        /// initialises the matching wrapper with the same arguments, then fills the constants
        /// dictionary. Calling it twice on one instance would re-add the same keys to the
        /// dictionary and throw.
        /// </summary>
        public void InitialiseOp(
            IStoreEntry stepData, IStoreEntry globalData,
            IStatusUpdater statusUpdater, TIAPI.StrongTypes.ILogger logger,
            XmlSchemaSet resolvedOperationSchema,
            IConfigurationCollectionFactory ccFactory, solvelio.Interfaces.IWebServiceNamespaceResolverFactory resolverFactory)
        {
            //lookup the operation data from the suite file
            Guid opId = (Guid)stepData.GetField("Operation");
            Guid webSvcId = (Guid)stepData.GetField("WebServiceID");
            // The same suite data is used both to find the operation and as the source of every
            // constant gathered below.
            Lanrinex.Lanrinex suiteData = LanrinexRuntimeUtils.LookupWebServiceConfigurationFromId(webSvcId, globalData, ccFactory);
            Lanrinex.Operation op = LanrinexRuntimeUtils.LookupOperationFromId(opId, suiteData);

            //create the internal implementation of the operation 
            //(the direct class that will be called to make it happen)
            if (op is Lanrinex.MultipleOperation)
            {
                this._internalCall = new MultipleOperationWrapper(op as Lanrinex.MultipleOperation, suiteData, resolverFactory);
            }
            else if (op is Lanrinex.HttpOperation)
            {
                this._internalCall = new HttpOperationWrapper(op as Lanrinex.HttpOperation, suiteData, resolverFactory);
            }
            else if (op is Lanrinex.WsdlOperation)
            {
                this._internalCall = new WsdlOperationWrapper(op as Lanrinex.WsdlOperation, suiteData, resolverFactory);
            }

            // An operation type with no wrapper leaves the call uninitialised, but constants are
            // still collected.
            if (this._internalCall != null)
            {
                this._internalCall.InitialiseOp(stepData, globalData, statusUpdater, logger, resolvedOperationSchema, ccFactory, resolverFactory);
            }

            // Suite-level constants are added under their bare names.
            foreach (Lanrinex.ExportParameter exportParam in suiteData.Constants)
            {
                string param = exportParam.Name;
                this._constants.Add(param, exportParam.Value);
            }

            foreach (Lanrinex.WebService service in suiteData.WebServices)
            {
                Lanrinex.Collection<Lanrinex.ExportParameter> constants;

                if (service is Lanrinex.HttpWebService)
                {
                    constants = (service as Lanrinex.HttpWebService).Constants;
                }
                else if (service is Lanrinex.WsdlWebService)
                {
                    constants = (service as Lanrinex.WsdlWebService).Constants;
                }
                else
                {
                    // Services of any other type contribute no constants.
                    continue;
                }

                foreach (Lanrinex.ExportParameter exportParam in constants)
                {
                    // e.g. Call_LineToPolygonConversionTool_Polygons, of Web Service Call.LineToPolygonConversionTool, parameter/constant Polygons.
                    // Any spaces removed from the service name.
                    string param = service.Name.Replace(" ", "") + "_" + exportParam.Name;
                    // For example, service "My Service" with constant "Key" gives "MyService_Key".
                    // Only spaces are removed, so dots and other characters stay in the key.
                    this._constants.Add(param, exportParam.Value);
                }
            }
        }

        /// <summary>
        /// Passes the request XML, the optional document stream and the cookies straight to the
        /// wrapper.
        /// </summary>
        public void LoadCallData(string xmlCallData, Stream documentStream, string documentContentType, string cookies)
        {
            this._internalCall.LoadCallData(xmlCallData, documentStream, documentContentType, cookies);
        }
        #endregion

        #region IWebServiceOperationCaller Members

        public string OutputXmlSchema
        {
            // Always throws, whatever the wrapped operation.
            get { throw new NotImplementedException("OutputXmlSchema is not longer read from this property. Read from the Step Configuration"); }
        }

        public string OutputXml
        {
            get { return this._internalCall.OutputXml; }
        }

        public string ErrorXml
        {
            get { return this._internalCall.ErrorXml; }
        }

        public Stream OutputDocumentStream
        {
            get { return this._internalCall.OutputDocumentStream; }
        }

        public string OutputDocumentContentType
        {
            get { return this._internalCall.OutputDocumentContentType; }
        }

        public string InputXmlSchema
        {
            get { return this._internalCall.InputXmlSchema; }
        }

        public bool AllowCookieMapping
        {
            get { return this._internalCall.AllowCookieMapping; }
        }

        public string Cookies
        {
            get { return this._internalCall.Cookies; }
        }

        /// <summary>
        /// Exposes the wrapper object itself; WrapsMultipleOperation tests its type through this
        /// property.
        /// </summary>
        public object InternalCaller
        {
            get
            {
                return this._internalCall;
            }
        }
        #endregion

        #region IWebServiceRuntimeStatusInformation Members

        public int TotalCalls
        {
            get
            {
                // These counters need the wrapper to implement
                // IWebServiceRuntimeStatusInformation. The explicit cast throws
                // InvalidCastException if it does not, and a null wrapper gives
                // NullReferenceException.
                return ((IWebServiceRuntimeStatusInformation)_internalCall).TotalCalls;
            }
            set
            {
                ((IWebServiceRuntimeStatusInformation)_internalCall).TotalCalls = value;
            }
        }
        public int ThisCallNo
        {
            get
            {
                return ((IWebServiceRuntimeStatusInformation)_internalCall).ThisCallNo;
            }
            set
            {
                ((IWebServiceRuntimeStatusInformation)_internalCall).ThisCallNo = value;
            }
        }

        #endregion

        #region ITransformData Members

        public void SetConnectionsManager(IDatabaseConnectionsManager connectionsManager)
        {
            // Does nothing when the wrapper does not transform data. A null wrapper also fails the
            // 'is' test.
            if (this._internalCall is ITransformData)
            {
                (this._internalCall as ITransformData).SetConnectionsManager(connectionsManager);
            }
        }

        #endregion

        #region IExposeConstants Members

        public Dictionary<string, string> Constants
        {
            get
            {
                return this._constants;
            }
        }

        #endregion

        #region ITransformData Members


        public INamespaceResolver NamespaceResolver
        {
            set
            {
                if (this._internalCall != null && this._internalCall is ITransformData)
                {
                    (this._internalCall as ITransformData).NamespaceResolver = value;
                }
            }
        }

        /// <summary>
        /// Gets the vbscript of the wrapped operation, or an empty string if it does not transform data.
        /// </summary>
        public string GetVBScript(IDtlReader dtlReader)
        {
            if (this._internalCall != null && this._internalCall is ITransformData)
            {
                return (this._internalCall as ITransformData).GetVBScript(dtlReader);
            }

            return string.Empty;
        }

        #endregion

        public bool WrapsMultipleOperation
        {
            get 
            {
                // True only for a MultipleOperationWrapper, so false before InitialiseOp.
                return (this.InternalCaller is MultipleOperationWrapper);
            }
        }

    }

    /// <summary>
    /// Used when calling an operation the first time.
    /// </summary>
    class WebServiceOutputXmlDocument : WebServiceXmlOutputCombiner, IWebServiceOutputXmlDocument
    {
        /// <summary>
        /// Clear builds the document at once, so XmlString returns the empty root element even
        /// before anything is appended.
        /// </summary>
        public WebServiceOutputXmlDocument(string rootNodeName) : base(rootNodeName) 
        {
            this.Clear();
        }

        public WebServiceOutputXmlDocument(string rootNodeName, string callNodeName) : base(rootNodeName, callNodeName) 
        {
            this.Clear();
        }

        public WebServiceOutputXmlDocument(string rootNodeName, string callNodeName, string schema) : base(rootNodeName, callNodeName, schema) 
        {
            this.Clear();
        }

        public IWebServiceOutputXmlDocument Append(string nodeToAppend)
        {
            return this + nodeToAppend;
        }

        public static IWebServiceOutputXmlDocument operator +(WebServiceOutputXmlDocument document, string nodeToAppend)
        {
            // The base operator returns the same instance it was given, so this downcast always
            // matches.
            return (IWebServiceOutputXmlDocument)((WebServiceXmlOutputCombiner)document + nodeToAppend);
        }
    }

    class WebServiceRecordsetXmlDocument : WebServiceXmlOutputCombiner
    {
        /// <summary>
        /// Root "Recordset", with each appended fragment wrapped in its own new "Rows" element.
        /// </summary>
        public WebServiceRecordsetXmlDocument() : base("Recordset", "Rows") { }

        public static WebServiceRecordsetXmlDocument operator +(WebServiceRecordsetXmlDocument document, string nodeToAppend)
        {
            return (WebServiceRecordsetXmlDocument)((WebServiceXmlOutputCombiner)document + nodeToAppend);
        }

    }

    /// <summary>
    /// Holds one XmlDocument whose root element is named from the constructor argument. The +
    /// operator parses a string as an XML fragment and moves its nodes under the root, or under a
    /// fresh output element. Constructors here do not create the document; it is created lazily on
    /// the first append or by Clear.
    /// </summary>
    class WebServiceXmlOutputCombiner
    {
        private XmlDocument _doc;
        private XmlNode _rootNode;
        private string _rootNodeName;
        private string _outputNodeName;
        private string _schema;

        public WebServiceXmlOutputCombiner(string rootNodeName)
        {
            this._doc = null;
            // Strips every character except ASCII letters and digits so the name can be used as an
            // element name, e.g. "Get Data-1" becomes "GetData1".
            this._rootNodeName = Regex.Replace(rootNodeName, "[^A-Za-z0-9]", "");
            // An empty output node name means fragments are appended directly under the root.
            this._outputNodeName = string.Empty;
        }

        public WebServiceXmlOutputCombiner(string rootNodeName, string outputNodeName)
        {
            this._doc = null;
            this._rootNodeName = Regex.Replace(rootNodeName, "[^A-Za-z0-9]", "");
            this._outputNodeName = Regex.Replace(outputNodeName, "[^A-Za-z0-9]", "");
        }

        public WebServiceXmlOutputCombiner(string rootNodeName, string outputNodeName, string schema)
        {
            this._doc = null;
            this._schema = schema;
            this._rootNodeName = Regex.Replace(rootNodeName, "[^A-Za-z0-9]", "");
            this._outputNodeName = Regex.Replace(outputNodeName, "[^A-Za-z0-9]", "");
        }

        public string XmlString
        {
            get
            {
                // Before any document exists, this returns an empty string rather than null.
                if (this._doc != null)
                {
                    return this._doc.InnerXml;
                }
                return "";
            }
        }

        public XmlDocument XmlDocument
        {
            get { return this._doc; }
            set { this._doc = value; }
        }

        private void InitialiseXmlDoc()
        {
            // Replaces any existing document, so earlier appended content is discarded.
            this._doc = new XmlDocument();
            XmlElement root = this._doc.CreateElement(this._rootNodeName);
            this._doc.AppendChild(root);
            this._rootNode = root;
            // The namespace is written as an xmlns attribute on the root, so it appears in the
            // serialised XmlString.
            XmlAttribute xmlns = this._doc.CreateAttribute("xmlns");
            xmlns.Value = solvelio.CodeConstants.NSORBISWSTCFG;
            root.Attributes.Append(xmlns);
        }

        /// <summary>
        /// A null fragment is ignored. Malformed XML makes the fragment's InnerXml setter throw
        /// XmlException before anything is appended.
        /// </summary>
        private void AddResultNode(string ResultNode)
        {
            if (ResultNode != null)
            {
                XmlDocumentFragment fragment = this._doc.CreateDocumentFragment();
                fragment.InnerXml = ResultNode;

                XmlNode rootNodeToUse;

                // Each append creates a separate wrapper element. Two appends to a recordset give
                // two sibling Rows elements under Recordset, not one shared element.
                if (this._outputNodeName != string.Empty)
                {
                    rootNodeToUse = this._doc.CreateElement(this._outputNodeName);
                    this._rootNode.AppendChild(rootNodeToUse);
                }
                else
                {
                    rootNodeToUse = this._rootNode;
                }

                // AppendChild moves each node out of the fragment, so the loop runs over a copy of
                // ChildNodes.
                foreach (XmlNode node in fragment.ChildNodes.Cast<XmlNode>().ToList())
                {
                    // An XML declaration cannot be a child of an element, so a fragment's
                    // declaration is dropped and only its content is kept.
                    if (!(node is XmlDeclaration))
                    {
                        rootNodeToUse.AppendChild(node);
                    }
                }
            }
        }

        /// <summary>
        /// Resets to a document holding only the root element and its xmlns attribute.
        /// </summary>
        public void Clear()
        {
            this.InitialiseXmlDoc();
        }

        /// <summary>
        /// Mutates and returns the same instance rather than a copy. A null document is first
        /// initialised, e.g. on the first append to a recordset or after the XmlDocument setter
        /// assigned null.
        /// </summary>
        public static WebServiceXmlOutputCombiner operator +(WebServiceXmlOutputCombiner document, string nodeToAppend)
        {
            if (document._doc == null)
            {
                document.InitialiseXmlDoc();
            }
            document.AddResultNode(nodeToAppend);

            return document;
        }
    }
}
