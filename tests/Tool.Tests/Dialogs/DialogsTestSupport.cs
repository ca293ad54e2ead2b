using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using TIAPI.StrongTypes;

namespace Tool.Tests.Dialogs
{
    /// <summary>
    /// A store entry kept in memory: fields, the object map and child entries, as the host's store
    /// entries are. A missing field throws as the host's does.
    /// </summary>
    internal class TreeStoreEntry : IStoreEntry, IStoreEntryCleanup, IDisposable
    {
        private readonly Dictionary<string, object> _fields = new Dictionary<string, object>();
        private readonly List<KeyValuePair<Guid, TreeStoreEntry>> _children = new List<KeyValuePair<Guid, TreeStoreEntry>>();

        public void Cleanup() { }
        public void Dispose() { }
        private IObjectMap _objectMap = new Host.ObjectMap();
        private TreeStoreEntry _parent;
        private Guid _searchType;
        private int _searchIndex;
        internal int SaveCount;

        public string Name { get; set; }

        public object GetField(string fieldName)
        {
            object value;
            if (!_fields.TryGetValue(fieldName, out value))
            {
                throw new FieldNotFoundException(fieldName);
            }
            return value;
        }

        public void SetField(string fieldName, object value) { _fields[fieldName] = value; }
        public bool HasField(string fieldName) { return _fields.ContainsKey(fieldName); }
        public IObjectMap GetObjectMapField() { return _objectMap; }
        public void SetObjectMapField(IObjectMap objectMap) { _objectMap = objectMap; }
        public void SaveEntry() { SaveCount++; }

        public IStoreEntry FindFirstChildEntry(Guid entryType)
        {
            _searchType = entryType;
            _searchIndex = 0;
            return FindNextChildEntry();
        }

        public IStoreEntry FindNextChildEntry()
        {
            while (_searchIndex < _children.Count)
            {
                var child = _children[_searchIndex++];
                if (child.Key == _searchType)
                {
                    return child.Value;
                }
            }
            return null;
        }

        public IStoreEntry CreateChildEntry(Guid entryType)
        {
            var child = new TreeStoreEntry { _parent = this };
            _children.Add(new KeyValuePair<Guid, TreeStoreEntry>(entryType, child));
            return child;
        }

        public void DeleteEntry()
        {
            _parent._children.RemoveAll(c => ReferenceEquals(c.Value, this));
        }
    }

    /// <summary>The host's list of the tool's steps.</summary>
    internal class StepAccessor : IStepEntryAccessor
    {
        internal readonly List<StepEntryInformation> Steps = new List<StepEntryInformation>();

        internal void AddStep(string taskName, Guid configurationId, Guid operationId)
        {
            var entry = new TreeStoreEntry();
            entry.SetField("WebServiceID", configurationId);
            entry.SetField("Operation", operationId);
            Steps.Add(new StepEntryInformation { ParentTaskId = Steps.Count + 1, ParentTaskName = taskName, StepStoreEntry = entry });
        }

        public IList<StepEntryInformation> GetToolStepEntries() { return Steps; }
    }

    /// <summary>
    /// Plays the user on modal dialogs: a timer on the UI thread waits for the next expected window
    /// to be the active one, then acts on it (types, clicks, closes). Message boxes are seen by
    /// their caption and answered by closing them with a result.
    /// </summary>
    internal class UserScript : IDisposable
    {
        private readonly Queue<Step> _steps = new Queue<Step>();
        // A thread-pool timer posts each tick to the UI thread: Mono's WinForms timers stop ticking
        // once the parsing progress window's thread has run.
        private readonly Control _marshal = new Control();
        private System.Threading.Timer _timer;
        private DateTime _lastAction = DateTime.Now;
        internal readonly List<string> Seen = new List<string>();
        internal Exception Failure;
        // Windows whose action is still running, as one waits in a dialog it opened.
        private readonly List<Form> _acting = new List<Form>();

        private class Step
        {
            internal Func<Form, bool> Matches;
            internal Action<Form> Act;
            internal string Name;
        }

        internal UserScript()
        {
            Application.ThreadException += onThreadException;
            _marshal.CreateControl();
            _timer = new System.Threading.Timer(delegate
            {
                try
                {
                    _marshal.BeginInvoke((MethodInvoker)delegate { onTick(null, EventArgs.Empty); });
                }
                catch (InvalidOperationException)
                {
                }
            }, null, 150, 150);
        }

        /// <summary>When a window of type T is on top, act on it.</summary>
        internal UserScript On<T>(Action<T> act, Func<T, bool> when = null) where T : Form
        {
            _steps.Enqueue(new Step { Name = typeof(T).Name, Matches = f => f is T && (when == null || when((T)f)), Act = f => act((T)f) });
            return this;
        }

        /// <summary>When a message box is on top, answer it.</summary>
        internal UserScript OnMessageBox(DialogResult answer)
        {
            _steps.Enqueue(new Step { Name = "MessageBox", Matches = isMessageBox, Act = f => { f.DialogResult = answer; f.Close(); } });
            return this;
        }

        /// <summary>When the global settings editor is on top, choose its first configuration and Edit.</summary>
        internal UserScript EditFirstConfiguration()
        {
            return On<Tool.WebServiceConfigurations.WebServiceConfigurationsForm>(f =>
            {
                FormDriver.Find<ListBox>(f, "configurations").SelectedIndex = 0;
                FormDriver.Click(f, "editButton");
            });
        }

        internal bool Done { get { return _steps.Count == 0; } }

        private static bool isMessageBox(Form form)
        {
            return form.GetType().FullName.Contains("MessageBox");
        }

        private void onTick(object sender, EventArgs e)
        {
            if (_steps.Count == 0 || Failure != null)
            {
                return;
            }
            Form top = Application.OpenForms.Cast<Form>().LastOrDefault(f => f.Visible);
            // A window the script does not expect stops the run, so that a test fails instead of
            // waiting for ever.
            if (DateTime.Now - _lastAction > TimeSpan.FromSeconds(60))
            {
                Failure = new TimeoutException("waiting for " + _steps.Peek().Name + "; on top: "
                    + (top == null ? "nothing" : top.GetType().Name + " '" + top.Text + "' " + describe(top)) + "; seen: " + string.Join(", ", Seen));
                foreach (Form open in Application.OpenForms.Cast<Form>().Reverse().ToArray())
                {
                    open.Close();
                }
                return;
            }
            // A window is acted on once per step; the same window may come again for a later step
            // only after something else was on top, or after it stayed open, and not before its
            // last action has ended.
            if (top == null || _acting.Contains(top) || !_steps.Peek().Matches(top))
            {
                return;
            }
            Step step = _steps.Dequeue();
            Seen.Add(step.Name + ":" + top.Text);
            _lastAction = DateTime.Now;
            // The action runs after the tick, from the window's message queue: an action that
            // opens a dialog then leaves the timer free to play the user on that dialog too.
            _acting.Add(top);
            top.BeginInvoke((MethodInvoker)delegate
            {
                try
                {
                    step.Act(top);
                }
                catch (Exception x)
                {
                    Failure = x;
                    top.Close();
                }
                finally
                {
                    _acting.Remove(top);
                }
            });
        }

        private void onThreadException(object sender, System.Threading.ThreadExceptionEventArgs e)
        {
            Failure = e.Exception;
            foreach (Form open in Application.OpenForms.Cast<Form>().Reverse().ToArray())
            {
                open.Close();
            }
        }

        private static string describe(Control control)
        {
            return string.Join(" | ", control.Controls.Cast<Control>().Select(c => c.Text + describe(c)).Where(t => t.Length > 0));
        }

        public void Dispose()
        {
            Application.ThreadException -= onThreadException;
            _timer.Dispose();
            _marshal.Dispose();
        }
    }
}

namespace Tool.Tests.Dialogs
{
    internal static class FormDriver
    {
        /// <summary>The control of that name anywhere on the form.</summary>
        internal static T Find<T>(Control parent, string name) where T : Control
        {
            Control[] found = parent.Controls.Find(name, true);
            if (found.Length == 0)
            {
                throw new InvalidOperationException(name + " not found on " + parent.Name);
            }
            return (T)found[0];
        }

        /// <summary>Clicks the button of that name, as the user does.</summary>
        internal static void Click(Control parent, string name)
        {
            Find<Button>(parent, name).PerformClick();
        }

        internal static void Type(Control parent, string name, string text)
        {
            TextBox box = Find<TextBox>(parent, name);
            box.Focus();
            box.Text = text;
        }
    }
}
