/*
 * Keeps default dialog texts as read-only static properties that each return a fixed literal, so a
 * read never yields null and never fails.
 */
namespace Tool.Resources
{
    /// <summary>
    /// Holds only the nested _Strings class, so every text is reached as Constants._Strings.Name.
    /// </summary>
    public static class Constants
    {
        /// <summary>
        /// The tool's string resources read by name, each with its default text.
        /// </summary>
        public static class _Strings
        {
            /// <summary>
            /// Three messages for the multi-service form's checks: a repeated parameter name, a
            /// missing configuration name, and a missing parameter name.
            /// </summary>
            public static string MultipleWebServiceConfigurationForm_DuplicateParameterName { get { return "<Two parameters have the same name>"; } }
            public static string MultipleWebServiceConfigurationForm_MissingConfigName { get { return "<A configuration name is required>"; } }
            public static string MultipleWebServiceConfigurationForm_MissingParameterName { get { return "<A parameter name is required>"; } }
            /// <summary>
            /// Holds one {0} placeholder for the repeated web-service name; formatted with
            /// string.Format and no argument, it throws FormatException.
            /// </summary>
            public static string MultipleWebServiceConfiguration_Webserv_Name_Not_Unique { get { return "<The web service name {0} is used more than once>"; } }
            public static string NewConfigurationForm_Browse { get { return "<Browse...>"; } }
            public static string NewConfigurationForm_ImportWarning { get { return "<Protected values of an imported configuration, such as passwords, may have to be entered again>"; } }
            public static string NewConfigurationForm_Lanrinex { get { return "<Import a configuration file>"; } }
            public static string NewConfigurationForm_MainGroupBox { get { return "<Web service definition>"; } }
            public static string NewConfigurationForm_NameLabel { get { return "<Name>"; } }
            /// <summary>
            /// The option text for a configuration made without a WSDL, listed as HTTP.
            /// </summary>
            public static string NewConfigurationForm_NoDefinition { get { return "<No definition (HTTP)>"; } }
            public static string NewConfigurationForm_Text { get { return "<New Configuration>"; } }
            public static string NewConfigurationForm_URL { get { return "<URL>"; } }
            public static string NewConfigurationForm_WsdlLocal { get { return "<WSDL from a local file>"; } }
            public static string NewConfigurationForm_WsdlLocalFilePath { get { return "<File>"; } }
            public static string NewConfigurationForm_WsdlRemote { get { return "<WSDL from a URL>"; } }
            /// <summary>
            /// The name is used as it stands; its text holds one {0} placeholder for the parameter
            /// name that failed.
            /// </summary>
            public static string RunTimeAttributeBindingObject_Invalid_defauxlt_value_message { get { return "<The parameter name {0} is not valid>"; } }
            /// <summary>
            /// Holds one {0} placeholder for the name of the web service about to be removed.
            /// </summary>
            public static string WebServicesTab_Remove_Message { get { return "<Remove the web service {0}?>"; } }
        }
    }
}
