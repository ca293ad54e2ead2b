namespace Tool.Controls
{
	partial class Operations
	{
		private System.ComponentModel.IContainer components;

		protected override void Dispose( bool disposing )
		{
			if ( disposing && components != null )
				components.Dispose();
			base.Dispose( disposing );
		}

		#region Component Designer generated code

		private void InitializeComponent()
		{
			this.components = new System.ComponentModel.Container();
			this.userDefinedGroup = new System.Windows.Forms.GroupBox();
			this.multipleButtonsFlow = new System.Windows.Forms.FlowLayoutPanel();
			this.editMultiple = new System.Windows.Forms.Button();
			this.removeMultiple = new System.Windows.Forms.Button();
			this.addMultiple = new System.Windows.Forms.Button();
			this.testMultiple = new System.Windows.Forms.Button();
			this.allowAllMultiple = new System.Windows.Forms.Button();
			this.hideAllMultiple = new System.Windows.Forms.Button();
			this.copyMultiple = new System.Windows.Forms.Button();
			this.tipControl2 = new talridor.TipControl.TipControl();
			this.multipleOperations = new System.Windows.Forms.DataGridView();
			this.multipleNameColumn = new System.Windows.Forms.DataGridViewTextBoxColumn();
			this.multipleAvailableColumn = new System.Windows.Forms.DataGridViewCheckBoxColumn();
			this.multipleOperationBindingSource = new System.Windows.Forms.BindingSource( this.components );
			this.tableLayoutPanel1 = new System.Windows.Forms.TableLayoutPanel();
			this.singleGroup = new System.Windows.Forms.GroupBox();
			this.singleButtonsFlow = new System.Windows.Forms.FlowLayoutPanel();
			this.editSingle = new System.Windows.Forms.Button();
			this.removeSingle = new System.Windows.Forms.Button();
			this.testAllSingle = new System.Windows.Forms.Button();
			this.addSingle = new System.Windows.Forms.Button();
			this.allowAllSingle = new System.Windows.Forms.Button();
			this.hideAllSingle = new System.Windows.Forms.Button();
			this.copySingle = new System.Windows.Forms.Button();
			this.tipControl1 = new talridor.TipControl.TipControl();
			this.singleOperations = new System.Windows.Forms.DataGridView();
			this.singleNameColumn = new System.Windows.Forms.DataGridViewTextBoxColumn();
			this.singleAvailableColumn = new System.Windows.Forms.DataGridViewCheckBoxColumn();
			this.singleOperationBindingSource = new System.Windows.Forms.BindingSource( this.components );
			this.userDefinedGroup.SuspendLayout();
			this.multipleButtonsFlow.SuspendLayout();
			( ( System.ComponentModel.ISupportInitialize )( this.multipleOperations ) ).BeginInit();
			( ( System.ComponentModel.ISupportInitialize )( this.multipleOperationBindingSource ) ).BeginInit();
			this.tableLayoutPanel1.SuspendLayout();
			this.singleGroup.SuspendLayout();
			this.singleButtonsFlow.SuspendLayout();
			( ( System.ComponentModel.ISupportInitialize )( this.singleOperations ) ).BeginInit();
			( ( System.ComponentModel.ISupportInitialize )( this.singleOperationBindingSource ) ).BeginInit();
			this.SuspendLayout();
			// 
			// userDefinedGroup
			// 
			this.userDefinedGroup.Controls.Add( this.multipleButtonsFlow );
			this.userDefinedGroup.Controls.Add( this.tipControl2 );
			this.userDefinedGroup.Controls.Add( this.multipleOperations );
			this.userDefinedGroup.Dock = System.Windows.Forms.DockStyle.Fill;
			this.userDefinedGroup.Location = new System.Drawing.Point( 3, 302 );
			this.userDefinedGroup.Name = "userDefinedGroup";
			this.userDefinedGroup.Size = new System.Drawing.Size( 691, 294 );
			this.userDefinedGroup.TabIndex = 3;
			this.userDefinedGroup.TabStop = false;
			this.userDefinedGroup.Text = "<Multiple message operations>";
			// 
			// multipleButtonsFlow
			// 
			this.multipleButtonsFlow.Anchor = ( ( System.Windows.Forms.AnchorStyles )( ( ( System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom )
				| System.Windows.Forms.AnchorStyles.Right ) ) );
			this.multipleButtonsFlow.Controls.Add( this.editMultiple );
			this.multipleButtonsFlow.Controls.Add( this.removeMultiple );
			this.multipleButtonsFlow.Controls.Add( this.addMultiple );
			this.multipleButtonsFlow.Controls.Add( this.testMultiple );
			this.multipleButtonsFlow.Controls.Add( this.allowAllMultiple );
			this.multipleButtonsFlow.Controls.Add( this.hideAllMultiple );
			this.multipleButtonsFlow.Controls.Add( this.copyMultiple );
			this.multipleButtonsFlow.Location = new System.Drawing.Point( 595, 74 );
			this.multipleButtonsFlow.Name = "multipleButtonsFlow";
			this.multipleButtonsFlow.Size = new System.Drawing.Size( 90, 214 );
			this.multipleButtonsFlow.TabIndex = 12;
			// 
			// editMultiple
			// 
			this.editMultiple.Anchor = ( ( System.Windows.Forms.AnchorStyles )( ( System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right ) ) );
			this.editMultiple.Location = new System.Drawing.Point( 3, 3 );
			this.editMultiple.Name = "editMultiple";
			this.editMultiple.Size = new System.Drawing.Size( 82, 23 );
			this.editMultiple.TabIndex = 12;
			this.editMultiple.Text = "<Edit>";
			this.editMultiple.UseVisualStyleBackColor = true;
			this.editMultiple.Click += new System.EventHandler( this.editMultiple_Click );
			// 
			// removeMultiple
			// 
			this.removeMultiple.Anchor = ( ( System.Windows.Forms.AnchorStyles )( ( System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right ) ) );
			this.removeMultiple.Location = new System.Drawing.Point( 3, 32 );
			this.removeMultiple.Name = "removeMultiple";
			this.removeMultiple.Size = new System.Drawing.Size( 82, 23 );
			this.removeMultiple.TabIndex = 13;
			this.removeMultiple.Text = "<Remove>";
			this.removeMultiple.UseVisualStyleBackColor = true;
			this.removeMultiple.Click += new System.EventHandler( this.removeMultiple_Click );
			// 
			// addMultiple
			// 
			this.addMultiple.Anchor = ( ( System.Windows.Forms.AnchorStyles )( ( System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right ) ) );
			this.addMultiple.Location = new System.Drawing.Point( 3, 61 );
			this.addMultiple.Name = "addMultiple";
			this.addMultiple.Size = new System.Drawing.Size( 82, 23 );
			this.addMultiple.TabIndex = 11;
			this.addMultiple.Text = "<Add>";
			this.addMultiple.UseVisualStyleBackColor = true;
			this.addMultiple.Click += new System.EventHandler( this.addMultiple_Click );
			// 
			// testMultiple
			// 
			this.testMultiple.Anchor = ( ( System.Windows.Forms.AnchorStyles )( ( System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right ) ) );
			this.testMultiple.Location = new System.Drawing.Point( 3, 90 );
			this.testMultiple.Name = "testMultiple";
			this.testMultiple.Size = new System.Drawing.Size( 82, 23 );
			this.testMultiple.TabIndex = 16;
			this.testMultiple.Text = "<Test>";
			this.testMultiple.UseVisualStyleBackColor = true;
			this.testMultiple.Click += new System.EventHandler( this.testMultiple_Click );
			// 
			// allowAllMultiple
			// 
			this.allowAllMultiple.Anchor = ( ( System.Windows.Forms.AnchorStyles )( ( System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right ) ) );
			this.allowAllMultiple.Location = new System.Drawing.Point( 3, 119 );
			this.allowAllMultiple.Name = "allowAllMultiple";
			this.allowAllMultiple.Size = new System.Drawing.Size( 82, 23 );
			this.allowAllMultiple.TabIndex = 15;
			this.allowAllMultiple.Text = "<Allow all>";
			this.allowAllMultiple.UseVisualStyleBackColor = true;
			this.allowAllMultiple.Click += new System.EventHandler( this.allowAllMultiple_Click );
			// 
			// hideAllMultiple
			// 
			this.hideAllMultiple.Anchor = ( ( System.Windows.Forms.AnchorStyles )( ( System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right ) ) );
			this.hideAllMultiple.Location = new System.Drawing.Point( 3, 148 );
			this.hideAllMultiple.Name = "hideAllMultiple";
			this.hideAllMultiple.Size = new System.Drawing.Size( 82, 23 );
			this.hideAllMultiple.TabIndex = 14;
			this.hideAllMultiple.Text = "<Hide all>";
			this.hideAllMultiple.UseVisualStyleBackColor = true;
			this.hideAllMultiple.Click += new System.EventHandler( this.hideAllMultiple_Click );
			// 
			// copyMultiple
			// 
			this.copyMultiple.Location = new System.Drawing.Point( 3, 177 );
			this.copyMultiple.Name = "copyMultiple";
			this.copyMultiple.Size = new System.Drawing.Size( 82, 23 );
			this.copyMultiple.TabIndex = 22;
			this.copyMultiple.Text = "<C&opy>";
			this.copyMultiple.UseVisualStyleBackColor = true;
			this.copyMultiple.Click += new System.EventHandler( this.copyMultiple_Click );
			// 
			// tipControl2
			// 
			this.tipControl2.Anchor = ( ( System.Windows.Forms.AnchorStyles )( ( ( System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left )
				| System.Windows.Forms.AnchorStyles.Right ) ) );
			this.tipControl2.BackColor = System.Drawing.SystemColors.Control;
			this.tipControl2.Location = new System.Drawing.Point( 6, 19 );
			this.tipControl2.Name = "tipControl2";
			this.tipControl2.Size = new System.Drawing.Size( 679, 49 );
			this.tipControl2.TabIndex = 11;
			this.tipControl2.TipText = "<Text\ntext>";
			// 
			// multipleOperations
			// 
			this.multipleOperations.AllowUserToAddRows = false;
			this.multipleOperations.AllowUserToDeleteRows = false;
			this.multipleOperations.Anchor = ( ( System.Windows.Forms.AnchorStyles )( ( ( ( System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom )
				| System.Windows.Forms.AnchorStyles.Left )
				| System.Windows.Forms.AnchorStyles.Right ) ) );
			this.multipleOperations.AutoGenerateColumns = false;
			this.multipleOperations.AutoSizeColumnsMode = System.Windows.Forms.DataGridViewAutoSizeColumnsMode.Fill;
			this.multipleOperations.ColumnHeadersHeightSizeMode = System.Windows.Forms.DataGridViewColumnHeadersHeightSizeMode.AutoSize;
			this.multipleOperations.Columns.AddRange( new System.Windows.Forms.DataGridViewColumn[] {
				this.multipleNameColumn,
				this.multipleAvailableColumn} );
			this.multipleOperations.DataSource = this.multipleOperationBindingSource;
			this.multipleOperations.Location = new System.Drawing.Point( 6, 74 );
			this.multipleOperations.Name = "multipleOperations";
			this.multipleOperations.Size = new System.Drawing.Size( 583, 214 );
			this.multipleOperations.TabIndex = 4;
			this.multipleOperations.CellValidating += new System.Windows.Forms.DataGridViewCellValidatingEventHandler( this.multipleOperations_CellValidating );
			// 
			// multipleNameColumn
			// 
			this.multipleNameColumn.AutoSizeMode = System.Windows.Forms.DataGridViewAutoSizeColumnMode.Fill;
			this.multipleNameColumn.DataPropertyName = "Name";
			this.multipleNameColumn.HeaderText = "Name";
			this.multipleNameColumn.Name = "multipleNameColumn";
			// 
			// multipleAvailableColumn
			// 
			this.multipleAvailableColumn.AutoSizeMode = System.Windows.Forms.DataGridViewAutoSizeColumnMode.ColumnHeader;
			this.multipleAvailableColumn.DataPropertyName = "Available";
			this.multipleAvailableColumn.HeaderText = "Available";
			this.multipleAvailableColumn.Name = "multipleAvailableColumn";
			this.multipleAvailableColumn.Width = 56;
			// 
			// multipleOperationBindingSource
			// 
			this.multipleOperationBindingSource.DataSource = typeof( Lanrinex.Operation );
			// 
			// tableLayoutPanel1
			// 
			this.tableLayoutPanel1.ColumnCount = 1;
			this.tableLayoutPanel1.ColumnStyles.Add( new System.Windows.Forms.ColumnStyle( System.Windows.Forms.SizeType.Percent, 50F ) );
			this.tableLayoutPanel1.Controls.Add( this.singleGroup, 0, 0 );
			this.tableLayoutPanel1.Controls.Add( this.userDefinedGroup, 0, 1 );
			this.tableLayoutPanel1.Dock = System.Windows.Forms.DockStyle.Fill;
			this.tableLayoutPanel1.Location = new System.Drawing.Point( 0, 0 );
			this.tableLayoutPanel1.Name = "tableLayoutPanel1";
			this.tableLayoutPanel1.RowCount = 2;
			this.tableLayoutPanel1.RowStyles.Add( new System.Windows.Forms.RowStyle( System.Windows.Forms.SizeType.Percent, 50F ) );
			this.tableLayoutPanel1.RowStyles.Add( new System.Windows.Forms.RowStyle( System.Windows.Forms.SizeType.Percent, 50F ) );
			this.tableLayoutPanel1.Size = new System.Drawing.Size( 697, 599 );
			this.tableLayoutPanel1.TabIndex = 4;
			// 
			// singleGroup
			// 
			this.singleGroup.Controls.Add( this.singleButtonsFlow );
			this.singleGroup.Controls.Add( this.tipControl1 );
			this.singleGroup.Controls.Add( this.singleOperations );
			this.singleGroup.Dock = System.Windows.Forms.DockStyle.Fill;
			this.singleGroup.Location = new System.Drawing.Point( 3, 3 );
			this.singleGroup.Name = "singleGroup";
			this.singleGroup.Size = new System.Drawing.Size( 691, 293 );
			this.singleGroup.TabIndex = 2;
			this.singleGroup.TabStop = false;
			this.singleGroup.Text = "<Built in operations>";
			// 
			// singleButtonsFlow
			// 
			this.singleButtonsFlow.Anchor = ( ( System.Windows.Forms.AnchorStyles )( ( ( System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom )
				| System.Windows.Forms.AnchorStyles.Right ) ) );
			this.singleButtonsFlow.Controls.Add( this.editSingle );
			this.singleButtonsFlow.Controls.Add( this.removeSingle );
			this.singleButtonsFlow.Controls.Add( this.testAllSingle );
			this.singleButtonsFlow.Controls.Add( this.addSingle );
			this.singleButtonsFlow.Controls.Add( this.allowAllSingle );
			this.singleButtonsFlow.Controls.Add( this.hideAllSingle );
			this.singleButtonsFlow.Controls.Add( this.copySingle );
			this.singleButtonsFlow.Location = new System.Drawing.Point( 595, 80 );
			this.singleButtonsFlow.Margin = new System.Windows.Forms.Padding( 0 );
			this.singleButtonsFlow.Name = "singleButtonsFlow";
			this.singleButtonsFlow.Size = new System.Drawing.Size( 90, 210 );
			this.singleButtonsFlow.TabIndex = 5;
			// 
			// editSingle
			// 
			this.editSingle.Anchor = ( ( System.Windows.Forms.AnchorStyles )( ( System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right ) ) );
			this.editSingle.Location = new System.Drawing.Point( 3, 3 );
			this.editSingle.Name = "editSingle";
			this.editSingle.Size = new System.Drawing.Size( 82, 23 );
			this.editSingle.TabIndex = 19;
			this.editSingle.Text = "<Edit>";
			this.editSingle.UseVisualStyleBackColor = true;
			this.editSingle.Click += new System.EventHandler( this.editSingle_Click );
			// 
			// removeSingle
			// 
			this.removeSingle.Anchor = ( ( System.Windows.Forms.AnchorStyles )( ( System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right ) ) );
			this.removeSingle.Location = new System.Drawing.Point( 3, 32 );
			this.removeSingle.Name = "removeSingle";
			this.removeSingle.Size = new System.Drawing.Size( 82, 23 );
			this.removeSingle.TabIndex = 20;
			this.removeSingle.Text = "<Remove>";
			this.removeSingle.UseVisualStyleBackColor = true;
			this.removeSingle.Click += new System.EventHandler( this.removeSingle_Click );
			// 
			// testAllSingle
			// 
			this.testAllSingle.Anchor = ( ( System.Windows.Forms.AnchorStyles )( ( System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right ) ) );
			this.testAllSingle.Location = new System.Drawing.Point( 3, 61 );
			this.testAllSingle.Name = "testAllSingle";
			this.testAllSingle.Size = new System.Drawing.Size( 82, 23 );
			this.testAllSingle.TabIndex = 17;
			this.testAllSingle.Text = "<Test>";
			this.testAllSingle.UseVisualStyleBackColor = true;
			this.testAllSingle.Click += new System.EventHandler( this.testSingle_Click );
			// 
			// addSingle
			// 
			this.addSingle.Anchor = ( ( System.Windows.Forms.AnchorStyles )( ( System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right ) ) );
			this.addSingle.Location = new System.Drawing.Point( 3, 90 );
			this.addSingle.Name = "addSingle";
			this.addSingle.Size = new System.Drawing.Size( 82, 23 );
			this.addSingle.TabIndex = 18;
			this.addSingle.Text = "<Add>";
			this.addSingle.UseVisualStyleBackColor = true;
			this.addSingle.Click += new System.EventHandler( this.addSingle_Click );
			// 
			// allowAllSingle
			// 
			this.allowAllSingle.Anchor = ( ( System.Windows.Forms.AnchorStyles )( ( System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right ) ) );
			this.allowAllSingle.Location = new System.Drawing.Point( 3, 119 );
			this.allowAllSingle.Name = "allowAllSingle";
			this.allowAllSingle.Size = new System.Drawing.Size( 82, 23 );
			this.allowAllSingle.TabIndex = 16;
			this.allowAllSingle.Text = "<Allow all>";
			this.allowAllSingle.UseVisualStyleBackColor = true;
			this.allowAllSingle.Click += new System.EventHandler( this.allowAllSingle_Click );
			// 
			// hideAllSingle
			// 
			this.hideAllSingle.Anchor = ( ( System.Windows.Forms.AnchorStyles )( ( System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right ) ) );
			this.hideAllSingle.Location = new System.Drawing.Point( 3, 148 );
			this.hideAllSingle.Name = "hideAllSingle";
			this.hideAllSingle.Size = new System.Drawing.Size( 82, 23 );
			this.hideAllSingle.TabIndex = 15;
			this.hideAllSingle.Text = "<Hide all>";
			this.hideAllSingle.UseVisualStyleBackColor = true;
			this.hideAllSingle.Click += new System.EventHandler( this.hideAllSingle_Click );
			// 
			// copySingle
			// 
			this.copySingle.Location = new System.Drawing.Point( 3, 177 );
			this.copySingle.Name = "copySingle";
			this.copySingle.Size = new System.Drawing.Size( 82, 23 );
			this.copySingle.TabIndex = 21;
			this.copySingle.Text = "<&Copy>";
			this.copySingle.UseVisualStyleBackColor = true;
			this.copySingle.Click += new System.EventHandler( this.copySingle_Click );
			// 
			// tipControl1
			// 
			this.tipControl1.Anchor = ( ( System.Windows.Forms.AnchorStyles )( ( ( System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left )
				| System.Windows.Forms.AnchorStyles.Right ) ) );
			this.tipControl1.BackColor = System.Drawing.SystemColors.Control;
			this.tipControl1.Location = new System.Drawing.Point( 6, 20 );
			this.tipControl1.Name = "tipControl1";
			this.tipControl1.Size = new System.Drawing.Size( 679, 56 );
			this.tipControl1.TabIndex = 4;
			this.tipControl1.TipText = "";
			// 
			// singleOperations
			// 
			this.singleOperations.AllowUserToAddRows = false;
			this.singleOperations.AllowUserToDeleteRows = false;
			this.singleOperations.Anchor = ( ( System.Windows.Forms.AnchorStyles )( ( ( ( System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom )
				| System.Windows.Forms.AnchorStyles.Left )
				| System.Windows.Forms.AnchorStyles.Right ) ) );
			this.singleOperations.AutoGenerateColumns = false;
			this.singleOperations.AutoSizeColumnsMode = System.Windows.Forms.DataGridViewAutoSizeColumnsMode.Fill;
			this.singleOperations.ColumnHeadersHeightSizeMode = System.Windows.Forms.DataGridViewColumnHeadersHeightSizeMode.AutoSize;
			this.singleOperations.Columns.AddRange( new System.Windows.Forms.DataGridViewColumn[] {
				this.singleNameColumn,
				this.singleAvailableColumn} );
			this.singleOperations.DataSource = this.singleOperationBindingSource;
			this.singleOperations.Location = new System.Drawing.Point( 6, 82 );
			this.singleOperations.MultiSelect = false;
			this.singleOperations.Name = "singleOperations";
			this.singleOperations.Size = new System.Drawing.Size( 586, 205 );
			this.singleOperations.TabIndex = 0;
			this.singleOperations.CellValidating += new System.Windows.Forms.DataGridViewCellValidatingEventHandler( this.singleOperations_CellValidating );
			// 
			// singleNameColumn
			// 
			this.singleNameColumn.AutoSizeMode = System.Windows.Forms.DataGridViewAutoSizeColumnMode.Fill;
			this.singleNameColumn.DataPropertyName = "Name";
			this.singleNameColumn.HeaderText = "Name";
			this.singleNameColumn.Name = "singleNameColumn";
			// 
			// singleAvailableColumn
			// 
			this.singleAvailableColumn.AutoSizeMode = System.Windows.Forms.DataGridViewAutoSizeColumnMode.ColumnHeader;
			this.singleAvailableColumn.DataPropertyName = "Available";
			this.singleAvailableColumn.FillWeight = 10F;
			this.singleAvailableColumn.HeaderText = "Available";
			this.singleAvailableColumn.Name = "singleAvailableColumn";
			this.singleAvailableColumn.Width = 56;
			// 
			// singleOperationBindingSource
			// 
			this.singleOperationBindingSource.DataSource = typeof( Lanrinex.Operation );
			// 
			// Operations
			// 
			this.AutoScaleDimensions = new System.Drawing.SizeF( 6F, 13F );
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
			this.Controls.Add( this.tableLayoutPanel1 );
			this.Name = "Operations";
			this.Size = new System.Drawing.Size( 697, 599 );
			this.userDefinedGroup.ResumeLayout( false );
			this.multipleButtonsFlow.ResumeLayout( false );
			( ( System.ComponentModel.ISupportInitialize )( this.multipleOperations ) ).EndInit();
			( ( System.ComponentModel.ISupportInitialize )( this.multipleOperationBindingSource ) ).EndInit();
			this.tableLayoutPanel1.ResumeLayout( false );
			this.singleGroup.ResumeLayout( false );
			this.singleButtonsFlow.ResumeLayout( false );
			( ( System.ComponentModel.ISupportInitialize )( this.singleOperations ) ).EndInit();
			( ( System.ComponentModel.ISupportInitialize )( this.singleOperationBindingSource ) ).EndInit();
			this.ResumeLayout( false );
		}

		#endregion

		private System.Windows.Forms.GroupBox userDefinedGroup;
		private talridor.TipControl.TipControl tipControl2;
		private System.Windows.Forms.TableLayoutPanel tableLayoutPanel1;
		private System.Windows.Forms.GroupBox singleGroup;
		private System.Windows.Forms.FlowLayoutPanel singleButtonsFlow;
		private System.Windows.Forms.Button removeSingle;
		private System.Windows.Forms.Button editSingle;
		private System.Windows.Forms.Button testAllSingle;
		private System.Windows.Forms.Button addSingle;
		private System.Windows.Forms.Button allowAllSingle;
		private System.Windows.Forms.Button hideAllSingle;
		private talridor.TipControl.TipControl tipControl1;
		private System.Windows.Forms.FlowLayoutPanel multipleButtonsFlow;
		private System.Windows.Forms.Button removeMultiple;
		private System.Windows.Forms.Button editMultiple;
		private System.Windows.Forms.Button addMultiple;
		private System.Windows.Forms.Button testMultiple;
		private System.Windows.Forms.Button allowAllMultiple;
		private System.Windows.Forms.Button hideAllMultiple;
		public System.Windows.Forms.DataGridView multipleOperations;
		public System.Windows.Forms.DataGridView singleOperations;
		private System.Windows.Forms.BindingSource singleOperationBindingSource;
		private System.Windows.Forms.BindingSource multipleOperationBindingSource;
		private System.Windows.Forms.DataGridViewTextBoxColumn singleNameColumn;
		private System.Windows.Forms.DataGridViewCheckBoxColumn singleAvailableColumn;
		private System.Windows.Forms.DataGridViewTextBoxColumn multipleNameColumn;
		private System.Windows.Forms.DataGridViewCheckBoxColumn multipleAvailableColumn;
		private System.Windows.Forms.Button copyMultiple;
		private System.Windows.Forms.Button copySingle;
	}
}
