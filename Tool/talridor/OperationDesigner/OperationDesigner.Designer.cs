namespace talridor.OperationDesigner {
    partial class OperationDesigner {
        private System.ComponentModel.IContainer components = null;

        protected override void Dispose(bool disposing) {
            if (disposing && (components != null)) {
                components.Dispose();
            }
            base.Dispose(disposing);
        }
        #region Component Designer generated code

        private void InitializeComponent() {
            this.components = new System.ComponentModel.Container();
            this.contextMenu = new System.Windows.Forms.ContextMenuStrip(this.components);
            this.removeMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.toolTip = new System.Windows.Forms.ToolTip(this.components);
            this.treeView = new System.Windows.Forms.TreeView();
            this.designerPanelHost = new System.Windows.Forms.Panel();
            this.designPanel = new talridor.OperationDesigner.DoubleBufferedPanel();
            this.contextMenu.SuspendLayout();
            this.designerPanelHost.SuspendLayout();
            this.SuspendLayout();
            // 
            // hostPanel
            // 
            this.hostPanel.Size = new System.Drawing.Size(785, 579);
            // 
            // popoutPane
            // 
            this.popoutPane.Location = new System.Drawing.Point(785, 0);
            this.popoutPane.Size = new System.Drawing.Size(26, 579);
            // 
            // contextMenu
            // 
            this.contextMenu.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.removeMenuItem});
            this.contextMenu.Name = "contextMenu";
            this.contextMenu.Size = new System.Drawing.Size(114, 26);
            // 
            // removeMenuItem
            // 
            this.removeMenuItem.Name = "removeMenuItem";
            this.removeMenuItem.Size = new System.Drawing.Size(113, 22);
            this.removeMenuItem.Text = "Remove";
            this.removeMenuItem.Click += new System.EventHandler(this.removeMenuItem_Click);
            // 
            // toolTip
            // 
            this.toolTip.UseAnimation = false;
            this.toolTip.UseFading = false;
            // 
            // treeView
            // 
            this.treeView.Dock = System.Windows.Forms.DockStyle.Fill;
            this.treeView.Location = new System.Drawing.Point(0, 0);
            this.treeView.Name = "treeView";
            this.treeView.Size = new System.Drawing.Size(811, 579);
            this.treeView.TabIndex = 0;
            this.treeView.ItemDrag += new System.Windows.Forms.ItemDragEventHandler(this.treeView1_ItemDrag);
            this.treeView.KeyUp += new System.Windows.Forms.KeyEventHandler(this.treeView_KeyUp);
            // 
            // designerPanelHost
            // 
            this.designerPanelHost.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
            | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.designerPanelHost.AutoScroll = true;
            this.designerPanelHost.Controls.Add(this.designPanel);
            this.designerPanelHost.Location = new System.Drawing.Point(3, 3);
            this.designerPanelHost.MinimumSize = new System.Drawing.Size(200, 510);
            this.designerPanelHost.Name = "designerPanelHost";
            this.designerPanelHost.Size = new System.Drawing.Size(474, 510);
            this.designerPanelHost.TabIndex = 0;
            this.designerPanelHost.Scroll += new System.Windows.Forms.ScrollEventHandler(this.designerPanelHost_Scroll);
            this.designerPanelHost.Resize += new System.EventHandler(this.designerPanelHost_Resize);
            // 
            // designPanel
            // 
            this.designPanel.AllowDrop = true;
            this.designPanel.BackColor = System.Drawing.Color.White;
            this.designPanel.Location = new System.Drawing.Point(0, 0);
            this.designPanel.MinimumSize = new System.Drawing.Size(300, 510);
            this.designPanel.Name = "designPanel";
            this.designPanel.Size = new System.Drawing.Size(471, 510);
            this.designPanel.TabIndex = 4;
            this.designPanel.DragDrop += new System.Windows.Forms.DragEventHandler(this.designPanel_DragDrop);
            this.designPanel.DragEnter += new System.Windows.Forms.DragEventHandler(this.designPanel_DragEnter);
            this.designPanel.Paint += new System.Windows.Forms.PaintEventHandler(this.designPanel_Paint);
            this.designPanel.MouseClick += new System.Windows.Forms.MouseEventHandler(this.designPanel_MouseClick);
            this.designPanel.MouseDoubleClick += new System.Windows.Forms.MouseEventHandler(this.designPanel_MouseDoubleClick);
            this.designPanel.MouseDown += new System.Windows.Forms.MouseEventHandler(this.designPanel_MouseDown);
            this.designPanel.MouseLeave += new System.EventHandler(this.designPanel_MouseLeave);
            this.designPanel.MouseMove += new System.Windows.Forms.MouseEventHandler(this.designPanel_MouseMove);
            this.designPanel.MouseUp += new System.Windows.Forms.MouseEventHandler(this.designPanel_MouseUp);
            this.designPanel.PreviewKeyDown += new System.Windows.Forms.PreviewKeyDownEventHandler(this.designPanel_PreviewKeyDown);
            this.designPanel.Resize += new System.EventHandler(this.designPanel_Resize);
            // 
            // OperationDesigner
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Controls.Add(this.treeView);
            this.Controls.Add(this.designerPanelHost);
            this.Name = "OperationDesigner";
            this.Size = new System.Drawing.Size(811, 579);
            this.Load += new System.EventHandler(this.OperationDesigner_Load);
            this.Controls.SetChildIndex(this.designerPanelHost, 0);
            this.Controls.SetChildIndex(this.treeView, 0);
            this.Controls.SetChildIndex(this.hostPanel, 0);
            this.Controls.SetChildIndex(this.popoutPane, 0);
            this.contextMenu.ResumeLayout(false);
            this.designerPanelHost.ResumeLayout(false);
            this.ResumeLayout(false);

        }

        #endregion


    }
}
