// Stand-in for the host maker's progress dialog (Dtl.Config.Ui.Controls.Forms.ProcessingForm): a small dialog with
// a title, a main label and the current status line, which can be updated while it is shown. "The message is
// stored" when it is updated before the dialog exists, and shown when it opens.
using System.Drawing;
using System.Windows.Forms;

namespace Dtl.Config.Ui.Controls.Forms
{
    public class ProcessingForm : Form
    {
        private readonly Label _mainLabel = new Label();
        private readonly Label _status = new Label();
        private readonly ProgressBar _progress = new ProgressBar();

        public ProcessingForm()
        {
            FormBorderStyle = FormBorderStyle.FixedDialog;
            ControlBox = false;
            StartPosition = FormStartPosition.CenterScreen;
            ClientSize = new Size(360, 90);
            _mainLabel.SetBounds(10, 10, 340, 20);
            _status.SetBounds(10, 35, 340, 20);
            _progress.SetBounds(10, 60, 340, 18);
            _progress.Style = ProgressBarStyle.Marquee;
            Controls.AddRange(new Control[] { _mainLabel, _status, _progress });
        }

        public string FormTitle
        {
            get { return Text; }
            set { Text = value; }
        }

        public string MainLabel
        {
            get { return _mainLabel.Text; }
            set { _mainLabel.Text = value; }
        }

        /// <summary>The status shown when the dialog opens.</summary>
        public string InitialStatus
        {
            get { return _status.Text; }
            set { _status.Text = value; }
        }

        public void UpdateStatus(string status)
        {
            _status.Text = status;
        }
    }
}
