// Stand-in for the host maker's DTL mapping engine (Dtl.Runtime.*). The real engine is a whole
// mapping engine; this plain stand-in lets the tool's code run: it takes a Transformation, asks
// for input 1 through InputContextRequired when the destination is written, and writes the input
// document's content under the destination root (the destination schema's element marked dtl:root,
// else its first global element) as the mapping's output is: each element in the namespace the
// destination schema declares for its name, and under a declared element only the children it
// declares. It keeps a property bag for the dynamic properties and hands out the transformation's
// script text.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml;
using System.Xml.Schema;
using System.Xml.Serialization;
using Dtl.Runtime.Interfaces;
using Dtl.Shared.DataObjects;
using TIAPI.StrongTypes;

namespace Dtl.Runtime.Interfaces
{
    /// <summary>Data handed to the engine for one input.</summary>
    public interface IDtlContext
    {
    }

    public interface IDtlDestination
    {
        object DataRoot { get; }
    }

    public interface IDtlConfigurableConsumerConfig
    {
        XmlSchemaSet InputSchemaSet { get; }
    }

    public interface IDtlConfigurableProducerConfig
    {
        XmlSchemaSet OutputSchemaSet { get; }
    }
}

namespace Dtl.Runtime.Contexts
{
    /// <summary>An input given as an XML node.</summary>
    public class DtlXmlContext : IDtlContext
    {
        public int InputVersion { get; set; }
        public XmlNode Node { get; set; }
    }
}

namespace Dtl.Runtime
{
    public delegate IDtlContext InputContextRequiredHandler(Input input);

    public class PropertyNotFoundException : Exception
    {
        public PropertyNotFoundException() : base("The property is not supported.") { }
    }

    public class DtlEngine
    {
        private readonly Dictionary<string, object> _properties = new Dictionary<string, object>();
        private Transformation _transformation;
        private SourceElement _source;
        private DestinationElement _destination;

        public event InputContextRequiredHandler InputContextRequired;

        public INamespaceResolver NamespaceResolver { get; set; }

        public int OutputVersion { get; set; }

        public IDatabaseConnectionsManager ConnectionsManager { get; private set; }

        public void SetConnectionsManager(IDatabaseConnectionsManager connectionsManager)
        {
            ConnectionsManager = connectionsManager;
        }

        public void Initialise(Transformation transformation)
        {
            _transformation = transformation;
            _source = new SourceElement(transformation.SourceElement.SchemaSet);
            _destination = new DestinationElement(this, transformation.DestinationElement.SchemaSet);
            _properties.Clear();
        }

        /// <summary>Drops the values of the last run; the transformation stays.</summary>
        public void Reset()
        {
            _properties.Clear();
        }

        public IEnumerable<IDtlConfigurableProducerConfig> SourceElements
        {
            get { return _source == null ? Enumerable.Empty<IDtlConfigurableProducerConfig>() : new[] { _source }; }
        }

        public IEnumerable<IDtlDestination> DestinationElements
        {
            get { return _destination == null ? Enumerable.Empty<IDtlDestination>() : new[] { _destination }; }
        }

        public string VBScript
        {
            get { return _transformation == null ? string.Empty : _transformation.VBScript; }
        }

        /// <summary>The stand-in's transformation declares no properties: once it has one, its bag takes any name.</summary>
        public bool IsPropertySupported(string propertyName)
        {
            return _transformation != null;
        }

        public object GetProperty(string propertyName)
        {
            object value;
            if (!_properties.TryGetValue(propertyName, out value))
            {
                throw new PropertyNotFoundException();
            }
            return value;
        }

        public void SetProperty(string propertyName, object value)
        {
            _properties[propertyName] = value;
        }

        internal XmlNode GetInputNode()
        {
            InputContextRequiredHandler handler = InputContextRequired;
            if (handler == null)
            {
                return null;
            }
            foreach (Input input in _transformation.Inputs)
            {
                var context = handler(input) as Contexts.DtlXmlContext;
                if (context != null && context.Node != null)
                {
                    return context.Node;
                }
            }
            return null;
        }

        private class SourceElement : IDtlConfigurableProducerConfig
        {
            public SourceElement(XmlSchemaSet schemaSet) { OutputSchemaSet = schemaSet; }
            public XmlSchemaSet OutputSchemaSet { get; private set; }
        }

        private class DestinationElement : IDtlDestination, IDtlConfigurableConsumerConfig
        {
            public DestinationElement(DtlEngine engine, XmlSchemaSet schemaSet)
            {
                // The engine works on compiled schemas: their elements carry their types.
                if (!schemaSet.IsCompiled)
                {
                    schemaSet.Compile();
                }
                InputSchemaSet = schemaSet;
                DataRoot = new DestinationRoot(engine, schemaSet);
            }
            public XmlSchemaSet InputSchemaSet { get; private set; }
            public object DataRoot { get; private set; }
        }

        private class DestinationRoot : IXmlSerializable
        {
            private readonly DtlEngine _engine;
            private readonly XmlSchemaSet _schemaSet;

            public DestinationRoot(DtlEngine engine, XmlSchemaSet schemaSet)
            {
                _engine = engine;
                _schemaSet = schemaSet;
            }

            public XmlSchema GetSchema() { return null; }

            public void ReadXml(XmlReader reader) { throw new NotSupportedException(); }

            public void WriteXml(XmlWriter writer)
            {
                XmlNode input = _engine.GetInputNode();
                XmlElement inputRoot = input is XmlDocument ? ((XmlDocument)input).DocumentElement : input as XmlElement;
                XmlQualifiedName rootName = findRootName();
                if (rootName == null)
                {
                    if (inputRoot != null)
                    {
                        inputRoot.WriteTo(writer);
                    }
                    return;
                }
                writer.WriteStartElement(rootName.Name, rootName.Namespace);
                if (inputRoot != null)
                {
                    foreach (XmlAttribute attribute in inputRoot.Attributes)
                    {
                        if (attribute.NamespaceURI != "http://www.w3.org/2000/xmlns/")
                        {
                            attribute.WriteTo(writer);
                        }
                    }
                    var names = new Dictionary<string, XmlSchemaElement>();
                    foreach (XmlSchemaElement element in _schemaSet.GlobalElements.Values)
                    {
                        collectNames(element, names);
                    }
                    // The root is written already: an input element of its name is not it.
                    names.Remove(rootName.Name);
                    foreach (XmlNode child in inputRoot.ChildNodes)
                    {
                        writeNode(writer, child, names, null);
                    }
                }
                writer.WriteEndElement();
            }

            private XmlQualifiedName findRootName()
            {
                XmlSchemaElement first = null;
                foreach (XmlSchema schema in _schemaSet.Schemas())
                {
                    foreach (XmlSchemaObject item in schema.Items)
                    {
                        var element = item as XmlSchemaElement;
                        if (element == null)
                        {
                            continue;
                        }
                        if (first == null)
                        {
                            first = element;
                        }
                        if (element.UnhandledAttributes != null &&
                            element.UnhandledAttributes.Any(a => a.LocalName == "root" && a.NamespaceURI == Transformation.DtlNamespace))
                        {
                            return new XmlQualifiedName(element.Name, schema.TargetNamespace ?? string.Empty);
                        }
                    }
                }
                return first == null ? null : new XmlQualifiedName(first.Name, first.Parent is XmlSchema ? (((XmlSchema)first.Parent).TargetNamespace ?? string.Empty) : string.Empty);
            }

            /// <summary>The elements a particle declares at its own level.</summary>
            private static IEnumerable<XmlSchemaElement> declared(XmlSchemaObject particle)
            {
                var group = particle as XmlSchemaGroupBase;
                if (group != null)
                {
                    return group.Items.Cast<XmlSchemaObject>().SelectMany(declared);
                }
                return particle is XmlSchemaElement ? new[] { (XmlSchemaElement)particle } : Enumerable.Empty<XmlSchemaElement>();
            }

            private static XmlSchemaParticle content(XmlSchemaElement element)
            {
                var type = element == null ? null : element.ElementSchemaType as XmlSchemaComplexType;
                return type == null ? null : type.ContentTypeParticle;
            }

            /// <summary>Each element the destination schema declares, by its name.</summary>
            private static void collectNames(XmlSchemaElement element, Dictionary<string, XmlSchemaElement> names)
            {
                if (names.ContainsKey(element.QualifiedName.Name))
                {
                    return;
                }
                names[element.QualifiedName.Name] = element;
                foreach (XmlSchemaElement child in declared(content(element)))
                {
                    collectNames(child, names);
                }
            }

            /// <summary>
            /// Writes an input node as the mapping writes it: each element in the namespace the
            /// destination declares for it, and under a declared element only the children it declares.
            /// </summary>
            private static void writeNode(XmlWriter writer, XmlNode node, Dictionary<string, XmlSchemaElement> names, XmlSchemaElement parent)
            {
                var element = node as XmlElement;
                if (element == null)
                {
                    node.WriteTo(writer);
                    return;
                }
                XmlSchemaElement declaration = declared(content(parent)).FirstOrDefault(e => e.QualifiedName.Name == element.LocalName);
                if (declaration == null && content(parent) is XmlSchemaGroupBase)
                {
                    return;
                }
                if (declaration == null)
                {
                    names.TryGetValue(element.LocalName, out declaration);
                }
                writer.WriteStartElement(element.LocalName, declaration != null ? declaration.QualifiedName.Namespace : element.NamespaceURI);
                foreach (XmlAttribute attribute in element.Attributes)
                {
                    if (attribute.NamespaceURI != "http://www.w3.org/2000/xmlns/")
                    {
                        attribute.WriteTo(writer);
                    }
                }
                foreach (XmlNode child in element.ChildNodes)
                {
                    writeNode(writer, child, names, declaration);
                }
                writer.WriteEndElement();
            }
        }
    }
}
