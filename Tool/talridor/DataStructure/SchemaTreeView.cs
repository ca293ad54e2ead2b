using System;
using System.Windows.Forms;

namespace talridor.DataStructure
{
    /// <summary>
    /// The tree of a data structure: a root named after the structure, groups (Node) and leaf
    /// elements (Element). Check marks show which entries are valid; only the editor sets them.
    /// New entries are named from running counters, which continue after the entries read from a
    /// schema.
    /// </summary>
    internal class SchemaTreeView : TreeView
    {
        private int _nodeCounter = 1;
        private int _elementCounter = 1;
        private bool _checkingByEditor;

        public SchemaTreeView()
        {
            CheckBoxes = true;
            HideSelection = false;
            RootNodeName = "Root";
        }

        /// <summary>
        /// Raised after a group or an element was added and selected.
        /// </summary>
        public event TreeViewEventHandler AfterAddNode;

        /// <summary>
        /// Raised after an entry was removed.
        /// </summary>
        public event TreeViewEventHandler AfterDeleteNode;

        public string RootNodeName { get; set; }

        /// <summary>
        /// True while the structure is a schema that could not be shown as a tree; it cannot be
        /// edited then.
        /// </summary>
        public bool CustomSchemaView { get; set; }

        public void setCounters(int nodes, int elements)
        {
            _nodeCounter = nodes;
            _elementCounter = elements;
        }

        /// <summary>
        /// Starts a new structure: the root alone.
        /// </summary>
        public void RebuildTree()
        {
            Nodes.Clear();
            TreeNode root = new TreeNode(RootNodeName);
            root.Checked = true;
            Nodes.Add(root);
            setCounters(1, 1);
            SelectedNode = root;
        }

        public Node AddNode()
        {
            Node node = new Node();
            node.Name = "NewNode" + _nodeCounter++;
            Add(node);
            return node;
        }

        public Element AddElement()
        {
            Element element = new Element();
            element.Name = element.Name + _elementCounter++;
            Add(element);
            return element;
        }

        /// <summary>
        /// Removes the selected entry with everything under it; the root stays.
        /// </summary>
        public void RemoveSelected()
        {
            TreeNode selected = SelectedNode;
            if (selected == null || selected.Parent == null)
            {
                return;
            }
            selected.Remove();
            if (AfterDeleteNode != null)
            {
                AfterDeleteNode(this, new TreeViewEventArgs(selected, TreeViewAction.Unknown));
            }
        }

        /// <summary>
        /// A new entry goes under the selected group, or beside the selected element; with
        /// nothing selected, under the root.
        /// </summary>
        private void Add(TreeNode newNode)
        {
            if (Nodes.Count == 0)
            {
                RebuildTree();
            }
            TreeNode parent = SelectedNode ?? Nodes[0];
            if (parent is Element)
            {
                parent = parent.Parent;
            }
            parent.Nodes.Add(newNode);
            parent.Expand();
            SelectedNode = newNode;
            if (AfterAddNode != null)
            {
                AfterAddNode(this, new TreeViewEventArgs(newNode, TreeViewAction.Unknown));
            }
        }

        /// <summary>
        /// Clicking a check box does not change it: the marks are the editor's validation result.
        /// </summary>
        protected override void OnBeforeCheck(TreeViewCancelEventArgs e)
        {
            if (e.Action != TreeViewAction.Unknown)
            {
                e.Cancel = true;
            }
            base.OnBeforeCheck(e);
        }
    }
}
