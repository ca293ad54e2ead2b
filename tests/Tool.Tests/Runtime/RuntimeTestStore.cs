using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Xml;
using System.Xml.Schema;
using Dtl.Config.Interfaces;
using Dtl.Shared.DataObjects;
using Host;
using Lanrinex;
using solvelio;
using solvelio.Interfaces.Parsers;
using talridor.SchemaEditor;
using TIAPI.StrongTypes;
using Tool.Classes;
using Tool.Tests.Talridor;
using WebServices;

namespace Tool.Tests.Runtime
{
    /// <summary>
    /// A host store in a temp folder with the local services running: configurations are made as the
    /// wizard makes them and saved through the configuration collection, steps as the step editor's
    /// controller saves them, and steps run through Host.exe's runner.
    /// </summary>
    internal sealed class RuntimeTestStore : IDisposable
    {
        internal readonly LocalServices Services = LocalServices.StartOnFreePort();
        internal readonly string Folder = Path.Combine(Path.GetTempPath(), "tool-store-" + Guid.NewGuid().ToString("N"));

        internal RuntimeTestStore()
        {
            Directory.CreateDirectory(Folder);
        }

        /// <summary>
        /// A configuration read from a WSDL file, or by default from the local SOAP service's WSDL, through VersionedCore and the
        /// configuration's binding object as the wizard does; the endpoint, when given, is then chosen as on the Endpoints tab.
        /// </summary>
        internal WsdlWebService AddSoapConfiguration(string name, string wsdlFile = null, string endpoint = null)
        {
            var project = new global::Lanrinex.Lanrinex { Name = name };
            string folder = Path.GetDirectoryName(new Uri(typeof(VersionedCore).Assembly.CodeBase).LocalPath);
            IWSDLReader reader = new VersionedCore(folder, global::Lanrinex.Lanrinex.CurrentCoreVersion).CreateWSDLReader(wsdlFile ?? Services.Soap.Url + "?wsdl", wsdlFile != null, false, null);
            WsdlWebService service = project.CreateWsdlWebService(project.GUID);
            service.Name = name;
            var binding = new Tool.WSDLConfiguration.WSDLWebServiceConfigurationBindingObject(ref service, ParseWsdl(reader, project).GetData());
            if (endpoint != null)
            {
                binding.SelectedEndPoint = endpoint;
            }
            project.WebServices.Add(service);
            Save(project);
            return service;
        }

        /// <summary>
        /// An HTTP configuration on the local resources, set up as the HTTP configuration editor sets it: the
        /// service's URL, and per operation its method (the new-operation dialog), resource path, URL parameters,
        /// posting mode and the schemas its schema editors infer from the samples given (XML or JSON).
        /// </summary>
        internal HttpWebService AddHttpConfiguration(string name, params HttpOperationSettings[] operations)
        {
            var project = new global::Lanrinex.Lanrinex { Name = name };
            HttpWebService service = project.CreateHttpWebService(project.GUID);
            service.Name = name;
            service.UseTLS12 = true;
            service.Url.Value = Services.BaseUrl + "rest/";
            foreach (HttpOperationSettings settings in operations)
            {
                HttpOperation operation = project.CreateHttpOperation(service, service.GUID);
                operation.Name = settings.Name;
                operation.Request.Type = settings.Method;
                operation.Request.UseWebServiceUrl = true;
                operation.Request.ResourcePath = settings.ResourcePath;
                foreach (string parameterName in settings.UrlParameters)
                {
                    Parameter parameter = project.CreateParameter(Guid.Empty);
                    parameter.Name = parameterName;
                    operation.Request.InputParameters.Add(parameter);
                }
                if (settings.InputSample != null)
                {
                    operation.Request.PostingMode = HttpOperation.RequestSettings.PostingModeEnum.XMLDocument;
                    SetSchemas(operation.Request.InputSchemaSet, InferSchema(SchemaEditor.SchemaType.Input, settings.InputSample, operation.Request.OperationSchemaInfo));
                }
                operation.Response.IsDataExposed = true;
                operation.Response.MakingDataAvailableMode = HttpOperation.ResponseSettings.ExposingDataMode.XML;
                operation.Response.OutputSchema = string.Empty;
                SetSchemas(operation.Response.OutputSchemaSet, InferSchema(SchemaEditor.SchemaType.Output, settings.OutputSample, operation.Response.OperationSchemaInfo));
                operation.Available = true;
                service.Operations.Add(operation);
            }
            project.WebServices.Add(service);
            Save(project);
            return service;
        }

        /// <summary>What the HTTP operation editor is given for one operation.</summary>
        internal class HttpOperationSettings
        {
            public string Name;
            public HttpOperation.HttpOperationType Method;
            public string ResourcePath;
            public string[] UrlParameters = new string[0];
            /// <summary>A sample of the XML document posted; null for no input document.</summary>
            public string InputSample;
            public string OutputSample;
        }

        /// <summary>The schema editor's inference from a sample pasted into it, with its JSON flags.</summary>
        private static XmlSchemaSet InferSchema(SchemaEditor.SchemaType type, string sample, OperationSchemaInfo info)
        {
            var editor = new SchemaEditor { ControlSchemaType = type, CoreVersion = global::Lanrinex.Lanrinex.CurrentCoreVersion };
            using (new ShownControl<SchemaEditor>(editor))
            using (var boxes = new MessageBoxes())
            {
                editor.XmlSchema = sample;
                editor.inferSchema.PerformClick();
                if (editor.XmlSchemaSet == null || editor.XmlSchemaSet.Count == 0)
                {
                    throw new InvalidOperationException("no schema inferred: " + string.Join(" ", boxes.Shown));
                }
                info.IsJson = editor.SchemaInfo.IsJson;
                info.IsPlainArray = editor.SchemaInfo.IsPlainArray;
                return editor.XmlSchemaSet;
            }
        }

        /// <summary>Stores a schema set as the HTTP operation editor's binding object does: one string per schema.</summary>
        private static void SetSchemas(global::Lanrinex.Collection<string> strings, XmlSchemaSet set)
        {
            if (!set.IsCompiled)
            {
                set.Compile();
            }
            strings.Clear();
            foreach (XmlSchema schema in set.Schemas())
            {
                var text = new StringBuilder();
                schema.Write(new StringWriter(text));
                strings.Add(text.ToString());
            }
        }

        /// <summary>The schema of an input file, inferred from it.</summary>
        internal static string SchemaOf(string xml)
        {
            XmlSchemaSet set = new XmlSchemaInference().InferSchema(XmlReader.Create(new StringReader(xml)));
            var text = new StringBuilder();
            set.Schemas().Cast<XmlSchema>().First().Write(new StringWriter(text));
            return text.ToString();
        }

        /// <summary>Reads and parses a WSDL as the configuration dialogs do: behind the processing window.</summary>
        internal static IWSDLParser ParseWsdl(IWSDLReader reader, global::Lanrinex.Lanrinex project)
        {
            Tool.Parsers.LongParsingWrapper.Run();
            try
            {
                Tool.Parsers.LongParsingWrapper.InvokeReader(reader);
                IWSDLParser parser = VersionedCore.Current.CreateWSDLParser(reader, project);
                Tool.Parsers.LongParsingWrapper.InvokeParse(parser);
                return parser;
            }
            finally
            {
                Tool.Parsers.LongParsingWrapper.Stop();
            }
        }

        internal void Save(global::Lanrinex.Lanrinex project)
        {
            StoreEntry global = Runner.OpenGlobal(Folder);
            new ConfigurationCollection(global).LoadConfigFromStore();
            Assert(ConfigurationCollection.SaveLanrinexToStoreOrErrorMessage(project));
            global.SaveEntry();
        }

        /// <summary>
        /// A step on the operation, made with the step editor's controller: the input is the XML data
        /// described by the schema file of the given name, the mapping passes the input's records through.
        /// </summary>
        internal void AddStep(string step, string configuration, Operation operation, string inputName, string inputSchema,
            StepFailOptions stepFail, TaskFailOptions taskFail)
        {
            File.WriteAllText(Path.Combine(Folder, inputName + ".xsd"), inputSchema);
            StoreEntry entry = Runner.OpenStep(Folder, step);
            var language = new Allador.Utils.LanguageProvider("iwwct");
            var controller = new Tool.Classes.Controller(new StepConfigurationData { DtlConfiguration = new MappingConfiguration() }, language, null);
            List<IMappableObject> inputs = MappableObject.FromFolder(Folder);
            controller.Load(new StepConfiguration(entry, language), new GlobalConfiguration(Runner.OpenGlobal(Folder)), new MappableObjects(inputs));
            controller.ConfigurationName = configuration;
            controller.SetInputData(inputs.First(i => i.ParameterName == inputName), true);
            controller.SetOperationID(operation.GUID, true);
            controller.StepFailOption = stepFail;
            controller.TaskFailOption = taskFail;
            controller.Save();
            entry.SaveEntry();
        }

        internal string Input(string name, string xml)
        {
            string file = Path.Combine(Folder, name + ".xml");
            File.WriteAllText(file, xml);
            return file;
        }

        /// <summary>Runs the step as "Host.exe run" does; returns its exit code and what it printed.</summary>
        internal int Run(string step, string inputFile, out string printed)
        {
            var output = new StringWriter();
            int exitCode = Runner.RunStep(Folder, step, inputFile, output);
            printed = output.ToString();
            return exitCode;
        }

        /// <summary>The schemas the step exposes for its OutputXML, as the step editor stored them.</summary>
        internal XmlSchemaSet OutputSchemaSet(string step)
        {
            return new StepConfiguration(Runner.OpenStep(Folder, step), new Allador.Utils.LanguageProvider("iwwct")).OutputSchemaSet;
        }

        private static void Assert(bool saved)
        {
            if (!saved) throw new InvalidOperationException("the configuration was not saved");
        }

        public void Dispose()
        {
            Services.Dispose();
            Directory.Delete(Folder, true);
        }

        /// <summary>The mapping of a step: the transformation with the schemas the controller gives it.</summary>
        private class MappingConfiguration : IDtlConfiguration
        {
            public bool AreConsumersSatisfied { get { return true; } }
            public bool IsConfigurationValid { get { return true; } }
            public XmlSchemaSet SourceSchemaSet { set { Transformation.SourceElement.SchemaSet = value; } }
            public XmlSchemaSet DestinationSchemaSet
            {
                get { return Transformation.DestinationElement.SchemaSet; }
                set { Transformation.DestinationElement.SchemaSet = value; }
            }
            public Transformation Transformation { get; set; } = Transformation.CreateDefault();
            public List<ConnectionInfo> UsedConnectionsList { get { return new List<ConnectionInfo>(); } }
            public void Clear() { Transformation = Transformation.CreateDefault(); }
            public void SetConnectionsManager(IDatabaseConnectionsManager connectionsManager) { }
        }
    }
}
