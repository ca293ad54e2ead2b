using System;
using System.Collections.Generic;
using System.Windows.Forms;
using Lanrinex;
using Tool.DefineMultipleOperation;
using talridor.OperationDesigner;
using Dtl.Shared.DataObjects;
using Dtl.Config.Ui.Infrastructure;
using Tool.DtlMapping;
using System.IO;
using Tool.Helpers;
using Tool.MultipleMessageErrorData;
using Tool.MultipleMessageOutputDataForm;
using Tool.MultipleMessageInputDataForm;
using Tool.MessageMapping;
using System.Xml.Schema;

namespace Tool.DefineMultipleOperation
{
	public partial class DefineMultipleOperationForm : BaseForm
	{
		//Controller of the form
		DefineMultipleOperationController _controller;

		//Layout settings manager, from Dtl.Config.Ui.Infrastructure
		private LayoutSettingsManager _layoutSettingsManager;

		//Path to the schema definition in the SourceElement of DTL transformations, usefull if you need select a information from the schema using XPath
		private const string DEFAULT_DTL_SCHEMA_PATH =
		@"//Elements/SourceElement/Schemas/Schema";

		public DefineMultipleOperationForm(DefineMultipleOperationBindingObject bo, DefineMultipleOperationController controller)
			: base((Controller)controller)
		{
			_controller = controller;

			InitializeComponent();
			Load += new EventHandler(DefineMultipleOperationForm_Load);

			this.nameLabel.Text = Language.Text(LanguageConstants.TCW_Name);
			this.descriptionLabel.Text = Language.Text(LanguageConstants.TCW_Description);
			this.generaltabPage.Text = Language.Text(LanguageConstants.TCW_GeneralTab);
			this.operationstabPage.Text = Language.Text(LanguageConstants.TCW_OperationsTab);
			this.groupBox1.Text = Language.Text(LanguageConstants.TCW_MultipleOperation_OperationsTreeGroupBox);
			this.Text = Language.Text(LanguageConstants.TCW_MultipleOperation_TitleForm);

			//Create a layout settings manager (from Dtl.Config.Ui.Infrastructure)
			// It will load and save the layout settings (size and position of the form) from the Windows Registry
			// SettingsManager is created after InitalizeComponent and before BindingObject is set (otherwise, settings will never be saved,
			//  as BindingObject.CloseMethod is always executed before the Form.Closed method, and triggers the Developer Studio for saving the element)
			_layoutSettingsManager = new LayoutSettingsManager(this, bo.MultipleOperation.GUID);
		}

		/// <summary>
		/// The designer surface is initialised before the operations tree that is shown on it. The
		/// bound design is then read again, as the binding may have set it before the surface was
		/// initialised.
		/// </summary>
		private void operationDesigner_Load(object sender, EventArgs e)
		{
			operationDesigner.Controller.InitializeDesignerSurface();
			operationDesigner.Controller.InitializeOperationsTree();
			operationDesigner.DataBindings["MultipleOperationDesignRoot"].ReadValue();
		}

		private void operationDesigner_ErrorDataClicked(OperationEventArgs e)
		{
			// Error mapping needs a preceding step with a readable source schema and a non-empty
			// mapping; with no preceding step, the request goes ahead.
			if (GetPreviousSchema(e.PreviousOperation) == null && e.PreviousOperation != null 
				|| e.PreviousOperation != null && e.PreviousOperation.MappingXml.Empty == true)
			{
				MessageBox.Show(Language.Text(LanguageConstants.TCWMessages_Tool_DefineMessages_ClientMappingPreviousEmpty),
					this.Text, MessageBoxButtons.OK, MessageBoxIcon.Warning);

				return;
			}

			// The surface's design goes into the bound object before it is cloned, so that the clone
			// holds copies of its operation designs, not the bound project's own objects.
			(BindingObject.DataSource as DefineMultipleOperationBindingObject).RootDesign = operationDesigner.Controller.MultipleOperationDesignRoot;
			// Work on a clone so a cancelled error mapping dialog leaves the bound object
			// untouched; changes are copied back only when Process returns true.
			DefineMultipleOperationBindingObject boPrev = (DefineMultipleOperationBindingObject)(BindingObject.DataSource
				as DefineMultipleOperationBindingObject).Clone();

			// The clone loses the input data structure (see the note in
			// operationDesigner_OutputDataClicked), so it is copied back from the bound object
			// before the dialog opens.
			boPrev.InputData.DataStructureXML = (BindingObject.DataSource as DefineMultipleOperationBindingObject).InputData.DataStructureXML;
			MultipleMessageErrorDataBindingObject bo = 
				new MultipleMessageErrorData.MultipleMessageErrorDataBindingObject(boPrev.ErrorData, boPrev.RootDesign);

			MultipleMessageErrorDataController mappingController =
				new MultipleMessageErrorData.MultipleMessageErrorDataController(bo);

			bo.CurrentOperation = boPrev.MultipleOperation;			
			bo.DesignRoot = boPrev.RootDesign;
			bo.MessageMappingXml = boPrev.MultipleOperation.ErrorMappingXML;
			bo.PreviousOperation = e.PreviousOperation;
			bo.PreviousDtlSchema = GetPreviousSchema(e.PreviousOperation);
			mappingController.OperationGuid = boPrev.MultipleOperation.ErrorData.GUID;

			if (mappingController.Process())
			{
				// Mapped again: no longer drawn as out of date.
				e.Operation.IsDefined = true;
				DefineMultipleOperationBindingObject bo2 = (this.BindingObject.DataSource as DefineMultipleOperationBindingObject);
				boPrev.MultipleOperation.ErrorMappingXML = bo.MessageMappingXml;
				// Copy the model first, then overwrite the error fields, so the copy does not
				// replace the values just set.
				bo2.Model.CopyFrom(boPrev.Model);
				bo2.ErrorData.IsStandardErrorDataOutputOverriden = boPrev.ErrorData.IsStandardErrorDataOutputOverriden;
				bo2.MultipleOperation.ErrorSchema.Value = bo.ErrorSchema.Value;
				bo2.ErrorData.DataStructureXML = boPrev.ErrorData.DataStructureXML;
				bo2.ErrorData.MessageMappingXML = bo.MessageMappingXml.Value;
				bo2.MultipleOperation.ErrorMappingXML = bo.MessageMappingXml;
			}
		}

		private void operationDesigner_InputDataClicked(OperationEventArgs e)
		{
			DefineMultipleOperationBindingObject bo = this.BindingObject.DataSource as DefineMultipleOperationBindingObject;

			bo.RootDesign = operationDesigner.Controller.MultipleOperationDesignRoot;

			MultipleMessageInputDataBindingObject bo2 = new MultipleMessageInputDataBindingObject(bo.InputData);
			MultipleMessageInputDataController mappingController =
				new MultipleMessageInputDataController(bo2);

			bo2.CurrentOperation = bo.MultipleOperation;

			if (mappingController.Process())
			{
				// The mapping form has already written the new structure into InputSchema; a
				// difference from InputData.DataStructureXML means the input structure really
				// changed. Unchanged input leaves every following mapping alone.
				if (bo.MultipleOperation.InputData.DataStructureXML != bo.MultipleOperation.InputSchema.Value)
				{
					bo.MultipleOperation.InputData.DataStructureXML = bo.MultipleOperation.InputSchema.Value;
					(this.BindingObject.DataSource as DefineMultipleOperationBindingObject).MultipleOperation.InputData.DataStructureXML = bo2.InputSchema.Value;

					// Clear the following mappings without asking when nothing depends on the old
					// input (no following steps, empty output and error mappings); otherwise clear
					// only if the user answers Yes. The || short-circuit means the question is
					// shown only when something would be lost.
					if ((e.FollowingOperations.Count > 0
						|| bo.MultipleOperation.OutputMappingXML.Empty == false
						|| bo.MultipleOperation.ErrorMappingXML.Empty == false) == false
						|| MessageBox.Show(Language.Text(LanguageConstants.TCWMessages_Wizard_ClearMapping),
							   this.Text, MessageBoxButtons.YesNo,
							   MessageBoxIcon.Warning) == DialogResult.Yes)
					{
						foreach (talridor.OperationDesigner.Operation operation in e.FollowingOperations)
						{
							operation.IsDefined = false;
						}

						operationDesigner.Controller.OutputData.IsDefined = false;
						operationDesigner.Controller.ErrorData.IsDefined = false;
					}
					else
					{
						//If not wants to clear all the maping, refresh just the Source schema set

						Lanrinex.OperationDesign operationDesign;
						talridor.OperationDesigner.Operation PreviousOperation = null;
						foreach (talridor.OperationDesigner.Operation operation in e.FollowingOperations)
						{
							operationDesign = operation.ToOperationDesign(this.operationDesigner.LANRINEX);
							if (operation.MappingXml.Empty == false)
							{
								refreshSourceSchemaSet(
									PreviousOperation, operation, operationDesign);
							}

							PreviousOperation = operation;
						}
					}

					operationDesigner.Refresh();
				}
			}
			else
			{
				// On cancel, put the stored input structure back into the edit object so the
				// dialog's changes are dropped.
				if (bo.InputData != null)
					bo2.InputSchema.Value = bo.InputData.DataStructureXML;
			}
		}

		/// <summary>
		/// Returns null only when no operation is given; an empty set when the operation has no
		/// mapping or its mapping has no schemas; otherwise the source schema set of its DTL
		/// transformation.
		/// </summary>
		private XmlSchemaSet GetPreviousSchema(talridor.OperationDesigner.Operation operation)
		{
			XmlSchemaSet set = new XmlSchemaSet();
			if (operation == null)
				return null;
			if (operation.MappingXml.Empty == false)
			{
				Transformation transformation = DtlHelper.ReadTransformation(operation.MappingXml);
				if (transformation.SourceElement.Schemas.Count > 0)
					return transformation.SourceElement.SchemaSet;
			}
			return set;
		}

		/// <summary>
		/// Removing a step makes the mappings of every later step invalid, so they are marked
		/// undefined.
		/// </summary>
		private void operationDesigner_OperationRemoved(OperationEventArgs e)
		{
			foreach (talridor.OperationDesigner.Operation operation in e.FollowingOperations)
			{
				operation.IsDefined = false;
			}
		}

		/// <summary>
		/// Runs only when the step structure changed. Steps after the insertion point (all steps
		/// with Id other than -1 when inserted first) are handled in ascending Id order, so that
		/// each refresh sees the step before it.
		/// </summary>
		private void operationDesigner_OperationAdded(OperationEventArgs e)
		{
			if (!e.IsOperationStructureChanged)
				return;

			List<talridor.OperationDesigner.Operation> followingOperations;

			if (e.PreviousOperation == null)
			{
				followingOperations = e.AllOperations.FindAll(
					delegate(talridor.OperationDesigner.Operation o)
					{
						return o.Id != -1;
					});
			}
			else
			{
				followingOperations = e.AllOperations.FindAll(
					delegate(talridor.OperationDesigner.Operation o)
					{
						return o.Id > e.PreviousOperation.Id;
					});
			}

			if (followingOperations.Count == 0)
				return;

			// Subtraction is fine for ordering as long as Ids stay small; large values of opposite
			// sign would overflow.
			followingOperations.Sort(delegate(talridor.OperationDesigner.Operation a, talridor.OperationDesigner.Operation b)
			{
				return a.Id - b.Id;
			});

			talridor.OperationDesigner.Operation previousOperation = e.PreviousOperation;
			foreach (talridor.OperationDesigner.Operation operation in followingOperations)
			{
				// Either mark each following step undefined, or keep its mapping and only rebuild
				// its schema sets from the step before it.
				if (e.ClearMappings)
					operation.IsDefined = false;
				else
				{
					Lanrinex.OperationDesign operationDesign =
						operation.ToOperationDesign(this.operationDesigner.LANRINEX);

					refreshSourceSchemaSet(
						previousOperation, operation, operationDesign);
				}

				previousOperation = operation;
			}
		}

		/// <summary>
		/// Refresh the source schema set of the current operation according to the previous operation's output structure.
		/// It doesn't change the rest of the mapping
		/// </summary>
		/// <param name="previousOperation">Previous operation from the current operation</param>
		/// <param name="operation">Current operation</param>
		/// <param name="operationDesign">Valid OperationDesign of the current operation</param>
		private Transformation refreshSourceSchemaSet(
			talridor.OperationDesigner.Operation previousOperation, talridor.OperationDesigner.Operation operation,
			Lanrinex.OperationDesign operationDesign)
		{
			MessageMappingBindingObject bo;
			DefineMultipleOperationBindingObject boParent;
			if (prepareBindingObject(previousOperation, operation,
					operationDesign, out bo, out boParent) == false)
				return null;

			Transformation transformation = SetupDTL(operation);

			transformation.SourceElement.SchemaSet = MessageMappingHelper.CreateSchemaSet(bo.InputDataAndMessageOutputs,
					 operationDesign, bo.DesignRoot);

			transformation.DestinationElement.SchemaSet = MessageMappingHelper.CreateSchemaSet(bo.MessageInput,
					 operationDesign, bo.DesignRoot);
			
			DtlHelper.WriteTransformation(transformation, operation.MappingXml);

			return transformation;
		}

		private void operationDesigner_DesignLoaded(DesignLoadedEventArgs e)
		{
			foreach (talridor.OperationDesigner.Operation operation in e.Operations)
			{
				SetupDTL(operation);
			}
		}

		private bool prepareBindingObject(
			talridor.OperationDesigner.Operation previousOperation, talridor.OperationDesigner.Operation operation,
			Lanrinex.OperationDesign operationDesign,
			out MessageMappingBindingObject bo, out DefineMultipleOperationBindingObject boParent)
		{
			XmlSchemaSet prevSchema = GetPreviousSchema(previousOperation);
			// Refuse only when the preceding step has no schema and the current step has no
			// mapping yet; a step that already has a mapping may still be opened.
			if (previousOperation != null && IsMappingPresent(prevSchema) == false
				&& operation.MappingXml.Empty)
			{
				MessageBox.Show(Language.Text(LanguageConstants.TCWMessages_Tool_DefineMessages_ClientMappingPreviousEmpty),
					this.Text, MessageBoxButtons.OK, MessageBoxIcon.Warning);

				bo = null;
				boParent = null;
				return false;
			}

			boParent = this.BindingObject.DataSource as DefineMultipleOperationBindingObject;
			boParent.RootDesign = operationDesigner.Controller.MultipleOperationDesignRoot;

			bo = new MessageMappingBindingObject();
			bo.MultipleMessageInputData = boParent.InputData;
			bo.CurrentOperation = operation;
			bo.CurrentOperationDesign = operationDesign;

			// This overrides the InputData set a few lines above; the value taken from
			// MultipleOperation is the one that stays.
			bo.MultipleMessageInputData = boParent.MultipleOperation.InputData;
			bo.DesignRoot = boParent.RootDesign;
			bo.PreviousOperation = previousOperation;
			bo.PreviousDtlSchema = GetPreviousSchema(previousOperation);
			return true;
		}

		/// <summary>
		/// True only for a set that is non-null and holds at least one schema.
		/// </summary>
		private bool IsMappingPresent(XmlSchemaSet set)
		{
			if (set == null || set.Count == 0)
				return false;
			return true;
		}

		private void operationDesigner_OperationClicked(OperationEventArgs e)
		{
			MessageMappingBindingObject bo = null;
			DefineMultipleOperationBindingObject boParent = null;
			if (prepareBindingObject(e.PreviousOperation, e.Operation,
					e.OperationDesign, out bo, out boParent) == false)
				return;

			MessageMappingController mappingController =
				new MessageMappingController(bo);

			mappingController.OperationGuid = e.Operation.OperationDesign.GUID;

			if (mappingController.Process())
			{
				e.Operation.IsDefined = true;
				bo.DesignRoot = operationDesigner.Controller.MultipleOperationDesignRoot;
				boParent.RootDesign = operationDesigner.Controller.MultipleOperationDesignRoot;
			}
		}

		private XmlSchemaSet GetPreviousSchemaSet(talridor.OperationDesigner.Operation previousOperation)
		{
			XmlSchemaSet set = null;

			if (previousOperation != null)
			{
				set = DtlHelper.ReadTransformation(previousOperation.MappingXml).SourceElement.SchemaSet;
			}

			return set;
		}

		/// <summary>
		/// Steps without a mapping get a default transformation, so callers always receive one.
		/// </summary>
		private Transformation SetupDTL(talridor.OperationDesigner.Operation operation)
		{
			if (operation.MappingXml.Empty)
				return Transformation.CreateDefault();

			return DtlHelper.ReadTransformation(operation.MappingXml);
		}

		private void operationDesigner_OutputDataClicked(OperationEventArgs e)
		{
			XmlSchemaSet prevSchema = GetPreviousSchema(e.PreviousOperation);
			// Same rule as for error data: a preceding step must provide a schema before output
			// mapping can start.
			if (IsMappingPresent(prevSchema) == false && e.PreviousOperation != null)
			{
				MessageBox.Show(Language.Text(LanguageConstants.TCWMessages_Tool_DefineMessages_ClientMappingPreviousEmpty),
					this.Text, MessageBoxButtons.OK, MessageBoxIcon.Warning);

				return;
			}

			// As for error data, the surface's design goes into the bound object before the clone.
			(this.BindingObject.DataSource as DefineMultipleOperationBindingObject).RootDesign = operationDesigner.Controller.MultipleOperationDesignRoot;
			// Cloned so that cancelling the output mapping dialog leaves the bound data unchanged.
			DefineMultipleOperationBindingObject boParent = (DefineMultipleOperationBindingObject)(this.BindingObject.DataSource
				as DefineMultipleOperationBindingObject).Clone();

			MultipleMessageOutputDataBindingObject bo = new MultipleMessageOutputDataBindingObject(boParent.OutputData,
					boParent.RootDesign);
			MultipleMessageOutputDataController mappingController =
				new MultipleMessageOutputDataController(bo);

			//Cloning falls messing up datastructure in inputdata.
			//Means that bobarent.RootDesign.InputData.DataStructure will clone fine along with bobarent, but then remain empty
			//Input request structure on response mapping form will thus disappear. But name in the window is displayed after cloning.
			//Here workaround is such that, the inputdata is set right before the mapping form is opened.
			boParent.InputData.DataStructureXML = (this.BindingObject.DataSource as DefineMultipleOperationBindingObject).InputData.DataStructureXML;

			bo.CurrentOperation = boParent.MultipleOperation;

			bo.DesignRoot = boParent.RootDesign;

			bo.MessageMappingXml = boParent.MultipleOperation.OutputMappingXML;

			bo.PreviousOperation = e.PreviousOperation;
			bo.PreviousDtlSchema = GetPreviousSchema(e.PreviousOperation);

			mappingController.OperationGuid = boParent.MultipleOperation.OutputData.GUID;
			if (mappingController.Process())
			{
				e.Operation.IsDefined = true;
				boParent.MultipleOperation.OutputMappingXML = bo.MessageMappingXml;
				boParent.MultipleOperation.OutputData.DataStructureXML = bo.OutputSchema.Value;
				(this.BindingObject.DataSource as DefineMultipleOperationBindingObject)
					.Model.CopyFrom(boParent.Model);
				(this.BindingObject.DataSource as DefineMultipleOperationBindingObject)
					.MultipleOperation.OutputMappingXML = bo.MessageMappingXml;
				(this.BindingObject.DataSource as DefineMultipleOperationBindingObject)
					.MultipleOperation.OutputSchema.Value = bo.OutputSchema.Value;
			}
		}

		protected override void OnOkButton()
		{
			CallOnOk();
		}

		public void CallOnOk()
		{
			DefineMultipleOperationBindingObject bo = this.BindingObject.DataSource as DefineMultipleOperationBindingObject;
			// Keep the existing RootDesign when the designer has none, so a null never overwrites
			// it.
			if (operationDesigner.Controller.MultipleOperationDesignRoot != null)
			{
				bo.RootDesign = operationDesigner.Controller.MultipleOperationDesignRoot;
			}

			//Save the current form layout in the settings
			_layoutSettingsManager.SaveLayoutSettings();

			base.OnOkButton();
		}

		private void DefineMultipleOperationForm_Load(object sender, EventArgs e)
		{
			//Load and apply the saved layout from the settings (it has to be called after InitializeComponent)
			_layoutSettingsManager.ApplySavedLayout();
		}
	}
}
