using System.Xml.Schema;
using TIAPI.StrongTypes;
using Tool.Enums;
using Tool.Interfaces;
using Lanrinex;

namespace Tool.Classes
{
    /// <summary>
    /// Step configuration data class.
    /// </summary>
    public class StepConfigurationData
    {
        /// <summary>
        /// Gets or sets the step name.
        /// </summary>
        /// <value>
        /// The step name.
        /// </value>
        public string Name;        

        /// <summary>
        /// Gets or sets the description.
        /// </summary>
        /// <value>
        /// The description.
        /// </value>
        public string Description;

        /// <summary>
        /// Gets or sets the type of the input.
        /// </summary>
        /// <value>
        /// The type of the input.
        /// </value>
        public InputSourceType InputType;

        /// <summary>
        /// Gets or sets the type of the source.
        /// </summary>
        /// <value>
        /// The type of the source.
        /// </value>
        public DocumentSourceType SourceType;
        
        /// <summary>
        /// Gets or sets the input data.
        /// </summary>
        /// <value>
        /// The input data.
        /// </value>
        public IMappableObject InputData;

        /// <summary>
        /// Gets or sets the configuration.
        /// </summary>
        /// <value>
        /// The configuration.
        /// </value>
        public IConfigurationDetails Configuration;

        /// <summary>
        /// Gets or sets the operation.
        /// </summary>
        /// <value>
        /// The operation.
        /// </value>
        public IOperationDetails Operation;

        /// <summary>
        /// Gets or sets the dtl configuration.
        /// </summary>
        /// <value>
        /// The dtl configuration.
        /// </value>
        public Dtl.Config.Interfaces.IDtlConfiguration DtlConfiguration;

        /// <summary>
        /// Gets or sets the step fail option.
        /// </summary>
        /// <value>
        /// The step fail option.
        /// </value>
        public StepFailOptions StepFailOption;

        /// <summary>
        /// Gets or sets the task fail option.
        /// </summary>
        /// <value>
        /// The task fail option.
        /// </value>
        public TaskFailOptions TaskFailOption;

        /// <summary>
        /// Gets or sets the file document path.
        /// </summary>
        /// <value>
        /// The file document path.
        /// </value>
        public string FileDocumentPath;

        /// <summary>
        /// Gets or sets the type of the file document content.
        /// </summary>
        /// <value>
        /// The type of the file document content.
        /// </value>
        public string FileDocumentContentType;

        /// <summary>
        /// Gets or sets a value indicating whether [call frequency per highest object level].
        /// </summary>
        /// <value>
        ///   <c>true</c> if [call frequency per highest object level]; otherwise, <c>false</c>.
        /// </value>
        public bool CallFreqPerHighestObjLevel;

        /// <summary>
        /// Gets or sets the form layout settings.
        /// </summary>
        /// <value>
        /// The form layout settings.
        /// </value>
        public ToolConfigLayoutSettings FormLayoutSettings;

        /// <summary>
        /// Gets or sets the input schema unresolved.
        /// </summary>
        /// <value>
        /// The input schema unresolved.
        /// </value>
        public LargeString InputSchemaUnresolved;

        /// <summary>
        /// Initializes a new instance of the <see cref="StepConfigurationData" /> class.
        /// </summary>
        public StepConfigurationData()
        {
            // Preset so the layout settings are never null on a fresh instance.
            this.FormLayoutSettings = new ToolConfigLayoutSettings();
        }
    }
}
