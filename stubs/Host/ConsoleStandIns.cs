// The designer's stand-in: the host objects it hands to the tool besides store entries and input data.
// Status and log go to the console (a TextWriter); the rest are plain objects.
using System;
using System.Collections.Generic;
using System.IO;
using System.Text.RegularExpressions;
using TIAPI.StrongTypes;

namespace Host
{
    public class StatusUpdater : IStatusUpdater
    {
        private readonly TextWriter _output;

        public StatusUpdater(TextWriter output)
        {
            _output = output;
        }

        /// <summary>True once the step has reported SS_ERROR.</summary>
        public bool ErrorReported { get; private set; }

        public void UpdateStepProgress(string progress)
        {
            _output.WriteLine("progress: " + progress);
        }

        public void UpdateStepStatus(StepStatus status)
        {
            ErrorReported |= status == StepStatus.SS_ERROR;
            _output.WriteLine("status: " + status);
        }

        public void UpdateStepStatusProgress(StepStatus status, string progress)
        {
            ErrorReported |= status == StepStatus.SS_ERROR;
            _output.WriteLine("status: " + status + " " + progress);
        }
    }

    public class Logger : ILogger
    {
        private readonly TextWriter _output;

        public Logger(TextWriter output)
        {
            _output = output;
        }

        public void LogEvent(LogEventType eventType, string message, int messageId = 0)
        {
            _output.WriteLine("log " + eventType + ": " + message);
        }
    }

    public class IterationCounter : IIterationCounter
    {
    }

    public class ToolDebugger : IToolDebugger
    {
    }

    public class ToolMemoryRuntime : IToolMemoryRuntime
    {
    }

    public class ToolMemoryConfig : IToolMemoryConfig
    {
        public bool MemorySupport { get; set; }
    }

    public class ToolUtilities : IToolUtilities
    {
    }

    /// <summary>
    /// Resolves the markers the host knows: "{=System.Variables("name")}" gives the task variable of that name
    /// (an object with a string Value, empty until set, kept for the run). Any other marker resolves to null.
    /// </summary>
    public class NamespaceResolver : INamespaceResolver
    {
        private static readonly Regex VariableMarker = new Regex("^\\{=System\\.Variables\\(\"(.*)\"\\)\\}$");
        private readonly Dictionary<string, TaskVariable> _variables = new Dictionary<string, TaskVariable>();

        public object ResolveMarker(string markerString)
        {
            Match match = VariableMarker.Match(markerString);
            if (!match.Success) return null;
            TaskVariable variable;
            if (!_variables.TryGetValue(match.Groups[1].Value, out variable))
            {
                variable = new TaskVariable();
                _variables[match.Groups[1].Value] = variable;
            }
            return variable;
        }
    }

    public class TaskVariable
    {
        public TaskVariable()
        {
            Value = "";
        }

        public string Value { get; set; }
    }

    /// <summary>The tool's steps: every step file of the store folder.</summary>
    public class StepEntryAccessor : IStepEntryAccessor
    {
        private readonly string _storeFolder;

        public StepEntryAccessor(string storeFolder)
        {
            _storeFolder = storeFolder;
        }

        public IList<StepEntryInformation> GetToolStepEntries()
        {
            var steps = new List<StepEntryInformation>();
            foreach (string file in Directory.GetFiles(_storeFolder, "*.xml"))
            {
                if (Path.GetFileName(file) == Runner.GlobalFile) continue;
                steps.Add(new StepEntryInformation
                {
                    ParentTaskId = 0,
                    ParentTaskName = Path.GetFileName(Path.GetFullPath(_storeFolder).TrimEnd(Path.DirectorySeparatorChar)),
                    StepStoreEntry = StoreEntry.Open(file, Path.GetFileNameWithoutExtension(file))
                });
            }
            return steps;
        }
    }

    /// <summary>The objects a step exposes, written as they come.</summary>
    public class ExposedObjectsList : IExposedObjectsList
    {
        private readonly TextWriter _output;

        public ExposedObjectsList(TextWriter output)
        {
            _output = output;
            Objects = new List<KeyValuePair<ObjectType, string>>();
        }

        public List<KeyValuePair<ObjectType, string>> Objects { get; private set; }

        public void AddObject(ObjectType objectType, string name, string description)
        {
            Objects.Add(new KeyValuePair<ObjectType, string>(objectType, name));
            _output.WriteLine("output: " + objectType + " " + name + " (" + description + ")");
        }
    }

    public class ExposedPropertiesList : IExposedPropertiesList
    {
        private readonly TextWriter _output;
        private readonly string _prefix;

        public ExposedPropertiesList(TextWriter output, string prefix)
        {
            _output = output;
            _prefix = prefix;
        }

        public void AddProperty(string propertyName)
        {
            _output.WriteLine(_prefix + propertyName);
        }
    }
}
