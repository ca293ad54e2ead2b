/*
 * Hosts an operation design surface and an operations tree as two panes of a DtlHostControl, and
 * relays nearly every user interaction to an OperationDesignerController. The controller is
 * created lazily on first read of Controller and is bound to designPanel at that moment. All
 * public events and the design-root property are thin pass-throughs to it. Mouse, drag, paint,
 * resize, scroll, key and context-menu events from designPanel, designerPanelHost and treeView
 * each go to a matching controller method. On Load, captions are refreshed and, when LANRINEX is
 * set, the design surface and tree are initialized.
 */
using System;
using System.Windows.Forms;
using System.Drawing;

namespace talridor.OperationDesigner {
    public partial class OperationDesigner : Dtl.Config.Ui.Controls.DtlHostControl
    {


        /// <summary>
        /// Backing field for Controller; it stays null until Controller is first read.
        /// </summary>
        OperationDesignerController _controller;
        public Lanrinex.Lanrinex LANRINEX { get; set; }

        /// <summary>
        /// Reads and writes go straight to the controller, so touching this property creates the
        /// controller if it does not exist yet.
        /// </summary>
        public Lanrinex.MultipleOperationDesignRoot MultipleOperationDesignRoot  {
            get { return Controller.MultipleOperationDesignRoot; }
            set { Controller.MultipleOperationDesignRoot = value; }
        }

        internal Dtl.Config.Ui.PaneInfo designerPaneInfo;
        internal Dtl.Config.Ui.PaneInfo operationsTreePaneInfo;
        public ContextMenuStrip contextMenu;
        private ToolStripMenuItem removeMenuItem;
        internal ToolTip toolTip;
        internal TreeView treeView;
        public Panel designerPanelHost;
        public DoubleBufferedPanel designPanel;

        /// <summary>
        /// Adding or removing a handler reads Controller, which creates the controller on first
        /// use, so subscribers are attached to the controller rather than to this control; the same
        /// holds for every event below.
        /// </summary>
        public event OperationClickedEventHandler InputDataClicked {
            add {
                Controller.InputDataClicked += value;
            }
            remove {
                Controller.InputDataClicked -= value;
            }
        }
        public event OperationClickedEventHandler OutputDataClicked {
            add {
                Controller.OutputDataClicked += value;
            }
            remove {
                Controller.OutputDataClicked -= value;
            }
        }
        public event OperationClickedEventHandler ErrorDataClicked {
            add {
                Controller.ErrorDataClicked += value;
            }
            remove {
                Controller.ErrorDataClicked -= value;
            }
        }

        public event OperationClickedEventHandler OperationClicked {
            add {
                Controller.OperationClicked += value;
            }
            remove {
                Controller.OperationClicked -= value;
            }
        }
        public event OperationAddedEventHandler OperationAdded{
            add {
                Controller.OperationAdded += value;
            }
            remove {
                Controller.OperationAdded -= value;
            }
        }

        public event OperationRemovedEventHandler OperationRemoved {
            add {
                Controller.OperationRemoved += value;
            }
            remove {
                Controller.OperationRemoved -= value;
            }
        }

        public event DesignLoadedEventHandler DesignLoaded {
            add {
                Controller.DesignLoaded += value;
            }
            remove {
                Controller.DesignLoaded -= value;
            }
        }

        #region Properties
         
        
        /// <summary>
        /// The first read builds the controller with this control as owner and hands it
        /// designPanel. That reference is set only once, so designPanel must already exist, meaning
        /// InitializeComponent has run, before anything touches Controller, including event
        /// subscriptions.
        /// </summary>
        public OperationDesignerController Controller
        {
            get {
                if (_controller == null) {
                    _controller = new OperationDesignerController(this);
                    _controller.DesignPanel = designPanel;
                }
                return _controller;
            }
        }
        #endregion 

        #region Designer/Component Designer Support

        public OperationDesigner()
        {
            // This call is required by the Windows.Forms Designer.
            InitializeComponent();

            // Initialize Designer Pane...
            this.designerPaneInfo = new Dtl.Config.Ui.PaneInfo();
            this.designerPaneInfo.Pane.ShowPinButton = false;
            // Replaces the 200x510 minimum set in InitializeComponent with 0x150, so the pane can
            // shrink the host far below the generated layout height.
            designerPanelHost.MinimumSize = new Size(0, 150);
            // designerPanelHost and treeView are created by InitializeComponent, which is why the
            // pane setup must come after that call.
            this.designerPaneInfo.Pane.HostedControl = designerPanelHost;
            designerPaneInfo.Pane.HostedControl.TabIndex = 1;

            // Width changes of the designer pane are watched so the design panel can be clamped in
            // Pane_SizeChanged.
            this.designerPaneInfo.Pane.SizeChanged += this.Pane_SizeChanged;

            // Initialize Operations Tree Pane...
            this.operationsTreePaneInfo = new Dtl.Config.Ui.PaneInfo();
            this.operationsTreePaneInfo.Pane.ShowPinButton = false;
            this.operationsTreePaneInfo.Pane.HostedControl = this.treeView;
            this.operationsTreePaneInfo.Pane.TabIndex = 2;

            // Add pane info...
            this.PaneInfos.Add(designerPaneInfo);
            this.PaneInfos.Add(operationsTreePaneInfo);
        }


        /// <summary>
        /// For example, a hosted width of 380 sets designPanel to 350. At 400 or wider nothing is
        /// touched, so the panel keeps whatever width it last had, including 350 from an earlier
        /// narrow state.
        /// </summary>
        private void Pane_SizeChanged(object sender, EventArgs e)
        {
            // Keep the design panel at a fixed width when the pane becomes narrow.
            if (this.designerPaneInfo.Pane.HostedControl.Width < 400) {
                designPanel.Width = 350;
            }            
        }
        #endregion
        #region Events

        #region Event Handlers

        #region Design Panel Event Handlers
        private void designPanel_DragEnter(object sender, DragEventArgs e)
        {
            Controller.OnDragEnter(e);
        }

        private void designPanel_DragDrop(object sender, DragEventArgs e)
        {
            Controller.OnDragDrop(e);
        }
        private void designPanel_MouseDown(object sender, MouseEventArgs e)
        {
            Controller.OnMouseDown(e);
        }

        private void designPanel_MouseMove(object sender, MouseEventArgs e)
        {
            Controller.OnMouseMove(e);
        }

        private void designPanel_MouseUp(object sender, MouseEventArgs e)
        {
            Controller.OnMouseUp(e);
        }

        private void designPanel_Paint(object sender, PaintEventArgs e)
        {
            // The controller's OnPaint routine should only be called at run-time
            // and not at design-time.
            if (!this.DesignMode) {
                Controller.OnPaint(e);
            }
        }

        private void designPanel_MouseClick(object sender, MouseEventArgs e)
        {
            Controller.OnMouseClick(e);
        }

        private void designPanel_Resize(object sender, EventArgs e)
        {
            // Uses the same design-time guard as Paint, so this path neither creates nor runs the
            // controller inside the forms designer.
            if (!this.DesignMode) {
                Controller.OnResize(e);
            }
        }
        #endregion

        #region TreeView Event Handlers
        private void treeView1_ItemDrag(object sender, ItemDragEventArgs e)
        {
            Controller.OnTreeViewItemDrag(e);
        }
        #endregion

        #region Contect Menu Event Handlers
        private void removeMenuItem_Click(object sender, EventArgs e)
        {
            // contextMenu holds only the Remove item, so the controller is told just that a click
            // happened, not which item was clicked.
            Controller.OnContextMenuItemClicked();
        }
        #endregion
        
        #region MainForm Event Handlers

        #region MainForm Control Event Handlers

        private void splitContainer1_Panel1_Resize(object sender, EventArgs e)
        {
            Controller.OnResizeDesigenerPanelHost();
        }

        private void designerPanelHost_Scroll(object sender, ScrollEventArgs e)
        {
            // Scroll offsets of the host panel reach the controller as raw ScrollEventArgs; the
            // design panel itself never scrolls, it moves inside this auto-scrolling host.
            Controller.OnHostPanelScroll(e);
        }
        #endregion
        private void designPanel_MouseDoubleClick(object sender, MouseEventArgs e)
        {
            Controller.OnMouseDoubleClick(e);
        }

        private void designPanel_MouseLeave(object sender, EventArgs e)
        {
            Controller.OnMouseLeave();
        }
        #endregion

        #endregion


        #endregion

        #region User Event Handlers
        /// <summary>
        /// Key releases are taken from the tree view, not the design panel; the design panel
        /// reports keys through PreviewKeyDown instead.
        /// </summary>
        private void treeView_KeyUp(object sender, KeyEventArgs e)
        {
            Controller.OnKeyUp(e);
        }
        #endregion

        private void designPanel_PreviewKeyDown(object sender, PreviewKeyDownEventArgs e)
        {
            // PreviewKeyDown fires before the normal KeyDown processing, so the controller sees
            // keys on the panel before any default key handling.
            Controller.OnDesignPanelKeyDown(e);
        }

        

        private void designerPanelHost_Resize(object sender, EventArgs e)
        {
            // Wired to designerPanelHost.Resize in InitializeComponent;
            // splitContainer1_Panel1_Resize calls the same controller method.
            Controller.OnResizeDesigenerPanelHost();
        }

        /// <summary>
        /// LANRINEX must be assigned before the control loads. Without it, Load throws, but only after
        /// the captions have already been updated.
        /// </summary>
        private void OperationDesigner_Load(object sender, EventArgs e)
        {
             Controller.UpdateCaptions();

            if (LANRINEX != null) {
                // The surface is set up before the tree, and both steps run only when LANRINEX is
                // assigned.
                Controller.InitializeDesignerSurface();
                Controller.InitializeOperationsTree();
            } else {
                throw new ArgumentNullException("LANRINEX");
            }
        }
    }
}
