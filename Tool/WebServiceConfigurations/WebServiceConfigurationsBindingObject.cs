using TIAPI.StrongTypes;

namespace Tool.WebServiceConfigurations
{
    /// <summary>
    /// The global settings editor's data: the web-service configurations kept in the tool's
    /// global store entry, and the one selected in the list.
    /// </summary>
    public class WebServiceConfigurationsBindingObject : BindingObject
    {
        private ConfigurationCollection _configurations;

        public WebServiceConfigurationsBindingObject(IStoreEntry globalSettings)
        {
            _configurations = new ConfigurationCollection(globalSettings);
            _configurations.LoadConfigFromStore();
            SelectedConfigurationIndex = -1;
        }

        public ConfigurationCollection Configurations
        {
            get { return _configurations; }
        }

        /// <summary>
        /// The index in Configurations.Current of the selected configuration; -1 for none.
        /// </summary>
        public int SelectedConfigurationIndex { get; set; }

        /// <summary>
        /// The selected configuration, or null.
        /// </summary>
        public LanrinexDeferrableLoadWrapper SelectedConfiguration
        {
            get
            {
                int index = SelectedConfigurationIndex;
                return index >= 0 && index < _configurations.Current.Count ? _configurations.Current[index] : null;
            }
        }
    }
}
