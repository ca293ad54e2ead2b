/*
 * Hosts the DTL mapping control in a dialog with a mapping tab and a documents tab, and passes its
 * events to MessageMappingController. On Load it hides the mapping control behind a wait cursor,
 * sets translated captions and restores the saved layout. It then lets the controller fill the
 * schemas and remove tabs, and shows the control again. On OK it saves the layout, has the
 * controller serialize the transformation, and then runs the controller's OK handling.
 */
using System;
using System.ComponentModel;
using System.Windows.Forms;
using Tool.Resources;
using Cursor = System.Windows.Forms.Cursor;
using Cursors = System.Windows.Forms.Cursors;

namespace Tool.MessageMapping
{
    public class MessageMappingDialog : BaseForm
    {
        private readonly LayoutSettingsManager _layoutSettingsManager;

        private MessageMappingController MappingController
        {
            get { return Controller as MessageMappingController; }
        }

        public MessageMappingDialog(MessageMappingController controller, Guid operationGuid)
        {
            // Created before InitializeComponent, because the designer code configures dtlControl
            // but never constructs it.
            this.dtlControl = new Dtl.Config.Ui.Controls.DtlControl();
            Dtl.Config.Interfaces.IDtlDeprecatedResolver dtlResolver = dtlControl;
            if (dtlResolver != null)
            {
                dtlResolver.Enabled = solvelio.ResolverHelper.IsDTLResolverEnabled();
            }
            InitializeComponent();

            // Set after InitializeComponent. MappingController casts this value and yields null if
            // it is not a MessageMappingController.
            Controller = controller;
            // Given the operation guid so that the saved layout belongs to this operation.
            _layoutSettingsManager = new LayoutSettingsManager(this, operationGuid);
        }

        private void MessageMappingDialog_Load(object sender, EventArgs e)
        {
            // The control stays hidden while schemas load. If OnLoad throws, it stays hidden and
            // the wait cursor remains.
            SetDtlState(false);

            UpdateCaptions();

            _layoutSettingsManager.ApplySavedLayout();

            MappingController.OnLoad();

            SetDtlState(true);
        }

        private void SetDtlState(bool state)
        {
            dtlControl.Visible = state;
            if (!state)
            {
                Cursor = Cursors.WaitCursor;
            }
            else
            {
                Cursor = Cursors.Arrow;
            }
        }

        private void UpdateCaptions()
        {
            Text = Language.Text(LanguageConstants.MessageMapping);
            // Replaces the designer's placeholder tip with translated text.
            tipControl.TipText = Language.Text(LanguageConstants.MessageMappingDocumentsHelp);
            useDocumentFromTaskOrFile.Text = Language.Text(LanguageConstants.MessageMappingDocumentsExternal);
            useDocumentFromPreviousOperation.Text = Language.Text(LanguageConstants.MessageMappingDocumentsInternal);
            mappingTab.Text = Language.Text(LanguageConstants.MessageMappingMappingTab);
            documentsTab.Text = Language.Text(LanguageConstants.MessageMappingDocumentsTab);
            dtlControl.SourcePaneTitle = Language.Text(LanguageConstants.ImportMappingSource);
            dtlControl.DestinationPaneTitle = Language.Text(LanguageConstants.ImportMappingDestination);            
        }

        protected override void OnOkButton()
        {
            // The order matters: the mapping must be written into the binding object before OnOk,
            // since the controller's OnOkJob stores nothing itself.
            _layoutSettingsManager.SaveLayoutSettings();
            MappingController.SetXmlMapping();
            MappingController.OnOk();
        }

        private void radioButton_CheckedChanged(object sender, EventArgs e)
        {
            // Only the previous-operation radio button is wired to this handler.
            MappingController.OnCheckChanged();
        }

        #region Windows Form Designer generated code

        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        protected override void Dispose( bool disposing )
        {
            if( disposing && components != null ) {
                components.Dispose();
            }
            base.Dispose( disposing );
        }
        
        private void InitializeComponent()
        {
            this.tabControl = new System.Windows.Forms.TabControl();
            this.mappingTab = new System.Windows.Forms.TabPage();
            this.documentsTab = new System.Windows.Forms.TabPage();
            this.previousOperationsDocuments = new System.Windows.Forms.ComboBox();
            this.useDocumentFromPreviousOperation = new System.Windows.Forms.RadioButton();
            this.useDocumentFromTaskOrFile = new System.Windows.Forms.RadioButton();
            this.tipControl = new talridor.TipControl.TipControl();
            ((System.ComponentModel.ISupportInitialize)(this.BindingObject)).BeginInit();
            this.tabControl.SuspendLayout();
            this.mappingTab.SuspendLayout();
            this.documentsTab.SuspendLayout();
            this.SuspendLayout();
            // 
            // BindingObject
            // 
            this.BindingObject.DataSource = typeof(MessageMappingBindingObject);
            // 
            // tabControl
            // 
            this.tabControl.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
            | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.tabControl.Controls.Add(this.mappingTab);
            this.tabControl.Controls.Add(this.documentsTab);
            this.tabControl.Location = new System.Drawing.Point(6, 2);
            this.tabControl.Name = "tabControl";
            this.tabControl.SelectedIndex = 0;
            this.tabControl.Size = new System.Drawing.Size(911, 559);
            this.tabControl.TabIndex = 10;
            // 
            // mappingTab
            // 
            this.mappingTab.Controls.Add(this.dtlControl);
            this.mappingTab.Location = new System.Drawing.Point(4, 22);
            this.mappingTab.Name = "mappingTab";
            this.mappingTab.Padding = new System.Windows.Forms.Padding(3);
            this.mappingTab.Size = new System.Drawing.Size(903, 533);
            this.mappingTab.TabIndex = 0;
            this.mappingTab.Text = "<Mapping>";
            this.mappingTab.UseVisualStyleBackColor = true;
            // 
            // dtlControl
            // 
            this.dtlControl.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
            | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.dtlControl.BorderStyle = BorderStyle.FixedSingle;
            {
                System.Xml.Schema.XmlSchemaSet schemaSet = new System.Xml.Schema.XmlSchemaSet
                {
                    CompilationSettings = new System.Xml.Schema.XmlSchemaCompilationSettings {EnableUpaCheck = true}
                };
                this.dtlControl.DestinationSchemaSet = schemaSet;
            }
            this.dtlControl.Location = new System.Drawing.Point(-4, 3);
            this.dtlControl.Name = "dtlControl";
            this.dtlControl.Size = new System.Drawing.Size(897, 508);
            {
                var schemaSet = new System.Xml.Schema.XmlSchemaSet
                {
                    CompilationSettings = new System.Xml.Schema.XmlSchemaCompilationSettings
                    {
                        EnableUpaCheck = true
                    }
                };
                dtlControl.SourceSchemaSet = schemaSet;
            }
            this.dtlControl.TabIndex = 10;
            this.dtlControl.Tip = null;
            this.dtlControl.TipsText = "<Tips>";
            // 
            // documentsTab
            // 
            this.documentsTab.Controls.Add(this.previousOperationsDocuments);
            this.documentsTab.Controls.Add(this.useDocumentFromPreviousOperation);
            this.documentsTab.Controls.Add(this.useDocumentFromTaskOrFile);
            this.documentsTab.Controls.Add(this.tipControl);
            this.documentsTab.Location = new System.Drawing.Point(4, 22);
            this.documentsTab.Name = "documentsTab";
            this.documentsTab.Padding = new System.Windows.Forms.Padding(3);
            this.documentsTab.Size = new System.Drawing.Size(903, 533);
            this.documentsTab.TabIndex = 1;
            this.documentsTab.Text = "<Documents>";
            this.documentsTab.UseVisualStyleBackColor = true;
            // 
            // previousOperationsDocuments
            // 
            this.previousOperationsDocuments.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.previousOperationsDocuments.Enabled = false;
            this.previousOperationsDocuments.FormattingEnabled = true;
            this.previousOperationsDocuments.Location = new System.Drawing.Point(421, 93);
            this.previousOperationsDocuments.Name = "previousOperationsDocuments";
            this.previousOperationsDocuments.Size = new System.Drawing.Size(460, 21);
            this.previousOperationsDocuments.TabIndex = 3;
            // 
            // useDocumentFromPreviousOperation
            // 
            this.useDocumentFromPreviousOperation.AutoSize = true;
            this.useDocumentFromPreviousOperation.Location = new System.Drawing.Point(34, 94);
            this.useDocumentFromPreviousOperation.Name = "useDocumentFromPreviousOperation";
            this.useDocumentFromPreviousOperation.Size = new System.Drawing.Size(381, 17);
            this.useDocumentFromPreviousOperation.TabIndex = 2;
            this.useDocumentFromPreviousOperation.TabStop = true;
            this.useDocumentFromPreviousOperation.Text = "<Use a document from a previous message in this multi-message operation>";
            this.useDocumentFromPreviousOperation.UseVisualStyleBackColor = true;
            this.useDocumentFromPreviousOperation.CheckedChanged += new System.EventHandler(this.radioButton_CheckedChanged);
            // 
            // useDocumentFromTaskOrFile
            // 
            this.useDocumentFromTaskOrFile.AutoSize = true;
            this.useDocumentFromTaskOrFile.Location = new System.Drawing.Point(34, 71);
            this.useDocumentFromTaskOrFile.Name = "useDocumentFromTaskOrFile";
            this.useDocumentFromTaskOrFile.Size = new System.Drawing.Size(297, 17);
            this.useDocumentFromTaskOrFile.TabIndex = 1;
            this.useDocumentFromTaskOrFile.TabStop = true;
            this.useDocumentFromTaskOrFile.Text = "<Use a document from another task step or a file on disk>";
            this.useDocumentFromTaskOrFile.UseVisualStyleBackColor = true;
            // 
            // tipControl
            // 
            this.tipControl.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.tipControl.BackColor = System.Drawing.SystemColors.Control;
            this.tipControl.Location = new System.Drawing.Point(34, 19);
            this.tipControl.Name = "tipControl";
            this.tipControl.Size = new System.Drawing.Size(847, 46);
            this.tipControl.TabIndex = 0;
            this.tipControl.TipText = "<This message consumes a document. The source of this document must be defined.>" +
    "";
            // 
            // MessageMappingDialog
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(920, 598);
            this.Controls.Add(this.tabControl);
            this.Name = "MessageMappingDialog";
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
            this.Text = "<Message Mapping>";
            this.Load += new System.EventHandler(this.MessageMappingDialog_Load);
            this.Controls.SetChildIndex(this.tabControl, 0);
            ((System.ComponentModel.ISupportInitialize)(this.BindingObject)).EndInit();
            this.tabControl.ResumeLayout(false);
            this.mappingTab.ResumeLayout(false);
            this.documentsTab.ResumeLayout(false);
            this.documentsTab.PerformLayout();
            this.ResumeLayout(false);

        }
        
        private System.ComponentModel.IContainer components;
        /// <summary>
        /// Internal so that the controller can reach these controls directly.
        /// </summary>
        internal Dtl.Config.Ui.Controls.DtlControl dtlControl;
        private talridor.TipControl.TipControl tipControl;
        internal RadioButton useDocumentFromPreviousOperation;
        internal RadioButton useDocumentFromTaskOrFile;
        internal ComboBox previousOperationsDocuments;
        internal TabControl tabControl;
        internal TabPage mappingTab;
        internal TabPage documentsTab;
        #endregion
    }
}
