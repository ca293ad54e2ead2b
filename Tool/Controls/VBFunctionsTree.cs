using System;
using System.Windows.Forms;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using Microsoft.Win32;
using Tool.Resources;

namespace Tool.Controls
{
    /// <summary>
    /// Tree of script objects read from the installed product's help file. Each node is mapped to
    /// its object so a drag can hand over that object's DraggableData.
    /// </summary>
    public class VBFunctionsTree : UserControl
    {
        /// <summary>
        /// Read from HKEY_LOCAL_MACHINE. OEMEXEPath names an executable whose folder holds the help
        /// file, and LangCode is appended to the file name.
        /// </summary>
        private const string TC_LOCATION_KEY = @"SOFTWARE\Allador Software\TaskCentre";
        private const string OEMEXEPATH = "OEMEXEPath";
        private const string LANGUAGE_CODE = "LangCode";
        private const string FUNCTIONS_FILE_NAME = "vbhelp";
        private const string VB_FILE_EXTENSION = ".txt";
        private IContainer components = null;
        private TreeView functionsTreeView;
        /// <summary>
        /// Starts as an empty list, so if loading fails the tree is simply empty.
        /// </summary>
        private List<VBScriptObjectType> _loadedObjects = new List<VBScriptObjectType>();
        /// <summary>
        /// Filled while nodes are built; ItemDrag looks dragged nodes up here.
        /// </summary>
        private Dictionary<TreeNode, VBScriptObjectType> _treeNodeToObjectMapper = new Dictionary<TreeNode, VBScriptObjectType>();

        public VBFunctionsTree()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Creates a TreeView of the Visual Basic functions and subs that are available in Task Centre.
        /// </summary>
        public void CreateTreeView()
        {
            // Update the TreeView to display the scripting objects.
            functionsTreeView.Nodes.Clear();

            // Guards against the builder returning null.
            if (_loadedObjects == null) return;

            //  Get an image list together.
            functionsTreeView.ImageList = new ImageList();
            // The function icon is the only image, at index 0, which every node uses.
            functionsTreeView.ImageList.Images.Add(Icons.Function);
            functionsTreeView.Nodes.AddRange(CreateNodes());
        }

        /// <summary>
        /// Creates TreeView Nodes from a list of VbScriptingObjectTypes.
        /// </summary>
        /// <returns> An array of the converted objects.</returns>
        private TreeNode[] CreateNodes()
        {
            // One node per top-level object. Children come from the recursive overload, and every
            // node at any depth is registered in the map.
            List<TreeNode> newNodes = new List<TreeNode>();

            if (_loadedObjects != null)
                foreach (VBScriptObjectType vbObject in _loadedObjects)
                {
                    TreeNode newNode = new TreeNode(vbObject.Name);
                    newNode.Nodes.AddRange(CreateNodes(vbObject));
                    newNode.ImageIndex = 0;
                    newNodes.Add(newNode);
                    _treeNodeToObjectMapper.Add(newNode, vbObject);
                }

            return newNodes.ToArray();
        }

        /// <summary>
        /// Creates a set of tree nodes from a set of VB scripting objects (example of VB scripting objects are Functions)
        /// </summary>
        /// <param name="parentVbObject">The objects to be converted.</param>
        /// <returns> The nodes needed to build a Treenode.</returns>
        private TreeNode[] CreateNodes(VBScriptObjectType parentVbObject)
        {
            List<TreeNode> newNodes = new List<TreeNode>();

            if (_loadedObjects != null)
                foreach (VBScriptObjectType vbObject in parentVbObject.Children)
                {
                    TreeNode newNode = new TreeNode(vbObject.Name);
                    newNode.Nodes.AddRange(CreateNodes(vbObject));
                    newNode.ImageIndex = 0;
                    newNodes.Add(newNode);
                    _treeNodeToObjectMapper.Add(newNode, vbObject);
                }
            return newNodes.ToArray();
        }

        /// <summary>
        /// Returns the location of the VB functions file.
        /// </summary>
        /// <returns> A string of the location on the file.</returns>
        private string GetFunctionFileLocation()
        {
            // When Task Centre is installed a key with the location is written into the registry.
            string exeLocation = string.Empty;
            string langCode = string.Empty;

            using (RegistryKey key = Registry.LocalMachine.OpenSubKey(TC_LOCATION_KEY))
            {
                // Without the key there is no path. The null return makes File.ReadAllLines throw,
                // which LoadVBObjects catches.
                if (key == null) return null;

                Object valueObject = key.GetValue(OEMEXEPATH);

                if (valueObject != null)
                    exeLocation = valueObject.ToString();

                valueObject = key.GetValue(LANGUAGE_CODE);

                if (valueObject != null)
                    langCode = valueObject.ToString();
            }

            // Example: OEMEXEPath C:\App\run.exe and LangCode 44 give C:\App\vbhelp44.txt. A
            // missing OEMEXEPath leaves an empty path, which makes these calls throw.
            string directoryName = Path.GetDirectoryName(exeLocation);
            string functionsFileName = GetFullFileName(langCode);
            exeLocation = Path.Combine(directoryName, functionsFileName);
            return exeLocation;
        }

        /// <summary>
        /// Gets the full file name with language code.
        /// </summary>
        /// <param name="languageCode">The language code.</param>
        /// <returns>The full file name with language code.</returns>
        private string GetFullFileName(string languageCode)
        {
            // An absent LangCode leaves vbhelp.txt.
            return FUNCTIONS_FILE_NAME + languageCode + VB_FILE_EXTENSION;
        }

        /// <summary>
        /// Loads the VB objects from the VB functions file.
        /// </summary>
        private void LoadVBObjects()
        {
            // Any failure, from a missing key to an unreadable file, leaves _loadedObjects as it
            // was and the tree empty.
            try
            {
                string vbPath = GetFunctionFileLocation();
                VBScriptCollectionBuilder vbCollectionBuilder = new VBScriptCollectionBuilder(File.ReadAllLines(vbPath));
                _loadedObjects = vbCollectionBuilder.BuildScriptObjectCollection();
            }
            catch (Exception)
            {
                // Anything could possibly go wrong here so I think a ignore is the best approach.
                // In general the only exception that could be thrown the missing of a file and that is not a problem.
            }
        }

        private void VBFunctionsTree_Load(object sender, EventArgs e)
        {
            // Objects must be loaded before the tree is built from them.
            LoadVBObjects();
            CreateTreeView();
        }

        /// <summary>
        /// Event called when an item is started being dragged from the TreeView.
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <param name="e">The <see cref="ItemDragEventArgs"/> instance containing the event data.</param>
        private void functionsTreeView_ItemDrag(object sender, ItemDragEventArgs e)
        {
            // Get the selected treenode that we are dragging.
            // Get the 'DraggableData' value which is stored into the objecttype we have allocated.
            VBScriptObjectType vbObjectType = _treeNodeToObjectMapper[e.Item as TreeNode];
            if(vbObjectType != null)
            {
                // The control itself starts the drag, and drop targets receive DraggableData as a
                // copy.
                DoDragDrop(vbObjectType.DraggableData, DragDropEffects.Copy);
            }
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && components != null)
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        private void InitializeComponent()
        {
            this.functionsTreeView = new System.Windows.Forms.TreeView();
            this.SuspendLayout();
            // 
            // functionsTreeView
            // 
            this.functionsTreeView.Dock = System.Windows.Forms.DockStyle.Fill;
            this.functionsTreeView.Location = new System.Drawing.Point(0, 0);
            this.functionsTreeView.Name = "functionsTreeView";
            this.functionsTreeView.Size = new System.Drawing.Size(217, 386);
            this.functionsTreeView.TabIndex = 0;
            this.functionsTreeView.ItemDrag += new System.Windows.Forms.ItemDragEventHandler(this.functionsTreeView_ItemDrag);
            // 
            // VBFunctionsTree
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Controls.Add(this.functionsTreeView);
            this.Name = "VBFunctionsTree";
            this.Size = new System.Drawing.Size(217, 386);
            this.Load += new System.EventHandler(this.VBFunctionsTree_Load);
            this.ResumeLayout(false);
        }
    }
}
