// Stand-in for the host's VBScript editor control (TIAPI.VSControls.VBScriptEditor): a plain editor of one
// VBScript function: its name, its text and an optional comment line. The members are the ones the tool calls.
using System.Windows.Forms;

namespace TIAPI.VSControls
{
    public class VBScriptEditor : UserControl
    {
        private readonly TextBox _functionName = new TextBox { Dock = DockStyle.Top };
        private readonly Label _comment = new Label { Dock = DockStyle.Top, AutoSize = true };
        private readonly TextBox _script = new TextBox { Dock = DockStyle.Fill, Multiline = true, ScrollBars = ScrollBars.Both, AcceptsReturn = true, AcceptsTab = true, WordWrap = false };

        public VBScriptEditor()
        {
            Controls.Add(_script);
            Controls.Add(_comment);
            Controls.Add(_functionName);
        }

        public bool CanEditFunctionName
        {
            get { return !_functionName.ReadOnly; }
            set { _functionName.ReadOnly = !value; }
        }

        public string InternalFunctionName
        {
            get { return _functionName.Text; }
            set { _functionName.Text = value; }
        }

        /// <summary>The script is the function's whole body, so no comment line is shown above it.</summary>
        public bool ScriptReturnsWholeBody { get; set; }

        public bool ScriptTextBoxEnabled
        {
            get { return _script.Enabled; }
            set { _script.Enabled = value; }
        }

        public bool ShowComment
        {
            get { return _comment.Visible; }
            set { _comment.Visible = value; }
        }

        public string VbScript
        {
            get { return _script.Text; }
            set { _script.Text = value; }
        }
    }
}
