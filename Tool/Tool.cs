/*
 * Two host-facing classes: ToolConfig serves a single step, and ToolGlobal serves the tool as a
 * whole. The host gives ToolConfig its step and global store entries through SetStoreEntries.
 * ToolConfig then builds a Classes.Controller from those entries whenever it must report what the
 * step exposes: output objects, constants or XML schemas. ShowStepEditor drops any cached
 * controller and builds a fresh one bound to a ConfigForm. Schema requests load a separate
 * controller from the stored configuration and serialize its schema set, merging several schemas
 * into one when the merge compiles. ToolGlobal supplies icons, category and license text, opens
 * the global settings editor and hands a database connections manager to a static helper.
 */
using System;
using System.IO;
using System.Drawing;
using System.Xml;
using System.Xml.Schema;
using System.Text;
using System.Collections.Generic;

using System.Runtime.InteropServices;
using System.Windows.Forms;

using TIAPI.StrongTypes;

using Dtl.Shared.Helpers;


namespace Tool
{
    /// <summary>
    /// Per-step side of the tool. SetStoreEntries should come before any member that reads
    /// StepConfiguration or GlobalConfiguration, because both properties return null until their
    /// store entries are set. SetConnectionsManager should come before ShowStepEditor, since the
    /// editor is the only place the stored manager reaches a controller.
    /// </summary>
    [Guid("F6836170-E8D0-4839-816A-85837B617352")]
    internal class ToolConfig : IToolConfig, IDocumentInformation, ICustomObjectInformationMulti, ISharedDatabaseConnections
    {
        #region member variables

        /// <summary>
        /// Built once from _globalSettings by the GlobalConfiguration property and kept for the
        /// life of this object.
        /// </summary>
        private Tool.Classes.GlobalConfiguration _globalConfiguration;
        private Tool.Classes.StepConfiguration _stepConfiguration;
        private Allador.Utils.LanguageProvider _lang;
        private IStoreEntryDatabaseConnections _storeEntryDbConnections;
        /// <summary>
        /// Controller shared by GetOutputs, GetSelectedSources, ContentType, Format and the
        /// Constants property list. ShowStepEditor replaces it, while GetCustomObjectConfigField
        /// works on its own separate instance.
        /// </summary>
        private Classes.Controller _controller;
        private IStoreEntry _stepEntry;
        private IStoreEntry _globalSettings;
        private IDatabaseConnectionsManager _connectionsManager;

        private Tool.Classes.GlobalConfiguration GlobalConfiguration
        {
            get
            {
                // Stays null while no global settings entry is set. Once built it is kept, so
                // clearing or replacing _globalSettings later (NotifyEntrySaved, SetStoreEntries)
                // does not rebuild it.
                if (_globalConfiguration == null && _globalSettings != null)
                {
                    _globalConfiguration = new Classes.GlobalConfiguration(_globalSettings);
                }
                return _globalConfiguration;
            }
        }

        private Tool.Classes.StepConfiguration StepConfiguration
        {
            get
            {
                // Same caching rule as GlobalConfiguration: a later SetStoreEntries call with a
                // different step entry still returns the configuration built from the first one.
                if (_stepConfiguration == null && _stepEntry != null)
                {
                    _stepConfiguration = new Classes.StepConfiguration(_stepEntry, LanguageProvider);
                }
                return _stepConfiguration;
            }
        }

        private Allador.Utils.LanguageProvider LanguageProvider 
        {
            get
            {
                if (_lang == null)
                {
                    // A failed construction is swallowed, so callers may receive null, and each
                    // later access tries to construct it again.
                    try
                    {
                        _lang = new Allador.Utils.LanguageProvider(solvelio.CodeConstants.LOCATION, "iwwct");
                    }
                    catch (Exception)
                    {
                    }
                }
                return _lang;
            }
        }

        #endregion


        public void SetStoreEntries(IStoreEntry stepEntry, IStoreEntry globalSettings)
        {
            _stepEntry = stepEntry;
            _globalSettings = globalSettings;
            // The 'as' cast yields null when the step entry does not implement
            // IStoreEntryDatabaseConnections, and that null is then passed to every controller
            // built here.
            _storeEntryDbConnections = stepEntry as IStoreEntryDatabaseConnections;

        }

        public void GetIcon(IconType iconType, ref Icon ToolIcon)
        {
            // Icon sizes not listed leave ToolIcon as the caller passed it.
            switch (iconType)
            {
                case IconType.Size_16x16_32bit:
                    ToolIcon = General.toolinstance16_32;
                    break;
                case IconType.Size_24x24_32bit:
                    ToolIcon = General.toolinstance24_32;
                    break;
                case IconType.Size_32x32_32bit:
                    ToolIcon = General.toolinstance32_32;
                    break;
                case IconType.Size_48x48_32bit:
                    ToolIcon = General.toolinstance48_32;
                    break;
            }
        }

        public void GetOutputs(IExposedObjectsList objectsList, IExposedPropertiesList propertiesList)
        {
            // Built only on first use, from the stored configuration and with no mappable objects,
            // because no editor is open on this path.
            if (_controller == null)
            {
                Tool.Classes.StepConfigurationData config = new Classes.StepConfigurationData();
                _controller = new Classes.Controller(config, LanguageProvider, _storeEntryDbConnections);
                _controller.Load(StepConfiguration, GlobalConfiguration, null);
            }

            // The document output appears only when the loaded configuration yields a non-empty
            // content type.
            if (!string.IsNullOrEmpty(_controller.OutputContentType))
            {
                objectsList.AddObject(ObjectType.TextFile, "DocumentOutput", "Document(s)");
            }
            if (AllowOutput())
            {
                objectsList.AddObject(ObjectType.CustomMemoryObject, "OutputXML", "Output XML");
            }
            if (AllowErrorOutput())
            {
                objectsList.AddObject(ObjectType.CustomMemoryObject, "ErrorXML", "Error XML");
            }
            // Constants is offered unconditionally; DynamicURL depends only on the static
            // URLManager flag, not on the step.
            objectsList.AddObject(ObjectType.CustomMemoryObject, "Constants", "Constants");
            if (solvelio.URLManager.IsDynamicURLEnabled)
            {
                objectsList.AddObject(ObjectType.CustomMemoryObject, "DynamicURL", "DynamicURL");
            }

        }

        public void InitMemory(IToolMemoryConfig toolMemoryConfig)
        {
            toolMemoryConfig.MemorySupport = false;
        }

        public void ShowStepEditor(IWin32Window parentWnd, bool newStep, IToolUtilities toolUtilities, IMappableObjects mappableObjects, IToolMemoryConfig toolMemoryConfig, ref IntPtr newWindowHandle)
        {
            
            // Cleared first so that, if a step before the assignment below throws, later calls
            // such as GetOutputs rebuild from the stored configuration instead of reusing the
            // previous controller.
            _controller = null;
            try
            {
                // The progress form is shown only when opening an existing step; the finally block
                // below closes it on both success and failure.
                if (!newStep)
                {
                    ProgressFormHelper.CreateProgressForm(
                        LanguageProvider.GetStringDefault(40, 33, "<Web Service Connector>"),
                        LanguageProvider.GetStringDefault(40, 500, "<Initializing>"),
                        LanguageProvider.GetStringDefault(40, 48, "<The Web Service Connector tool is loading. Please wait.>"),
                        true,
                        parentWnd);
                }

                Tool.Classes.StepConfigurationData config = new Classes.StepConfigurationData();
                
                _controller = new Classes.Controller(config, LanguageProvider, _storeEntryDbConnections);
                var cf = new Forms.ConfigForm(_controller, LanguageProvider);
                cf.ToolUtilities = toolUtilities;
                cf.NewStep = newStep;
                // The configuration data passed to the controller holds the form's control, so the
                // controller and the form work on that same control.
                config.DtlConfiguration = cf.dtlControl;
                // Passes the manager to the controller before Load; any failure is ignored so that
                // the editor still opens without it.
                setConnectionsManager();

                ProgressFormHelper.UpdateProgress(_lang.GetStringDefault(40, 49, "<Loading>"));

                // The cast throws InvalidCastException if the host's mappable objects do not
                // implement ICustomMappableObjects; the finally block still closes the progress
                // form.
                _controller.Load(StepConfiguration, GlobalConfiguration, (ICustomMappableObjects)mappableObjects);
                ProgressFormHelper.UpdateProgress(_lang.GetStringDefault(40, 50, "<Preparing configuration>"));
                // Show is non-modal and returns at once, and the form's handle is handed back to
                // the host through newWindowHandle.
                cf.Show(parentWnd);
                newWindowHandle = cf.Handle;

            }
            finally
            {
                ProgressFormHelper.CloseProgressForm();
            }
        }

        private void setConnectionsManager()
        {
            try
            {
                _controller.SetConnectionsManager(_connectionsManager);
            }
            catch (Exception)
            { }
        }

        public void NotifyEntrySaved(IStoreEntry stepEntry)
        {
            // Only the global settings reference is dropped; the cached GlobalConfiguration built
            // from it stays in use.
            _globalSettings = null;
        }

        public void GetSelectedSources(IObjectMap selectedSources)
        {
            // Cleared first, so the map ends up empty when there is no controller or it has no
            // input data.
            selectedSources.Clear();
            if (_controller != null)
            {
                if (_controller.InputData != null)
                {
                    selectedSources.Add("InputData", _controller.InputData);
                }
            }
        }

        #region output properties
		
        public string ContentType
        {
            get
            {
                // Assumes _controller was already created by GetOutputs, ShowStepEditor or the
                // Constants property list.
                return _controller.OutputContentType;
            }
        }

        public string Format
        {
            get
            {
                // Takes everything after the first slash, so "a/b/c" gives "b/c". A value with no
                // slash is returned as it is.
                if (_controller.OutputContentType.Contains("/"))
                {
                    return _controller.OutputContentType.Substring(_controller.OutputContentType.IndexOf('/') + 1); // "text/html" gives "html"
                }
                else
                {
                    return _controller.OutputContentType;
                }
            }
        }

        #endregion

        public object GetCustomObjectConfigField(string propertyName, string fieldName)
        {
            // A fresh controller for each call, loaded from the stored step and global
            // configuration. The schemas therefore reflect what is saved, not a controller
            // currently held by an open editor.
            Classes.Controller persistedcontroller = new Classes.Controller(new Classes.StepConfigurationData(), LanguageProvider, _storeEntryDbConnections);
            persistedcontroller.Load(StepConfiguration, GlobalConfiguration, null);

            switch (propertyName)
            {
                case "OutputXML":
                    return getOutputXMLField(fieldName, persistedcontroller);
                case "ErrorXML":
                    return getErrorXMLField(fieldName, persistedcontroller);
                default:
                    // Unknown property names give an empty string rather than null.
                    return "";
            }
        }

        private object getErrorXMLField(string fieldName, Classes.Controller persistedcontroller)
        {
            XmlSchemaSet schemaSet = persistedcontroller.ErrorSchemaSet;

            // The "_Set" field name returns one serialized string per schema. Any other field name
            // returns a single schema string, merged where possible.
            if (fieldName == "XSD_Schema_ErrorXML_Set") 
            {
                return GetSchemaListFromSchemaSet(schemaSet);
            }

            return GetSchemaFromSchemaSet(schemaSet);
        }

        private object getOutputXMLField(string fieldName, Classes.Controller persistedcontroller)
        {
            XmlSchemaSet schemaSet = persistedcontroller.OutputSchemaSet;

            // Same split as getErrorXMLField, but over the output schema set.
            if (fieldName == "XSD_Schema_OutputXML_Set")
            {
                return GetSchemaListFromSchemaSet(schemaSet);
            }

            return GetSchemaFromSchemaSet(schemaSet);
        }
        /// <summary>
        /// OutputXML and ErrorXML share one type name and GUID. DynamicURL reuses the Constants
        /// type name with a different GUID. Any other name gets a default-constructed
        /// CustomObjectInformation.
        /// </summary>
        public CustomObjectInformation GetCustomObjectInformation(string propertyName)
        {
            if (propertyName == "OutputXML")
            {
                return new CustomObjectInformation("XMLData", new Guid("A9777EF8-B96B-4536-A292-6BFE6F60492B"));
            }
            if (propertyName == "ErrorXML")
            {
                return new CustomObjectInformation("XMLData", new Guid("A9777EF8-B96B-4536-A292-6BFE6F60492B"));
            }
            if (propertyName == "HTTPResponseHeaders")
            {
                return new CustomObjectInformation("WebServiceHeaders", new Guid("67CACDDF-0A9D-4456-873D-98E748FD0A97"));
            }
            if (propertyName == "Constants")
            {
                return new CustomObjectInformation("Constants", new Guid("B0EF8B79-5E70-4079-B1F1-B300827CFBEB"));
            }
            if (propertyName == "DynamicURL")
            {
                return new CustomObjectInformation("Constants", new Guid("E86467BB-0C30-4E96-A03D-79D5C502B3A0"));
            }

            return new CustomObjectInformation();
        }

        public void GetCustomObjectPropertiesList(string propertyName, IExposedPropertiesList propertiesList)
        {
            // OutputXML exposes three properties and ErrorXML two; ErrorXML has no XmlSchemaSet
            // property.
            if (propertyName == "OutputXML")
            {
                propertiesList.AddProperty("XmlString");
                propertiesList.AddProperty("XmlSchema");
                propertiesList.AddProperty("XmlSchemaSet");
            }
            else if (propertyName == "ErrorXML")
            {
                propertiesList.AddProperty("XmlString");
                propertiesList.AddProperty("XmlSchema");
            }
            else if (propertyName == "Constants")
            {
                // Same lazy build as in GetOutputs, so asking for Constants first still yields a
                // loaded controller.
                if (_controller == null)
                {
                    Tool.Classes.StepConfigurationData config = new Classes.StepConfigurationData();
                    _controller = new Classes.Controller(config, LanguageProvider, _storeEntryDbConnections);
                    _controller.Load(StepConfiguration, GlobalConfiguration, null);
                }
                try
                {
                    // No constants are listed without a global settings entry, for example after
                    // NotifyEntrySaved has cleared it. An exception part-way leaves the list
                    // partly filled, because it is swallowed below.
                    if (_globalSettings != null)
                    {
                        if (_controller.Configuration != null)
                        {
                            IList<string> allConstants = _controller.ConfigurationConstants;
                            if (allConstants != null)
                            {
                                foreach (string s in allConstants)
                                {
                                    propertiesList.AddProperty(s);
                                }
                            }
                        }
                    }
                }
                catch (Exception)
                {}
                
            }

        }

        /// <summary>
        /// Output XML is offered only when the controller has an operation and that operation
        /// reports output XML. With no operation the result is false, because the initial true is
        /// always overwritten. Requires _controller to be non-null, which GetOutputs ensures before
        /// calling.
        /// </summary>
        private bool AllowOutput()
        {
            bool allowOutput = true;
            if (_controller.Operation != null)
            {
                allowOutput = _controller.Operation.HasOutputXml;
            }
            else
            {
                allowOutput = false;
            }
            return allowOutput;
        }
        /// <summary>
        /// Mirror of AllowOutput for the operation's error XML.
        /// </summary>
        private bool AllowErrorOutput()
        {
            bool allowErrorOutput = true;
            if (_controller.Operation != null)
            {
                allowErrorOutput = _controller.Operation.HasErrorXml;
            }
            else
            {
                allowErrorOutput = false;
            }
            return allowErrorOutput;
        }

        /// <summary>
        /// One string per schema, in the set's enumeration order. A schema whose Write throws is
        /// skipped by the continue (the using block still disposes the writer), so the list can be
        /// shorter than the set.
        /// </summary>
        private List<string> GetSchemaListFromSchemaSet(XmlSchemaSet set)
        {
            List<string> res = new List<string>();

            foreach (XmlSchema schema in set.Schemas())
            {
                StringBuilder schemaBuilder = new StringBuilder(); 
                using (StringWriter sw = new StringWriter(schemaBuilder))
                {
                    try
                    {
                        schema.Write(sw);
                    }
                    catch (Exception)
                    {
                        continue;
                    }
                }
                res.Add(schemaBuilder.ToString());
            }

            return res;
        }
        /// <summary>
        /// Picks a main schema: the root-marked one in the tool's namespace, otherwise a fallback
        /// from that namespace, otherwise the first schema in the set. A one-schema set is written
        /// directly. Several schemas are merged around the main one, and the main schema alone is
        /// returned when the merge yields null or fails to compile. An empty set gives an empty
        /// string. Exceptions other than XmlSchemaException propagate to the caller.
        /// </summary>
        private string GetSchemaFromSchemaSet(XmlSchemaSet set)
        {
            //get the main root schema
            XmlSchema mainSchema = getMainSchema(set);
            if (mainSchema == null)
            {
                mainSchema = getFirstSchema(set);
            }

            if (set.Count == 1)
            {
                return WriteSchema(mainSchema);
            }
            if (mainSchema != null)
            {
                try
                {
                    Classes.Helpers.SchemaMerger merger = new Classes.Helpers.SchemaMerger(set, mainSchema);
                    XmlSchema mergedSchema = merger.MergeSchemaSet();
                    if (mergedSchema == null)
                    {
                        return WriteSchema(mainSchema);
                    }
                    else
                    {
                        //test whether the merged schema is valid
                        XmlSchemaSet testSet = new XmlSchemaSet();
                        testSet.Add(mergedSchema);
                        // Compile throws XmlSchemaException when the merged schema is invalid on
                        // its own, and the catch below then falls back to the main schema. So the
                        // merged result is returned only when it compiles standalone.
                        testSet.Compile();

                        return WriteSchema(mergedSchema);
                    }
                }
                catch (XmlSchemaException)
                {
                    return WriteSchema(mainSchema);
                }
            }
            else
            {
                return string.Empty;
            }
        }

        /// <summary>
        /// Among schemas whose target namespace matches NSORBISWSTCFG, the first root-marked one is
        /// returned at once. Otherwise the last unmarked one seen in that namespace is returned, or
        /// null if no schema has that namespace.
        /// </summary>
        private XmlSchema getMainSchema(XmlSchemaSet set)
        {
            XmlSchema fallbackSchema = null;
            foreach (XmlSchema schema in set.Schemas())
            {
                if (schema.TargetNamespace == solvelio.CodeConstants.NSORBISWSTCFG)
                {
                    if (IsRootSchema(schema))
                    {
                        return schema;
                    }
                    else
                    {
                        fallbackSchema = schema;
                    }
                }
            }
            return fallbackSchema;
        }

        /// <summary>
        /// True only for a top-level element named WebService that carries an attribute "root", in
        /// the DTL_SCHEMA_URI namespace, whose value lowercases to "true". So "True" or "TRUE"
        /// match, while "1" does not.
        /// </summary>
        private bool IsRootSchema(XmlSchema schema)
        {
            foreach (var element in schema.Elements)
            {
                XmlSchemaElement e = element as XmlSchemaElement;
                if (e != null)
                {
                    if (e.Name == "WebService")
                    {
                        if (e.UnhandledAttributes != null)
                        {
                            foreach (XmlAttribute attribute in e.UnhandledAttributes)
                            {
                                if (attribute.LocalName == "root" && attribute.NamespaceURI == solvelio.CodeConstants.DTL_SCHEMA_URI)
                                {
                                    if (attribute.Value.ToLower() == "true")
                                    {
                                        return true;
                                    }
                                }
                            }
                        }
                    }
                }
            }

            return false;

        }

        /// <summary>
        /// The first schema the set enumerates, or null when the set is empty.
        /// </summary>
        private XmlSchema getFirstSchema(XmlSchemaSet set)
        {
            foreach (XmlSchema schema in set.Schemas())
            {
                return schema;
            }

            return null;
        }

        /// <summary>
        /// A schema that fails to serialize yields an empty string instead of an exception.
        /// </summary>
        private string WriteSchema(XmlSchema schema)
        {
            StringBuilder schemaBuilder = new StringBuilder();
            using (StringWriter sw = new StringWriter(schemaBuilder))
            {
                try
                {
                    schema.Write(sw);
                }
                catch (Exception)
                {
                    return string.Empty;
                }
            }

            return schemaBuilder.ToString();
        }

        /// <summary>
        /// Only stored here; it reaches a controller through setConnectionsManager during
        /// ShowStepEditor.
        /// </summary>
        public void SetConnectionsManager(IDatabaseConnectionsManager connectionsManager)
        {
            _connectionsManager = connectionsManager;
        }
    }

    /// <summary>
    /// Tool-wide side of the tool: icons, category placement, license text, the global settings
    /// editor and the shared connections manager.
    /// </summary>
    [Guid("88E5885C-6928-4BD7-8EB3-C3C1D76B5A1A")]
    internal class ToolGlobal : IToolGlobal, ILicenseInformation, IToolGlobalStepAccess, ISharedDatabaseConnections
    {
        #region Member variables

        /// <summary>
        /// Created eagerly when the object is constructed, unlike ToolConfig's lazy provider, so a
        /// constructor failure here propagates out of object creation.
        /// </summary>
        private Allador.Utils.LanguageProvider _lang = new Allador.Utils.LanguageProvider("iwwct");
        private IStepEntryAccessor _stepEntryAccessor;

        #endregion

        #region IToolGlobal Members

        public void GetIcon(IconType iconType, ref Icon toolIcon)
        {
            // Only the 16x16 and 32x32 sizes are supplied; other sizes leave toolIcon unchanged.
            switch (iconType)
            {
                case IconType.Size_16x16_32bit:
                    toolIcon = General.toolglobal16_32;
                    break;
                case IconType.Size_32x32_32bit:
                    toolIcon = General.toolglobal32_32;
                    break;
            }
        }

        /// <summary>
        /// Returns the icon of the tool category in which this tool will be positioned.
        /// This icon represents the icon of all tools in this category.
        /// The size of the icon is 16x16.
        /// </summary>
        /// <param name="iconType">The kind of icon.</param>
        /// <param name="toolIcon">The icon of the tool category.</param>
        public void GetToolCategoryIcon(IconType iconType, ref Icon toolIcon)
        {
        }

        /// <summary>
        /// Returns the name and position of the category in which this tool will be positioned.
        /// </summary>
        /// <param name="toolCategory">The category. If this parameter is empty or if its value is not a tool category, the tool will be positioned in the category Process Input.</param>
        /// <param name="categoryPosition">The position of the category in the Tools list on the left of the window.</param>
        public void GetToolCategoryInfo(ref string toolCategory, ref int categoryPosition)
        {
            // categoryPosition is not assigned, so the caller's value is kept.
            toolCategory = _lang.GetStringDefault(0, 17233, "<Execute>");
        }

        /// <summary>
        /// Returns the position that represents the position of this tool in its category.
        /// </summary>
        /// <returns>The tool position</returns>
        public int GetToolPosition()
        {
            return 500;
        }

        /// <summary>
        /// Shows the Global Settings editor.
        /// </summary>
        /// <param name="globalSettings">This parameter is a store entry reserved for this tool that is stored in the database. The tool can use a call-back interface to 
        /// navigate between objects stored in the BTS database. To retrieve data from the interface, the tool uses the IStoreEntry/IStoreEntry2 interfaces.</param>
        /// <param name="toolUtilities">Reserved for future use.</param>
        public void ShowGlobalSettingsEditor(IStoreEntry globalSettings, IToolUtilities toolUtilities)
        {
            // The static token manager is initialized with the same entry the controller below
            // binds to and edits.
            Tool.Controls.OAuth2.OAUTH2TokenManager.InitGlobalSettings(globalSettings);
            WebServiceConfigurations.WebServiceConfigurationsController controller = new WebServiceConfigurations.WebServiceConfigurationsController(new WebServiceConfigurations.WebServiceConfigurationsBindingObject(globalSettings), _stepEntryAccessor);

            try
            {
                // The entry is saved only when Process reports true. Any exception, including one
                // from SaveEntry, is shown in full in a message box and not rethrown.
                if (controller.Process())
                {
                    globalSettings.SaveEntry();
                }
            }

            catch (Exception x)
            {
                MessageBox.Show(x.ToString(), _lang.GetStringDefault(40, 32, "Step configuration>"), MessageBoxButtons.OK, MessageBoxIcon.Error);
            }

        }

        public string GetLicenseDetails(bool shortVersion, LicenseKeyUserInformation licenseKeyInformation)
        {
            return _lang.GetStringDefault(0, 41, "<Registered Tool>");
        }


        public string GetLicenseKeyTypeCode()
        {
            return "f9b9145e1c5c81b8";
        }

        /// <summary>
        /// Kept for ShowGlobalSettingsEditor, which passes it to the configurations controller; it
        /// is null there if this was never called.
        /// </summary>
        public void SetStepEntryAccessor(IStepEntryAccessor stepEntryAccessor)
        {
            _stepEntryAccessor = stepEntryAccessor;
        }

        #endregion
        public void SetConnectionsManager(IDatabaseConnectionsManager connectionsManager)
        {
            // Unlike ToolConfig, which keeps the manager per instance, this sets a static member
            // on the helper, so the value is shared by all code using that helper.
            Helpers.DatabaseConnectionManager.DbConnections = connectionsManager;
        }
    }
}
