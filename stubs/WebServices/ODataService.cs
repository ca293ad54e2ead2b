// Local stand-in service for tries and tests: an OData v2-style service on the in-memory store.
//   /odata/                                service document;   /odata/$metadata   EDMX (CSDL v2)
//   /odata/Customers, /odata/Orders        GET feed ($top, $skip), POST entry (Atom entry, or JSON) -> 201 entry
//   /odata/Customers(1)                    GET entry; PUT / MERGE / PATCH (or POST with X-HTTP-Method) -> 204; DELETE -> 204
//   /odata/Customers(1)/Orders[(n)], /odata/Orders(1)/Customer     navigation (POST to Customers(1)/Orders links the new order)
//   /odata/Customers(1)/$links/Orders[(n)]  GET uris, POST <uri> links, DELETE (n) unlinks
//   /odata/Orders(1)/$links/Customer        GET, PUT <uri>, DELETE
//   /odata/$batch                           multipart/mixed; changesets run all-or-nothing; $n refers to Content-ID n
// Atom by default; JSON ("d" wrapper, verbose v2 style) with $format=json or Accept application/json.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using System.Xml;
using System.Xml.Linq;
using Newtonsoft.Json.Linq;

namespace WebServices
{
    public class ODataService
    {
        private const string DNs = "http://schemas.microsoft.com/ado/2007/08/dataservices";
        private static readonly XNamespace A = "http://www.w3.org/2005/Atom", D = DNs, M = DNs + "/metadata", App = "http://www.w3.org/2007/app";
        private static readonly Regex Route = new Regex(@"^(Customers|Orders)(?:\((\d+)\))?(?:/(\$links/)?(Orders|Customer)(?:\((\d+)\))?)?$", RegexOptions.IgnoreCase);
        private static readonly Regex UriId = new Regex(@"(Customers|Orders)\((\d+)\)/?$", RegexOptions.IgnoreCase);
        private readonly LocalServices _host;

        public ODataService(LocalServices host) { _host = host; }

        public string Root => _host.BaseUrl + "odata/";

        /// <summary>path is what follows "/odata/".</summary>
        public void Handle(Call call, string path)
        {
            path = path.Trim('/');
            bool json = call.Query["$format"] == "json" || (call.Header("Accept") ?? "").Contains("application/json");
            var method = (call.Header("X-HTTP-Method") ?? call.Method).ToUpperInvariant();
            // The service document is always Atom, even when JSON is asked for, whereas an OData
            // v2 service answers such a request with a JSON list of its entity sets.
            if (path == "" && method == "GET") { call.Reply(200, "application/atomsvc+xml", ServiceDocument()); return; }
            if (path == "$metadata" && method == "GET") { call.Reply(200, "application/xml", Metadata()); return; }
            if (path == "$batch" && method == "POST") { Batch(call); return; }
            var m = Route.Match(path);
            if (!m.Success) return;
            try
            {
                Serve(call, method, json, Set(m.Groups[1].Value), m.Groups[2].Success ? int.Parse(m.Groups[2].Value) : (int?)null,
                    m.Groups[3].Success, m.Groups[4].Success ? Set(m.Groups[4].Value) : null, m.Groups[5].Success ? int.Parse(m.Groups[5].Value) : (int?)null);
            }
            catch (StoreException ex) { Error(call, json, ex.NotFound ? 404 : 400, ex.Code, ex.Message); }
            catch (Exception ex) when (ex is FormatException || ex is XmlException || ex is Newtonsoft.Json.JsonException) { Error(call, json, 400, "InvalidRecord", ex.Message); }
        }

        private static string Set(string name) => name.ToLowerInvariant() == "customers" ? "Customers" : name.ToLowerInvariant() == "orders" ? "Orders" : "Customer";

        private void Serve(Call call, string method, bool json, string set, int? id, bool links, string nav, int? navId)
        {
            var store = _host.Store;
            bool customers = set == "Customers";
            if (nav == null)
            {
                if (id == null && method == "GET")
                {
                    // Only $skip and $top are applied, while $filter, $orderby, $select, $expand
                    // and $inlinecount are ignored rather than refused, so a filtered query
                    // returns the whole set.
                    int skip, top;
                    var all = customers ? store.Customers().Select(RestService.ToFields) : store.Orders().Select(RestService.ToFields);
                    if (int.TryParse(call.Query["$skip"], out skip)) all = all.Skip(skip);
                    if (int.TryParse(call.Query["$top"], out top)) all = all.Take(top);
                    SendFeed(call, json, set, set, all.ToList());
                }
                else if (id == null && method == "POST") SendCreated(call, json, set, Create(set, ReadEntity(call), null));
                else if (id != null && method == "GET") SendEntry(call, json, 200, set, Fields(set, id.Value));
                else if (id != null && (method == "PUT" || method == "MERGE" || method == "PATCH"))
                {
                    // No ETag is written on entries or checked here, so If-Match on an update or
                    // delete has no effect.
                    var f = ReadEntity(call);
                    var old = Fields(set, id.Value);
                    Func<string, string> value = n => f.ContainsKey(n) || method == "PUT" ? RestService.Get(f, n) : old[n];
                    if (customers) store.UpdateCustomer(id.Value, value("Name"), value("City") ?? "");
                    else
                    {
                        if (f.ContainsKey("CustomerId") || method == "PUT") store.LinkOrder(id.Value, RestService.NullableInt(value("CustomerId")));
                        store.UpdateOrder(id.Value, value("Product"), RestService.Int(value("Quantity")));
                    }
                    call.Reply(204, null, null);
                }
                else if (id != null && method == "DELETE")
                {
                    if (customers) store.DeleteCustomer(id.Value); else store.DeleteOrder(id.Value);
                    call.Reply(204, null, null);
                }
                else call.Text(405, method + " is not served here");
                return;
            }
            if (id == null || customers != (nav == "Orders")) { call.Text(404, "No such navigation"); return; }
            if (customers)
            {
                store.GetCustomer(id.Value);
                var orders = store.Orders(id.Value);
                if (navId != null && orders.All(o => o.Id != navId)) throw new StoreException("UnknownId", "Order " + navId + " is not linked to customer " + id + ".");
                if (!links && method == "GET" && navId == null) SendFeed(call, json, "Orders", "Customers(" + id + ")/Orders", orders.Select(RestService.ToFields).ToList());
                else if (!links && method == "GET") SendEntry(call, json, 200, "Orders", Fields("Orders", navId.Value));
                else if (!links && method == "POST" && navId == null) SendCreated(call, json, "Orders", Create("Orders", ReadEntity(call), id));
                else if (links && method == "GET" && navId == null) SendLinks(call, json, orders.Select(o => Root + "Orders(" + o.Id + ")").ToList(), true);
                else if (links && method == "GET") SendLinks(call, json, new List<string> { Root + "Orders(" + navId + ")" }, false);
                else if (links && method == "POST" && navId == null) { store.LinkOrder(LinkedId(call, "Orders"), id); call.Reply(204, null, null); }
                else if (links && method == "DELETE" && navId != null) { store.LinkOrder(navId.Value, null); call.Reply(204, null, null); }
                else call.Text(405, method + " is not served here");
            }
            else
            {
                var customerId = store.GetOrder(id.Value).CustomerId;
                if (navId != null && navId != customerId) throw new StoreException("UnknownId", "Order " + id + " is not linked to customer " + navId + ".");
                if (method == "GET" && customerId == null) call.Reply(204, null, null);
                else if (!links && method == "GET") SendEntry(call, json, 200, "Customers", Fields("Customers", customerId.Value));
                else if (links && method == "GET") SendLinks(call, json, new List<string> { Root + "Customers(" + customerId + ")" }, false);
                else if (links && (method == "PUT" || method == "POST") && navId == null) { store.LinkOrder(id.Value, LinkedId(call, "Customers")); call.Reply(204, null, null); }
                else if (links && method == "DELETE") { store.LinkOrder(id.Value, null); call.Reply(204, null, null); }
                else call.Text(405, method + " is not served here");
            }
        }

        private Dictionary<string, string> Fields(string set, int id) =>
            set == "Customers" ? RestService.ToFields(_host.Store.GetCustomer(id)) : RestService.ToFields(_host.Store.GetOrder(id));

        private Dictionary<string, string> Create(string set, Dictionary<string, string> f, int? customerId) => set == "Customers"
            ? RestService.ToFields(_host.Store.AddCustomer(RestService.Get(f, "Name"), RestService.Get(f, "City")))
            : RestService.ToFields(_host.Store.AddOrder(RestService.Get(f, "Product"), RestService.Int(RestService.Get(f, "Quantity")), customerId ?? RestService.NullableInt(RestService.Get(f, "CustomerId"))));

        /// <summary>The entity's properties from an Atom entry (m:properties) or a JSON object (optionally inside "d").</summary>
        private static Dictionary<string, string> ReadEntity(Call call)
        {
            if (!call.Body.TrimStart().StartsWith("<")) return RestService.ReadFields(call);
            var doc = XDocument.Parse(call.Body);
            var props = doc.Descendants(M + "properties").FirstOrDefault() ?? doc.Root;
            return props.Elements().ToDictionary(e => e.Name.LocalName, e => (string)e.Attribute(M + "null") == "true" ? null : e.Value, StringComparer.OrdinalIgnoreCase);
        }

        /// <summary>The id in the &lt;uri&gt; (or JSON "uri") the body names, which must be of the given set.</summary>
        private static int LinkedId(Call call, string set)
        {
            var body = call.Body.Trim();
            var uri = body.StartsWith("<") ? XElement.Parse(body).Value : (string)JObject.Parse(body).SelectToken("$..uri");
            var m = UriId.Match(uri ?? "");
            if (!m.Success || Set(m.Groups[1].Value) != set) throw new FormatException("The body names no " + set + " uri.");
            return int.Parse(m.Groups[2].Value);
        }

        // ---- writing ----

        private static readonly Dictionary<string, string> Types = new Dictionary<string, string> { { "Id", "Edm.Int32" }, { "Quantity", "Edm.Int32" }, { "CustomerId", "Edm.Int32" } };

        private XElement Entry(string set, Dictionary<string, string> f, bool root)
        {
            var self = set + "(" + f["Id"] + ")";
            var type = set == "Customers" ? "Customer" : "Order";
            var entry = new XElement(A + "entry",
                new XElement(A + "id", Root + self), new XElement(A + "title", new XAttribute("type", "text")),
                new XElement(A + "updated", DateTime.UtcNow.ToString("yyyy-MM-ddTHH:mm:ssZ", CultureInfo.InvariantCulture)),
                new XElement(A + "author", new XElement(A + "name")),
                new XElement(A + "link", new XAttribute("rel", "edit"), new XAttribute("title", type), new XAttribute("href", self)),
                set == "Customers"
                    ? new XElement(A + "link", new XAttribute("rel", DNs + "/related/Orders"), new XAttribute("type", "application/atom+xml;type=feed"), new XAttribute("title", "Orders"), new XAttribute("href", self + "/Orders"))
                    : new XElement(A + "link", new XAttribute("rel", DNs + "/related/Customer"), new XAttribute("type", "application/atom+xml;type=entry"), new XAttribute("title", "Customer"), new XAttribute("href", self + "/Customer")),
                new XElement(A + "category", new XAttribute("term", "LocalServices." + type), new XAttribute("scheme", DNs + "/scheme")),
                new XElement(A + "content", new XAttribute("type", "application/xml"), new XElement(M + "properties",
                    f.Select(p => new XElement(D + p.Key, Types.ContainsKey(p.Key) ? new XAttribute(M + "type", Types[p.Key]) : null,
                        p.Value == null ? new XAttribute(M + "null", "true") : null, p.Value)))));
            if (root) AddRootAttributes(entry);
            return entry;
        }

        private void AddRootAttributes(XElement e)
        {
            e.Add(new XAttribute(XNamespace.Xml + "base", Root), new XAttribute("xmlns", A.NamespaceName), new XAttribute(XNamespace.Xmlns + "d", D.NamespaceName), new XAttribute(XNamespace.Xmlns + "m", M.NamespaceName));
        }

        private JObject JsonEntry(string set, Dictionary<string, string> f)
        {
            var o = new JObject { ["__metadata"] = new JObject { ["uri"] = Root + set + "(" + f["Id"] + ")", ["type"] = "LocalServices." + (set == "Customers" ? "Customer" : "Order") } };
            foreach (var p in f) o[p.Key] = p.Value == null ? JValue.CreateNull() : Types.ContainsKey(p.Key) ? new JValue(int.Parse(p.Value)) : new JValue(p.Value);
            return o;
        }

        private void SendFeed(Call call, bool json, string set, string self, List<Dictionary<string, string>> records)
        {
            if (json) { call.Reply(200, "application/json", new JObject { ["d"] = new JObject { ["results"] = new JArray(records.Select(r => JsonEntry(set, r))) } }.ToString(Newtonsoft.Json.Formatting.None)); return; }
            var feed = new XElement(A + "feed", new XElement(A + "title", new XAttribute("type", "text"), set), new XElement(A + "id", Root + self),
                new XElement(A + "updated", DateTime.UtcNow.ToString("yyyy-MM-ddTHH:mm:ssZ", CultureInfo.InvariantCulture)),
                new XElement(A + "link", new XAttribute("rel", "self"), new XAttribute("title", set), new XAttribute("href", self)),
                records.Select(r => Entry(set, r, false)));
            AddRootAttributes(feed);
            call.Reply(200, "application/atom+xml;type=feed;charset=utf-8", Xml(feed));
        }

        private void SendEntry(Call call, bool json, int status, string set, Dictionary<string, string> f, params string[] headers)
        {
            if (json) call.Reply(status, "application/json", new JObject { ["d"] = JsonEntry(set, f) }.ToString(Newtonsoft.Json.Formatting.None), headers);
            else call.Reply(status, "application/atom+xml;type=entry;charset=utf-8", Xml(Entry(set, f, true)), headers);
        }

        private void SendCreated(Call call, bool json, string set, Dictionary<string, string> f) =>
            SendEntry(call, json, 201, set, f, "Location", Root + set + "(" + f["Id"] + ")");

        private static void SendLinks(Call call, bool json, List<string> uris, bool many)
        {
            if (json) call.Reply(200, "application/json", new JObject { ["d"] = many ? (JToken)new JObject { ["results"] = new JArray(uris.Select(u => new JObject { ["uri"] = u })) } : new JObject { ["uri"] = uris[0] } }.ToString(Newtonsoft.Json.Formatting.None));
            else call.Reply(200, "application/xml", Xml(many ? new XElement(D + "links", uris.Select(u => new XElement(D + "uri", u))) : new XElement(D + "uri", uris[0])));
        }

        private static void Error(Call call, bool json, int status, string code, string message)
        {
            if (json) call.Reply(status, "application/json", new JObject { ["error"] = new JObject { ["code"] = code, ["message"] = new JObject { ["lang"] = "en-US", ["value"] = message } } }.ToString(Newtonsoft.Json.Formatting.None));
            else call.Reply(status, "application/xml", Xml(new XElement(M + "error", new XElement(M + "code", code), new XElement(M + "message", new XAttribute(XNamespace.Xml + "lang", "en-US"), message))));
        }

        private static string Xml(XElement e) => "<?xml version=\"1.0\" encoding=\"utf-8\" standalone=\"yes\"?>" + e.ToString(SaveOptions.DisableFormatting);

        private string ServiceDocument() => Xml(new XElement(App + "service", new XAttribute(XNamespace.Xml + "base", Root), new XAttribute("xmlns", App.NamespaceName), new XAttribute(XNamespace.Xmlns + "atom", A.NamespaceName),
            new XElement(App + "workspace", new XElement(A + "title", "Default"),
                new[] { "Customers", "Orders" }.Select(s => new XElement(App + "collection", new XAttribute("href", s), new XElement(A + "title", s))))));

        public string Metadata() => @"<?xml version=""1.0"" encoding=""utf-8"" standalone=""yes""?>
<edmx:Edmx Version=""1.0"" xmlns:edmx=""http://schemas.microsoft.com/ado/2007/06/edmx"">
 <edmx:DataServices m:DataServiceVersion=""2.0"" xmlns:m=""" + M.NamespaceName + @""">
  <Schema Namespace=""LocalServices"" xmlns=""http://schemas.microsoft.com/ado/2008/09/edm"" xmlns:d=""" + DNs + @""" xmlns:m=""" + M.NamespaceName + @""">
   <EntityType Name=""Customer"">
    <Key><PropertyRef Name=""Id""/></Key>
    <Property Name=""Id"" Type=""Edm.Int32"" Nullable=""false""/>
    <Property Name=""Name"" Type=""Edm.String"" Nullable=""false""/>
    <Property Name=""City"" Type=""Edm.String"" Nullable=""true""/>
    <NavigationProperty Name=""Orders"" Relationship=""LocalServices.Customer_Orders"" FromRole=""Customer"" ToRole=""Orders""/>
   </EntityType>
   <EntityType Name=""Order"">
    <Key><PropertyRef Name=""Id""/></Key>
    <Property Name=""Id"" Type=""Edm.Int32"" Nullable=""false""/>
    <Property Name=""Product"" Type=""Edm.String"" Nullable=""false""/>
    <Property Name=""Quantity"" Type=""Edm.Int32"" Nullable=""false""/>
    <Property Name=""CustomerId"" Type=""Edm.Int32"" Nullable=""true""/>
    <NavigationProperty Name=""Customer"" Relationship=""LocalServices.Customer_Orders"" FromRole=""Orders"" ToRole=""Customer""/>
   </EntityType>
   <Association Name=""Customer_Orders"">
    <End Type=""LocalServices.Customer"" Role=""Customer"" Multiplicity=""0..1""/>
    <End Type=""LocalServices.Order"" Role=""Orders"" Multiplicity=""*""/>
   </Association>
   <EntityContainer Name=""LocalEntities"" m:IsDefaultEntityContainer=""true"">
    <EntitySet Name=""Customers"" EntityType=""LocalServices.Customer""/>
    <EntitySet Name=""Orders"" EntityType=""LocalServices.Order""/>
    <AssociationSet Name=""Customer_Orders"" Association=""LocalServices.Customer_Orders"">
     <End Role=""Customer"" EntitySet=""Customers""/>
     <End Role=""Orders"" EntitySet=""Orders""/>
    </AssociationSet>
   </EntityContainer>
  </Schema>
 </edmx:DataServices>
</edmx:Edmx>
";

        // ---- $batch ----

        private void Batch(Call call)
        {
            var boundary = Boundary(call.Header("Content-Type"));
            if (boundary == null) { call.Text(400, "A $batch needs a multipart/mixed body with a boundary"); return; }
            var outer = "batchresponse_" + Guid.NewGuid().ToString("N");
            var sb = new StringBuilder();
            foreach (var part in Parts(call.Body, boundary))
            {
                var inner = Boundary(PartHeader(part.Item1, "Content-Type"));
                sb.Append("--" + outer + "\r\n");
                if (inner == null) { sb.Append(HttpPart(Run(call, part.Item2, null))); continue; }
                // A changeset: all its requests, or (when one fails) none of them, with the failed answer alone.
                var snapshot = _host.Store.Snapshot();
                var ids = new Dictionary<string, string>();
                var answers = new List<string>();
                Call failed = null;
                foreach (var request in Parts(part.Item2, inner))
                {
                    var done = Run(call, request.Item2, ids);
                    if (done.Status >= 400) { failed = done; break; }
                    var contentId = PartHeader(request.Item1, "Content-ID");
                    var location = done.ResponseHeaders.FirstOrDefault(h => h.Key == "Location").Value;
                    if (contentId != null && location != null) ids["$" + contentId] = location;
                    answers.Add((contentId == null ? "" : "Content-ID: " + contentId + "\r\n") + HttpPart(done).Substring("Content-Type: application/http\r\nContent-Transfer-Encoding: binary\r\n".Length));
                }
                if (failed != null)
                {
                    _host.Store.Restore(snapshot);
                    sb.Append(HttpPart(failed));
                    continue;
                }
                var cs = "changesetresponse_" + Guid.NewGuid().ToString("N");
                sb.Append("Content-Type: multipart/mixed; boundary=" + cs + "\r\n\r\n");
                foreach (var a in answers) sb.Append("--" + cs + "\r\nContent-Type: application/http\r\nContent-Transfer-Encoding: binary\r\n" + a + "\r\n");
                sb.Append("--" + cs + "--\r\n");
            }
            sb.Append("--" + outer + "--\r\n");
            call.Reply(202, "multipart/mixed; boundary=" + outer, sb.ToString(), "DataServiceVersion", "1.0");
        }

        /// <summary>Runs one application/http part ("GET Customers(1) HTTP/1.1", headers, blank line, body) as a call.</summary>
        private Call Run(Call batch, string http, Dictionary<string, string> ids)
        {
            var split = http.IndexOf("\n\n", StringComparison.Ordinal);
            var head = (split < 0 ? http : http.Substring(0, split)).Split('\n');
            var body = split < 0 ? "" : http.Substring(split + 2).TrimEnd('\n');
            var line = head[0].Split(' ');
            var target = line.Length > 1 ? line[1] : "";
            if (ids != null && target.StartsWith("$"))
            {
                var key = ids.Keys.Where(k => target.StartsWith(k)).OrderByDescending(k => k.Length).FirstOrDefault();
                if (key != null) target = ids[key] + target.Substring(key.Length);
            }
            var headers = new System.Collections.Specialized.NameValueCollection();
            foreach (var h in head.Skip(1).Where(h => h.Contains(":")))
                headers[h.Substring(0, h.IndexOf(':')).Trim()] = h.Substring(h.IndexOf(':') + 1).Trim();
            var url = new Uri(new Uri(Root), target);
            var call = new Call(line[0], url, headers, body);
            try
            {
                var at = call.Path.IndexOf("/odata/", StringComparison.OrdinalIgnoreCase);
                if (at >= 0 && !call.Path.EndsWith("$batch")) Handle(call, call.Path.Substring(at + 7));
                if (!call.Answered) call.Text(404, "Not found: " + target);
            }
            catch (Exception ex) { call.Text(500, ex.Message); }
            return call;
        }

        private static string HttpPart(Call done)
        {
            var sb = new StringBuilder("Content-Type: application/http\r\nContent-Transfer-Encoding: binary\r\n\r\n");
            sb.Append("HTTP/1.1 " + done.Status + " " + System.Web.HttpWorkerRequest.GetStatusDescription(done.Status) + "\r\n");
            if (done.ResponseBody != null) sb.Append("Content-Type: " + done.ResponseType + "\r\n");
            foreach (var h in done.ResponseHeaders) sb.Append(h.Key + ": " + h.Value + "\r\n");
            sb.Append("\r\n" + (done.ResponseBody ?? "") + "\r\n");
            return sb.ToString();
        }

        private static string Boundary(string contentType)
        {
            var m = Regex.Match(contentType ?? "", @"multipart/mixed\s*;.*boundary=""?([^"";\s]+)", RegexOptions.IgnoreCase);
            return m.Success ? m.Groups[1].Value : null;
        }

        /// <summary>The parts between the boundaries, each as (MIME headers, content), with line ends made "\n".</summary>
        private static IEnumerable<Tuple<string, string>> Parts(string body, string boundary)
        {
            var text = body.Replace("\r\n", "\n");
            var end = text.IndexOf("\n--" + boundary + "--", StringComparison.Ordinal);
            if (end >= 0) text = text.Substring(0, end + 1);
            foreach (var chunk in text.Split(new[] { "--" + boundary + "\n" }, StringSplitOptions.None).Skip(1))
            {
                var split = chunk.IndexOf("\n\n", StringComparison.Ordinal);
                if (split < 0) continue;
                yield return Tuple.Create(chunk.Substring(0, split), chunk.Substring(split + 2).Trim('\n'));
            }
        }

        private static string PartHeader(string headers, string name) =>
            headers.Split('\n').Where(h => h.StartsWith(name + ":", StringComparison.OrdinalIgnoreCase)).Select(h => h.Substring(name.Length + 1).Trim()).FirstOrDefault();
    }
}
