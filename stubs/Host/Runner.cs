// The designer's stand-in and the program's start (Host.exe). It loads Tool.dll from its own folder, finds the
// tool's classes by their [Guid] as COM would, creates them and calls them in the designer's order: through the
// TIAPI interfaces, and late-bound (reflection, as IDispatch) for the members on no interface. It makes no
// licence key and never calls NotifyLicenseKey.
//
//   Host.exe global <store>                 the global settings editor (the tool saves the store itself)
//   Host.exe step <store> <step>            the step editor; the step is saved when the editor closes with OK;
//                                           then the outputs the step exposes are listed
//   Host.exe run <store> <step> [input] [Name=value ...]
//                                           runs the step in active mode (input: .xml or .csv) and prints
//                                           OutputXML, ErrorXML, the constants and the call counts;
//                                           DynamicURL=<url> sets the step's dynamic URL before the run, any
//                                           other name is set as a dynamic property and read back after it
// On load (global, step) it prints what the designer registers: category, positions, licence text, key type
// code, and the icons it loaded at each size. Every tool object gets a connections manager (ConnectionsManager.cs).
// Exit code 0 on success, 1 when the tool throws or the step reports an error status, 2 on wrong arguments.
using System;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Windows.Forms;
using TIAPI.StrongTypes;

namespace Host
{
    public static class Runner
    {
        public const string GlobalFile = "global.xml";
        public const string ToolRuntimeGuid = "3F2D8C74-8840-3F33-BAD8-D0DB36CB6E69";
        public const string ToolGlobalGuid = "88E5885C-6928-4BD7-8EB3-C3C1D76B5A1A";
        public const string ToolConfigGuid = "F6836170-E8D0-4839-816A-85837B617352";

        /// <summary>The designer's one manager of shared database connections, handed to every tool object.</summary>
        public static readonly ConnectionsManager Connections = new ConnectionsManager();

        [STAThread]
        public static int Main(string[] args)
        {
            if (args.Length == 2 && args[0] == "global") return RunGlobalEditor(args[1], Console.Out);
            if (args.Length == 3 && args[0] == "step") return RunStepEditor(args[1], args[2], Console.Out);
            if (args.Length >= 3 && args[0] == "run") return RunStep(args[1], args[2], args.Skip(3).FirstOrDefault(a => !a.Contains("=")), Console.Out, args.Skip(3).Where(a => a.Contains("=")).ToArray());
            Console.Error.WriteLine("usage: Host.exe global <store> | step <store> <step> | run <store> <step> [input.xml|input.csv] [Name=value ...]");
            return 2;
        }

        public static StoreEntry OpenGlobal(string storeFolder)
        {
            return StoreEntry.Open(Path.Combine(storeFolder, GlobalFile), null);
        }

        /// <summary>The step's entry; a new step is named after its file.</summary>
        public static StoreEntry OpenStep(string storeFolder, string step)
        {
            return StoreEntry.Open(StepFile(storeFolder, step), step);
        }

        public static string StepFile(string storeFolder, string step)
        {
            return Path.Combine(storeFolder, step + ".xml");
        }

        /// <summary>Creates the class of Tool.dll (next to the host) that carries the given [Guid].</summary>
        public static object CreateToolObject(string guid)
        {
            // CodeBase, not Location: a test runner's shadow copy of the host is not next to Tool.dll.
            string folder = Path.GetDirectoryName(new Uri(typeof(Runner).Assembly.CodeBase).LocalPath);
            // As the host's setup does, the host's folder (that of its API library iwntypen.dll) is registered.
            using (var key = Microsoft.Win32.Registry.LocalMachine.CreateSubKey(@"SOFTWARE\Allador Software\TaskCentre"))
            {
                key.SetValue("OEMEXEPath", Path.Combine(folder, "Host.exe"));
            }
            Assembly tool = Assembly.LoadFrom(Path.Combine(folder, "Tool.dll"));
            foreach (Type type in tool.GetTypes())
            {
                var attribute = (GuidAttribute)Attribute.GetCustomAttribute(type, typeof(GuidAttribute), false);
                if (attribute != null && new Guid(attribute.Value) == new Guid(guid))
                {
                    return Activator.CreateInstance(type, true);
                }
            }
            throw new TypeLoadException("Tool.dll has no class with the GUID " + guid);
        }

        public static object GetProperty(object target, string name)
        {
            return target.GetType().GetProperty(name).GetValue(target, null);
        }

        public static void SetProperty(object target, string name, object value)
        {
            target.GetType().GetProperty(name).SetValue(target, value, null);
        }

        /// <summary>Host.exe global: the global settings editor.</summary>
        public static int RunGlobalEditor(string storeFolder, TextWriter output)
        {
            try
            {
                Directory.CreateDirectory(storeFolder);
                StoreEntry global = OpenGlobal(storeFolder);
                object tool = CreateToolObject(ToolGlobalGuid);
                Register(tool, null, output);
                ((IToolGlobalStepAccess)tool).SetStepEntryAccessor(new StepEntryAccessor(storeFolder));
                ((IToolGlobal)tool).ShowGlobalSettingsEditor(global, new ToolUtilities());
                return 0;
            }
            catch (Exception exception)
            {
                output.WriteLine("error: " + Describe(exception));
                return 1;
            }
        }

        /// <summary>
        /// Host.exe step: the step editor. The editor is a modeless window (its handle comes back from
        /// ShowStepEditor); the host runs it until it closes, and saves the step when it closed with OK.
        /// The outputs are then listed from the stored step.
        /// </summary>
        public static int RunStepEditor(string storeFolder, string step, TextWriter output)
        {
            try
            {
                Directory.CreateDirectory(storeFolder);
                bool newStep = !File.Exists(StepFile(storeFolder, step));
                StoreEntry global = OpenGlobal(storeFolder);
                StoreEntry stepEntry = OpenStep(storeFolder, step);
                var config = (IToolConfig)CreateToolObject(ToolConfigGuid);
                Register(CreateToolObject(ToolGlobalGuid), config, output);
                var memory = new ToolMemoryConfig();
                config.SetStoreEntries(stepEntry, global);
                config.InitMemory(memory);
                IntPtr handle = IntPtr.Zero;
                config.ShowStepEditor(null, newStep, new ToolUtilities(), new MappableObjects(MappableObject.FromFolder(storeFolder)), memory, ref handle);

                var form = Control.FromHandle(handle) as Form;
                if (form != null && !form.IsDisposed)
                {
                    Application.Run(form);
                }
                if (form != null && form.DialogResult == DialogResult.OK)
                {
                    stepEntry.SaveEntry();
                    config.NotifyEntrySaved(stepEntry);
                    output.WriteLine("saved: " + StepFile(storeFolder, step));
                }
                else
                {
                    output.WriteLine("not saved");
                }
                if (File.Exists(StepFile(storeFolder, step)))
                {
                    ListOutputs(storeFolder, step, output);
                }
                return 0;
            }
            catch (Exception exception)
            {
                output.WriteLine("error: " + Describe(exception));
                return 1;
            }
        }

        /// <summary>The objects the stored step exposes, and the properties of each custom memory object.</summary>
        public static void ListOutputs(string storeFolder, string step, TextWriter output)
        {
            object tool = CreateToolObject(ToolConfigGuid);
            var config = (IToolConfig)tool;
            config.SetStoreEntries(OpenStep(storeFolder, step), OpenGlobal(storeFolder));
            var objects = new ExposedObjectsList(output);
            config.GetOutputs(objects, new ExposedPropertiesList(output, "property: "));
            foreach (var exposed in objects.Objects)
            {
                if (exposed.Key == ObjectType.TextFile)
                {
                    var document = (IDocumentInformation)tool;
                    output.WriteLine("  " + exposed.Value + ": content type " + document.ContentType + ", format " + document.Format);
                }
                if (exposed.Key == ObjectType.CustomMemoryObject)
                {
                    ((ICustomObjectInformationMulti)tool).GetCustomObjectPropertiesList(exposed.Value, new ExposedPropertiesList(output, "  " + exposed.Value + "."));
                }
            }
        }

        /// <summary>The input file as the tool takes it: .csv as a recordset, anything else as XML data.</summary>
        public static object ReadInput(string inputFile)
        {
            if (Path.GetExtension(inputFile).Equals(".csv", StringComparison.OrdinalIgnoreCase))
            {
                return new CsvRecordset(inputFile);
            }
            return new XmlInputData(File.ReadAllText(inputFile));
        }

        /// <summary>Host.exe run: runs the step in active mode and prints what the designer reads.</summary>
        public static int RunStep(string storeFolder, string step, string inputFile, TextWriter output, params string[] properties)
        {
            var status = new StatusUpdater(output);
            object runtime = null;
            bool failed = false;
            try
            {
                if (!File.Exists(StepFile(storeFolder, step))) throw new FileNotFoundException("No such step: " + StepFile(storeFolder, step));
                StoreEntry global = OpenGlobal(storeFolder);
                StoreEntry stepEntry = OpenStep(storeFolder, step);
                runtime = CreateToolObject(ToolRuntimeGuid);
                var run = (IRuntimeInitialise)runtime;
                run.Initialise(stepEntry, global, status, new Logger(output), new IterationCounter(), new ToolDebugger());
                // The designer goes no further than a failed initialisation.
                if (status.ErrorReported) return 1;
                run.PostInitialise(new NamespaceResolver(), new ToolMemoryRuntime());
                ((ISharedDatabaseConnections)runtime).SetConnectionsManager(Connections);
                foreach (string property in properties.Where(p => p.StartsWith("DynamicURL=")))
                {
                    SetProperty(runtime, "DynamicURL", property.Substring("DynamicURL=".Length));
                }
                SetProperty(runtime, "ActiveMode", true);
                if (inputFile != null)
                {
                    SetProperty(runtime, "InputData", ReadInput(inputFile));
                }
                run.Run();
                // The tool takes dynamic properties once its mapping has run (as a script after the step sets them).
                var dynamic = (IResolveDynamicProperty)runtime;
                foreach (string[] property in properties.Where(p => !p.StartsWith("DynamicURL=")).Select(p => p.Split(new[] { '=' }, 2)))
                {
                    if (dynamic.IsPropertySupported(property[0])) dynamic.SetProperty(property[0], property[1]);
                    output.WriteLine("property " + property[0] + " = " + (dynamic.IsPropertySupported(property[0]) ? dynamic.GetProperty(property[0]) : "(not supported)"));
                }
            }
            catch (Exception exception)
            {
                failed = true;
                output.WriteLine("error: " + Describe(exception));
            }
            if (runtime != null)
            {
                try
                {
                    output.WriteLine("OutputXML:");
                    output.WriteLine(((ICustomData)GetProperty(runtime, "OutputXML")).DispatchCall("XML Data", null)[0]);
                    output.WriteLine("ErrorXML:");
                    output.WriteLine(((ICustomData)GetProperty(runtime, "ErrorXML")).DispatchCall("XML Data", null)[0]);
                    output.WriteLine("Constants:");
                    object constants = GetProperty(runtime, "Constants");
                    foreach (PropertyInfo property in constants.GetType().GetProperties())
                    {
                        output.WriteLine("  " + property.Name + " = " + property.GetValue(constants, null));
                    }
                }
                catch (Exception exception)
                {
                    failed = true;
                    output.WriteLine("error: " + Describe(exception));
                }
                output.WriteLine("SuccessCount: " + GetProperty(runtime, "SuccessCount"));
                output.WriteLine("FailCount: " + GetProperty(runtime, "FailCount"));
            }
            return failed || status.ErrorReported ? 1 : 0;
        }

        /// <summary>
        /// What the designer reads when it loads the tool: category, positions, licence text and key type
        /// code, and the icons at each size (global, category, and the step's when a step editor is loaded). No
        /// licence key is made or handed over. The tool objects get the connections manager here.
        /// </summary>
        public static void Register(object global, IToolConfig config, TextWriter output)
        {
            string category = null;
            int categoryPosition = 0;
            ((IToolGlobal)global).GetToolCategoryInfo(ref category, ref categoryPosition);
            output.WriteLine("category: " + category + " (position " + categoryPosition + "), tool position " + ((IToolGlobal)global).GetToolPosition());
            output.WriteLine("licence: " + ((ILicenseInformation)global).GetLicenseDetails(false, null) + ", key type code " + ((ILicenseInformation)global).GetLicenseKeyTypeCode());
            foreach (IconType size in Enum.GetValues(typeof(IconType)))
            {
                Icon globalIcon = null, categoryIcon = null, stepIcon = null;
                ((IToolGlobal)global).GetIcon(size, ref globalIcon);
                ((IToolGlobal)global).GetToolCategoryIcon(size, ref categoryIcon);
                if (config != null) config.GetIcon(size, ref stepIcon);
                output.WriteLine("icons " + size + ": global " + IconSize(globalIcon) + ", category " + IconSize(categoryIcon) + (config != null ? ", step " + IconSize(stepIcon) : ""));
            }
            ((ISharedDatabaseConnections)global).SetConnectionsManager(Connections);
            if (config != null) ((ISharedDatabaseConnections)config).SetConnectionsManager(Connections);
        }

        private static string IconSize(Icon icon)
        {
            return icon == null ? "none" : icon.Width + "x" + icon.Height;
        }

        /// <summary>The exception's type and message; a late-bound call's wrapper is left out, so the tool's own exception shows.</summary>
        private static string Describe(Exception exception)
        {
            if (exception is TargetInvocationException && exception.InnerException != null) exception = exception.InnerException;
            return exception.GetType().FullName + ": " + exception.Message;
        }
    }
}
