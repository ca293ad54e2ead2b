// Stand-in for the host maker's DTL mapping editor control (Dtl.Config.Ui.Controls.DtlControl) and the
// Dtl.Config.Interfaces.IDtlDeprecatedResolver and IDtlConfiguration it offers. The real control is a whole mapping
// designer; this plain stand-in keeps the transformation it is given, shows the source and destination schema sets as
// trees under their titles, and hands the transformation back with the schema sets it holds. It draws no links: the
// stand-in DTL engine copies the source into the destination, so the destination is fed once there is a source.
// Members are the ones the tool calls.
using System.Collections.Generic;
using System.Windows.Forms;
using System.Xml.Schema;
using Dtl.Config.Interfaces;
using Dtl.Shared.DataObjects;
using TIAPI.StrongTypes;

namespace Dtl.Config.Interfaces
{
    public interface IDtlDeprecatedResolver
    {
        bool Enabled { set; }
    }

    /// <summary>The mapping that a DTL editor holds: its schemas, its transformation and whether it is complete.</summary>
    public interface IDtlConfiguration
    {
        bool AreConsumersSatisfied { get; }
        bool IsConfigurationValid { get; }
        XmlSchemaSet SourceSchemaSet { set; }
        XmlSchemaSet DestinationSchemaSet { get; set; }
        Transformation Transformation { get; set; }
        System.Collections.Generic.List<ConnectionInfo> UsedConnectionsList { get; }
        void Clear();
        void SetConnectionsManager(IDatabaseConnectionsManager connectionsManager);
    }
}

namespace Dtl.Config.Ui.Controls
{
    public class DtlControl : UserControl, IDtlDeprecatedResolver, IDtlConfiguration
    {
        private readonly Label _sourceTitle = new Label();
        private readonly Label _destinationTitle = new Label();
        private readonly TreeView _sourceTree = new TreeView();
        private readonly TreeView _destinationTree = new TreeView();
        private readonly Label _tip = new Label();
        private Transformation _transformation = Transformation.CreateDefault();
        private readonly List<ConnectionInfo> _usedConnections = new List<ConnectionInfo>();

        public DtlControl()
        {
            var split = new SplitContainer { Dock = DockStyle.Fill };
            _sourceTitle.Dock = DockStyle.Top;
            _destinationTitle.Dock = DockStyle.Top;
            _sourceTree.Dock = DockStyle.Fill;
            _destinationTree.Dock = DockStyle.Fill;
            split.Panel1.Controls.Add(_sourceTree);
            split.Panel1.Controls.Add(_sourceTitle);
            split.Panel2.Controls.Add(_destinationTree);
            split.Panel2.Controls.Add(_destinationTitle);
            _tip.Dock = DockStyle.Bottom;
            Controls.Add(split);
            Controls.Add(_tip);
        }

        public string SourcePaneTitle
        {
            get { return _sourceTitle.Text; }
            set { _sourceTitle.Text = value; }
        }

        public string DestinationPaneTitle
        {
            get { return _destinationTitle.Text; }
            set { _destinationTitle.Text = value; }
        }

        public string Tip { get; set; }

        public string TipsText
        {
            get { return _tip.Text; }
            set { _tip.Text = value; }
        }

        public IDatabaseConnectionsManager ConnectionsManager { get; private set; }

        public XmlSchemaSet SourceSchemaSet
        {
            get { return _transformation.SourceElement.SchemaSet; }
            set
            {
                _transformation.SourceElement.SchemaSet = value;
                ShowSchemaSet(_sourceTree, _transformation.SourceElement.SchemaSet);
            }
        }

        /// <summary>
        /// The getter hands out a copy of the destination's schemas: what a caller adds to it (the tool adds an
        /// operation's error schemas while it builds the step's error schema) is not kept in the mapping.
        /// </summary>
        public XmlSchemaSet DestinationSchemaSet
        {
            get
            {
                var copy = new XmlSchemaSet();
                foreach (XmlSchema schema in _transformation.DestinationElement.SchemaSet.Schemas()) copy.Add(schema);
                return copy;
            }
            set
            {
                _transformation.DestinationElement.SchemaSet = value;
                ShowSchemaSet(_destinationTree, _transformation.DestinationElement.SchemaSet);
            }
        }

        public void SetConnectionsManager(IDatabaseConnectionsManager connectionsManager)
        {
            ConnectionsManager = connectionsManager;
        }

        public void SetTransformation(Transformation transformation)
        {
            _transformation = transformation ?? Transformation.CreateDefault();
            ShowSchemaSet(_sourceTree, _transformation.SourceElement.SchemaSet);
            ShowSchemaSet(_destinationTree, _transformation.DestinationElement.SchemaSet);
        }

        public Transformation GetTransformation()
        {
            return _transformation;
        }

        public Transformation Transformation
        {
            get { return GetTransformation(); }
            set { SetTransformation(value); }
        }

        /// <summary>A destination with elements needs a source to be fed from.</summary>
        public bool AreConsumersSatisfied
        {
            get { return DestinationSchemaSet.Count == 0 || SourceSchemaSet.Count > 0; }
        }

        /// <summary>Both schema sets compile.</summary>
        public bool IsConfigurationValid
        {
            get { return compiles(SourceSchemaSet) && compiles(DestinationSchemaSet); }
        }

        /// <summary>The stand-in makes no database lookups, so it uses no shared connection.</summary>
        public List<ConnectionInfo> UsedConnectionsList
        {
            get { return _usedConnections; }
        }

        /// <summary>Drops the mapping (inputs, script); the schema sets of both sides stay.</summary>
        public void Clear()
        {
            Transformation cleared = Transformation.CreateDefault();
            cleared.SourceElement.SchemaSet = _transformation.SourceElement.SchemaSet;
            cleared.DestinationElement.SchemaSet = _transformation.DestinationElement.SchemaSet;
            SetTransformation(cleared);
        }

        private static bool compiles(XmlSchemaSet set)
        {
            try
            {
                set.Compile();
                return true;
            }
            catch (XmlSchemaException)
            {
                return false;
            }
        }

        private static void ShowSchemaSet(TreeView tree, XmlSchemaSet set)
        {
            tree.Nodes.Clear();
            if (set == null)
            {
                return;
            }
            if (!set.IsCompiled)
            {
                try { set.Compile(); } catch (XmlSchemaException) { }
            }
            foreach (XmlSchemaElement element in set.GlobalElements.Values)
            {
                tree.Nodes.Add(CreateNode(element, 0));
            }
            tree.ExpandAll();
        }

        private static TreeNode CreateNode(XmlSchemaElement element, int depth)
        {
            var node = new TreeNode(element.QualifiedName.Name);
            var complexType = element.ElementSchemaType as XmlSchemaComplexType;
            if (complexType != null && depth < 32)
            {
                AddParticle(node, complexType.ContentTypeParticle, depth);
            }
            return node;
        }

        private static void AddParticle(TreeNode node, XmlSchemaParticle particle, int depth)
        {
            var element = particle as XmlSchemaElement;
            if (element != null)
            {
                node.Nodes.Add(CreateNode(element, depth + 1));
                return;
            }
            var group = particle as XmlSchemaGroupBase;
            if (group != null)
            {
                foreach (XmlSchemaObject item in group.Items)
                {
                    var child = item as XmlSchemaParticle;
                    if (child != null)
                    {
                        AddParticle(node, child, depth);
                    }
                }
            }
        }
    }
}
