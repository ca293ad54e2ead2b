using System.Xml;
using Lanrinex;

namespace Tool.Helpers
{
    /// <summary>
    /// Reads and writes the endpoint addresses (the address element of each port) in a
    /// configuration's embedded WSDL documents.
    /// </summary>
    public static class WsdlHelper
    {
        private const string WSDL_NAMESPACE = "http://schemas.xmlsoap.org/wsdl/";

        /// <summary>
        /// The address of the port named <paramref name="portName"/>, or null when the WSDL has no
        /// such port.
        /// </summary>
        public static string GetLocationOfEndPoint(string wsdl, string portName)
        {
            XmlElement address = findAddress(load(wsdl), portName);
            return address == null ? null : address.GetAttribute("location");
        }

        /// <summary>
        /// Writes each endpoint URL that has a value into the address of its port in the embedded
        /// WSDLs, so that the WSDLs carry the endpoints the configuration is exported or imported
        /// with.
        /// </summary>
        public static void UpdateSoapLocations(Lanrinex.Lanrinex lanrinex, WorkMode mode)
        {
            foreach (WebService webService in lanrinex.WebServices)
            {
                var wsdlWebService = webService as WsdlWebService;
                if (wsdlWebService == null)
                {
                    continue;
                }
                for (int i = 0; i < wsdlWebService.EmbeddedWsdls.Count; i++)
                {
                    XmlDocument document = load(wsdlWebService.EmbeddedWsdls[i]);
                    bool changed = false;
                    foreach (ExportParameter endpointUrl in wsdlWebService.ServiceUrls)
                    {
                        XmlElement address = findAddress(document, endpointUrl.Name);
                        if (address != null && !string.IsNullOrEmpty(endpointUrl.Value) && address.GetAttribute("location") != endpointUrl.Value)
                        {
                            address.SetAttribute("location", endpointUrl.Value);
                            changed = true;
                        }
                    }
                    if (changed)
                    {
                        wsdlWebService.EmbeddedWsdls[i] = document.OuterXml;
                    }
                }
            }
        }

        private static XmlDocument load(string wsdl)
        {
            var document = new XmlDocument();
            document.LoadXml(wsdl);
            return document;
        }

        private static XmlElement findAddress(XmlDocument document, string portName)
        {
            foreach (XmlElement port in document.GetElementsByTagName("port", WSDL_NAMESPACE))
            {
                if (port.GetAttribute("name") == portName)
                {
                    foreach (XmlNode child in port.ChildNodes)
                    {
                        if (child is XmlElement && child.LocalName == "address")
                        {
                            return (XmlElement)child;
                        }
                    }
                }
            }
            return null;
        }
    }
}
