// Local stand-in service for tries and tests: an SData-style service on the in-memory store.
//   /sdata/$schema                      XSD with the resource kinds (sme:role="resourceKind", pluralName, path)
//   /sdata/customers, /sdata/orders     GET Atom feed (startIndex, count), POST Atom entry (sdata:payload) -> 201 entry
//   /sdata/customers('1'), orders('1')  GET entry, PUT entry -> 200 entry, DELETE -> 200
//   /sdata/customers/$batch, orders/$batch  POST Atom feed: each entry's http:httpMethod done on its id (else the collection)
//                                       as the single call -> 200 feed of the answers, each with http:httpStatus
// A rejected record or an unknown key answers 400/404 with sdata:diagnoses.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text.RegularExpressions;
using System.Xml;
using System.Xml.Linq;

namespace WebServices
{
    public class SDataService
    {
        public const string PayloadNamespace = "urn:local-services:sdata";
        private static readonly XNamespace A = "http://www.w3.org/2005/Atom", S = "http://schemas.sage.com/sdata/2008/1",
            Sme = "http://schemas.sage.com/sdata/sme/2007", Os = "http://a9.com/-/spec/opensearch/1.1/", P = PayloadNamespace,
            H = "http://schemas.sage.com/sdata/http/2008/1";
        private static readonly Regex Route = new Regex(@"^(customers|orders)(?:\('?(\d+)'?\))?(/\$batch)?$", RegexOptions.IgnoreCase);
        private readonly LocalServices _host;

        public SDataService(LocalServices host) { _host = host; }

        public string Root => _host.BaseUrl + "sdata/";

        /// <summary>path is what follows "/sdata/".</summary>
        public void Handle(Call call, string path)
        {
            path = path.Trim('/');
            if (path.Equals("$schema", StringComparison.OrdinalIgnoreCase) && call.Method == "GET") { call.Reply(200, "application/xml", Schema()); return; }
            var m = Route.Match(path);
            if (!m.Success) return;
            bool customers = m.Groups[1].Value.ToLowerInvariant() == "customers";
            int? id = m.Groups[2].Success ? int.Parse(m.Groups[2].Value) : (int?)null;
            var store = _host.Store;
            try
            {
                Dictionary<string, string> f, result;
                switch (call.Method + (m.Groups[3].Success ? " batch" : id == null ? " list" : " item"))
                {
                    case "GET list":
                        int start, count;
                        var all = customers ? store.Customers().Select(RestService.ToFields).ToList() : store.Orders().Select(RestService.ToFields).ToList();
                        if (!int.TryParse(call.Query["startIndex"], out start) || start < 1) start = 1;
                        if (!int.TryParse(call.Query["count"], out count) || count < 0) count = all.Count;
                        var page = all.Skip(start - 1).Take(count).ToList();
                        var feed = new XElement(A + "feed", Namespaces(), new XElement(A + "title", customers ? "customers" : "orders"),
                            new XElement(A + "id", Root + (customers ? "customers" : "orders")), Updated(),
                            new XElement(Os + "totalResults", all.Count), new XElement(Os + "startIndex", start), new XElement(Os + "itemsPerPage", page.Count),
                            page.Select(r => Entry(customers, r)));
                        call.Reply(200, "application/atom+xml;type=feed;charset=utf-8", Xml(feed));
                        return;
                    case "POST list":
                        f = ReadPayload(call);
                        result = customers ? RestService.ToFields(store.AddCustomer(RestService.Get(f, "name"), RestService.Get(f, "city")))
                            : RestService.ToFields(store.AddOrder(RestService.Get(f, "product"), RestService.Int(RestService.Get(f, "quantity")), RestService.NullableInt(RestService.Get(f, "customerId"))));
                        SendEntry(call, 201, customers, result, "Location", Uri(customers, result["Id"]));
                        return;
                    case "GET item":
                        SendEntry(call, 200, customers, customers ? RestService.ToFields(store.GetCustomer(id.Value)) : RestService.ToFields(store.GetOrder(id.Value)));
                        return;
                    case "PUT item":
                        f = ReadPayload(call);
                        if (customers)
                        {
                            var old = store.GetCustomer(id.Value);
                            result = RestService.ToFields(store.UpdateCustomer(id.Value, RestService.Get(f, "name") ?? old.Name, RestService.Get(f, "city")));
                        }
                        else
                        {
                            var old = store.GetOrder(id.Value);
                            if (f.ContainsKey("customerId")) store.LinkOrder(id.Value, RestService.NullableInt(RestService.Get(f, "customerId")));
                            var q = RestService.Get(f, "quantity");
                            result = RestService.ToFields(store.UpdateOrder(id.Value, RestService.Get(f, "product") ?? old.Product, q == null ? old.Quantity : RestService.Int(q)));
                        }
                        SendEntry(call, 200, customers, result);
                        return;
                    case "POST batch":
                        var answers = new XElement(A + "feed", Namespaces(), new XAttribute(XNamespace.Xmlns + "http", H.NamespaceName),
                            new XElement(A + "title", m.Groups[1].Value), new XElement(A + "id", Root + path), Updated());
                        foreach (var e in XDocument.Parse(call.Body).Root.Elements(A + "entry"))
                        {
                            var one = new Call((string)e.Element(H + "httpMethod") ?? "GET", new Uri((string)e.Element(A + "id") ?? Root + m.Groups[1].Value), null, e.ToString());
                            Handle(one, one.Path.Substring("/sdata/".Length));
                            var answer = one.ResponseBody == null ? new XElement(A + "entry") : XElement.Parse(one.ResponseBody);
                            if (answer.Name != A + "entry") answer = new XElement(A + "entry", answer);
                            answer.Add(new XElement(H + "httpStatus", one.Status));
                            answers.Add(answer);
                        }
                        call.Reply(200, "application/atom+xml;type=feed;charset=utf-8", Xml(answers));
                        return;
                    case "DELETE item":
                        if (customers) store.DeleteCustomer(id.Value); else store.DeleteOrder(id.Value);
                        call.Reply(200, null, null);
                        return;
                    default:
                        call.Text(405, call.Method + " is not served here");
                        return;
                }
            }
            catch (StoreException ex) { Diagnosis(call, ex.NotFound ? 404 : 400, ex.NotFound ? "ResourceKindNotFound" : "BadQuery", ex.Message); }
            catch (Exception ex) when (ex is FormatException || ex is XmlException || ex is Newtonsoft.Json.JsonException) { Diagnosis(call, 400, "BadQuery", ex.Message); }
        }

        private string Uri(bool customers, string id) => Root + (customers ? "customers" : "orders") + "('" + id + "')";

        private static object[] Namespaces() => new object[] { new XAttribute(XNamespace.Xmlns + "sdata", S.NamespaceName), new XAttribute(XNamespace.Xmlns + "opensearch", Os.NamespaceName) };

        private static XElement Updated() => new XElement(A + "updated", DateTime.UtcNow.ToString("yyyy-MM-ddTHH:mm:ssZ", CultureInfo.InvariantCulture));

        private XElement Entry(bool customers, Dictionary<string, string> f)
        {
            var uri = Uri(customers, f["Id"]);
            return new XElement(A + "entry", new XElement(A + "id", uri), new XElement(A + "title", customers ? f["Name"] : f["Product"]), Updated(),
                new XElement(A + "link", new XAttribute("rel", "edit"), new XAttribute("href", uri)),
                new XElement(S + "payload", new XElement(P + (customers ? "customer" : "order"), new XAttribute(S + "key", f["Id"]), new XAttribute(S + "uri", uri),
                    f.Where(x => x.Key != "Id" && x.Value != null).Select(x => new XElement(P + (char.ToLowerInvariant(x.Key[0]) + x.Key.Substring(1)), x.Value)))));
        }

        private void SendEntry(Call call, int status, bool customers, Dictionary<string, string> f, params string[] headers)
        {
            var entry = Entry(customers, f);
            entry.Add(Namespaces());
            call.Reply(status, "application/atom+xml;type=entry;charset=utf-8", Xml(entry), headers);
        }

        /// <summary>The payload's fields from an Atom entry (sdata:payload), or a plain XML element, JSON object or form.</summary>
        private static Dictionary<string, string> ReadPayload(Call call)
        {
            if (!call.Body.TrimStart().StartsWith("<")) return RestService.ReadFields(call);
            var root = XDocument.Parse(call.Body).Root;
            var record = root.Descendants(S + "payload").Elements().FirstOrDefault() ?? root;
            return record.Elements().ToDictionary(e => e.Name.LocalName, e => e.Value, StringComparer.OrdinalIgnoreCase);
        }

        private static void Diagnosis(Call call, int status, string code, string message) =>
            call.Reply(status, "application/xml", Xml(new XElement(S + "diagnoses", new XAttribute(XNamespace.Xmlns + "sdata", S.NamespaceName),
                new XElement(S + "diagnosis", new XElement(S + "severity", "error"), new XElement(S + "sdataCode", code), new XElement(S + "message", message)))));

        private static string Xml(XElement e) => "<?xml version=\"1.0\" encoding=\"utf-8\"?>" + e.ToString(SaveOptions.DisableFormatting);

        public string Schema() => @"<?xml version=""1.0"" encoding=""utf-8""?>
<xs:schema targetNamespace=""" + PayloadNamespace + @""" xmlns=""" + PayloadNamespace + @""" xmlns:xs=""http://www.w3.org/2001/XMLSchema"" xmlns:sme=""" + Sme.NamespaceName + @""" elementFormDefault=""qualified"">
 <xs:element name=""customer"" type=""customer--type"" sme:role=""resourceKind"" sme:pluralName=""customers"" sme:path=""customers"" sme:label=""Customer"" sme:canGet=""true"" sme:canPost=""true"" sme:canPut=""true"" sme:canDelete=""true""/>
 <xs:complexType name=""customer--type"">
  <xs:all>
   <xs:element name=""name"" type=""xs:string"" minOccurs=""0"" sme:label=""Name""/>
   <xs:element name=""city"" type=""xs:string"" minOccurs=""0"" sme:label=""City""/>
  </xs:all>
 </xs:complexType>
 <xs:complexType name=""customer--list"">
  <xs:sequence><xs:element name=""customer"" type=""customer--type"" minOccurs=""0"" maxOccurs=""unbounded""/></xs:sequence>
 </xs:complexType>
 <xs:element name=""order"" type=""order--type"" sme:role=""resourceKind"" sme:pluralName=""orders"" sme:path=""orders"" sme:label=""Order"" sme:canGet=""true"" sme:canPost=""true"" sme:canPut=""true"" sme:canDelete=""true""/>
 <xs:complexType name=""order--type"">
  <xs:all>
   <xs:element name=""product"" type=""xs:string"" minOccurs=""0"" sme:label=""Product""/>
   <xs:element name=""quantity"" type=""xs:int"" minOccurs=""0"" sme:label=""Quantity""/>
   <xs:element name=""customerId"" type=""xs:int"" minOccurs=""0"" sme:label=""Customer""/>
  </xs:all>
 </xs:complexType>
 <xs:complexType name=""order--list"">
  <xs:sequence><xs:element name=""order"" type=""order--type"" minOccurs=""0"" maxOccurs=""unbounded""/></xs:sequence>
 </xs:complexType>
</xs:schema>
";
    }
}
