/*
 * Adapts a WSDL web service data model for a configuration dialog, exposing its settings as
 * bindable properties that read and write the model directly. The parser-based constructor seeds
 * the model from parse output: embedded WSDLs, schemas, one service URL parameter per parsed URL,
 * stored port-to-operation collections, the list of available endpoints and imported credentials.
 * The model-only constructor, also used by Clone, rebuilds the port map from those stored
 * collections instead. Selecting an endpoint refills the model's operation list with fresh copies
 * of that port's operations. Validate checks names, constants, the address, authentication and
 * custom SOAP headers before the dialog accepts changes.
 */
using solvelio.Interfaces.Parsers;
using System.Collections.Generic;
using System.Net;
using Tool.Helpers;
using Lanrinex;
using System.Linq;
using System.Xml;
using System.Security.Cryptography.X509Certificates;
using solvelio;

namespace Tool.WSDLConfiguration
{
    /// <summary>
    /// Special version of BindingObject that contains a "port" selector for WSDL web services.
    /// </summary>
    public class WSDLWebServiceConfigurationBindingObject : BindingObject
    {
        /// <summary>
        /// The web service being configured; every property below reads and writes it directly, and
        /// the controller may swap it through DataModel after editing a clone.
        /// </summary>
        private WsdlWebService _dataModel;

        /// <summary>
        /// Set during initialization
        /// </summary>
        private IWSDLParserOutputData _parser;

        /// <summary>
        /// Makes ports to operations map for UI combo box to choose form
        /// </summary>
        private Dictionary<string, List<WsdlOperation>> Ports;
        /// <summary>
        /// Name of the element that AreCustomSOAPHeadersProper wraps the header text in, so that
        /// several header elements end up under one root.
        /// </summary>
        private const string SOAP_HEADER_ROOT = "headers";

        /// <summary>
        /// Order matters here: Ports is set before FillPortOperationCollection stores copies of
        /// each port's operations in the model, and endpoints are listed before SelectedEndPoint is
        /// assigned, because that setter reads Ports to load the chosen port's operations. The ref
        /// parameter is never reassigned, so the caller's variable still refers to the same model.
        /// </summary>
        public WSDLWebServiceConfigurationBindingObject(ref WsdlWebService dataModel, IWSDLParserOutputData parser)
        {
            _dataModel = dataModel;
            _parser = parser;

            dataModel.EmbeddedWsdls.AddRange(parser.WSDLs);
            dataModel.ImportedSchemas.AddRange(parser.XmlSchemas);
            dataModel.UseOldStyleWrappers = parser.IsOldStyleWrapper;

            // Each parsed URL becomes one export parameter named after its port key; the URL
            // property later finds the endpoint's address by matching this name.
            foreach (KeyValuePair<string, string> pair in parser.WebServiceUrls)
            {
                var urlEndpoint = dataModel.Project.CreateExportParameter(dataModel.ServiceUrls.GUID);
                urlEndpoint.Name = pair.Key;
                urlEndpoint.Value = pair.Value;
                dataModel.ServiceUrls.Add(urlEndpoint);
            }

            Ports = parser.Operations;
            FillPortOperationCollection();
            foreach (var pair in Ports)
            {
                DataModel.AvailableEndPoints.Add(pair.Key);
            }
            // Defaults to the first endpoint so its operations are loaded at once; with no ports
            // nothing is selected here.
            if (AvailableEndPoints != null && _dataModel.AvailableEndPoints.Count > 0)
            {
                SelectedEndPoint = _dataModel.AvailableEndPoints[0];
            }

            // Credentials arrive either as a CredentialsData wrapper carrying a mode or as a bare
            // NetworkCredential; the bare form always ends in Windows mode.
            if (parser.Credentials != null)
            {
                var data = parser.Credentials as CredentialsData;
                if (data != null)
                {
                    switch (data.Mode)
                    {
                        // Certificate mode takes effect only when a certificate is present; it is
                        // stored serialized as text, and without one the auth mode is left
                        // unchanged.
                        case CredentialsMode.Certificate:
                            if (data.Certificate != null)
                            {
                                dataModel.X509Certificate.Value = CertificateHelper.SerializeCertificate(data.Certificate);
                                dataModel.AuthMode = WsdlWebService.WsdlAuthModeEnum.X509Certificate;
                            }
                            break;
                        case CredentialsMode.Credentials:
                            var credentials = data.Credentials as NetworkCredential;
                            copyNetworkCredentials(dataModel, credentials);
                            // copyNetworkCredentials has just chosen Windows mode; a null or empty
                            // domain switches it to BasicDigest, so a credential with a domain
                            // stays Windows and one without becomes basic/digest.
                            if (string.IsNullOrEmpty(credentials.Domain))
                            {
                                dataModel.AuthMode = WsdlWebService.WsdlAuthModeEnum.BasicDigest;
                            }
                            break;
                    }
                }
                else
                {
                    var credentials = parser.Credentials as NetworkCredential;
                    copyNetworkCredentials(dataModel, credentials);
                }
            }
        }

        /// <summary>
        /// Copies user name, password and domain into the model's authentication parameters and
        /// selects Windows mode; callers may change the mode afterwards.
        /// </summary>
        private static void copyNetworkCredentials(WsdlWebService dataModel, NetworkCredential networkCredential)
        {
            dataModel.Authentication.Username.Value = networkCredential.UserName;
            dataModel.Authentication.Password.Value = networkCredential.Password;
            dataModel.Authentication.Domain.Value = networkCredential.Domain;
            dataModel.AuthMode = WsdlWebService.WsdlAuthModeEnum.Windows;
        }

        public bool ExtendedLoggingEnabled
        {
            get
            {
                return _dataModel.ExtendedLoggingEnabled;
            }
            set
            {
                _dataModel.ExtendedLoggingEnabled = value;
            }
        }

        public WsdlWebService DataModel
        {
            get
            {
                return _dataModel;
            }
            set
            {
                _dataModel = value;
            }
        }

        public Lanrinex.Collection<Lanrinex.Header> GlobalHttpHeaders
        {
            get
            {
                return DataModel.GlobalHttpHeaders;
            }
        }

        /// <summary>
        /// Single operations binding object. This object will be bound to List.
        /// </summary>
        public object SingleOperations
        {
            get
            {
                return _dataModel.Operations;
            }
        }

        /// <summary>
        /// Multiple operations binding object. 
        /// This object will be bound to List.
        /// </summary>
        public object MultipleOperations
        {
            get
            {
                return _dataModel.Project.MultipleOperations;
            }
        }

        public bool UseMTOMMessageEncoding
        {
            get
            {
                return _dataModel.UseMTOMMessageEncoding;
            }
            set
            {
                _dataModel.UseMTOMMessageEncoding = value;
            }
        }

        public bool UseOldStyleWrappers
        {
            get
            {
                return _dataModel.UseOldStyleWrappers;
            }
            set
            {
                _dataModel.UseOldStyleWrappers = value;
            }
        }

        /// <summary>
        /// The certificate lives in the model as serialized text; null or empty text reads as no
        /// certificate, and assigning null clears the stored text instead of serializing.
        /// </summary>
        public X509Certificate2 X509Certificate
        {
            get
            {
                if (string.IsNullOrEmpty(_dataModel.X509Certificate.Value))
                    return null;
                return CertificateHelper.DeserializeCertificate(_dataModel.X509Certificate.Value);
            }
            set
            {
                if (value == null)
                    _dataModel.X509Certificate.Value = null;
                else
                    _dataModel.X509Certificate.Value = CertificateHelper.SerializeCertificate(value);
            }
        }

        public bool IsX509Authentication
        {
            get
            {
                return _dataModel.AuthMode == WsdlWebService.WsdlAuthModeEnum.X509Certificate;
            }
        }

        /// <summary>
        /// Certificate settings are offered only when the effective address is HTTPS.
        /// </summary>
        public bool CanConfigureCertificate
        {
            get
            {
                return UsesHTTPS;
            }
        }

        /// <summary>
        /// Checks the custom address when the override is on, otherwise the selected endpoint's
        /// address from URL.
        /// </summary>
        public bool UsesHTTPS
        {
            get
            {
                if (UseCustomWebServiceURL)
                    return UriHelper.IsHTTPS(CustomWebServiceURL);
                else
                    return UriHelper.IsHTTPS(URL);
            }
        }

        /// <summary>
        /// Used for existing models and by Clone: with no parser, the port map is rebuilt from the
        /// collections stored in the model, and Ports is null when none are stored.
        /// </summary>
        public WSDLWebServiceConfigurationBindingObject(WsdlWebService dataModel)
        {
            _dataModel = dataModel;
            Ports = RecreatePortFromCollection();
        }

        /// <summary>
        /// Groups stored port collections by port name; when a name repeats, only the first
        /// collection's operations are kept. The lists hold the model's own operation objects, not
        /// copies. An empty result becomes null, which makes SelectedEndPoint skip refilling
        /// operations.
        /// </summary>
        private Dictionary<string, List<WsdlOperation>> RecreatePortFromCollection()
        {
            var result = new Dictionary<string, List<WsdlOperation>>();
            foreach (var path in _dataModel.PortOperationCollection)
            {
                if (!result.ContainsKey(path.PortName))
                {
                    result[path.PortName] = new List<WsdlOperation>();
                    foreach (var operation in path.Operations)
                    {
                        result[path.PortName].Add(operation);
                    }
                }
            }
            if (result.Count == 0)
                return null;
            return result;
        }

        /// <summary>
        /// Creates a new operation belonging to this web service through the project and copies the
        /// descriptive, batch and schema fields onto it; other fields are not copied.
        /// </summary>
        private WsdlOperation CopyOperation(WsdlOperation operation)
        {
            var tmpOperation = DataModel.Project.CreateWsdlOperation(DataModel, DataModel.GUID);
            tmpOperation.Available = operation.Available;
            tmpOperation.BatchUrl = operation.BatchUrl;
            tmpOperation.Description = operation.Description;
            tmpOperation.InputMessageSchema = operation.InputMessageSchema;
            tmpOperation.MethodName = operation.MethodName;
            tmpOperation.Name = operation.Name;
            tmpOperation.FaultMessageSchema = operation.FaultMessageSchema;
            tmpOperation.SupportsBatchProcessing = operation.SupportsBatchProcessing;
            tmpOperation.OutputMessageSchema = operation.OutputMessageSchema;
            return tmpOperation;
        }

        /// <summary>
        /// Stores each port with copies of its operations in the model's PortOperationCollection so
        /// that RecreatePortFromCollection can rebuild the port map later; does nothing when Ports
        /// is null.
        /// </summary>
        private void FillPortOperationCollection()
        {
            if (Ports != null)
                foreach (var portOperation in Ports.Keys)
                {
                    var tmpCollection = _dataModel.Project.CreatePortOperationCollection(_dataModel.GUID, _dataModel);
                    tmpCollection.PortName = portOperation;
                    foreach (var operation in Ports[portOperation])
                    {
                        var tmpOperation = CopyOperation(operation);
                        tmpCollection.Operations.Add(tmpOperation);
                    }
                    _dataModel.PortOperationCollection.Add(tmpCollection);
                }
        }

        public bool IsAuthenticationEnabled
        {
            get
            {
                return _dataModel.AuthMode != WsdlWebService.WsdlAuthModeEnum.None;
            }
            set
            {
                // Empty because this setter exists only to support binding with GUI
            }
        }

        /// <summary>
        /// Setting a name stores it, with null turned into an empty string, and, when a port map
        /// exists, replaces the model's operation list with new copies of that port's operations,
        /// using the same field copy as CopyOperation. Without a port map the operation list is
        /// left as it was.
        /// </summary>
        public string SelectedEndPoint
        {
            get
            {
                return DataModel.SelectedEndPoint;
            }
            set
            {
                DataModel.SelectedEndPoint = value ?? string.Empty;

                if (Ports == null)
                {
                    return;
                }

                // Emptied in place one item at a time, so the list object bound to the UI stays
                // the same instance.
                while (DataModel.Operations.Count > 0)
                {
                    DataModel.Operations.RemoveAt(0);
                }

                // If the selected name is not a port key (an empty string never is one), the
                // operations list stays empty.
                List<WsdlOperation> portOperations;
                if (!Ports.TryGetValue(SelectedEndPoint, out portOperations))
                {
                    return;
                }
                foreach (var operation in portOperations)
                {
                    var tmpOperation = DataModel.Project.CreateWsdlOperation(DataModel, DataModel.GUID);
                    tmpOperation.Available = operation.Available;
                    tmpOperation.BatchUrl = operation.BatchUrl;
                    tmpOperation.Description = operation.Description;
                    tmpOperation.InputMessageSchema = operation.InputMessageSchema;
                    tmpOperation.MethodName = operation.MethodName;
                    tmpOperation.Name = operation.Name;
                    tmpOperation.FaultMessageSchema = operation.FaultMessageSchema;
                    tmpOperation.SupportsBatchProcessing = operation.SupportsBatchProcessing;
                    tmpOperation.OutputMessageSchema = operation.OutputMessageSchema;

                    DataModel.Operations.Add(tmpOperation);
                }
            }
        }

        public object AvailableEndPoints
        {
            get
            {
                return DataModel.AvailableEndPoints;
            }
        }

        /// <summary>
        /// True only with two or more endpoints; a single-port service returns false.
        /// </summary>
        public bool HasMultipleEndPoints
        {
            get
            {
                return DataModel.AvailableEndPoints.Count > 1;
            }
        }

        /// <summary>
        /// Address of the selected endpoint, looked up by name among the service URL parameters; if
        /// several share the name the last one wins, and with no selection or no match the result
        /// is an empty string.
        /// </summary>
        public string URL
        {
            get
            {
                string retUrl = string.Empty;
                if (!string.IsNullOrEmpty(SelectedEndPoint))
                {
                    foreach (ExportParameter epParam in DataModel.ServiceUrls)
                    {
                        if (epParam.Name == SelectedEndPoint)
                        {
                            retUrl = epParam.Value;
                        }
                    }
                }
                return retUrl;
            }
        }

        public bool UseCustomWebServiceURL
        {
            get
            {
                return DataModel.OverrideWebServiceUrl;
            }
            set
            {
                DataModel.OverrideWebServiceUrl = value;
            }
        }

        /// <summary>
        /// A null stored value reads as an empty string, so callers can test it without a null
        /// check.
        /// </summary>
        public string CustomWebServiceURL
        {
            get
            {
                return DataModel.OverriddenWebServiceUrl.Value ?? "";
            }
            set
            {
                DataModel.OverriddenWebServiceUrl.Value = value;
            }
        }

        public IList<ExportParameter> Constants
        {
            get
            {
                return DataModel.Constants;
            }
        }

        // identifies the user's choice between username & password (explicit) or "windows authentication" (win transparent)
        public bool AuthWinTransparent { get; set; }

        public WsdlWebService.WsdlAuthModeEnum AuthMode
        {
            get
            {
                return DataModel.AuthMode;
            }

            set
            {
                DataModel.AuthMode = value;
            }
        }

        public Lanrinex.AuthenticationParameters AuthenticationParameters
        {
            get { return DataModel.Authentication; }
        }

        /// <summary>
        /// Web service name
        /// </summary>
        public string Name
        {
            get
            {
                return _dataModel.Name;
            }
            set
            {
                _dataModel.Name = value;
            }
        }

        /// <summary>
        /// Web service description
        /// </summary>
        public string Description
        {
            get
            {
                return _dataModel.Description;
            }
            set
            {
                _dataModel.Description = value;
            }
        }

        /// <summary>
        /// Custom Soap Headers
        /// </summary>
        public string CustomSOAPHeaders
        {
            get
            {
                return DataModel.CustomSOAPHeaders;
            }
            set
            {
                DataModel.CustomSOAPHeaders = value;
            }
        }

        public bool UseTLS12
        {
            get
            {
                return DataModel.UseTLS12;
            }
            set
            {
                DataModel.UseTLS12 = value;
            }
        }

        /// <summary>
        /// Translates between the model's mode enum and the control's enum; any value other than
        /// Basic or Digest maps to Automatic in both directions.
        /// </summary>
        public Controls.BasicDigestAuthenticationDetails.AuthMode BasicDigestAuthMode
        {
            get
            {
                switch (DataModel.BasicDigestAuthMode)
                {
                    case BasicDigestAuthenticationMode.Basic:
                        return Controls.BasicDigestAuthenticationDetails.AuthMode.Basic;
                    case BasicDigestAuthenticationMode.Digest:
                        return Controls.BasicDigestAuthenticationDetails.AuthMode.Digest;
                    default:
                        return Controls.BasicDigestAuthenticationDetails.AuthMode.Automatic;
                }
            }
            set
            {
                switch (value)
                {
                    case Controls.BasicDigestAuthenticationDetails.AuthMode.Basic:
                        DataModel.BasicDigestAuthMode = BasicDigestAuthenticationMode.Basic;
                        break;
                    case Controls.BasicDigestAuthenticationDetails.AuthMode.Digest:
                        DataModel.BasicDigestAuthMode = BasicDigestAuthenticationMode.Digest;
                        break;
                    default:
                        DataModel.BasicDigestAuthMode = BasicDigestAuthenticationMode.Automatic;
                        break;
                }
            }
        }

        /// <summary>
        /// An empty name, a duplicate name or an invalid operation name returns at once. After that
        /// the checks run in order and each failure replaces the result, so when several fail the
        /// last one is reported; for example, an empty constant value together with improper SOAP
        /// headers yields the SOAP headers message.
        /// </summary>
        public override ValidationResult Validate()
        {
            var result = new ValidationResult();
            var names = new HashSet<string>();
            if (string.IsNullOrEmpty(Name))
            {
                return new ValidationResult(Language.Text(LanguageConstants.name_of_web_service_is_required));
            }

            if (IsDuplicateName())
            {
                return new ValidationResult(Language.Text(LanguageConstants.web_service_with_this_name_is_allready_defined));
            }

            // Checks names in the project's multiple-operations list; when all pass, the last
            // check's valid result is carried on.
            foreach (var operation in _dataModel.Project.MultipleOperations)
            {
                result = ValidationHelper.ValidateOperationOrParameterName(operation.Name, Language.Text(LanguageConstants.operation_s_name_cannot_include_any_special_chars, operation.Name));
                if (!result.IsValid)
                {
                    return result;
                }
            }

            // Stops at the first bad constant: invalid characters, a name already seen (two
            // constants with the same name fail on the second) or an empty name or value.
            foreach (var constant in DataModel.Constants)
            {
                var constValResult = ValidationHelper.ValidateOperationOrParameterName(constant.Name, Language.Text(LanguageConstants.constant_name_s_cannot_include_any_special_chars, constant.Name));
                if (!constValResult.IsValid)
                {
                    result = constValResult;
                    break;
                }
                if (names.Contains(constant.Name))
                {
                    result = new ValidationResult(Language.Text(LanguageConstants.constant_with_this_name_is_already_defined));
                    break;
                }
                names.Add(constant.Name);
                if (string.IsNullOrEmpty(constant.Value) || string.IsNullOrEmpty(constant.Name))
                {
                    result = new ValidationResult(Language.Text(LanguageConstants.constants_must_have_their_names_and_value));
                    break;
                }
            }

            if (UseCustomWebServiceURL && string.IsNullOrEmpty(CustomWebServiceURL))
            {
                result = new ValidationResult(Language.Text(LanguageConstants.web_service_address_is_required));
            }

            if (AuthMode == WsdlWebService.WsdlAuthModeEnum.BasicDigest && string.IsNullOrEmpty(AuthenticationParameters.Username.Value))
            {
                result = new ValidationResult(Language.Text(LanguageConstants.userName_is_required));
            }

            // A Windows user name is required only when explicit credentials were chosen; with
            // transparent logon it may stay empty.
            if (AuthMode == WsdlWebService.WsdlAuthModeEnum.Windows && string.IsNullOrEmpty(AuthenticationParameters.Username.Value) && !AuthWinTransparent )
            {
                result = new ValidationResult(Language.Text(LanguageConstants.userName_is_required));
            }

            if (AreCustomSOAPHeadersProper() == false)
            {
                result = new ValidationResult(Language.Text(LanguageConstants.customSOAPHeadersErrorMessage));
            }

            if (IsAuthValid() == false)
            {
                result = new ValidationResult("error validation");
            }
            return result;
        }


        /// <summary>
        /// Only OAuth mode is checked, and it needs an authorization URL, an exchange endpoint URL
        /// and a user name; every other mode passes.
        /// </summary>
        private bool IsAuthValid()
        {
            if (AuthMode != WsdlWebService.WsdlAuthModeEnum.OAuth)
            {
                return true;
            }

            if (string.IsNullOrEmpty(AuthenticationParameters.AuthorizationURL.Value))
            {
                return false;
            }

            if (string.IsNullOrEmpty(AuthenticationParameters.ExchangeEndpointURL.Value))
            {
                return false;
            }

            if (string.IsNullOrEmpty(AuthenticationParameters.Username.Value))
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// Verify the custom soap headers node is properly formatted.
        /// Only checks the custom soap headers key has nodes within it.
        /// Does not check for namespace or colliding nodes names.
        /// </summary>
        /// <returns>Whether the custom soap headers node loads as a document fragment.</returns>
        private bool AreCustomSOAPHeadersProper()
        {
            if (string.IsNullOrEmpty(CustomSOAPHeaders))
            {
                return true;
            }
            if (IsPlainText(CustomSOAPHeaders))
            {
                return false;
            }
            // Wrapping gives several sibling header elements the single root that LoadXml needs;
            // for example, '<a/><b/>' is loaded as '<headers><a/><b/></headers>'.
            string wrapped = string.Format("<{0}>{1}</{2}>", SOAP_HEADER_ROOT, CustomSOAPHeaders, SOAP_HEADER_ROOT);
            XmlDocument document = new XmlDocument();
            try
            {
                // The unwrapped text is loaded first as a fragment, so sibling elements are
                // accepted; the wrapped load then also has to succeed.
                document.CreateDocumentFragment().InnerXml = CustomSOAPHeaders;
                document.LoadXml(wrapped);
                return true;
            }
            catch (XmlException)
            {
                // A parse error in either load means the headers are rejected.
                return false;
            }
        }

        /// <summary>
        /// True unless the text both begins with '&lt;' and ends with '&gt;'; surrounding
        /// whitespace therefore counts as plain text, as in ' &lt;a/&gt;'.
        /// </summary>
        private bool IsPlainText(string text)
        {
            return !text.StartsWith("<") || !text.EndsWith(">");
        }

        /// <summary>
        /// Looks for another web service in the same project with an equal name; the GUID
        /// comparison keeps the model from matching itself.
        /// </summary>
        private bool IsDuplicateName()
        {
            bool result = false;
            foreach (var webService in _dataModel.Project.WebServices)
            {
                if (webService.Name == _dataModel.Name && webService.GUID != _dataModel.GUID)
                {
                    result = true;
                    break;
                }
            }
            return result;
        }

        public bool AllowCookieMapping
        {
            get
            {
                return _dataModel.AllowCookieMapping;
            }
            set
            {
                _dataModel.AllowCookieMapping = value;
            }
        }

        /// <summary>
        /// Clones its lanrinex DataModel (which is Web Service object)
        /// </summary>
        /// <returns></returns>
        public override object Clone()
        {
            // Clones the whole project, finds this web service's counterpart in the copy and wraps
            // it with the model-only constructor, so the returned object works on the copy.
            var masterProject = CloneLanrinex(DataModel.Project);
            return new WSDLWebServiceConfigurationBindingObject((WsdlWebService)GetObjectByObject(masterProject, DataModel));
        }
    }
}
