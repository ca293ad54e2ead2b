using System;
using System.Xml.Schema;
using System.Drawing;
using System.Windows.Forms;
using System.ComponentModel;
using Lanrinex;
using talridor.OperationDesigner;
using talridor.TipControl;
using Language=Tool.Language;

namespace Tool.MultipleMessageOutputDataForm
{
	public class MultipleMessageOutputDataForm : MultipleMessageData.MultipleMessageDataForm
	{
		private System.ComponentModel.IContainer components;
        private MultipleMessageOutputDataController DataController
        {
            get
            {
                return this.Controller as MultipleMessageOutputDataController;
            }
        }
        private string _previousSchema = String.Empty;

		public MultipleMessageOutputDataForm(MultipleMessageOutputDataController controller, Guid operationGuid)
            : base(controller, operationGuid)
		{
			InitializeComponent();

            SetBindings();
            dataStructure.Enabled = true;
		}

        private void SetBindings()
        {
            overrideStandardOutput.DataBindings.Add("Checked", BindingObject, "NoDataIsOutputFromThisOperation", true);
            dataStructure.DataBindings.Add("XmlSchemaLargeString", BindingObject, "OutputSchema", true);
            outputDocumentsCheck.DataBindings.Add("Checked", BindingObject, "OutputDocumentsFromMessage", true);
            documentSourceCombo.DataBindings.Add("SelectedItem", BindingObject, "DocumentSource", true);
        }

        protected override void OnLoad()
        {
            UpdateCaptions();
            DataController.OnLoad();
            _previousSchema = dataStructure.XmlSchema;
        }

        protected override void UpdateCaptions()
        {
            dataPage.Text = Language.Text(LanguageConstants.GeneralUpper);
            tipControl.TipText = Language.Text(LanguageConstants.MultipleMessageOutputDataTip);
            overrideStandardOutput.Text = Language.Text(LanguageConstants.OverrideStandardOutput);
            groupBox.Text = Language.Text(LanguageConstants.DataStructureOutput);
            Text = Language.Text(LanguageConstants.MultipleMessageOutputDataCaption);
            dtlControl1.SourcePaneTitle = Language.Text(LanguageConstants.PreviousOperationInputDataMessageOutputs);
            dtlControl1.DestinationPaneTitle = Language.Text(LanguageConstants.DataStructureOutput);
            dataStructure.RootNodeName = Language.Text(LanguageConstants.RootNodeNameForMessagesUpper);
            mappingPage.Text = Language.Text(LanguageConstants.MessageMappingUpper);
            // Document Output
            documentOutput.Text = Language.Text(LanguageConstants.DocumentOutput);
            documentSourceLabel.Text = Language.Text(LanguageConstants.DocumentSource);
            outputDocumentsCheck.Text = Language.Text(LanguageConstants.OutputDocumentsFromMessageDataInstead);
        }

        protected override void OnOkButton()
        {
            ResetMappings();
            DataController.SetXmlMapping();
            DataController.OnOk();
            base.OnOkButton();
        }

        protected override void ResetMappings()
        {
            if (dataStructure.XmlSchema != _previousSchema)
            {
                _previousSchema = dataStructure.XmlSchema;
                DataController.SetMappings();
            }
        }

		#region Windows Form Designer generated code

        protected override void Dispose( bool disposing )
		{
			if( disposing )
			{
				if (components != null) 
				{
					components.Dispose();
				}
			}
			base.Dispose( disposing );
        }

		private void InitializeComponent()
		{
			this.components = new System.ComponentModel.Container();
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
			this.Text = "MultipleMessageOutputDataForm";
		}
		#endregion
	}
}
