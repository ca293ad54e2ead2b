/*
 * Holds the WSDL and schema texts for one WsdlOperation and parses them on demand. Callers set the
 * raw Wsdls and ImportedSchemas lists. ServiceDescriptions and XmlSchemas parse those lists on
 * first read and keep the result. OperationServiceDescription then picks the parsed description
 * that declares PortName. When the parent web service overrides its URL, each WSDL without a
 * service element first gets one pointing at the override. The header and method-name members read
 * straight through to the operation.
 */
using System.Collections.Generic;
using System.Linq;
using System.Web.Services.Description;
using System.Xml;
using System.Xml.Schema;
using Lanrinex;

namespace Tool.Classes.Runtime
{
	public class Options
	{
		private IList<string> _wsdls;
		/// <summary>
		/// Filled on first read. Assigning Wsdls or ImportedSchemas afterwards does not clear
		/// these.
		/// </summary>
		private IList<ServiceDescription> _serviceDesciptions;
		private IList<string> _importedSchemas;
		private IList<XmlSchema> _xmlSchemas;

		private readonly WsdlOperation _thisOperation;

		public Options(WsdlOperation thisOperation)
		{
			_thisOperation = thisOperation;
		}

		public string MethodName { get { return _thisOperation.MethodName; } }

		public IList<string> Wsdls
		{
			get
			{
				return _wsdls;
			}
			set
			{
				_wsdls = value;
			} 
		}
		public IList<string> ImportedSchemas
		{
			get
			{
				return _importedSchemas;
			}
			set
			{
				_importedSchemas = value;
			}
		}
		public IList<ServiceDescription> ServiceDescriptions
		{
			get
			{
				if (_serviceDesciptions == null)
				{
					// Returns null without caching while Wsdls is unset, so a later assignment is
					// still picked up.
					if (_wsdls == null)
					{
						return null;
					}
					_serviceDesciptions = new List<ServiceDescription>();
					foreach (string wsdl in _wsdls)
					{
						string updatedWsdl = wsdl;
						// The override URL is taken from the overridden parameter's Value and
						// written into any service element that has to be added.
						if(_thisOperation.ParentWebService.OverrideWebServiceUrl)
						{
							updatedWsdl = AddMissingServiceElement(updatedWsdl, ((SimpleParameter) _thisOperation.ParentWebService.OverriddenWebServiceUrl).Value);
						}
						using (XmlTextReader xmlReader = new XmlTextReader(new System.IO.StringReader(updatedWsdl)))
						{
							// A null resolver stops the reader from loading external resources
							// named in the text.
							xmlReader.XmlResolver = null;
							ServiceDescription description = ServiceDescription.Read(xmlReader);
							_serviceDesciptions.Add(description);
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
					if (_importedSchemas == null)
					{
						return null;
					}
					_xmlSchemas = new List<XmlSchema>();
					foreach (string schemaString in _importedSchemas)
					{
						using (System.IO.StringReader sr = new System.IO.StringReader(schemaString))
						{
							// With no validation handler, schema errors are thrown as exceptions.
							XmlSchema schema = XmlSchema.Read(sr, null);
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
				// Returns the first description whose port types include PortName. With PortName
				// set, ServiceDescriptions must not be null, because the loop would throw
				// NullReferenceException.
				if (string.IsNullOrEmpty(PortName))
				{
					return null;
				}
				foreach (ServiceDescription serviceDescription in ServiceDescriptions)
				{
					// The port type indexer returns null when no port type has that name.
					if (serviceDescription.PortTypes[PortName] != null)
					{
						return serviceDescription;
					}
				}
				return null;
			}
		}

		public string PortName { get; set; }

		public XmlSchemaSet InputMessageSchema { get; set; }

		public XmlSchemaSet OutputMessageSchema { get; set; }

		public Collection<Header> InputHttpHeaders { get { return _thisOperation.InputHttpHeaders; } }

		public Collection<Header> GlobalInputHttpHeaders { get { return _thisOperation.ParentWebService.GlobalHttpHeaders; } }

		/// <summary>
		/// Returns the WSDL unchanged if it already has a service. Otherwise it adds one service
		/// named DefaultServiceName with a port for each binding, each port addressed at url.
		/// </summary>
		private static string AddMissingServiceElement(string wsdl, string url)
		{
			XmlDocument wsdlDoc = new XmlDocument();
			wsdlDoc.LoadXml(wsdl);
			// 1. Check for a service node (describes locations that provide the service), if none exists create one.
			var nsMgr = new XmlNamespaceManager(wsdlDoc.NameTable);
			nsMgr.AddNamespace("wsdl", "http://schemas.xmlsoap.org/wsdl/");
			nsMgr.AddNamespace("soap", "http://schemas.xmlsoap.org/wsdl/soap/");
			if(wsdlDoc.SelectSingleNode("//wsdl:service", nsMgr) != null)
			{
				return wsdl; // 'service' nodes exist
			}
			XmlNode definitionNode = wsdlDoc.SelectSingleNode("//wsdl:definitions", nsMgr);
			if (definitionNode == null)
			{
				return wsdl;
			}
			// A missing definitions element, a missing targetNamespace, or a target namespace with
			// no prefix bound on definitions (a default namespace gives "") returns the text as it
			// is, because a port's binding must be written as prefix:name.
			XmlNode targetNamespace = definitionNode.SelectSingleNode("@targetNamespace", nsMgr);
			if (targetNamespace == null)
			{
				return wsdl;
			}
			var targetPrefix = definitionNode.GetPrefixOfNamespace(targetNamespace.Value);
			if (string.IsNullOrEmpty(targetPrefix))
			{
				return wsdl;
			}
			var bindingNames = wsdlDoc.SelectNodes("//wsdl:binding/@name", nsMgr); 
			// 2. Create one service node with a port for each 'binding' node. (needs to describe the port -names used to describe locations/"port" nodes)
			//<wsdl:service name="WeatherDetailsServiceBinding">
			//  <wsdl:port binding="tns:WeatherDetailsBinding" name="WeatherDetailsService">
			//    <soap:address location="%%SoapEndpointUrl%%"/>
			//  </wsdl:port>
			//</wsdl:service>
			XmlElement serviceNode = null;
			// For example, binding WeatherBinding with prefix tns gives a port with
			// binding="tns:WeatherBinding" and name="WeatherBindingService". The service element
			// is created only for the first binding.
			foreach (XmlNode node in bindingNames)
			{
				var serviceName = node.Value;
				if (serviceNode == null)
				{
					serviceNode = wsdlDoc.CreateElement("wsdl", "service", "http://schemas.xmlsoap.org/wsdl/");
					definitionNode.AppendChild(serviceNode);
					var nameAtt = wsdlDoc.CreateAttribute("name");
					nameAtt.Value = "DefaultServiceName";
					serviceNode.Attributes.Append(nameAtt);
				}
				// The port and its address are built as elements in their namespaces, so no
				// prefix needs to be declared on the document.
				var portNode = wsdlDoc.CreateElement("wsdl", "port", "http://schemas.xmlsoap.org/wsdl/");
				serviceNode.AppendChild(portNode);
				portNode.SetAttribute("binding", string.Format("{0}:{1}", targetPrefix, serviceName));
				portNode.SetAttribute("name", serviceName + "Service");
				var addressNode = wsdlDoc.CreateElement("soap", "address", "http://schemas.xmlsoap.org/wsdl/soap/");
				portNode.AppendChild(addressNode);
				addressNode.SetAttribute("location", url);
			}
			// With no binding, no service is added, but the text is still written back from the
			// parsed document.
			return wsdlDoc.OuterXml;
		}


	}
}
