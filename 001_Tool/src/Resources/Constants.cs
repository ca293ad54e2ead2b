namespace Tool.Resources
{
    public static class Constants
    {
        /// <summary>
        /// The tool's string resources read by name. The string table is not part of the sources, so,
        /// as Allador.Utils.LanguageProvider does for ids, each string answers with its own name.
        /// </summary>
        public static class _Strings
        {
            public static string MultipleWebServiceConfigurationForm_DuplicateParameterName { get { return nameof(MultipleWebServiceConfigurationForm_DuplicateParameterName); } }
            public static string MultipleWebServiceConfigurationForm_MissingConfigName { get { return nameof(MultipleWebServiceConfigurationForm_MissingConfigName); } }
            public static string MultipleWebServiceConfigurationForm_MissingParameterName { get { return nameof(MultipleWebServiceConfigurationForm_MissingParameterName); } }
            public static string MultipleWebServiceConfiguration_Webserv_Name_Not_Unique { get { return nameof(MultipleWebServiceConfiguration_Webserv_Name_Not_Unique); } }
            public static string NewConfigurationForm_Browse { get { return nameof(NewConfigurationForm_Browse); } }
            public static string NewConfigurationForm_ImportWarning { get { return nameof(NewConfigurationForm_ImportWarning); } }
            public static string NewConfigurationForm_Lanrinex { get { return nameof(NewConfigurationForm_Lanrinex); } }
            public static string NewConfigurationForm_MainGroupBox { get { return nameof(NewConfigurationForm_MainGroupBox); } }
            public static string NewConfigurationForm_NameLabel { get { return nameof(NewConfigurationForm_NameLabel); } }
            public static string NewConfigurationForm_NoDefinition { get { return nameof(NewConfigurationForm_NoDefinition); } }
            public static string NewConfigurationForm_Text { get { return nameof(NewConfigurationForm_Text); } }
            public static string NewConfigurationForm_URL { get { return nameof(NewConfigurationForm_URL); } }
            public static string NewConfigurationForm_WsdlLocal { get { return nameof(NewConfigurationForm_WsdlLocal); } }
            public static string NewConfigurationForm_WsdlLocalFilePath { get { return nameof(NewConfigurationForm_WsdlLocalFilePath); } }
            public static string NewConfigurationForm_WsdlRemote { get { return nameof(NewConfigurationForm_WsdlRemote); } }
            public static string RunTimeAttributeBindingObject_Invalid_defauxlt_value_message { get { return nameof(RunTimeAttributeBindingObject_Invalid_defauxlt_value_message); } }
            public static string WebServicesTab_Remove_Message { get { return nameof(WebServicesTab_Remove_Message); } }
        }
    }
}
