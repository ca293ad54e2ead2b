using System;
using System.ComponentModel;
using System.Windows.Forms;

namespace Tool
{
    /// <summary>
    /// Base of the tool's dialogs: the bar of buttons at the bottom (OK, Cancel, Apply, Advanced,
    /// Close, Help, as <see cref="Buttons"/> chooses), the BindingObject binding source that the
    /// designer code binds the controls to, and the hand-over of each button to the controller.
    /// </summary>
    public class BaseForm : Form
    {
        public enum ButtonsMode
        {
            OkCancel,
            OkCancelApply,
            OkCancelAdvanced,
            Close
        }

        private IContainer components;
        private FlowLayoutPanel buttonsPanel;
        private ButtonsMode _buttons;
        // Set when a button has already had the controller's leave to close, so that closing the
        // form does not ask the controller a second time.
        private bool _cancelAnswered;
        // Set while the controller is asked; a result that it sets may close the form at once.
        private bool _asking;

        /// <summary>
        /// The binding source of the form's controls; its DataSource is the binding object.
        /// </summary>
        public BindingSource BindingObject;

        protected Button ok;
        protected Button cancel;
        protected Button apply;
        protected Button advanced;
        protected Button close;
        protected Button help;

        public BaseForm()
            : this(null)
        {
        }

        public BaseForm(Controller controller)
        {
            Controller = controller;
            components = new Container();
            BindingObject = new BindingSource(components);

            // Captions come from the language resources where they have an id, else they are the
            // button's name.
            ok = newButton("ok", Language.Text(LanguageConstants.BUTTON_OK), DialogResult.None, delegate { OnOkButton(); });
            cancel = newButton("cancel", Language.Text(LanguageConstants.BUTTON_CANCEL), DialogResult.None, delegate { onCancelClick(); });
            apply = newButton("apply", "apply", DialogResult.None, delegate { OnApplyButton(); });
            advanced = newButton("advanced", Language.Text(LanguageConstants.ADVANCED), DialogResult.None, delegate { OnAdvanced(); });
            close = newButton("close", Language.Text(LanguageConstants.CloseButton), DialogResult.None, delegate { OnCloseButton(); });
            help = newButton("help", "help", DialogResult.None, delegate { OnHelpButton(); });

            buttonsPanel = new FlowLayoutPanel();
            buttonsPanel.Name = "buttonsPanel";
            buttonsPanel.Dock = DockStyle.Bottom;
            buttonsPanel.FlowDirection = FlowDirection.RightToLeft;
            buttonsPanel.Height = 35;
            buttonsPanel.Controls.AddRange(new Control[] { help, close, advanced, apply, cancel, ok });
            Controls.Add(buttonsPanel);

            AcceptButton = ok;
            CancelButton = cancel;
            // The controller decides whether Cancel closes the form; the button closes nothing itself.
            cancel.DialogResult = DialogResult.None;
            StartPosition = FormStartPosition.CenterParent;
            ShowInTaskbar = false;
            Buttons = ButtonsMode.OkCancel;
        }

        private Button newButton(string name, string text, DialogResult result, EventHandler onClick)
        {
            var button = new Button();
            button.Name = name;
            button.Text = text;
            button.DialogResult = result;
            button.Click += onClick;
            return button;
        }

        /// <summary>
        /// The controller that the buttons are handed to.
        /// </summary>
        [Browsable(false), DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public Controller Controller { get; set; }

        /// <summary>
        /// Which buttons the bar shows; Help is always there.
        /// </summary>
        public ButtonsMode Buttons
        {
            get { return _buttons; }
            set
            {
                _buttons = value;
                ok.Visible = value != ButtonsMode.Close;
                cancel.Visible = value != ButtonsMode.Close;
                apply.Visible = value == ButtonsMode.OkCancelApply;
                advanced.Visible = value == ButtonsMode.OkCancelAdvanced;
                close.Visible = value == ButtonsMode.Close;
                if (value == ButtonsMode.Close)
                {
                    AcceptButton = close;
                    CancelButton = close;
                    close.DialogResult = DialogResult.None;
                }
            }
        }

        /// <summary>
        /// Shows again what the binding object holds.
        /// </summary>
        public virtual void RefreshUI()
        {
            BindingObject.ResetBindings(false);
        }

        protected virtual void OnOkButton()
        {
            if (Controller != null)
            {
                Controller.OnOk();
            }
            else
            {
                DialogResult = DialogResult.OK;
            }
        }

        protected virtual void OnCancelButton()
        {
            askController();
        }

        protected virtual void OnCloseButton()
        {
            askController();
        }

        protected virtual void OnApplyButton()
        {
            if (Controller != null && Controller.OnApply())
            {
                RefreshUI();
            }
        }

        protected virtual void OnAdvanced()
        {
        }

        protected virtual void OnHelpButton()
        {
            if (Controller != null)
            {
                Controller.OnHelp();
            }
        }

        private void onCancelClick()
        {
            OnCancelButton();
        }

        /// <summary>
        /// The controller decides whether the form may close; it may also set the result itself
        /// (OK when the user chose to keep the changes).
        /// </summary>
        private void askController()
        {
            _asking = true;
            try
            {
                if (Controller == null || Controller.OnCancel())
                {
                    _cancelAnswered = true;
                    if (DialogResult == DialogResult.None)
                    {
                        DialogResult = DialogResult.Cancel;
                    }
                }
                else
                {
                    DialogResult = DialogResult.None;
                }
            }
            finally
            {
                _asking = false;
            }
        }

        protected override void OnHelpRequested(HelpEventArgs hevent)
        {
            hevent.Handled = true;
            OnHelpButton();
        }

        /// <summary>
        /// Closing the window by its title bar is a Cancel.
        /// </summary>
        protected override void OnFormClosing(FormClosingEventArgs e)
        {
            if (!_asking && !_cancelAnswered && DialogResult != DialogResult.OK && Controller != null && !Controller.OnCancel())
            {
                e.Cancel = true;
            }
            _cancelAnswered = false;
            base.OnFormClosing(e);
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && components != null)
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }
    }
}
