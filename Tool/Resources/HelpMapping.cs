/*
 * Gives each help topic a string constant, so callers pass a fixed key rather than a typed string.
 * WebServiceConfigurationsController.OnHelp passes WebServiceConfigurations to LaunchHelp. These
 * are const fields, so C# copies each value into every assembly compiled against it. A changed
 * value therefore reaches another assembly, such as Tool.Tests, only once that assembly is
 * rebuilt. The constants are kept in ordinal, case-sensitive order of their names; the order has
 * no effect, since each is reached by its member name.
 */
namespace Tool.Resources
{
    /// <summary>
    /// The help topics that the dialogs open (see Controller.LaunchHelp). The tool's help mapping is
    /// not part of the sources; each topic is named by its own name.
    /// </summary>
    public static class HelpMapping
    {
        /// <summary>
        /// Topics for the advanced HTTP message settings dialog: the dialog as a whole, then its
        /// batch settings, message body, message type, request header and response header tabs.
        /// </summary>
        public const string AdvancedHTTPMessageSettings = "AdvancedHTTPMessageSettings";
        public const string AdvancedHTTPMessageSettingsBatchSettingsTab = "AdvancedHTTPMessageSettingsBatchSettingsTab";
        public const string AdvancedHTTPMessageSettingsMessageBodyTab = "AdvancedHTTPMessageSettingsMessageBodyTab";
        public const string AdvancedHTTPMessageSettingsMessageTypeTab = "AdvancedHTTPMessageSettingsMessageTypeTab";
        public const string AdvancedHTTPMessageSettingsRequestHeadersInputTab = "AdvancedHTTPMessageSettingsRequestHeadersInputTab";
        public const string AdvancedHTTPMessageSettingsResponseHeadersOutputTab = "AdvancedHTTPMessageSettingsResponseHeadersOutputTab";
        /// <summary>
        /// The DELETE operation's topics: general, output data, URL and error data. The last is
        /// named DELETErrorData, with one E, and its value keeps that spelling, so the key passed
        /// is that exact text.
        /// </summary>
        public const string DefineHTTPOperationDELETEGeneralTab = "DefineHTTPOperationDELETEGeneralTab";
        public const string DefineHTTPOperationDELETEOutputDataTab = "DefineHTTPOperationDELETEOutputDataTab";
        public const string DefineHTTPOperationDELETEURLTab = "DefineHTTPOperationDELETEURLTab";
        public const string DefineHTTPOperationDELETErrorDataTab = "DefineHTTPOperationDELETErrorDataTab";
        /// <summary>
        /// The GET operation's topics. Error data and output data lack the "Tab" suffix that the
        /// other methods' topics carry, and their values match, so adding the suffix here would
        /// change the key.
        /// </summary>
        public const string DefineHTTPOperationGETErrorData = "DefineHTTPOperationGETErrorData";
        public const string DefineHTTPOperationGETGeneralTab = "DefineHTTPOperationGETGeneralTab";
        public const string DefineHTTPOperationGETOutputData = "DefineHTTPOperationGETOutputData";
        public const string DefineHTTPOperationGETURLTab = "DefineHTTPOperationGETURLTab";
        /// <summary>
        /// POST has one topic more than GET and DELETE: the input document tab, for the request
        /// body.
        /// </summary>
        public const string DefineHTTPOperationPOSTErrorDataTab = "DefineHTTPOperationPOSTErrorDataTab";
        public const string DefineHTTPOperationPOSTGeneralTab = "DefineHTTPOperationPOSTGeneralTab";
        public const string DefineHTTPOperationPOSTInputDocumentTab = "DefineHTTPOperationPOSTInputDocumentTab";
        public const string DefineHTTPOperationPOSTOutputDataTab = "DefineHTTPOperationPOSTOutputDataTab";
        public const string DefineHTTPOperationPOSTURLTab = "DefineHTTPOperationPOSTURLTab";
        /// <summary>
        /// PUT has the same five topics as POST, each under its own key.
        /// </summary>
        public const string DefineHTTPOperationPUTErrorDataTab = "DefineHTTPOperationPUTErrorDataTab";
        public const string DefineHTTPOperationPUTGeneralTab = "DefineHTTPOperationPUTGeneralTab";
        public const string DefineHTTPOperationPUTInputDocumentTab = "DefineHTTPOperationPUTInputDocumentTab";
        public const string DefineHTTPOperationPUTOutputDataTab = "DefineHTTPOperationPUTOutputDataTab";
        public const string DefineHTTPOperationPUTURLTab = "DefineHTTPOperationPUTURLTab";
        /// <summary>
        /// Topics for the two tabs of the multiple-message operation dialog, general and
        /// operations.
        /// </summary>
        public const string DefineMultipleMessageOperationGeneralTab = "DefineMultipleMessageOperationGeneralTab";
        public const string DefineMultipleMessageOperationOperationsTab = "DefineMultipleMessageOperationOperationsTab";
        /// <summary>
        /// Topics for exporting a configuration and for importing one.
        /// </summary>
        public const string ExportWebServiceConfiguration = "ExportWebServiceConfiguration";
        /// <summary>
        /// Topics for the tabs of the HTTP web-service configuration editor, from advanced to
        /// web-service root.
        /// </summary>
        public const string HTTPWebServiceConfigurationAdvancedTab = "HTTPWebServiceConfigurationAdvancedTab";
        public const string HTTPWebServiceConfigurationAuthenticationTab = "HTTPWebServiceConfigurationAuthenticationTab";
        public const string HTTPWebServiceConfigurationConstantsTab = "HTTPWebServiceConfigurationConstantsTab";
        public const string HTTPWebServiceConfigurationGeneralTab = "HTTPWebServiceConfigurationGeneralTab";
        public const string HTTPWebServiceConfigurationOperationsTab = "HTTPWebServiceConfigurationOperationsTab";
        public const string HTTPWebServiceConfigurationWebServiceRequestHeadersTab = "HTTPWebServiceConfigurationWebServiceRequestHeadersTab";
        public const string HTTPWebServiceConfigurationWebServiceRootTab = "HTTPWebServiceConfigurationWebServiceRootTab";
        /// <summary>
        /// Its value, like the others, is its own name; nothing else in these constants says what
        /// it names.
        /// </summary>
        public const string HelpDir = "HelpDir";
        public const string ImportWebServiceConfiguration = "ImportWebServiceConfiguration";
        /// <summary>
        /// Topics for message mapping and for the multiple-message input, output and error data
        /// tabs; error and output data each have a data tab and a mapping tab.
        /// </summary>
        public const string MessageMappingMappingTab = "MessageMappingMappingTab";
        public const string MultipleMessageErrorDataErrorDataTab = "MultipleMessageErrorDataErrorDataTab";
        public const string MultipleMessageErrorDataMessageMappingTab = "MultipleMessageErrorDataMessageMappingTab";
        public const string MultipleMessageInputData = "MultipleMessageInputData";
        public const string MultipleMessageOutputDataMessageMappingTab = "MultipleMessageOutputDataMessageMappingTab";
        public const string MultipleMessageOutputDataOutputDataTab = "MultipleMessageOutputDataOutputDataTab";
        /// <summary>
        /// Topics for the three tabs of the multi-service configuration editor: constants, general
        /// and web services.
        /// </summary>
        public const string MultipleWebServiceConfigurationConstantsTab = "MultipleWebServiceConfigurationConstantsTab";
        public const string MultipleWebServiceConfigurationGeneralTab = "MultipleWebServiceConfigurationGeneralTab";
        public const string MultipleWebServiceConfigurationWebServicesTab = "MultipleWebServiceConfigurationWebServicesTab";
        /// <summary>
        /// The value keeps the name's mixed casing, "AUthorization", so the key passed has that
        /// casing.
        /// </summary>
        public const string OAUTH2AUthorizationControl = "OAUTH2AUthorizationControl";
        /// <summary>
        /// Topics for testing authentication and for testing a whole configuration.
        /// </summary>
        public const string TestAuthentication = "TestAuthentication";
        public const string TestWebServiceConfiguration = "TestWebServiceConfiguration";
        /// <summary>
        /// Topics for the WSDL operation dialog and the six tabs of the WSDL configuration editor.
        /// </summary>
        public const string WSDLOperationConfiguration = "WSDLOperationConfiguration";
        public const string WSDLWebServiceConfigurationAuthenticationTab = "WSDLWebServiceConfigurationAuthenticationTab";
        public const string WSDLWebServiceConfigurationConstantsTab = "WSDLWebServiceConfigurationConstantsTab";
        public const string WSDLWebServiceConfigurationEndpointsTab = "WSDLWebServiceConfigurationEndpointsTab";
        public const string WSDLWebServiceConfigurationGeneralTab = "WSDLWebServiceConfigurationGeneralTab";
        public const string WSDLWebServiceConfigurationOperationsTab = "WSDLWebServiceConfigurationOperationsTab";
        public const string WSDLWebServiceConfigurationRequestHeadersTab = "WSDLWebServiceConfigurationRequestHeadersTab";
        /// <summary>
        /// The editor's own topic, passed by WebServiceConfigurationsController.OnHelp to
        /// LaunchHelp.
        /// </summary>
        public const string WebServiceConfigurations = "WebServiceConfigurations";
    }
}
