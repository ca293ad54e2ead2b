namespace Tool.Controls
{
	#region usings
	using System;
	using System.Windows.Forms;
	using Tool.Controls;
	#endregion

	#region EventHandler Arg classes

	/// <summary>
	/// EventArgs derivative class that allows canceling of a remove operation for controls that are named.
	/// </summary>
	public class PreRemoveEventArgs : EventArgs
	{
		/// <summary>
		/// Defaults to false, so a removal goes ahead unless some handler sets CancelRemove; any
		/// handler can set it and a later one can clear it again.
		/// </summary>
		private bool _cancelRemove;
		private Guid _operationId;

		/// <summary>
		/// Initializes a new instance of the <see cref="PreRemoveEventArgs"/> class.
		/// </summary>
		/// <param name="operationId">The guid that identifies the control that is about to be removed. This value can be used to identify the control that is about to be removed.</param>
		public PreRemoveEventArgs( Guid operationId )
		{
			// The id is fixed at construction and has no setter, so every handler sees the same
			// target control.
			_operationId = operationId;
		}

		/// <summary>
		/// Gets the operation id.
		/// </summary>
		/// <value>
		/// The id of the Control that this operation refers to.
		/// </value>
		public Guid OperationId
		{
			get { return _operationId; }
		}

		/// <summary>
		/// Gets or sets a value indicating whether the remove operation should be canceled.
		/// </summary>
		/// <value>
		/// 	<c>true</c> if the remove of the named control should be canceled; otherwise, <c>false</c>.
		/// </value>
		public bool CancelRemove
		{
			get { return _cancelRemove; }
			// Handlers share one instance, so the last value written before the raiser reads it
			// decides the outcome.
			set { _cancelRemove = value; }
		}
	}

	/// <summary>
	/// EventArgs derivative class that allows canceling of an available flag change.
	/// </summary>
	public class PreAvailableChangeEventArgs : EventArgs
	{
		/// <summary>
		/// Fixed at construction; handlers can veto the change but cannot alter the state being
		/// applied.
		/// </summary>
		private bool _availableFlagNewState;
		/// <summary>
		/// Defaults to false, so the availability change is applied unless a handler sets this to
		/// true.
		/// </summary>
		private bool _cancelStateChange;
		private Guid _operationId;

		/// <summary>
		/// Initializes a new instance of the <see cref="PreAvailableChangeEventArgs"/> class.
		/// </summary>
		/// <param name="operationId">The guid that identifies the control who will have its available flag changed. This value can be used to identify the control that is about to be removed.</param>
		/// <param name="newState">if set to <c>true</c> , the control specified by the operationId to this constructor will be enabled.</param>
		public PreAvailableChangeEventArgs( Guid operationId, bool newState )
		{
			_operationId = operationId;
			_availableFlagNewState = newState;
		}

		/// <summary>
		/// Gets the operation id.
		/// </summary>
		/// <value>
		/// The id of the Control that this operation refers to.
		/// </value>
		public Guid OperationId
		{
			get { return _operationId; }
		}

		/// <summary>
		/// Gets the new state of the controls' availability flags.
		/// </summary>
		/// <value>
		/// 	<c>true</c> if the control will enter the enabled state; otherwise, <c>false</c>.
		/// </value>
		public bool AvailableFlagNewState
		{
			get { return _availableFlagNewState; }
		}

		/// <summary>
		/// Gets or sets a value indicating whether the available flag change should be canceled.
		/// </summary>
		/// <value>
		/// 	<c>true</c> if the change of the available flag of the named control should be canceled; otherwise, <c>false</c>.
		/// </value>
		public bool CancelStateChange
		{
			get { return _cancelStateChange; }
			// Like CancelRemove, the value read after all handlers run wins, so a later handler
			// can undo an earlier veto.
			set { _cancelStateChange = value; }
		}
	}

	#endregion EventHandler Arg classes

}
