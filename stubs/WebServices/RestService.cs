// Local stand-in service for tries and tests: plain HTTP resources on the in-memory store, in XML and JSON.
//   /rest/customers[.json|.xml]        GET (list, ?city= filters), POST (create; body XML, JSON or form fields)
//   /rest/customers/{id}[.json|.xml]   GET, PUT (fields given replace the old ones), DELETE (answers the deleted record)
//   /rest/orders..., /rest/orders/{id}... the same for orders (Product, Quantity, CustomerId; ?customerId= filters)
// JSON when the path ends with .json or (without .xml) Accept asks application/json; XML otherwise.
// A rejected record gives 400, an unknown id 404, with an <Error> (or {"Error":...}) body.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml;
using System.Xml.Linq;
using Newtonsoft.Json.Linq;

namespace WebServices
{
    public class RestService
    {
        private readonly LocalServices _host;

        public RestService(LocalServices host) { _host = host; }

        public string CustomersUrl => _host.BaseUrl + "rest/customers";
        public string OrdersUrl => _host.BaseUrl + "rest/orders";

        /// <summary>path is what follows "/rest/", e.g. "customers/3.json".</summary>
        public void Handle(Call call, string path)
        {
            bool json = call.Header("Accept")?.IndexOf("application/json", StringComparison.OrdinalIgnoreCase) >= 0;
            if (path.EndsWith(".json", StringComparison.OrdinalIgnoreCase)) { json = true; path = path.Substring(0, path.Length - 5); }
            else if (path.EndsWith(".xml", StringComparison.OrdinalIgnoreCase)) { json = false; path = path.Substring(0, path.Length - 4); }
            var parts = path.Trim('/').Split('/');
            bool customers = parts[0].Equals("customers", StringComparison.OrdinalIgnoreCase);
            if (!customers && !parts[0].Equals("orders", StringComparison.OrdinalIgnoreCase) || parts.Length > 2) return;

            int id = 0;
            if (parts.Length == 2 && !int.TryParse(parts[1], out id)) { Error(call, json, 404, "UnknownId", "No such resource: " + parts[1]); return; }
            var store = _host.Store;
            try
            {
                Dictionary<string, string> fields;
                switch (call.Method + (parts.Length == 2 ? " item" : " list"))
                {
                    case "GET list":
                        if (customers) Send(call, json, 200, store.Customers(call.Query["city"]).Select(ToFields).ToList(), "Customers", "Customer");
                        else
                        {
                            int cid;
                            var list = int.TryParse(call.Query["customerId"], out cid) ? store.Orders(cid) : store.Orders();
                            Send(call, json, 200, list.Select(ToFields).ToList(), "Orders", "Order");
                        }
                        break;
                    case "POST list":
                        fields = ReadFields(call);
                        var created = customers ? ToFields(store.AddCustomer(Get(fields, "Name"), Get(fields, "City")))
                            : ToFields(store.AddOrder(Get(fields, "Product"), Int(Get(fields, "Quantity")), NullableInt(Get(fields, "CustomerId"))));
                        Send(call, json, 201, created, customers ? "Customer" : "Order", (customers ? CustomersUrl : OrdersUrl) + "/" + created["Id"]);
                        break;
                    case "GET item":
                        Send(call, json, 200, customers ? ToFields(store.GetCustomer(id)) : ToFields(store.GetOrder(id)), customers ? "Customer" : "Order");
                        break;
                    case "PUT item":
                        fields = ReadFields(call);
                        if (customers)
                        {
                            var old = store.GetCustomer(id);
                            Send(call, json, 200, ToFields(store.UpdateCustomer(id, Get(fields, "Name") ?? old.Name, Get(fields, "City"))), "Customer");
                        }
                        else
                        {
                            var old = store.GetOrder(id);
                            var cid = Get(fields, "CustomerId");
                            if (cid != null) store.LinkOrder(id, NullableInt(cid));
                            var q = Get(fields, "Quantity");
                            Send(call, json, 200, ToFields(store.UpdateOrder(id, Get(fields, "Product") ?? old.Product, q == null ? old.Quantity : Int(q))), "Order");
                        }
                        break;
                    case "DELETE item":
                        Dictionary<string, string> deleted;
                        if (customers) { deleted = ToFields(store.GetCustomer(id)); store.DeleteCustomer(id); }
                        else { deleted = ToFields(store.GetOrder(id)); store.DeleteOrder(id); }
                        Send(call, json, 200, deleted, customers ? "Customer" : "Order");
                        break;
                    default:
                        call.Text(405, call.Method + " is not served here", "Allow", parts.Length == 2 ? "GET, PUT, DELETE" : "GET, POST");
                        break;
                }
            }
            catch (StoreException ex) { Error(call, json, ex.NotFound ? 404 : 400, ex.Code, ex.Message); }
            catch (FormatException ex) { Error(call, json, 400, "InvalidRecord", ex.Message); }
            catch (XmlException ex) { Error(call, json, 400, "InvalidRecord", ex.Message); }
            catch (Newtonsoft.Json.JsonException ex) { Error(call, json, 400, "InvalidRecord", ex.Message); }
        }

        internal static Dictionary<string, string> ToFields(Customer c) =>
            new Dictionary<string, string> { { "Id", c.Id.ToString() }, { "Name", c.Name }, { "City", c.City } };

        internal static Dictionary<string, string> ToFields(Order o) =>
            new Dictionary<string, string> { { "Id", o.Id.ToString() }, { "Product", o.Product }, { "Quantity", o.Quantity.ToString() }, { "CustomerId", o.CustomerId?.ToString() } };

        /// <summary>The record's fields from a JSON object, an XML element (its child elements) or form fields.</summary>
        internal static Dictionary<string, string> ReadFields(Call call)
        {
            var fields = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
            var body = call.Body.Trim();
            if (body.StartsWith("{"))
            {
                var obj = JObject.Parse(body);
                if (obj.Count == 1 && obj.First is JProperty p && p.Value is JObject inner) obj = inner; // {"Customer":{...}}
                foreach (var prop in obj.Properties())
                    fields[prop.Name] = prop.Value.Type == JTokenType.Null ? null : prop.Value.ToString();
            }
            else if (body.StartsWith("<"))
            {
                var root = XElement.Parse(body);
                foreach (var e in root.Elements())
                    fields[e.Name.LocalName] = e.Value;
            }
            else
            {
                var form = System.Web.HttpUtility.ParseQueryString(body);
                foreach (string key in form)
                    if (key != null) fields[key] = form[key];
            }
            return fields;
        }

        internal static string Get(Dictionary<string, string> fields, string name)
        {
            string value;
            return fields.TryGetValue(name, out value) ? value : null;
        }

        internal static int Int(string text)
        {
            int value;
            if (!int.TryParse(text, out value)) throw new FormatException("Not a whole number: '" + text + "'.");
            return value;
        }

        internal static int? NullableInt(string text) => string.IsNullOrEmpty(text) ? (int?)null : Int(text);

        private static void Send(Call call, bool json, int status, Dictionary<string, string> record, string name, string location = null)
        {
            var headers = location == null ? new string[0] : new[] { "Location", location };
            if (json) call.Reply(status, "application/json", JsonRecord(record).ToString(Newtonsoft.Json.Formatting.None), headers);
            else call.Reply(status, "application/xml", XmlRecord(name, record).ToString(SaveOptions.DisableFormatting), headers);
        }

        private static void Send(Call call, bool json, int status, List<Dictionary<string, string>> records, string listName, string name)
        {
            if (json) call.Reply(status, "application/json", new JObject(new JProperty(listName, new JArray(records.Select(JsonRecord)))).ToString(Newtonsoft.Json.Formatting.None));
            else call.Reply(status, "application/xml", new XElement(listName, records.Select(r => XmlRecord(name, r))).ToString(SaveOptions.DisableFormatting));
        }

        private static JObject JsonRecord(Dictionary<string, string> record) =>
            new JObject(record.Select(f => new JProperty(f.Key, f.Value == null ? JValue.CreateNull() : f.Key == "Id" || f.Key == "Quantity" || f.Key == "CustomerId" ? new JValue(int.Parse(f.Value)) : new JValue(f.Value))));

        private static XElement XmlRecord(string name, Dictionary<string, string> record) =>
            new XElement(name, record.Where(f => f.Value != null).Select(f => new XElement(f.Key, f.Value)));

        private static void Error(Call call, bool json, int status, string code, string message)
        {
            if (json) call.Reply(status, "application/json", new JObject(new JProperty("Error", new JObject(new JProperty("Code", code), new JProperty("Message", message)))).ToString(Newtonsoft.Json.Formatting.None));
            else call.Reply(status, "application/xml", new XElement("Error", new XElement("Code", code), new XElement("Message", message)).ToString(SaveOptions.DisableFormatting));
        }
    }
}
