using System;
using System.Collections.Generic;
using System.Windows.Forms;
using Lanrinex;

namespace Tool.HTTPConfiguration
{
    /// <summary>
    /// Before an interrogation replaces a service's operations, checks one by one, with a
    /// progress bar, that none of them is used (the controller's remove check, which shows where
    /// an operation is used). It closes with OK when all are free, else with Cancel.
    /// </summary>
    public class HTTPOperationsUsageProgressForm : Form
    {
        private HTTPWebServiceConfigurationController _controller;
        private List<HttpOperation> _operations;
        private ProgressBar progress;

        public HTTPOperationsUsageProgressForm(HTTPWebServiceConfigurationController controller, IEnumerable<HttpOperation> operations)
        {
            _controller = controller;
            _operations = new List<HttpOperation>(operations);
            progress = new ProgressBar { Name = "progress", Dock = DockStyle.Fill, Maximum = Math.Max(1, _operations.Count) };
            Controls.Add(progress);
            ClientSize = new System.Drawing.Size(360, 30);
            FormBorderStyle = FormBorderStyle.FixedDialog;
            ControlBox = false;
            StartPosition = FormStartPosition.CenterParent;
            Shown += delegate { check(); };
        }

        private void check()
        {
            foreach (HttpOperation operation in _operations)
            {
                if (!_controller.OnSinglePreRemove(operation.GUID))
                {
                    DialogResult = DialogResult.Cancel;
                    return;
                }
                progress.Value = Math.Min(progress.Maximum, progress.Value + 1);
                Application.DoEvents();
            }
            DialogResult = DialogResult.OK;
        }
    }
}
