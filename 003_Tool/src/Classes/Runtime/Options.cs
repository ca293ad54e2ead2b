/*
 * Holds the WSDL and schema texts for one WsdlOperation and parses them on demand.
 * ServiceDescriptions and XmlSchemas are built from Wsdls and ImportedSchemas on their first
 * successful read and are then cached, so changing the string lists afterwards does not change the
 * parsed results. When the parent web service overrides its URL, each WSDL first passes through
 * AddMissingServiceElement. If the WSDL has no service, that step adds one with a port per binding
 * pointing at the override URL. OperationServiceDescription uses PortName to pick the parsed
 * description that declares that port type.
 */
using System;
using System.Collections.Generic;
using System.Web.Services.Description;
using System.Xml;
using System.Xml.Schema;
using Lanrinex;

namespace Tool.Classes.Runtime
{
    public class Options
    {
        private IList<string> _wsdls;
        private IList<ServiceDescription> _serviceDesciptions;
        private IList<string> _importedSchemas;
        private IList<XmlSchema> _xmlSchemas;
        private WsdlOperation _thisOperation;

        public Options(WsdlOperation thisOperation)
        {
            _thisOperation = thisOperation;
        }

        public string MethodName
        {
            get { return _thisOperation.MethodName; }
        }

        public IList<string> Wsdls
        {
            get { return _wsdls; }
            set { _wsdls = value; }
        }

        public IList<string> ImportedSchemas
        {
            get { return _importedSchemas; }
            set { _importedSchemas = value; }
        }

        public IList<ServiceDescription> ServiceDescriptions
        {
            get
            {
                // Null means not built yet; once built, the same list is returned on every later
                // read.
                if (_serviceDesciptions == null)
                {
                    // Nothing is cached here, so a read after Wsdls has been set can still build
                    // the list.
                    if (_wsdls == null)
                    {
                        return null;
                    }

                    _serviceDesciptions = new List<ServiceDescription>();

                    foreach (var wsdl in _wsdls)
                    {
                        string wsdlVariable = wsdl;
                        
                        // The override value becomes the address of every added port; a WSDL that
                        // already contains a service is passed through unchanged.
                        if (_thisOperation.ParentWebService.OverrideWebServiceUrl)
                        {
                            wsdlVariable = AddMissingServiceElement(
                                wsdlVariable, 
                                ((SimpleParameter)_thisOperation.ParentWebService.OverriddenWebServiceUrl).Value);
                        }

                        using (var reader = new XmlTextReader(new System.IO.StringReader(wsdlVariable)))
                        {
                            var desc = System.Web.Services.Description.ServiceDescription.Read(reader);
                            _serviceDesciptions.Add(desc);
                        }
                    }
                }

                return _serviceDesciptions;
            }
        }

        public IList<XmlSchema> XmlSchemas
        {
            get
            {
                if (_xmlSchemas == null)
                {
                    // As with ServiceDescriptions, a missing list gives null without caching
                    // anything.
                    if (_importedSchemas == null)
                    {
                        return null;
                    }

                    _xmlSchemas = new List<XmlSchema>();

                    foreach (var imported in _importedSchemas)
                    {
                        using (var stringreader = new System.IO.StringReader(imported))
                        {
                            // With no validation handler, schema errors are thrown as exceptions
                            // instead of being ignored.
                            var schema = XmlSchema.Read(stringreader, null);
                            _xmlSchemas.Add(schema);
                        }
                    }
                }

                return _xmlSchemas;
            }
        }

        public ServiceDescription OperationServiceDescription
        {
            get
            {
                // A null or empty PortName gives null without building ServiceDescriptions.
                if (String.IsNullOrEmpty(PortName))
                {
                    return null;
                }
                else
                {
                    foreach (var serviceDescription in ServiceDescriptions)
                    {
                        // When several descriptions declare the port type, the first one in Wsdls
                        // order wins.
                        if (serviceDescription.PortTypes[PortName] != null)
                        {
                            return serviceDescription;
                        }
                    }
                }

                return null;
            }
        }

        public string PortName { get; set; }

        public XmlSchemaSet InputMessageSchema { get; set; }
        public XmlSchemaSet OutputMessageSchema { get; set; }

        /// <summary>
        /// Returns the input string itself whenever it gives up, and otherwise the reserialized
        /// document.
        /// </summary>
        private static string AddMissingServiceElement(string wsdl, string url)
        {
            var doc = new XmlDocument();
            doc.LoadXml(wsdl);

            var namespaceMgr = new XmlNamespaceManager(doc.NameTable);
            namespaceMgr.AddNamespace("wsdl", "http://schemas.xmlsoap.org/wsdl/");
            namespaceMgr.AddNamespace("soap", "http://schemas.xmlsoap.org/wsdl/soap/");

            // A WSDL that already has any service element is left alone.
            if (doc.SelectSingleNode("//wsdl:service", namespaceMgr) != null)
            {
                return wsdl;
            }

            // make sure definition exits
            var root = doc.SelectSingleNode("//wsdl:definitions", namespaceMgr);
            if (root == null)
            {
                return wsdl;
            }

            // Get target prefix
            var targetnamespaceNode = root.SelectSingleNode("@targetNamespace", namespaceMgr);
            if (targetnamespaceNode == null)
            {
                return wsdl;
            }

            // The new ports refer to bindings as prefix:name, so a prefix bound to the target
            // namespace must be in scope on the definitions element. A target namespace declared
            // only as the default namespace yields an empty prefix, and the WSDL is then returned
            // unchanged.
            var prefix = root.GetPrefixOfNamespace(targetnamespaceNode.Value);

            if (String.IsNullOrEmpty(prefix))
            {
                return wsdl;
            }

            // Adds one service named DefaultServiceName with one port per binding. For a binding
            // named Foo and the prefix tns, the port is FooService with binding tns:Foo.
            XmlElement serviceElement = null;
            foreach (XmlNode binding in doc.SelectNodes("//wsdl:binding/@name", namespaceMgr))
            {
                var bindingName = binding.Value;
                // The service element is created on the first binding only, so a WSDL without
                // bindings gets no service but still comes back reserialized.
                if (serviceElement == null)
                {
                    serviceElement = doc.CreateElement(
                        "wsdl",
                        "service",
                        "http://schemas.xmlsoap.org/wsdl/");

                    root.AppendChild(serviceElement);

                    var attr = doc.CreateAttribute("name");
                    attr.Value = "DefaultServiceName";
                    serviceElement.Attributes.Append(attr);
                }

                // The port and its address are built as elements in their namespaces, so no
                // prefix needs to be declared on the document.
                var portNode = doc.CreateElement("wsdl", "port", "http://schemas.xmlsoap.org/wsdl/");
                serviceElement.AppendChild(portNode);
                portNode.SetAttribute("binding", String.Format("{0}:{1}", prefix, bindingName));
                portNode.SetAttribute("name", bindingName + "Service");

                var addressNode = doc.CreateElement("soap", "address", "http://schemas.xmlsoap.org/wsdl/soap/");
                portNode.AppendChild(addressNode);
                addressNode.SetAttribute("location", url);
            }

            return doc.OuterXml;
        }
    }
}
