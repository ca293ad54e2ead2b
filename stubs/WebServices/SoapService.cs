// Local stand-in service for tries and tests: a SOAP 1.1 document/literal "Customers" service with its WSDL.
// It dispatches on the body element's name.
// Operations: AddCustomer(name, city) -> id; GetCustomer(id) -> Customer; ListCustomers(city?) -> Customer[];
// DeleteCustomer(id) -> bool. An unknown id gives a SOAP Fault with the CustomerFault detail the WSDL declares;
// an empty name gives a plain soap:Client fault (faultstring only, no detail). Mono's WsdlImporter imports no
// wsdl:fault, so Mono's WCF client turns a fault with a detail into a SerializationException (unless the caller
// declares a fault that takes it), and one without a detail into a FaultException; the ASMX client
// (SoapHttpClientProtocol) reads both as SoapException.
using System;
using System.Linq;
using System.Security;
using System.Text;
using System.Xml;

namespace WebServices
{
    public class SoapService
    {
        public const string Namespace = "urn:local-services:customers";
        private const string SoapNs = "http://schemas.xmlsoap.org/soap/envelope/";
        private readonly LocalServices _host;

        public SoapService(LocalServices host) { _host = host; }

        /// <summary>The endpoint; the WSDL is at Url + "?wsdl".</summary>
        public string Url => _host.BaseUrl + "soap/customers";

        public void Handle(Call call, string path)
        {
            if (!path.TrimEnd('/').Equals("/soap/customers", StringComparison.OrdinalIgnoreCase)) return;
            if (call.Method == "GET" && call.Url.Query.Equals("?wsdl", StringComparison.OrdinalIgnoreCase))
            {
                call.Reply(200, "text/xml", Wsdl());
                return;
            }
            if (call.Method != "POST") { call.Text(405, "GET ?wsdl or POST a SOAP envelope"); return; }

            XmlElement body;
            try
            {
                var doc = new XmlDocument();
                doc.LoadXml(call.Body);
                body = doc.DocumentElement?.ChildNodes.OfType<XmlElement>()
                    .FirstOrDefault(e => e.LocalName == "Body" && e.NamespaceURI == SoapNs)?.ChildNodes.OfType<XmlElement>().FirstOrDefault();
            }
            catch (XmlException ex)
            {
                Fault(call, "Client", "The request is not XML: " + ex.Message, null);
                return;
            }
            if (body == null) { Fault(call, "Client", "No SOAP 1.1 envelope with a body element.", null); return; }

            try
            {
                var store = _host.Store;
                string result;
                // The operation is chosen only from the body element; the SOAPAction HTTP header,
                // for which the WSDL gives a value per operation, is never read.
                switch (body.LocalName)
                {
                    case "AddCustomer":
                        result = "<AddCustomerResult>" + store.AddCustomer(Arg(body, "name"), Arg(body, "city")).Id + "</AddCustomerResult>";
                        break;
                    case "GetCustomer":
                        result = CustomerXml("GetCustomerResult", store.GetCustomer(IntArg(body, "id")));
                        break;
                    case "ListCustomers":
                        result = "<ListCustomersResult>" + string.Concat(store.Customers(Arg(body, "city")).Select(c => CustomerXml("Customer", c))) + "</ListCustomersResult>";
                        break;
                    case "DeleteCustomer":
                        store.DeleteCustomer(IntArg(body, "id"));
                        result = "<DeleteCustomerResult>true</DeleteCustomerResult>";
                        break;
                    default:
                        Fault(call, "Client", "Unknown operation " + body.LocalName + ".", null);
                        return;
                }
                call.Reply(200, "text/xml", Envelope("<" + body.LocalName + "Response xmlns=\"" + Namespace + "\">" + result + "</" + body.LocalName + "Response>"));
            }
            catch (StoreException ex)
            {
                Fault(call, "Client", ex.Message, !ex.NotFound ? null : "<CustomerFault xmlns=\"" + Namespace + "\"><Code>" + ex.Code + "</Code><Message>" + Esc(ex.Message) + "</Message></CustomerFault>");
            }
            catch (FormatException ex)
            {
                Fault(call, "Client", ex.Message, null);
            }
        }

        /// <summary>
        /// Argument elements are matched by local name, ignoring case and namespace, so requests
        /// pass here even when they do not follow the qualified, case-sensitive element names that
        /// the WSDL's schema declares.
        /// </summary>
        private static string Arg(XmlElement operation, string name) =>
            operation.ChildNodes.OfType<XmlElement>().FirstOrDefault(e => e.LocalName.Equals(name, StringComparison.OrdinalIgnoreCase))?.InnerText;

        private static int IntArg(XmlElement operation, string name)
        {
            var text = Arg(operation, name);
            if (text == null) throw new FormatException("The argument " + name + " is missing.");
            return XmlConvert.ToInt32(text.Trim());
        }

        private static string CustomerXml(string element, Customer c) =>
            "<" + element + "><Id>" + c.Id + "</Id><Name>" + Esc(c.Name) + "</Name>" + (c.City == null ? "" : "<City>" + Esc(c.City) + "</City>") + "</" + element + ">";

        private static string Envelope(string body) =>
            "<?xml version=\"1.0\" encoding=\"utf-8\"?><soap:Envelope xmlns:soap=\"" + SoapNs + "\"><soap:Body>" + body + "</soap:Body></soap:Envelope>";

        private static void Fault(Call call, string code, string message, string detail)
        {
            call.Reply(500, "text/xml", Envelope("<soap:Fault><faultcode>soap:" + code + "</faultcode><faultstring>" + Esc(message) + "</faultstring>"
                + (detail == null ? "" : "<detail>" + detail + "</detail>") + "</soap:Fault>"));
        }

        internal static string Esc(string text) => SecurityElement.Escape(text ?? string.Empty);

        private static bool HasFault(string op) => op == "GetCustomer" || op == "DeleteCustomer";

        public string Wsdl()
        {
            var ops = new[] { "AddCustomer", "GetCustomer", "ListCustomers", "DeleteCustomer" };
            var sb = new StringBuilder();
            sb.Append("<?xml version=\"1.0\" encoding=\"utf-8\"?>\n<wsdl:definitions name=\"Customers\" targetNamespace=\"" + Namespace + "\" xmlns:tns=\"" + Namespace + "\"");
            sb.Append(" xmlns:wsdl=\"http://schemas.xmlsoap.org/wsdl/\" xmlns:soap=\"http://schemas.xmlsoap.org/wsdl/soap/\" xmlns:xs=\"http://www.w3.org/2001/XMLSchema\">\n");
            sb.Append(@"<wsdl:types>
<xs:schema targetNamespace=""" + Namespace + @""" elementFormDefault=""qualified"">
 <xs:complexType name=""Customer""><xs:sequence>
  <xs:element name=""Id"" type=""xs:int""/><xs:element name=""Name"" type=""xs:string"" minOccurs=""0""/><xs:element name=""City"" type=""xs:string"" minOccurs=""0""/>
 </xs:sequence></xs:complexType>
 <xs:complexType name=""ArrayOfCustomer""><xs:sequence><xs:element name=""Customer"" type=""tns:Customer"" minOccurs=""0"" maxOccurs=""unbounded""/></xs:sequence></xs:complexType>
 <xs:element name=""AddCustomer""><xs:complexType><xs:sequence><xs:element name=""name"" type=""xs:string"" minOccurs=""0""/><xs:element name=""city"" type=""xs:string"" minOccurs=""0""/></xs:sequence></xs:complexType></xs:element>
 <xs:element name=""AddCustomerResponse""><xs:complexType><xs:sequence><xs:element name=""AddCustomerResult"" type=""xs:int""/></xs:sequence></xs:complexType></xs:element>
 <xs:element name=""GetCustomer""><xs:complexType><xs:sequence><xs:element name=""id"" type=""xs:int""/></xs:sequence></xs:complexType></xs:element>
 <xs:element name=""GetCustomerResponse""><xs:complexType><xs:sequence><xs:element name=""GetCustomerResult"" type=""tns:Customer"" minOccurs=""0""/></xs:sequence></xs:complexType></xs:element>
 <xs:element name=""ListCustomers""><xs:complexType><xs:sequence><xs:element name=""city"" type=""xs:string"" minOccurs=""0""/></xs:sequence></xs:complexType></xs:element>
 <xs:element name=""ListCustomersResponse""><xs:complexType><xs:sequence><xs:element name=""ListCustomersResult"" type=""tns:ArrayOfCustomer"" minOccurs=""0""/></xs:sequence></xs:complexType></xs:element>
 <xs:element name=""DeleteCustomer""><xs:complexType><xs:sequence><xs:element name=""id"" type=""xs:int""/></xs:sequence></xs:complexType></xs:element>
 <xs:element name=""DeleteCustomerResponse""><xs:complexType><xs:sequence><xs:element name=""DeleteCustomerResult"" type=""xs:boolean""/></xs:sequence></xs:complexType></xs:element>
 <xs:element name=""CustomerFault""><xs:complexType><xs:sequence><xs:element name=""Code"" type=""xs:string"" minOccurs=""0""/><xs:element name=""Message"" type=""xs:string"" minOccurs=""0""/></xs:sequence></xs:complexType></xs:element>
</xs:schema>
</wsdl:types>
");
            foreach (var op in ops)
                sb.Append("<wsdl:message name=\"" + op + "SoapIn\"><wsdl:part name=\"parameters\" element=\"tns:" + op + "\"/></wsdl:message>\n"
                    + "<wsdl:message name=\"" + op + "SoapOut\"><wsdl:part name=\"parameters\" element=\"tns:" + op + "Response\"/></wsdl:message>\n");
            sb.Append("<wsdl:message name=\"CustomerFaultMessage\"><wsdl:part name=\"detail\" element=\"tns:CustomerFault\"/></wsdl:message>\n");
            sb.Append("<wsdl:portType name=\"CustomersSoap\">\n");
            foreach (var op in ops)
                sb.Append(" <wsdl:operation name=\"" + op + "\"><wsdl:input message=\"tns:" + op + "SoapIn\"/><wsdl:output message=\"tns:" + op + "SoapOut\"/>"
                    + (!HasFault(op) ? "" : "<wsdl:fault name=\"CustomerFault\" message=\"tns:CustomerFaultMessage\"/>") + "</wsdl:operation>\n");
            sb.Append("</wsdl:portType>\n<wsdl:binding name=\"CustomersSoap\" type=\"tns:CustomersSoap\">\n <soap:binding transport=\"http://schemas.xmlsoap.org/soap/http\" style=\"document\"/>\n");
            foreach (var op in ops)
                sb.Append(" <wsdl:operation name=\"" + op + "\"><soap:operation soapAction=\"" + Namespace + "/" + op + "\" style=\"document\"/>"
                    + "<wsdl:input><soap:body use=\"literal\"/></wsdl:input><wsdl:output><soap:body use=\"literal\"/></wsdl:output>"
                    + (!HasFault(op) ? "" : "<wsdl:fault name=\"CustomerFault\"><soap:fault name=\"CustomerFault\" use=\"literal\"/></wsdl:fault>") + "</wsdl:operation>\n");
            sb.Append("</wsdl:binding>\n<wsdl:service name=\"Customers\"><wsdl:port name=\"CustomersSoap\" binding=\"tns:CustomersSoap\"><soap:address location=\"" + Url + "\"/></wsdl:port></wsdl:service>\n</wsdl:definitions>\n");
            return sb.ToString();
        }
    }
}
