/*
 * Edits a VB function in a script editor placed beside a functions tree. The constructor builds
 * the controls, replaces the designer captions with localized text, then loads the function's name
 * and body into the editor.
 */
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using Tool.Controls;

namespace Tool.VBFunction
{
	public class VBFunctionForm : BaseForm
	{
		private VBFunctionController _controller;
		private VBFunctionBindingObject _bo;
		
		public VBFunctionForm(VBFunctionController controller, VBFunctionBindingObject bo) : base(controller)
		{
			_controller = controller;
			_bo = bo;	
			
			InitializeComponent();		
			UpdateCaptions();
			
			SetVBEditor();
		}
				
		/// <summary>
		/// Must run after InitializeComponent, because it overwrites the designer's default script
		/// and function name. An empty function name keeps the designer default.
		/// </summary>
		private void SetVBEditor()
		{
			this.vbScriptEditor.ShowComment = false;
			this.vbScriptEditor.ScriptReturnsWholeBody = true;
			
			if (!string.IsNullOrEmpty(_bo.Function.Name))
			{
				this.vbScriptEditor.InternalFunctionName = _bo.Function.Name;
			}
			this.vbScriptEditor.VbScript = _bo.Function.Body;
		}
		
		/// <summary>
		/// The designer leaves placeholder text here. The tree's group box gets no caption.
		/// </summary>
		private void UpdateCaptions()
		{
			this.scriptGroup.Text = Language.Text(LanguageConstants.VBFunctionForm_ScriptGroup);
			this.Text = Language.Text(LanguageConstants.VBFunctionForm_Text);
		}
		
		
		#pragma warning disable 1591  // <summary> documentation help
		
		#region IContainer Dispose methods
		private IContainer components = null;
		protected override void Dispose(bool disposing)
		{
			if (disposing && components != null)
			{
				components.Dispose();
			}
			base.Dispose(disposing);
		}
		#endregion
		#region GUI Components
		private void InitializeComponent() {
            this.scriptGroup = new System.Windows.Forms.GroupBox();
            this.vbScriptEditor = new TIAPI.VSControls.VBScriptEditor();
            this.greeGroup = new System.Windows.Forms.GroupBox();
            this.vbFunctionsTree1 = new Tool.Controls.VBFunctionsTree();
            ((System.ComponentModel.ISupportInitialize)(this.BindingObject)).BeginInit();
            this.scriptGroup.SuspendLayout();
            this.greeGroup.SuspendLayout();
            this.SuspendLayout();
            // 
            // scriptGroup
            // 
            this.scriptGroup.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
            | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.scriptGroup.Controls.Add(this.vbScriptEditor);
            this.scriptGroup.Location = new System.Drawing.Point(6, -1);
            this.scriptGroup.Name = "scriptGroup";
            this.scriptGroup.Size = new System.Drawing.Size(461, 374);
            this.scriptGroup.TabIndex = 10;
            this.scriptGroup.TabStop = false;
            this.scriptGroup.Text = "<Script>";
            // 
            // vbScriptEditor
            // 
            this.vbScriptEditor.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
            | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.vbScriptEditor.CanEditFunctionName = true;
            this.vbScriptEditor.InternalFunctionName = "Run_WSCT_Function";
            this.vbScriptEditor.Location = new System.Drawing.Point(16, 20);
            this.vbScriptEditor.Name = "vbScriptEditor";
            this.vbScriptEditor.ScriptTextBoxEnabled = true;
            this.vbScriptEditor.Size = new System.Drawing.Size(429, 334);
            this.vbScriptEditor.TabIndex = 1;
            this.vbScriptEditor.VbScript = " \' Run__Function Function\nFunction Run__Function()\n\nEnd Function";
            // 
            // greeGroup
            // 
            this.greeGroup.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.greeGroup.Controls.Add(this.vbFunctionsTree1);
            this.greeGroup.Location = new System.Drawing.Point(473, -1);
            this.greeGroup.Name = "greeGroup";
            this.greeGroup.Size = new System.Drawing.Size(208, 374);
            this.greeGroup.TabIndex = 11;
            this.greeGroup.TabStop = false;
            // 
            // vbFunctionsTree1
            // 
            this.vbFunctionsTree1.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
            | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.vbFunctionsTree1.Location = new System.Drawing.Point(6, 13);
            this.vbFunctionsTree1.Name = "vbFunctionsTree1";
            this.vbFunctionsTree1.Size = new System.Drawing.Size(195, 355);
            this.vbFunctionsTree1.TabIndex = 0;
            // 
            // VBFunctionForm
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(693, 410);
            this.Controls.Add(this.greeGroup);
            this.Controls.Add(this.scriptGroup);
            this.Name = "VBFunctionForm";
            this.Text = "VBFunctionForm";
            this.Controls.SetChildIndex(this.scriptGroup, 0);
            this.Controls.SetChildIndex(this.greeGroup, 0);
            ((System.ComponentModel.ISupportInitialize)(this.BindingObject)).EndInit();
            this.scriptGroup.ResumeLayout(false);
            this.greeGroup.ResumeLayout(false);
            this.ResumeLayout(false);

        }
		
		#endregion
		public TIAPI.VSControls.VBScriptEditor vbScriptEditor;
		private VBFunctionsTree vbFunctionsTree1;
		private GroupBox scriptGroup;
		private GroupBox greeGroup;
		#pragma warning restore 1591
	}
}
