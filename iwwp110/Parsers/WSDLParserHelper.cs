/*
 * Loads a WSDL document along with everything it pulls in. WSDL imports become extra parsed
 * service descriptions, and schema imports and includes are fetched and read as XmlSchema objects.
 * Every source is read through GetDataFromLocation, which reads from disk or over HTTP depending
 * on whether the location or its base path is an absolute URI. Relative locations are resolved
 * against that base. Each WSDL text is patched by FixKnownErrors before it is parsed.
 * GetWSDLWebServices must run first, because it sets the main description and the known-location
 * list that the import walk and the schema filter later read.
 */
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using System.Text;
using System.Text.RegularExpressions;
using System.Web.Services.Description;
using System.Xml;
using System.Xml.Schema;

namespace Tool.Parsers
{
    /// <summary>
    /// Pairs a parsed service description with the text it was read from, so later steps can rescan
    /// the raw XML for schema imports.
    /// </summary>
    class WSDLService
    {
        public WSDLService()
        {
            AllServiceWsdls = new List<WSDLService>();
        }

        public ServiceDescription ServiceDescription { get; set; }
        public string WSDLData { get; set; }
        public List<WSDLService> AllServiceWsdls { get; set; }
    }

    class WSDLParserHelper
    {
        /// <summary>
        /// Applied to every HTTP request when set; the parameterless constructor leaves it null, so
        /// requests go out without explicit credentials.
        /// </summary>
        private ICredentials _credentatials;
        /// <summary>
        /// Main description from the last GetWSDLWebServices call; GetImportedSchemas(List, ...)
        /// reads its inline schemas, so it must be set before that call.
        /// </summary>
        private ServiceDescription _serviceDescription;
        /// <summary>
        /// Matched verbatim in the WSDL text, so other quote styles or extra spacing around the
        /// equals sign are not recognised.
        /// </summary>
        private const string ENCODING_NAMESPACE = "namespace=\"http://schemas.xmlsoap.org/soap/encoding/\"";
        /// <summary>
        /// Replacement for ENCODING_NAMESPACE: the same namespace attribute plus a schemaLocation
        /// pointing at the same URI; its second quote-delimited part also serves as the namespace
        /// to filter out of imported schemas.
        /// </summary>
        private const string ENCODING_LOCATION = "namespace=\"http://schemas.xmlsoap.org/soap/encoding/\" schemaLocation=\"http://schemas.xmlsoap.org/soap/encoding/\"";
        /// <summary>
        /// Locations already loaded during one GetWSDLWebServices run, compared in normalized form
        /// so import cycles and duplicates are skipped.
        /// </summary>
        private List<string> _knownLocations;

        public WSDLParserHelper()
        {
        }

        public WSDLParserHelper(ICredentials credentials)
        {
            _credentatials = credentials;
        }

        /// <summary>
        /// Parses the main WSDL and, depth first, every WSDL it imports; the result lists imported
        /// descriptions before the document that imports them and ends with the main one.
        /// </summary>
        public List<WSDLService> GetWSDLWebServices(string wsdl, string path, bool local)
        {
            List<WSDLService> webServices = new List<WSDLService>();

            wsdl = FixKnownErrors(wsdl);

            _serviceDescription = ServiceDescription.Read(new StringReader(wsdl));
            // Reset on each call and seeded with the main path, so an import pointing back at the
            // main document is skipped.
            _knownLocations = new List<string>();
            _knownLocations.Add(path);

            //process imports
            foreach (System.Web.Services.Description.Import import in _serviceDescription.Imports)
            {
                webServices.AddRange(GetImportedServiceDescriptions(import, path, local));
            }

            webServices.Add(new WSDLService
            {
                ServiceDescription = _serviceDescription,
                WSDLData = wsdl
            }
                );

            return webServices;
        }

        /// <summary>
        /// Recursive helper that fetches every schemaLocation in the text not yet in
        /// alreadyImportedSchemaLocations, then does the same for each fetched schema, resolved
        /// against that schema's own location. The list is shared and mutated across the recursion,
        /// so each location string is fetched once; matching is on exact text, so two spellings of
        /// one file count as different.
        /// </summary>
        public List<XmlSchema> GetImportedSchemas(string wsdldata, string path, bool local, List<string> alreadyImportedSchemaLocations)
        {
            List<XmlSchema> xmlSchemas = new List<XmlSchema>();

            var importedWsdlLocations = GetImportedSchemaPaths(wsdldata);

            foreach (var importedwsdlpath in importedWsdlLocations)
            {
                if (!alreadyImportedSchemaLocations.Contains(importedwsdlpath))
                {
                    string data = GetDataFromLocation(importedwsdlpath, path);

                    // Marked before recursing so a schema that imports itself, directly or through
                    // others, stops here.
                    alreadyImportedSchemaLocations.Add(importedwsdlpath);

                    if (!string.IsNullOrEmpty(data))
                    {
                        xmlSchemas.Add(XmlSchema.Read(new StringReader(data), null));

                        List<XmlSchema> importedSchemas = GetImportedSchemas(data, ResolveLocation(importedwsdlpath, path), local, alreadyImportedSchemaLocations);

                        if (importedSchemas.Count > 0)
                        {
                            xmlSchemas.AddRange(importedSchemas);
                        }
                    }
                }
            }

            return xmlSchemas;
        }

        /// <summary>
        /// Collects external schemas for all given services: each service's schemaLocation imports
        /// and everything those import in turn, minus schemas already inline in the main WSDL and
        /// minus the SOAP encoding schema. Relies on _serviceDescription, so GetWSDLWebServices
        /// must have run.
        /// </summary>
        public List<XmlSchema> GetImportedSchemas(List<WSDLService> wsdlServices, string path, bool local)
        {
            // Only used to test whether a target namespace has been seen; the returned list is
            // schemas.
            XmlSchemaSet xmlSchemas = new XmlSchemaSet();
            List<XmlSchema> schemas = new List<XmlSchema>();
            foreach (WSDLService wsdlService in wsdlServices)
            {
                var importedWsdlLocations = GetImportedSchemaPaths(wsdlService.WSDLData);

                // Seeded with all top-level locations of this service so the recursion does not
                // fetch them again deeper down; it is rebuilt per service, so a schema shared by
                // two services is fetched for each.
                var alreadyImportedSchemaLocations = importedWsdlLocations.ToList();
                
                foreach (var importedwsdlpath in importedWsdlLocations)
                {
                    // Top-level locations are fetched even if repeated in the list, since only the
                    // recursion consults the visited list.
                    string data = GetDataFromLocation(importedwsdlpath, path);

                    if(data != string.Empty)
                    {
                        XmlSchema schema = XmlSchema.Read(new StringReader(data), null);
                        schemas.Add(schema);
                        xmlSchemas.Add(schema);

                        List<XmlSchema> importedSchemas = GetImportedSchemas(data, ResolveLocation(importedwsdlpath, path), local, alreadyImportedSchemaLocations);

                        if (importedSchemas.Count > 0)
                        {
                            foreach (XmlSchema childschema in importedSchemas)
                            {
                                // Nested schemas are kept only if they have a target namespace not
                                // already present; top-level schemas are added unconditionally
                                // above.
                                if (!string.IsNullOrEmpty(childschema.TargetNamespace) && !xmlSchemas.Contains(childschema.TargetNamespace))
                                    xmlSchemas.Add(childschema);

                                if (!string.IsNullOrEmpty(childschema.TargetNamespace) && schemas.FirstOrDefault(c => c.TargetNamespace == childschema.TargetNamespace) == null)
                                    schemas.Add(childschema);
                            }
                        }
                    }
                }
            }

            List<XmlSchema> schemasToRemove = new List<XmlSchema>();
            // An external schema whose namespace matches an inline schema of the main WSDL is
            // dropped, at most one per inline schema, so the same types are not defined twice.
            foreach (XmlSchema schema in _serviceDescription.Types.Schemas)
            {
                XmlSchema xschema = schemas.FirstOrDefault(s1 => s1.TargetNamespace == schema.TargetNamespace);
                if (xschema != null)
                {
                    schemasToRemove.Add(xschema); 
                }
            }
            // Splitting ENCODING_LOCATION on quotes puts the namespace URI at index 1.
            XmlSchema encodingSchema = schemas.FirstOrDefault(s1 => s1.TargetNamespace == ENCODING_LOCATION.Split('\"')[1]);
            if (encodingSchema != null)
            {
                schemasToRemove.Add(encodingSchema);
            }

            foreach (XmlSchema xschema in schemasToRemove)
            {
                schemas.Remove(xschema);
            }

            return schemas;
        }

        /// <summary>
        /// Loads one imported WSDL unless its normalized location is already known: records it,
        /// patches and parses it, then recurses into its imports. Returns an empty list for known
        /// locations.
        /// </summary>
        private List<WSDLService> GetImportedServiceDescriptions(Import import, string path, bool local)
        {
            string data = string.Empty;
            List<WSDLService> wsdls = new List<WSDLService>();

            if (!IsAlreadyAdded(import.Location, path))
            {
                // Recorded before recursing so cycles between WSDL files end.
                _knownLocations.Add(import.Location);
                data = GetDataFromLocation(import.Location, path);
                data = FixKnownErrors(data);
                ServiceDescription wsdl = ServiceDescription.Read(new StringReader(data));

                foreach (Import childImport in wsdl.Imports)
                {
                    // Child locations are resolved against the top-level path, not against this
                    // imported file's location.
                    wsdls.AddRange(GetImportedServiceDescriptions(childImport, path, local));
                }

                wsdls.Add(new WSDLService
                {
                    ServiceDescription = wsdl,
                    WSDLData = data
                });
            }

            return wsdls;
        }

        /// <summary>
        /// Builds a comparable key for a location. Relative strings and local file URIs become file
        /// paths under the directory of path; other URIs are rebuilt with the host replaced by its
        /// first DNS address, keeping user info when present.
        /// </summary>
        private string NormalizeLocation(string location, string path)
        {
            Uri uri;

            try
            {
                uri = new Uri(location);
            }
            catch (UriFormatException)
            {
                return ToFullPath(location, path);
            }

            if (uri.IsFile && uri.IsLoopback)
            {
                return ToFullPath(location, path);
            }

            if (HasUserInfo(uri))
            {
                // Return Uri with everything that standard Uri.Normalize() does and as well replaced hostname with IP
                return GetNormalizedUriWithUserInfo(uri).AbsoluteUri;
            }
            // Return Uri with everything that standard Uri.Normalize() does and as well replaced hostname with IP
            return GetNormalizedUriWithoutUserInfo(uri).AbsoluteUri;
        }

        /// <summary>
        /// Resolves the host through DNS and returns the first address, bracketed for IPv6 as a URI
        /// host requires; when DNS returns nothing or throws, the whole absolute URI is returned
        /// instead.
        /// </summary>
        private String GetStandardIpRepresentation(Uri uri)
        {
            try
            {
                IPAddress[] addresses = Dns.GetHostAddresses(uri.Host);
                if (addresses.Length > 0)
                {
                    String host = "";
                    IPAddress ip = addresses[0];
                    if (ip.AddressFamily == AddressFamily.InterNetworkV6)
                    {
                        host = string.Format("[{0}]", ip.ToString());
                    }
                    else
                    {
                        host = ip.ToString();
                    }

                    return host;
                }
                return uri.AbsoluteUri;
            }
            catch (Exception)
            {
                // Reverse Dns Lookup Failed. Return original Uri string.
                return uri.AbsoluteUri;
            }
        }

        private bool HasUserInfo(Uri uri)
        {
            return !string.IsNullOrEmpty(uri.UserInfo);
        }

        private Uri GetNormalizedUriWithoutUserInfo(Uri uri)
        {
            string standardIpRepresentation = GetStandardIpRepresentation(uri);
            return new Uri(string.Format("{0}://{1}:{2}{3}{4}",
                                                uri.Scheme, standardIpRepresentation, uri.Port, uri.LocalPath,
                                                uri.Query));
        }

        /// <summary>
        /// Same as the variant without user info, with user@ kept before the address.
        /// </summary>
        private Uri GetNormalizedUriWithUserInfo(Uri uri)
        {
            string standardIpRepresentation = GetStandardIpRepresentation(uri);
            return new Uri(string.Format("{0}://{1}@{2}:{3}{4}{5}",
                                                uri.Scheme, uri.UserInfo, standardIpRepresentation, uri.Port,
                                                uri.LocalPath, uri.Query));
        }

        /// <summary>
        /// Every known location is normalized again on each call, which costs one DNS lookup per
        /// remote entry; the comparison ignores case.
        /// </summary>
        private bool IsAlreadyAdded(string location, string path)
        {
            string normalizedLocation = NormalizeLocation(location, path);

            foreach (string knownLocation in _knownLocations)
            {
                if (NormalizeLocation(knownLocation, path).Equals(normalizedLocation, StringComparison.CurrentCultureIgnoreCase))
                {
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Some web services are generated in .net 4.0 or later and webserviceprovider generator can't parse them.
        /// Things that we are fixing here are: 
        /// removing encoding namespace and all encoding references
        /// </summary>
        /// <param name="wsdl"></param>
        /// <returns></returns>
        private string FixKnownErrors(string wsdl)
        {
            //fixes typechange where namespace is already defined (e.g. addToCartAndCheckout)
            int startIndex = 0;
            // Once an occurrence is found whose attribute is not followed by />, this stays false
            // and no later occurrence is rewritten.
            bool stillReplacing = true;
            while (startIndex != -1)
            {
                // The search resumes just after the previous match; after a rewrite that position
                // lies right past the namespace part of the inserted text, so the added
                // schemaLocation is not matched again.
                startIndex = wsdl.IndexOf(ENCODING_NAMESPACE, startIndex);

                if(startIndex > -1)
                {
                    startIndex += ENCODING_NAMESPACE.Length;

                    //on the next index there may be separation spaces and /> if it's alone and not already defined we can replace it
                    for (int i = startIndex; i < wsdl.Length - 1; i++)
                    {
                        // Spaces are skipped and the first other character decides; a
                        // schemaLocation is added only when the namespace attribute is the last
                        // thing before />.
                        if (wsdl[i] != ' ')
                        {
                            if (wsdl[i] == '/' && wsdl[i + 1] == '>' && stillReplacing)
                            {
                                wsdl = ReplaceToValidNamespace(startIndex - ENCODING_NAMESPACE.Length, wsdl);
                                break;
                            }

                            stillReplacing = false;
                            break;
                        }
                    }
                }
            }

            // Applied after the encoding rewrite to every WSDL text, both main and imported.
            wsdl = AddNamespaceToXsAnyIfRequired(wsdl);

            return wsdl;
        }

        /// <summary>
        /// Adds namespace="##other" to each &lt;xs:any element lacking a namespace attribute, e.g.
        /// &lt;xs:any minOccurs="0"/&gt; becomes &lt;xs:any namespace="##other"
        /// minOccurs="0"/&gt;. The \b keeps &lt;xs:anyAttribute out, only the xs prefix is matched,
        /// and quoted values let a &gt; inside an attribute stay within the match.
        /// </summary>
        private string AddNamespaceToXsAnyIfRequired(string wsdl)
        {
            wsdl = Regex.Replace(wsdl, @"<xs:any\b[^""]*?([^""]*?""[^""]*?"")*?[^""]*?>", new MatchEvaluator(m =>
            {
                string match = m.Groups[0].Value;
                if (!Regex.Match(match, @"<xs:any\b[^""]*?([^""]*?""[^""]*?"")*?[^""]*?namespace", RegexOptions.IgnoreCase).Success)
                {
                    return Regex.Replace(match, Regex.Escape("<xs:any") + @"\b", "<xs:any namespace=\"##other\" ");
                }

                return match;
            }));

            return wsdl;
        }

        /// <summary>
        /// Swaps the bare namespace attribute at startIndex for ENCODING_LOCATION; the text grows
        /// by the length of the added schemaLocation.
        /// </summary>
        private string ReplaceToValidNamespace(int startIndex, string wsdlToChange)
        {
            wsdlToChange = wsdlToChange.Remove(startIndex, ENCODING_NAMESPACE.Length);
            wsdlToChange = wsdlToChange.Insert(startIndex, ENCODING_LOCATION);
            return wsdlToChange;
        }

        private string GetDataFromLocalSource(string path)
        {
            return File.ReadAllText(path);
        }

        /// <summary>
        /// path is used as given when it is an absolute URI, otherwise resolved against
        /// urimainwsdl. Non-HTTP URIs such as file: yield no HttpWebRequest, and the result is then
        /// an empty string.
        /// </summary>
        private string GetDataFromRemoteSource(string path, string urimainwsdl)
        {
            Uri uri = null;
            HttpWebRequest request = null;
            StringBuilder sb = new StringBuilder();
            try
            {
                uri = new Uri(path);
                request = WebRequest.Create(uri) as HttpWebRequest;
            }
            catch (UriFormatException)
            {
                uri = new Uri(urimainwsdl);                
                request = WebRequest.Create(new Uri(uri, path)) as HttpWebRequest;                
            }

            if (request != null)
            {
                if (_credentatials != null)
                    request.Credentials = _credentatials;

                HttpWebResponse response = null;

                try
                {
                    response = request.GetResponse() as HttpWebResponse;
                }
                catch (WebException e)
                {
                    // HTTP errors are rethrown with a localized message naming the location and
                    // the original error.
                    throw new Exception(Language.Text(LanguageConstants.ErrorReadingRemoteLocation, path, e.Message));
                }

                using (Stream responseStream = response.GetResponseStream())
                {
                    // The response is read in 256-character chunks until Read returns 0.
                    StreamReader reader = new StreamReader(responseStream);
                    char[] read = new char[256];
                    int count = reader.Read(read, 0, 256);
                    while (count > 0)
                    {
                        string str = new string(read, 0, count);
                        sb.Append(str);
                        count = reader.Read(read, 0, 256);
                    }
                }
            }

            return sb.ToString();
        }

        /// <summary>
        /// Joins location onto the directory of path, e.g. types.xsd with C:\wsdl\main.wsdl gives
        /// C:\wsdl\types.xsd.
        /// </summary>
        private string ToFullPath(string location, string path)
        {
            return Path.Combine(Path.GetDirectoryName(path), location);
        }

        /// <summary>
        /// Gives the base for a fetched document's own references: an absolute URI as is, a
        /// relative one against an absolute URI base, otherwise a file path next to path.
        /// </summary>
        private string ResolveLocation(string location, string path)
        {
            if (IsUri(location))
                return location;
            if (IsUri(path))
                return new Uri(new Uri(path), location).AbsoluteUri;
            return ToFullPath(location, path);
        }

        private bool IsLocal(string location)
        {
            try
            {
                new Uri(location);
                return false;
            }
            catch (UriFormatException)
            {
                return true;
            }
        }
        /// <summary>
        /// Either an absolute location or an absolute base URI sends the request over HTTP; only
        /// when neither is a URI is the file read from disk, relative to the directory of path.
        /// </summary>
        private string GetDataFromLocation(string location, string path)
        {
            if (IsUri(location) || IsUri(path))
            {
                return GetDataFromRemoteSource(location, path);
            }
            else
            {
                return GetDataFromLocalSource(ToFullPath(location, path));
            }
        }

        private bool IsUri(String location)
        {
            return Uri.IsWellFormedUriString(location, UriKind.Absolute);
        }

        /// <summary>
        /// Collects schemaLocation values from every element whose local name is import, in any
        /// namespace; wsdl:import uses location instead, so it is not picked up. Duplicates are
        /// kept, and text that is not well-formed XML throws.
        /// </summary>
        private List<String> GetImportedSchemaPaths(string wsdl)
        {
            List<string> wsdlPaths = new List<string>();

            var doc = new XmlDocument();
            doc.LoadXml(wsdl);
            var nsmgr = new XmlNamespaceManager(doc.NameTable);

            var xmlNodes = doc.SelectNodes("//*[local-name()='import']", nsmgr);

            if (xmlNodes != null)
            {
                foreach (XmlNode schemaNode in xmlNodes)
                {
                    if (schemaNode.Attributes["schemaLocation"] != null)
                    {
                        string wsdlLocation = schemaNode.Attributes["schemaLocation"].Value;
                        wsdlPaths.Add(wsdlLocation);
                    }                    
                }
            }

            return wsdlPaths;
        }

        /// <summary>
        /// Gathers include targets of the inline schemas of all given services; each inline schema
        /// starts with its own visited list, so an include shared by two of them is read for both.
        /// </summary>
        public List<XmlSchema> GetIncludedSchemas(List<WSDLService> wsdlServices, string path)
        {
            List<XmlSchema> xmlSchemas = new List<XmlSchema>();
            foreach (WSDLService wsdlService in wsdlServices)
            {
                foreach (XmlSchema schema in wsdlService.ServiceDescription.Types.Schemas)
                {
                    xmlSchemas.AddRange(GetIncludesFromSchema(schema, path, null));
                }
            }
            return xmlSchemas;
        }

        /// <summary>
        /// Reads each include not yet in alreadyVisitedLocations, then its includes, resolved
        /// against the included file's location. Imports and redefines in Includes are ignored, and
        /// null starts a fresh list.
        /// </summary>
        public List<XmlSchema> GetIncludesFromSchema(XmlSchema schema, string path, List<string> alreadyVisitedLocations)
        {
            List<XmlSchema> xmlSchemas = new List<XmlSchema>();
            if (alreadyVisitedLocations == null)
                alreadyVisitedLocations = new List<string>();
            if (schema.Includes != null)
            {
                foreach (XmlSchemaObject schemaObject in schema.Includes)
                {
                    if (schemaObject is XmlSchemaInclude)
                    {
                        string location = (schemaObject as XmlSchemaInclude).SchemaLocation;
                        if (!alreadyVisitedLocations.Contains(location))
                        {
                            string data = GetDataFromLocation(location, path);
                            var xmlSchema = XmlSchema.Read(new StringReader(data), null);
                            xmlSchemas.Add(xmlSchema);
                            alreadyVisitedLocations.Add(location);
                            xmlSchemas.AddRange(GetIncludesFromSchema(xmlSchema, ResolveLocation(location, path), alreadyVisitedLocations));
                        }
                    }
                }
            }

            return xmlSchemas;
        }
    }
}
