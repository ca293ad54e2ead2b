/*
 * A user control with two grids that list and edit operations: the top grid shows the built-in
 * operations of the current web service (HTTP or WSDL), and the bottom grid shows the project's
 * user-defined multiple operations. Button handlers read the WebService property at click time,
 * change its operation lists directly, and then raise the matching event so the host can react.
 * The Pre* events are raised before a change, and a handler can veto it through the event args.
 * After each change, RefreshUI rebinds both grids. The host must set WebService and the two data
 * source properties before the buttons are used.
 */
#region Using Directives

using System;
using System.Collections.Generic;
using System.Windows.Forms;
using System.Linq;

using Lanrinex;
using Lanrinex.Exceptions;
using Tool.DefineMultipleOperation;
using Tool.Helpers;
using Tool.Properties;
using Tool.TestWebServiceConfiguration;

#endregion

namespace Tool.Controls
{
	public partial class Operations :
		UserControl
	{
		#region Event handling

		/// <summary>
		/// Plain events are raised after a click has been handled, including cases where nothing
		/// changed because no row was selected.
		/// </summary>
		public event EventHandler SingleEdit;
		public event EventHandler SingleAdd;
		public event EventHandler SingleRemove;
		public event EventHandler SingleTest;
		public event EventHandler SingleAllowAll;
		public event EventHandler SingleHideAll;
		/// <summary>
		/// Raised after the user confirms a delete and before the item leaves the list; setting
		/// CancelRemove on the args keeps the operation.
		/// </summary>
		public event PreRemoveEventHandler SinglePreRemove;
		/// <summary>
		/// Raised while the Available checkbox is being validated; setting CancelStateChange
		/// reverts the checkbox and cancels the edit.
		/// </summary>
		public event PreAvailableChangeEventHandler SinglePreAvailableChange;
		public event EventHandler MultipleEdit;
		public event EventHandler MultipleAdd;
		public event EventHandler MultipleRemove;
		public event EventHandler MultipleTest;
		public event EventHandler MultipleAllowAll;
		public event EventHandler MultipleHideAll;
		public event PreRemoveEventHandler MultiplePreRemove;
		/// <summary>
		/// Uses PreRemoveEventArgs with Guid.Empty because the request covers every multiple
		/// operation rather than one.
		/// </summary>
		public event PreRemoveEventHandler MultiplePreHideAll;
		public event PreAvailableChangeEventHandler MultiplePreAvailableChange;

		#endregion

		/// <summary>
		/// Chooses which single-operation buttons updateUI shows; the Copy button is governed
		/// separately by SingleCopyVisible.
		/// </summary>
		private SingleOperationButtons _singleButtons;
		/// <summary>
		/// Holds the cloned binding object only while editMultiple's dialog runs; it is null at all
		/// other times.
		/// </summary>
		private DefineMultipleOperationBindingObject _operationBo;
		public enum SingleOperationButtons
		{
			All,
			HideAllowTest,
			HideAllowTestEdit
		}

		/// <summary>
		/// Must run InitializeComponent first, because the controls whose placeholder texts are
		/// replaced with localized strings are created there.
		/// </summary>
		public Operations()
		{
			InitializeComponent();

			singleNameColumn.HeaderText = Language.Text( LanguageConstants.LABEL_NAME );
			singleAvailableColumn.HeaderText = Language.Text( LanguageConstants.LABEL_AVAILABLE );
			multipleNameColumn.HeaderText = Language.Text( LanguageConstants.LABEL_NAME );
			multipleAvailableColumn.HeaderText = Language.Text( LanguageConstants.LABEL_AVAILABLE );

			editSingle.Text = Language.Text( LanguageConstants.BUTTON_EDIT );
			removeSingle.Text = Language.Text( LanguageConstants.BUTTON_REMOVE );
			addSingle.Text = Language.Text( LanguageConstants.BUTTON_ADD );
			hideAllSingle.Text = Language.Text( LanguageConstants.BUTTON_HIDE_ALL );
			allowAllSingle.Text = Language.Text( LanguageConstants.BUTTON_ALLOW_ALL );
			testAllSingle.Text = Language.Text( LanguageConstants.BUTTON_TEST );
			copySingle.Text = Language.Text( LanguageConstants.BUTTON_COPY );

			editMultiple.Text = Language.Text( LanguageConstants.BUTTON_EDIT );
			removeMultiple.Text = Language.Text( LanguageConstants.BUTTON_REMOVE );
			addMultiple.Text = Language.Text( LanguageConstants.BUTTON_ADD );
			hideAllMultiple.Text = Language.Text( LanguageConstants.BUTTON_HIDE_ALL );
			allowAllMultiple.Text = Language.Text( LanguageConstants.BUTTON_ALLOW_ALL );
			testMultiple.Text = Language.Text( LanguageConstants.BUTTON_TEST );
			copyMultiple.Text = Language.Text( LanguageConstants.BUTTON_COPY );

			userDefinedGroup.Text = Language.Text( LanguageConstants.LABEL_MULTIPLE_OPERATION );
			singleGroup.Text = Language.Text( LanguageConstants.LABEL_SINGLE_OPERATION );
		}

		/// <summary>
		/// Passing true tells each grid that the schema may have changed as well as the values, so
		/// both lists are re-read after handlers change the model outside the binding sources.
		/// </summary>
		public void RefreshUI()
		{
			singleOperationBindingSource.ResetBindings( true );
			multipleOperationBindingSource.ResetBindings( true );
		}

		#region Properties

		/// <summary>
		/// Returns -1 when the grid has no current row; callers use the row index directly as a
		/// position in the matching operations list.
		/// </summary>
		public int SingleSelectedIndex
		{
			get
			{
				if ( singleOperations.CurrentRow == null )
					return -1;
				return singleOperations.CurrentRow.Index;
			}
		}

		public int MultipleSelectedIndex
		{
			get
			{
				if ( multipleOperations.CurrentRow == null )
					return -1;
				return multipleOperations.CurrentRow.Index;
			}
		}

		public object SingleOperationDataSource
		{
			get
			{
				return singleOperationBindingSource.DataSource;
			}
			// Assigning DBNull.Value is ignored, so the existing source stays bound.
			set
			{
				if ( DBNull.Value == value )
					return;
				singleOperationBindingSource.DataSource = value;
				singleOperationBindingSource.ResetBindings( true );
				singleOperations.DataSource = singleOperationBindingSource;
			}
		}

		public object MultipleOperationDataSource
		{
			get
			{
				return multipleOperationBindingSource.DataSource;
			}
			set
			{
				if ( DBNull.Value == value )
					return;
				multipleOperationBindingSource.DataSource = value;
				// Unlike the single setter, this one does not call ResetBindings; the grid
				// refreshes on the next RefreshUI.
				multipleOperations.DataSource = multipleOperationBindingSource;
			}
		}

		public string SingleGroupName
		{
			get
			{
				return singleGroup.Text;
			}
			set
			{
				singleGroup.Text = value;
			}
		}

		public string SingleTipText
		{
			get
			{
				return tipControl1.TipText;
			}
			set
			{
				tipControl1.TipText = value;
			}
		}

		public string MultipleTipText
		{
			get
			{
				return tipControl2.TipText;
			}
			set
			{
				tipControl2.TipText = value;
			}
		}

		public SingleOperationButtons SingleButtons
		{
			get
			{
				return _singleButtons;
			}
			// The visibility change takes effect immediately on assignment rather than waiting for
			// a refresh.
			set
			{
				_singleButtons = value;
				updateUI();
			}
		}

		public bool SingleCopyVisible
		{
			get
			{
				return copySingle.Visible;
			}
			set
			{
				copySingle.Visible = value;
			}
		}

		/// <summary>
		/// HideAllowTest has no branch of its own and falls through to the final else, which leaves
		/// only Hide all, Allow all and Test visible; HideAllowTestEdit also shows Edit.
		/// </summary>
		private void updateUI()
		{
			if ( _singleButtons == SingleOperationButtons.All )
			{
				addSingle.Visible = true;
				editSingle.Visible = true;
				removeSingle.Visible = true;
				hideAllSingle.Visible = true;
				allowAllSingle.Visible = true;
				testAllSingle.Visible = true;
			}
			else if ( _singleButtons == SingleOperationButtons.HideAllowTestEdit )
			{
				addSingle.Visible = false;
				editSingle.Visible = true;
				removeSingle.Visible = false;
				hideAllSingle.Visible = true;
				allowAllSingle.Visible = true;
				testAllSingle.Visible = true;
			}
			else
			{
				addSingle.Visible = false;
				editSingle.Visible = false;
				removeSingle.Visible = false;
				hideAllSingle.Visible = true;
				allowAllSingle.Visible = true;
				testAllSingle.Visible = true;
			}
		}

		#endregion

		#region Single Operation Event Handling

		private void editSingle_Click( object sender, EventArgs e )
		{
			if ( SingleEdit != null )
				SingleEdit( sender, e );
		}

		/// <summary>
		/// The row index selects from whichever list matches the concrete service type; the
		/// confirmation dialog comes before the veto event, so handlers only see removals the user
		/// has accepted.
		/// </summary>
		private void removeSingle_Click( object sender, EventArgs e )
		{
			int index = SingleSelectedIndex;
			if ( index >= 0 )
			{
				HttpWebService httpWs = WebService as HttpWebService;
				WsdlWebService wsdlWs = WebService as WsdlWebService;
				if ( httpWs != null && index < httpWs.Operations.Count )
				{
					HttpOperation ho = httpWs.Operations[index];
					if ( DialogHelper.DeleteSingleOperationMessage( ho.Name ) == DialogResult.Yes )
					{
						PreRemoveEventArgs args = new PreRemoveEventArgs( ho.GUID );
						if ( SinglePreRemove != null )
							SinglePreRemove( sender, args );
						if ( !args.CancelRemove )
							httpWs.Operations.RemoveAt( index );
					}
				}
				else if ( wsdlWs != null && index < wsdlWs.Operations.Count )
				{
					WsdlOperation wo = wsdlWs.Operations[index];
					if ( DialogHelper.DeleteSingleOperationMessage( wo.Name ) == DialogResult.Yes )
					{
						PreRemoveEventArgs args = new PreRemoveEventArgs( wo.GUID );
						if ( SinglePreRemove != null )
							SinglePreRemove( sender, args );
						if ( !args.CancelRemove )
							wsdlWs.Operations.RemoveAt( index );
					}
				}
				else
					DialogHelper.SelectOperationMessage();
			}
			else
				DialogHelper.SelectOperationMessage();

			// SingleRemove and the refresh happen on every path, including a declined dialog, a
			// veto and a missing selection.
			if ( SingleRemove != null )
				SingleRemove( sender, e );
			RefreshUI();
		}

		/// <summary>
		/// Resolves the selected row to an HttpOperation or a WsdlOperation and hands it to OnTest
		/// as the default operation; SingleTest is raised even when nothing was tested.
		/// </summary>
		private void testSingle_Click( object sender, EventArgs e )
		{
			int index = SingleSelectedIndex;
			if ( index >= 0 && WebService != null )
			{
				Operation singleop = null;
				HttpWebService httpWs = WebService as HttpWebService;
				WsdlWebService wsdlWs = WebService as WsdlWebService;
				if ( httpWs != null && index < httpWs.Operations.Count )
					singleop = httpWs.Operations[index];
				else if ( wsdlWs != null && index < wsdlWs.Operations.Count )
					singleop = wsdlWs.Operations[index];

				if ( singleop != null )
					OnTest( singleop );
				else
					DialogHelper.SelectOperationMessage();
			}
			else
				DialogHelper.SelectOperationMessage();

			if ( SingleTest != null )
				SingleTest( sender, e );
		}

		private void addSingle_Click( object sender, EventArgs e )
		{
			if ( SingleAdd != null )
				SingleAdd( sender, e );
			RefreshUI();
		}

		/// <summary>
		/// Sets Available on every operation of the current service. If the service is neither HTTP
		/// nor WSDL, nothing changes, but SingleAllowAll still fires.
		/// </summary>
		private void allowAllSingle_Click( object sender, EventArgs e )
		{
			HttpWebService httpWs = WebService as HttpWebService;
			WsdlWebService wsdlWs = WebService as WsdlWebService;
			if ( httpWs != null )
				foreach ( HttpOperation op in httpWs.Operations )
					op.Available = true;
			else if ( wsdlWs != null )
				foreach ( WsdlOperation op in wsdlWs.Operations )
					op.Available = true;

			if ( SingleAllowAll != null )
				this.SingleAllowAll( sender, e );
			RefreshUI();
		}

		private void hideAllSingle_Click( object sender, EventArgs e )
		{
			HttpWebService httpWs = WebService as HttpWebService;
			WsdlWebService wsdlWs = WebService as WsdlWebService;
			if ( httpWs != null )
				foreach ( HttpOperation op in httpWs.Operations )
					op.Available = false;
			else if ( wsdlWs != null )
				foreach ( WsdlOperation op in wsdlWs.Operations )
					op.Available = false;

			if ( SingleHideAll != null )
				this.SingleHideAll( sender, e );
			RefreshUI();
		}

		#endregion

		#region User-Defined Operation Event Handling

		/// <summary>
		/// Edits a clone of the selected operation, so cancelling the dialog leaves the original
		/// untouched. Only when Process returns true is the edited model copied into the project.
		/// </summary>
		private void editMultiple_Click( object sender, EventArgs e )
		{
			int index = MultipleSelectedIndex;
			if ( index >= 0 && index < WebService.Project.MultipleOperations.Count )
			{
				MultipleOperation origOp = WebService.Project.MultipleOperations[index];
				_operationBo = (DefineMultipleOperationBindingObject)
					new DefineMultipleOperationBindingObject( origOp ).Clone();
				DefineMultipleOperationController controller
					= new DefineMultipleOperationController( _operationBo );
				if ( controller.Process() )
				{
					WebService.Project.CopyFrom( _operationBo.Model );
					// Replaces the project's entry with the same GUID as this control's WebService
					// by the instance held here, so the project refers to this object after the
					// edit.
					WebService ws = WebService.Project.WebServices.FirstOrDefault<WebService>( ws1 => ws1.GUID == WebService.GUID );
					WebService.Project.WebServices.Remove( ws );
					WebService.Project.WebServices.Add( WebService );
				}
				_operationBo = null;
			}
			else
				DialogHelper.SelectOperationMessage();

			if ( MultipleEdit != null )
				MultipleEdit( sender, e );
			RefreshUI();
		}

		/// <summary>
		/// Validates the Name and Available state in a single operation.
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="e"></param>
		private void singleOperations_CellValidating( object sender, DataGridViewCellValidatingEventArgs e )
		{

			// Column 1 is the Available checkbox and column 0 is Name, following the order of the
			// designer's Columns.AddRange.
			if ( e.ColumnIndex == 1 )
			{
				int index = SingleSelectedIndex;
				if ( index >= 0 )
				{
					HttpWebService httpWs = WebService as HttpWebService;
					WsdlWebService wsdlWs = WebService as WsdlWebService;
					if ( httpWs != null && index < httpWs.Operations.Count )
					{
						HttpOperation ho = httpWs.Operations[index];
						if ( SinglePreAvailableChange != null )
						{
							bool requestedValue = ( bool )e.FormattedValue;
							PreAvailableChangeEventArgs args =
								new PreAvailableChangeEventArgs( ho.GUID, ( bool )e.FormattedValue );
							SinglePreAvailableChange( sender, args );
							if ( args.CancelStateChange )
							{
								e.Cancel = true;
								// Cancelling validation alone would keep the cell in edit mode
								// with the requested value, so the cell is set back; for example,
								// ticking to true and being vetoed writes false.
								singleOperations.CurrentCell.Value = !requestedValue;
								return;
							}
						}
					}
					else if ( wsdlWs != null && index < wsdlWs.Operations.Count )
					{
						WsdlOperation wo = wsdlWs.Operations[index];
						if ( SinglePreAvailableChange != null )
						{
							bool requestedValue = ( bool )e.FormattedValue;
							PreAvailableChangeEventArgs args =
								new PreAvailableChangeEventArgs( wo.GUID, ( bool )e.FormattedValue );
							SinglePreAvailableChange( sender, args );
							if ( args.CancelStateChange )
							{
								e.Cancel = true;
								singleOperations.CurrentCell.Value = !requestedValue;
								return;
							}
						}
					}
				}
			}

			if ( e.ColumnIndex == 0 )
			{
				int index = SingleSelectedIndex;
				Operation curop = null;
				if ( index >= 0 )
				{
					HttpWebService httpWs = WebService as HttpWebService;
					WsdlWebService wsdlWs = WebService as WsdlWebService;
					if ( httpWs != null && index < httpWs.Operations.Count )
						curop = httpWs.Operations[index];
					else if ( wsdlWs != null && index < wsdlWs.Operations.Count )
						curop = wsdlWs.Operations[index];
					if ( curop != null )
					{
						// The name format is checked first, and only the first error message is
						// shown; e.Cancel keeps the user in the cell until a valid name is
						// entered.
						ValidationResult result = ValidationHelper.ValidateOperationOrParameterName(
							e.FormattedValue.ToString(), Language.Text( LanguageConstants.MSG_OPERATION_PARAM_NAME, e.FormattedValue.ToString() ) );
						if ( !result.IsValid )
						{
							MessageBox.Show( result.ErrorMessages[0], Language.Text( LanguageConstants.INFORMATION_WARNING ),
								MessageBoxButtons.OK, MessageBoxIcon.Error );
							e.Cancel = true;
							return;
						}
						try
						{
							// The name is written to the model during validation, before the grid
							// commits its own value; the setter throws OperationNameInUse when
							// another operation already has the name.
							curop.Name = e.FormattedValue.ToString();
						}
						catch ( OperationNameInUse )
						{
							MessageBox.Show( Language.Text( LanguageConstants.ERROR_NAME_EXISTS, e.FormattedValue ),
								Language.Text( LanguageConstants.INFORMATION_WARNING ),
								MessageBoxButtons.OK, MessageBoxIcon.Error );
							e.Cancel = true;
						}
					}
				}
			}
		}

		/// <summary>
		/// Validates the Name and Available state in an operation created by the Tool.
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="e"></param>
		private void multipleOperations_CellValidating( object sender, DataGridViewCellValidatingEventArgs e )
		{
			// The veto path mirrors the single grid, except that the row index goes straight into
			// the project's MultipleOperations list.
			if ( e.ColumnIndex == 1 )
			{
				int index = MultipleSelectedIndex;
				if ( index >= 0 )
				{
					MultipleOperation mo = WebService.Project.MultipleOperations[index];
					if ( MultiplePreAvailableChange != null )
					{
						bool requestedValue = ( bool )e.FormattedValue;
						PreAvailableChangeEventArgs args =
							new PreAvailableChangeEventArgs( mo.GUID, ( bool )e.FormattedValue );
						MultiplePreAvailableChange( sender, args );
						if ( args.CancelStateChange )
						{

							e.Cancel = true;
							multipleOperations.CurrentCell.Value = !requestedValue;
							return;
						}
					}
				}
			}

			if ( e.ColumnIndex == 0 )
			{
				int index = MultipleSelectedIndex;
				if ( index >= 0 && WebService != null
					&& WebService.Project.MultipleOperations.Count > 0 )
				{
					MultipleOperation mo = WebService.Project.MultipleOperations[index];
					string oldName = mo.Name;
					string newName = e.FormattedValue.ToString();
					// An empty entry leaves the old name in place, and the existing name is still
					// validated. A non-empty name is tried on the model first and restored to
					// oldName if ValidationHelper rejects it.
					if ( newName != String.Empty )
						mo.Name = newName;
					ValidationResult result = ValidationHelper.ValidateOperationNameValidationResult( mo );
					if ( !result.IsValid )
					{
						mo.Name = oldName;
						MessageBox.Show( result.ErrorMessages[0], Language.Text( LanguageConstants.INFORMATION_WARNING ),
							MessageBoxButtons.OK, MessageBoxIcon.Error );
						e.Cancel = true;
					}
				}
			}
		}

		/// <summary>
		/// Answering No returns at once without raising MultipleRemove or refreshing. A veto from
		/// MultiplePreRemove still reaches both.
		/// </summary>
		private void removeMultiple_Click( object sender, EventArgs e )
		{
			int index = MultipleSelectedIndex;
			if ( index >= 0 && index < WebService.Project.MultipleOperations.Count )
			{
				MultipleOperation mo = WebService.Project.MultipleOperations[index];
				if ( DialogHelper.DeleteMultipleOperationMessage( mo.Name ) == DialogResult.Yes )
				{
					PreRemoveEventArgs args = new PreRemoveEventArgs( mo.GUID );
					if ( MultiplePreRemove != null )
						MultiplePreRemove( sender, args );
					if ( !args.CancelRemove )
						WebService.Project.MultipleOperations.RemoveAt( index );
				}
				else
					return;
			}
			else
				DialogHelper.SelectOperationMessage();

			if ( MultipleRemove != null )
				MultipleRemove( sender, e );
			RefreshUI();
		}

		/// <summary>
		/// The new operation is put into the project list before the dialog runs and is taken out
		/// again if Process returns false or throws. OperationNameInUse from any step shows its
		/// message and skips MultipleAdd and the refresh.
		/// </summary>
		private void addMultiple_Click( object sender, EventArgs e )
		{
			MultipleOperation op = WebService.Project.CreateMultipleOperation( WebService.Project.GUID );

			try
			{
				DefineMultipleOperationController controller
					= new DefineMultipleOperationController( new DefineMultipleOperationBindingObject( op ) );
				bool addSucceeded = false;
				try
				{
					WebService.Project.MultipleOperations.Add( op );
					if ( controller.Process() )
					{
						// On success, the entry added before Process is removed by GUID and op is
						// appended again, so it sits at the end of the list.
						RemoveOperationByGUID( op.GUID );
						WebService.Project.MultipleOperations.Add( op );
						addSucceeded = true;
					}
				}
				finally
				{
					if ( !addSucceeded )
						RemoveOperationByGUID( op.GUID );
				}
			}
			catch ( OperationNameInUse OperationNameInUseEx )
			{
				MessageBox.Show( OperationNameInUseEx.Message, Language.Text( LanguageConstants.INFORMATION_WARNING ),
					MessageBoxButtons.OK, MessageBoxIcon.Error );
				return;
			}
			GC.Collect();

			if ( MultipleAdd != null )
				MultipleAdd( sender, e );
			RefreshUI();
		}

		/// <summary>
		/// Removes only the first operation whose GUID matches; if none matches, the list is left
		/// unchanged.
		/// </summary>
		private void RemoveOperationByGUID( Guid guid )
		{
			MultipleOperation toRemove = null;
			foreach ( MultipleOperation op in WebService.Project.MultipleOperations )
			{
				if ( op.GUID == guid )
				{
					toRemove = op;
					break;
				}
			}
			if ( toRemove != null )
				WebService.Project.MultipleOperations.Remove( toRemove );
		}

		/// <summary>
		/// Passes the selected multiple operation to OnTest as the default operation; without a
		/// valid selection, it shows the selection message and still raises MultipleTest.
		/// </summary>
		private void testMultiple_Click( object sender, EventArgs e )
		{
			int index = MultipleSelectedIndex;
			if ( index >= 0 && WebService != null
				&& index < WebService.Project.MultipleOperations.Count )
				OnTest( WebService.Project.MultipleOperations[index] );
			else
				DialogHelper.SelectOperationMessage();

			if ( MultipleTest != null )
				MultipleTest( sender, e );
			RefreshUI();
		}

		private void allowAllMultiple_Click( object sender, EventArgs e )
		{
			foreach ( MultipleOperation op in WebService.Project.MultipleOperations )
				op.Available = true;

			if ( MultipleAllowAll != null )
				MultipleAllowAll( sender, e );
			RefreshUI();
		}

		/// <summary>
		/// A veto from MultiplePreHideAll returns before any operation changes, so neither
		/// MultipleHideAll nor the refresh happens.
		/// </summary>
		private void hideAllMultiple_Click( object sender, EventArgs e )
		{
			if ( MultiplePreHideAll != null )
			{
				PreRemoveEventArgs args = new PreRemoveEventArgs( Guid.Empty );
				MultiplePreHideAll( sender, args );
				if ( args.CancelRemove )
					return;
			}

			foreach ( MultipleOperation op in WebService.Project.MultipleOperations )
				op.Available = false;

			if ( MultipleHideAll != null )
				MultipleHideAll( sender, e );
			RefreshUI();
		}

		#endregion

		#region Test

		/// <summary>
		/// Opens the test dialog with no default operation preselected.
		/// </summary>
		public void OnTest()
		{
			OnTest( null );
		}

		/// <summary>
		/// The service whose operations the top grid shows and whose Project supplies the multiple
		/// operations; most handlers read it when a button is clicked.
		/// </summary>
		public WebService WebService { get; set; }

		/// <summary>
		/// Does nothing when no service is set. The test configuration is built from the whole
		/// project, so the service is added to the project's list for the duration of Process if it
		/// is not already there.
		/// </summary>
		public void OnTest( Operation opearation )
		{
			if ( WebService == null )
				return;

			TestWebServiceConfigurationController controller
				= new TestWebServiceConfigurationController( new TestWebServiceConfigurationBindingObject( WebService.Project ) { DefaultOperation = opearation } );
			bool addedWebService = false;
			if ( !WebService.Project.WebServices.Contains( WebService ) )
			{
				WebService.Project.WebServices.Add( WebService );
				addedWebService = true;
			}
			controller.Process();
			// Only a service that this call added is taken out again, so a service that was
			// already registered stays in the project.
			if ( addedWebService )
				WebService.Project.WebServices.Remove( WebService );
		}

		#endregion

		#region Copy

		/// <summary>
		/// Appends a copy of the selected operation to the end of the same service's list. An index
		/// past the end does nothing and shows no message.
		/// </summary>
		private void copySingle_Click( object sender, EventArgs e )
		{
			int index = SingleSelectedIndex;
			if ( index >= 0 )
			{
				HttpWebService httpWs = WebService as HttpWebService;
				WsdlWebService wsdlWs = WebService as WsdlWebService;
				if ( httpWs != null )
				{
					if ( index < httpWs.Operations.Count )
					{
						HttpOperation httpOp = httpWs.Operations[index].Copy();
						httpWs.Operations.Add( httpOp );
						RefreshUI();
					}
				}
				else if ( wsdlWs != null )
				{
					if ( index < wsdlWs.Operations.Count )
					{
						WsdlOperation wsdlOp = wsdlWs.Operations[index].Copy();
						wsdlWs.Operations.Add( wsdlOp );
						RefreshUI();
					}
				}
				else
					DialogHelper.SelectOperationMessage();
			}
			else
				DialogHelper.SelectOperationMessage();
		}

		/// <summary>
		/// The copy from the selected row goes to the end of the project's MultipleOperations list
		/// and shows up after the refresh.
		/// </summary>
		private void copyMultiple_Click( object sender, EventArgs e )
		{
			int index = MultipleSelectedIndex;
			if ( index >= 0 && index < WebService.Project.MultipleOperations.Count )
			{
				MultipleOperation op = WebService.Project.MultipleOperations[index].Copy();
				WebService.Project.MultipleOperations.Add( op );
				RefreshUI();
			}
			else
				DialogHelper.SelectOperationMessage();
		}

		#endregion

	}

}
