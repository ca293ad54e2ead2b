using System.Windows.Forms;
using Tool.Helpers;

namespace Tool
{
    /// <summary>
    /// Base of the dialog controllers. A controller shows its form modally with Process and takes
    /// the form's buttons: OK validates the binding object, runs OnOkJob and closes the form with
    /// OK; Apply validates and marks the changes applied; Cancel asks OnCancel; Help opens the
    /// dialog's help topic.
    /// </summary>
    public abstract class Controller
    {
        private BindingObject _bindingObject;
        private BaseForm _form;

        protected Controller(BindingObject bindingObject)
        {
            _bindingObject = bindingObject;
        }

        /// <summary>
        /// True once Apply has succeeded, so a caller knows that changes were kept even when the
        /// dialog is then cancelled.
        /// </summary>
        public bool ChangesApplied { get; protected set; }

        /// <summary>
        /// Shows the dialog; true when it was closed with OK.
        /// </summary>
        public abstract bool Process();

        /// <summary>
        /// Shows <paramref name="form"/> modally, bound to <paramref name="bindingObject"/>.
        /// </summary>
        protected bool Process(BaseForm form, BindingObject bindingObject)
        {
            _form = form;
            _bindingObject = bindingObject;
            form.Controller = this;
            // The designer binds to the type only; the object itself is bound here, unless the
            // form has bound one already.
            if (form.BindingObject.DataSource == null || form.BindingObject.DataSource is System.Type)
            {
                form.BindingObject.DataSource = bindingObject;
            }
            return form.ShowDialog() == DialogResult.OK;
        }

        /// <summary>
        /// The OK button: the binding object must be valid and OnOkJob must succeed before the form
        /// closes with OK; otherwise it stays open.
        /// </summary>
        public virtual void OnOk()
        {
            if (_form != null)
            {
                _form.ValidateChildren();
            }
            bool ok = ValidateWithDialog() && OnOkJob();
            if (_form != null)
            {
                _form.DialogResult = ok ? DialogResult.OK : DialogResult.None;
            }
        }

        /// <summary>
        /// The work that OK does before the form closes; false keeps the form open.
        /// </summary>
        public virtual bool OnOkJob()
        {
            return true;
        }

        /// <summary>
        /// The Apply button: the changes are kept if the binding object is valid.
        /// </summary>
        public virtual bool OnApply()
        {
            if (_form != null)
            {
                _form.ValidateChildren();
            }
            if (!ValidateWithDialog())
            {
                return false;
            }
            ChangesApplied = true;
            return true;
        }

        /// <summary>
        /// The Cancel button; false keeps the form open.
        /// </summary>
        public virtual bool OnCancel()
        {
            return true;
        }

        /// <summary>
        /// The Help button.
        /// </summary>
        public virtual void OnHelp()
        {
        }

        /// <summary>
        /// Opens the help topic.
        /// </summary>
        protected void LaunchHelp(string helpTopic)
        {
            HelpUtilities.LaunchHelp(helpTopic);
        }

        /// <summary>
        /// Validates the binding object and shows its errors; true when it is valid.
        /// </summary>
        protected bool ValidateWithDialog()
        {
            if (_bindingObject == null)
            {
                return true;
            }
            ValidationResult result = _bindingObject.Validate();
            if (!result.IsValid)
            {
                ShowErrors(result);
            }
            return result.IsValid;
        }

        /// <summary>
        /// Shows the messages of an invalid result, one a line.
        /// </summary>
        protected void ShowErrors(ValidationResult result)
        {
            MessageBox.Show(_form, string.Join(System.Environment.NewLine, result.ErrorMessages.ToArray()),
                _form != null ? _form.Text : string.Empty, MessageBoxButtons.OK, MessageBoxIcon.Warning);
        }
    }
}
