/*
 * Builds the structure editor as a split with the tree, its buttons and a caption on one side and
 * the property grid on the other, and passes the tree's and grid's events to a
 * DataStructureController. Until Load fires, XmlSchema is only stored. Load runs the controller's
 * OnLoad and then marks the control loaded. From then on, reading XmlSchema asks the controller
 * for the schema, and setting it clears and refills the tree. While the tree shows a custom
 * schema, the add buttons do nothing, and Remove acts only on the root, clearing the structure.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using DynamicPropertyGrid;
using Lanrinex;

namespace talridor.DataStructure
{
    /// <summary>
    /// The data structure editor: a tree of groups and elements, edited with the buttons above it
    /// and the property grid beside it. XmlSchema is the structure as an XML schema: set, it
    /// becomes the tree; read, the tree is written as a schema.
    /// </summary>
    public class DataStructure : UserControl
    {
        private readonly DataStructureController _controller;
        /// <summary>
        /// The schema last set, never null; it is what XmlSchema returns before Load.
        /// </summary>
        private string _xmlSchema = string.Empty;
        /// <summary>
        /// Set only after the controller's OnLoad has returned, so a schema set during OnLoad is
        /// only stored.
        /// </summary>
        private bool _loaded;

        internal Label structureDesc;
        internal SchemaTreeView schemaTreeView;
        internal Label elementPropertiesDesc;
        internal PropertyGrid dynamicPropertyGrid;
        internal ToolStrip toolStrip;
        internal ToolStripButton addNodeButton;
        internal ToolStripButton addElementButton;
        internal ToolStripButton removeButton;

        public DataStructure()
        {
            InitializeComponent();
            // Created after InitializeComponent, so every control exists when the controller is
            // handed this control.
            _controller = new DataStructureController(this);
        }

        private void InitializeComponent()
        {
            structureDesc = new Label();
            schemaTreeView = new SchemaTreeView();
            elementPropertiesDesc = new Label();
            dynamicPropertyGrid = new PropertyGrid();
            toolStrip = new ToolStrip();
            addNodeButton = new ToolStripButton();
            addElementButton = new ToolStripButton();
            removeButton = new ToolStripButton();
            SplitContainer split = new SplitContainer();
            SuspendLayout();

            addNodeButton.Text = ControllerBase.LanguageProvider.GetStringDefault(LanguageConstants.IDS_WSCT, LanguageConstants.IDS_WSCT_DS_TREE_ADDNODE, "<Add Node>");
            addElementButton.Text = ControllerBase.LanguageProvider.GetStringDefault(LanguageConstants.IDS_WSCT, LanguageConstants.IDS_WSCT_DS_TREE_ADDELEMENT, "<Add Element>");
            removeButton.Text = ControllerBase.LanguageProvider.GetStringDefault(LanguageConstants.IDS_WSCT, LanguageConstants.IDS_WSCT_DS_TREE_REMOVE, "<Remove>");
            toolStrip.Items.AddRange(new ToolStripItem[] { addNodeButton, addElementButton, removeButton });
            toolStrip.GripStyle = ToolStripGripStyle.Hidden;
            addNodeButton.Click += addNodeButton_Click;
            addElementButton.Click += addElementButton_Click;
            removeButton.Click += removeButton_Click;

            structureDesc.Dock = DockStyle.Top;
            schemaTreeView.Dock = DockStyle.Fill;
            schemaTreeView.Name = "schemaTreeView";
            schemaTreeView.AfterSelect += schemaTreeView_AfterSelect;
            schemaTreeView.AfterAddNode += schemaTreeView_AfterAddNode;
            schemaTreeView.AfterDeleteNode += schemaTreeView_AfterDeleteNode;
            schemaTreeView.NodeMouseDoubleClick += schemaTreeView_NodeMouseDoubleClick;
            split.Panel1.Controls.Add(schemaTreeView);
            split.Panel1.Controls.Add(toolStrip);
            split.Panel1.Controls.Add(structureDesc);

            elementPropertiesDesc.Dock = DockStyle.Top;
            dynamicPropertyGrid.Dock = DockStyle.Fill;
            dynamicPropertyGrid.Name = "dynamicPropertyGrid";
            dynamicPropertyGrid.ToolbarVisible = false;
            dynamicPropertyGrid.PropertyTabs.AddTabType(typeof(DynamicPropertyTab));
            dynamicPropertyGrid.Validating += dynamicPropertyGrid_Validating;
            split.Panel2.Controls.Add(dynamicPropertyGrid);
            split.Panel2.Controls.Add(elementPropertiesDesc);

            split.Dock = DockStyle.Fill;
            Controls.Add(split);
            Name = "DataStructure";
            Size = new Size(600, 350);
            Load += DataStructure_Load;
            ResumeLayout(false);
        }

        /// <summary>
        /// The structure as an XML schema. Before the editor is loaded this is the value last set.
        /// </summary>
        public string XmlSchema
        {
            // Before Load, this is the stored string; after Load, the controller writes the schema
            // from the current tree, so the stored string can lag behind edits.
            get { return _loaded ? _controller.GetSchema() : _xmlSchema; }
            set
            {
                // Null becomes empty, so the length check below cannot fail.
                _xmlSchema = value ?? string.Empty;
                if (_loaded)
                {
                    // The old structure is cleared first so its entries do not mix with the new
                    // ones; an empty schema leaves a tree holding only the root.
                    _controller.OnClearClicked();
                    if (_xmlSchema.Length == 0)
                    {
                        schemaTreeView.RebuildTree();
                    }
                    else
                    {
                        _controller.SetSchema(_xmlSchema);
                    }
                }
            }
        }

        /// <summary>
        /// XmlSchema as a large string, for binding to the data model.
        /// </summary>
        public LargeString XmlSchemaLargeString
        {
            get
            {
                // A new LargeString is made on each read; setting null acts like setting an empty
                // schema.
                LargeString largeString = new LargeString();
                largeString.Value = XmlSchema;
                return largeString;
            }
            set { XmlSchema = value == null ? string.Empty : value.Value; }
        }

        /// <summary>
        /// The name of the structure's root. It names a new structure's root, and renames the root
        /// of the one shown.
        /// </summary>
        public string RootNodeName
        {
            get { return schemaTreeView.RootNodeName; }
            set
            {
                schemaTreeView.RootNodeName = value;
                // The tree is renamed only when it has a root; either way the name is used by the
                // next RebuildTree.
                if (schemaTreeView.Nodes.Count > 0)
                {
                    schemaTreeView.Nodes[0].Text = value;
                    schemaTreeView.Nodes[0].Name = value;
                }
            }
        }

        private void DataStructure_Load(object sender, EventArgs e)
        {
            _controller.OnLoad();
            _loaded = true;
        }

        private void addNodeButton_Click(object sender, EventArgs e)
        {
            if (!schemaTreeView.CustomSchemaView)
            {
                schemaTreeView.AddNode();
            }
        }

        private void addElementButton_Click(object sender, EventArgs e)
        {
            if (!schemaTreeView.CustomSchemaView)
            {
                schemaTreeView.AddElement();
            }
        }

        /// <summary>
        /// Removing the root clears the structure, also a custom schema, and starts a new one
        /// with the root alone.
        /// </summary>
        private void removeButton_Click(object sender, EventArgs e)
        {
            TreeNode selected = schemaTreeView.SelectedNode;
            // No selection, or the root selected, counts as removing the whole structure.
            if (selected == null || selected.Parent == null)
            {
                _controller.OnClearClicked();
                schemaTreeView.RebuildTree();
                // Nothing is selected in the rebuilt tree's grid, so the grid is emptied.
                dynamicPropertyGrid.SelectedObject = null;
            }
            else if (!schemaTreeView.CustomSchemaView)
            {
                schemaTreeView.RemoveSelected();
            }
        }

        private void schemaTreeView_AfterSelect(object sender, TreeViewEventArgs e)
        {
            // The root is the structure itself and has no properties to edit.
            if (e.Node != null && e.Node.Parent == null)
            {
                // An event with no node is passed instead of the root.
                _controller.OnAfterSelectNode(new TreeViewEventArgs(null));
                return;
            }
            _controller.OnAfterSelectNode(e);
        }

        private void schemaTreeView_AfterAddNode(object sender, TreeViewEventArgs e)
        {
            _controller.OnAfterAddNode(e);
        }

        private void schemaTreeView_AfterDeleteNode(object sender, TreeViewEventArgs e)
        {
            _controller.OnAfterDeleteNode(e);
        }

        private void schemaTreeView_NodeMouseDoubleClick(object sender, TreeNodeMouseClickEventArgs e)
        {
            // A double-click is passed as an edit of the clicked node.
            _controller.OnEditNode(new TreeViewEventArgs(e.Node));
        }

        private void dynamicPropertyGrid_Validating(object sender, System.ComponentModel.CancelEventArgs e)
        {
            // Leaving the grid lets the controller act on what was entered before focus moves.
            _controller.OnPropertyGridValidating();
        }
    }
}
