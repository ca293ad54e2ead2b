/*
 * Lets the user edit a single tip text in a multi-line box. The controller builds the form in
 * Process, and the form's Load handler calls back into the controller. The controller then binds
 * the binding object instance to the form's binding source, so the text box's binding reads and
 * writes TipText.
 */
using System;
using System.ComponentModel;
using System.Windows.Forms;
using Tool.Resources;

namespace Tool.InputTipText
{
    #region BindingObject

    public class InputTipTextBindingObject : BindingObject
    {
        public string TipText { get; set; }

        public override object Clone()
        {
            // Only the tip string is copied.
            return new InputTipTextBindingObject {TipText = TipText};
        }
    }

    #endregion BindingObject

    #region Controller

    public class InputTipTextController : Controller
    {
        private InputTipTextBindingObject _bo;
        private InputTipTextForm _form;

        public InputTipTextController(InputTipTextBindingObject bo) : base(bo)
        {
            _bo = bo;
        }

        public void OnLoad()
        {
            // Replaces the type-only DataSource set in InitializeComponent with this instance, so
            // edits in the text box go into _bo.TipText.
            _form.BindingObject.DataSource = _bo;
        }

        // window events 
        public override void OnHelp()
        {
            LaunchHelp(HelpMapping.HelpDir);
        }

        public override bool Process()
        {
            // Must run before the base Process, because OnLoad later dereferences _form.
            _form = new InputTipTextForm(this);

            return Process(_form, _bo);
        }
    }

    #endregion Controller

    #region Form

    public class InputTipTextForm : BaseForm
    {
        private InputTipTextController _controller;
        private System.Windows.Forms.TextBox tipText;

        public InputTipTextForm(InputTipTextController controller) : base(controller)
        {
            InitializeComponent();
            _controller = controller;
            // Runs after InitializeComponent so the translated title replaces the designer's
            // placeholder text.
            applyTranslation();
        }

        private void applyTranslation()
        {
            Text = Language.Text(LanguageConstants.InputTipTextTitle);
        }

        /// <summary>
        /// Wired to Load in InitializeComponent, so binding happens when the form is shown and not
        /// when it is constructed.
        /// </summary>
        private void InputTipTextForm_Load(object sender, EventArgs e)
        {
            _controller.OnLoad();
        }

        #region Windows Form Designer generated code

        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing && components != null)
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// This method is required for Windows Forms designer support.
        /// Do not change the method contents inside the source code editor. The Forms designer might
        /// not be able to load this method if it was changed manually.
        /// </summary>
        private void InitializeComponent()
        {
            this.tipText = new System.Windows.Forms.TextBox();
            ((System.ComponentModel.ISupportInitialize)(this.BindingObject)).BeginInit();
            this.SuspendLayout();
            // 
            // BindingObject
            // 
            this.BindingObject.DataSource = typeof(InputTipTextBindingObject);
            // 
            // tipText
            // 
            this.tipText.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
            | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.tipText.DataBindings.Add(new System.Windows.Forms.Binding("Text", this.BindingObject, "TipText", true));
            this.tipText.Location = new System.Drawing.Point(10, 12);
            this.tipText.Multiline = true;
            this.tipText.MaxLength = 256;
            this.tipText.ScrollBars = ScrollBars.Both;
            this.tipText.AcceptsReturn = true;
            this.tipText.Name = "tipText";
            this.tipText.Size = new System.Drawing.Size(402, 280);
            this.tipText.TabIndex = 8;
            // 
            // InputTipTextForm
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(422, 329);
            this.Controls.Add(this.tipText);
            this.Name = "InputTipTextForm";
            this.Text = "<Tip Text>";
            this.Load += new System.EventHandler(this.InputTipTextForm_Load);
            this.Controls.SetChildIndex(this.tipText, 0);
            ((System.ComponentModel.ISupportInitialize)(this.BindingObject)).EndInit();
            this.ResumeLayout(false);
            this.PerformLayout();
        }

        private System.ComponentModel.IContainer components;
        #endregion
    }

    #endregion
}
