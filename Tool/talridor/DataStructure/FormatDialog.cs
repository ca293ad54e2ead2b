/*
 * Asks for a custom date, time or date-time mask and shows a live sample. The title follows the
 * data type. The text box starts with the current format unless that is the please-select or
 * custom value. Each change re-formats the current time with the mask in the invariant culture. OK
 * and Cancel only set DialogResult, and Result returns the typed text however the dialog closed,
 * so the caller must check the dialog's result before using it.
 */
using System;
using System.Drawing;
using System.Globalization;
using System.Windows.Forms;

namespace talridor.DataStructure
{
    /// <summary>
    /// Asks for a custom date, time or date-time mask, showing the current moment written with
    /// it. Result is the mask when the dialog is closed with OK.
    /// </summary>
    internal class FormatDialog : Form
    {
        private readonly TextBox _mask = new TextBox();
        private readonly Label _sample = new Label();

        public FormatDialog(XmlDataType type, string format)
        {
            // Date and Time have their own titles; any other type gets the date-and-time title.
            Text = type == XmlDataType.Date ? ControllerBase.LanguageProvider.GetStringDefault(LanguageConstants.IDS_WSCT, LanguageConstants.IDS_WSCT_DATEDIALOG_DATEFOR, "<Date format>")
                : type == XmlDataType.Time ? ControllerBase.LanguageProvider.GetStringDefault(LanguageConstants.IDS_WSCT, LanguageConstants.IDS_WSCT_DS_DATEDIALOG_TIMEFOR, "<Time format>")
                : ControllerBase.LanguageProvider.GetStringDefault(LanguageConstants.IDS_WSCT, LanguageConstants.IDS_WSCT_DS_DATEDIALOG_DATETIMEFOR, "<Date and time format>");
            FormBorderStyle = FormBorderStyle.FixedDialog;
            MinimizeBox = false;
            MaximizeBox = false;
            StartPosition = FormStartPosition.CenterParent;
            ClientSize = new Size(360, 130);

            Label maskLabel = new Label { Location = new Point(10, 12), AutoSize = true, Text = ControllerBase.LanguageProvider.GetStringDefault(LanguageConstants.IDS_WSCT, LanguageConstants.IDS_WSCT_DS_DATEDIALOG_MASKLABEL, "<Mask:>") };
            _mask.Location = new Point(120, 10);
            _mask.Width = 230;
            // The placeholder values are not masks, so the box starts empty for them.
            _mask.Text = FormatUtils.IsPleaseSelectValue(format) || FormatUtils.IsCustomValue(format) ? string.Empty : format;
            // Every keystroke re-renders the sample.
            _mask.TextChanged += delegate { ShowSample(); };
            Label sampleLabel = new Label { Location = new Point(10, 45), AutoSize = true, Text = ControllerBase.LanguageProvider.GetStringDefault(LanguageConstants.IDS_WSCT, LanguageConstants.IDS_WSCT_DS_DATEDIALOG_SAMPLELABEL, "<Sample:>") };
            _sample.Location = new Point(120, 45);
            _sample.AutoSize = true;

            Button ok = new Button { DialogResult = DialogResult.OK, Location = new Point(190, 95), Text = ControllerBase.LanguageProvider.GetStringDefault(LanguageConstants.IDS_WSCT, LanguageConstants.IDS_WSCT_OK, "<OK>") };
            Button cancel = new Button { DialogResult = DialogResult.Cancel, Location = new Point(275, 95), Text = ControllerBase.LanguageProvider.GetStringDefault(LanguageConstants.IDS_WSCT, LanguageConstants.IDS_WSCT_CANCEL, "<Cancel>") };
            // Enter closes the dialog with OK and Escape with Cancel.
            AcceptButton = ok;
            CancelButton = cancel;
            Controls.AddRange(new Control[] { maskLabel, _mask, sampleLabel, _sample, ok, cancel });
            // Called once here so that a prefilled mask shows its sample before any typing.
            ShowSample();
        }

        public string Result
        {
            get { return _mask.Text; }
        }

        private void ShowSample()
        {
            try
            {
                // An empty mask is caught here because DateTime.ToString with an empty format
                // falls back to the general format and would show a sample for a mask that does
                // not exist; "HH:mm" shows the hour and minute joined by a colon.
                _sample.Text = _mask.Text.Length == 0 ? string.Empty : DateTime.Now.ToString(_mask.Text, CultureInfo.InvariantCulture);
            }
            catch (FormatException)
            {
                // A mask the formatter rejects blanks the sample instead of raising an error while
                // the user is still typing.
                _sample.Text = string.Empty;
            }
        }
    }
}
