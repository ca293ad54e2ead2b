/*
 * Loads a WSDL document together with everything it pulls in: WSDL imports become
 * ServiceDescription objects, and schema imports and includes are fetched and parsed into
 * XmlSchema objects. A reference is fetched over HTTP when either the reference or its base path
 * is an absolute URI, and read from disk otherwise. Nested schema references are resolved against
 * the location of the schema that names them. Before parsing, the WSDL text is patched by string
 * edits: SOAP-encoding imports that lack a schemaLocation get one, and xs:any elements that lack a
 * namespace get one. GetWSDLWebServices must run before the list-based GetImportedSchemas, which
 * reads the main ServiceDescription that it stores.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using System.Text.RegularExpressions;
using System.Web.Services.Description;
using System.Xml;
using System.Xml.Schema;

namespace Tool.Parsers
{
    internal class WSDLParserHelper
    {
        /// <summary>
        /// Set on each HTTP request only when non-null; the parameterless constructor leaves it
        /// null.
        /// </summary>
        private System.Net.ICredentials _credentatials;
        /// <summary>
        /// Main document parsed by the latest GetWSDLWebServices call; the list-based
        /// GetImportedSchemas compares against its inline schemas.
        /// </summary>
        private ServiceDescription _serviceDescription;

        /// <summary>
        /// Matched literally and case-sensitively by FixKnownErrors; the next constant is the same
        /// text with a schemaLocation appended, so a match can be swapped in place.
        /// </summary>
        const string ENCODING_NAMESPACE = @"namespace=""http://schemas.xmlsoap.org/soap/encoding/""";
        const string ENCODING_LOCATION = @"namespace=""http://schemas.xmlsoap.org/soap/encoding/"" schemaLocation=""http://schemas.xmlsoap.org/soap/encoding/""";
        /// <summary>
        /// Used with VALID_XS_ANY by the regex in FixKnownErrors; the replacement ends in a space
        /// so the tag's original attributes stay separated.
        /// </summary>
        const string XS_ANY = @"<xs:any";
        const string VALID_XS_ANY = @"<xs:any namespace=""##other"" ";

        public WSDLParserHelper()
        {
        }
        
        public WSDLParserHelper(System.Net.ICredentials credentials)
        {
            _credentatials = credentials;
        }

        /// <summary>
        /// Returns every imported WSDL first, each one preceded by its own imports, and the main
        /// document last; WSDLData holds the patched text rather than the input.
        /// </summary>
        public List<WSDLService> GetWSDLWebServices(string wsdl, string path, bool local)
        {
            List<WSDLService> result = new List<WSDLService>();

            wsdl = FixKnownErrors(wsdl);

            _serviceDescription = ServiceDescription.Read(new StringReader(wsdl));

            foreach (Import import in _serviceDescription.Imports)
            {
                result.AddRange(GetImportedServiceDescriptions(import, path, local));
            }

            result.Add(new WSDLService() { ServiceDescription = _serviceDescription, WSDLData = wsdl });

            return result;
        }

        /// <summary>
        /// Recursive worker that returns each schemaLocation target followed by its nested imports.
        /// A location joins the shared, mutated visited list before its children are read, so
        /// cyclic or repeated references are fetched once; a location whose data is empty is still
        /// marked.
        /// </summary>
        public List<XmlSchema> GetImportedSchemas(string wsdldata, string path, bool local,
            List<string> alreadyImportedSchemaLocations)
        {
            List<XmlSchema> result = new List<XmlSchema>();

            foreach (string schemaLocation in GetImportedSchemaPaths(wsdldata))
            {
                if (!alreadyImportedSchemaLocations.Contains(schemaLocation))
                {
                    string data = GetDataFromLocation(schemaLocation, path);
                    alreadyImportedSchemaLocations.Add(schemaLocation);
                    if (!string.IsNullOrEmpty(data))
                    {
                        result.Add(XmlSchema.Read(new StringReader(data), null));
                        List<XmlSchema> importedSchemas = GetImportedSchemas(data, ResolveLocation(schemaLocation, path), local,
                            alreadyImportedSchemaLocations);
                        if (importedSchemas.Count > 0)
                        {
                            result.AddRange(importedSchemas);
                        }
                    }
                }
            }

            return result;
        }

        /// <summary>
        /// Merges the imported schemas of all services into one list. It skips nested schemas whose
        /// target namespace is empty or already listed, then drops duplicates of the main
        /// document's inline schemas and the SOAP encoding schema.
        /// </summary>
        public List<XmlSchema> GetImportedSchemas(List<WSDLService> wsdlServices, string path, bool local)
        {
            XmlSchemaSet schemaSet = new XmlSchemaSet();
            List<XmlSchema> allSchemas = new List<XmlSchema>();

            foreach (WSDLService wsdlService in wsdlServices)
            {
                List<string> importedSchemaPaths = GetImportedSchemaPaths(wsdlService.WSDLData);
                // Seeding the visited list with this service's own top-level locations stops the
                // recursion from refetching a sibling; the list is fresh for each service, so
                // another service can read the same file again.
                List<string> alreadyVisitedLocations = importedSchemaPaths.ToList();
                
                foreach (string schemaLocation in importedSchemaPaths)
                {
                    string data = GetDataFromLocation(schemaLocation, path);

                    if (data != string.Empty)
                    {
                        // Top-level schemas are added without any namespace check, so two with the
                        // same target namespace both stay.
                        XmlSchema importedSchema = XmlSchema.Read(new StringReader(data), null);
                        allSchemas.Add(importedSchema);
                        schemaSet.Add(importedSchema);
                        List<XmlSchema> importedSchemas = GetImportedSchemas(data, ResolveLocation(schemaLocation, path), local, alreadyVisitedLocations);
                        if (importedSchemas.Count > 0)
                        {
                            foreach (XmlSchema childschema in importedSchemas)
                            {
                                if (!string.IsNullOrEmpty(childschema.TargetNamespace) &&
                                    !schemaSet.Contains(childschema.TargetNamespace))
                                {
                                    schemaSet.Add(childschema);
                                }

                                if (!string.IsNullOrEmpty(childschema.TargetNamespace) &&
                                    allSchemas.FirstOrDefault(c1 => c1.TargetNamespace == childschema.TargetNamespace) ==
                                    null)
                                {
                                    allSchemas.Add(childschema);
                                }
                            }
                        }
                    }
                }
            }

#pragma warning disable 219
            schemaSet = null;
#pragma warning restore 219

            List<XmlSchema> schemasToRemove = new List<XmlSchema>();

            // For each inline schema, only the first imported schema with an equal target
            // namespace is removed; an inline schema with no target namespace removes the first
            // imported one that also has none.
            foreach (XmlSchema schema in _serviceDescription.Types.Schemas)
            {
                XmlSchema duplicateSchema = allSchemas.FirstOrDefault(s1 => s1.TargetNamespace == schema.TargetNamespace);
                if (duplicateSchema != null)
                {
                    schemasToRemove.Add(duplicateSchema);
                }
            }

            // Only the first schema carrying the SOAP encoding namespace is dropped.
            XmlSchema encodingSchema = allSchemas.FirstOrDefault(s1 => s1.TargetNamespace == "http://schemas.xmlsoap.org/soap/encoding/");
            if (encodingSchema != null)
            {
                schemasToRemove.Add(encodingSchema);
            }
            //Remove duplicates in serviceDescription.Types
            foreach (XmlSchema schemaToRemove in schemasToRemove)
            {
                allSchemas.Remove(schemaToRemove);
            }

            return allSchemas;
        }

        /// <summary>
        /// Recursively loads a WSDL import and its own imports. Every location at every depth is
        /// resolved against the same original path, not the importing file, and descendants come
        /// before the import itself.
        /// </summary>
        private List<WSDLService> GetImportedServiceDescriptions(Import import, string path, bool local)
        {
            string data = string.Empty;
            
            List<WSDLService> result = new List<WSDLService>();
            data = GetDataFromLocation(import.Location, path);
            data = FixKnownErrors(data);

            ServiceDescription descr = ServiceDescription.Read(new StringReader(data));

            foreach (Import childImport in descr.Imports)
            {
                result.AddRange(GetImportedServiceDescriptions(childImport, path, local));
            }

            result.Add(new WSDLService() { ServiceDescription = descr, WSDLData = data });

            return result;
        }
        
        /// <summary>
        /// Visits each occurrence of the encoding namespace attribute and rewrites it only when the
        /// next non-space characters are "/&gt;". The first occurrence followed by anything else
        /// clears validToFix, after which no later occurrence is rewritten. For example, an import
        /// with only that namespace, closed by /&gt;, gains a schemaLocation equal to the
        /// namespace.
        /// </summary>
        private string FixKnownErrors(string wsdl)
        {
            int index = 0;
            bool validToFix = true;
            while (index != -1)
            {
                index = wsdl.IndexOf(ENCODING_NAMESPACE, index);
                if (index > -1)
                {
                    // After a rewrite, index falls inside the inserted schemaLocation text, which
                    // does not contain the search string, so the search moves on without matching
                    // again.
                    index += ENCODING_NAMESPACE.Length;
                    // Stopping one short of the end keeps wsdl[i + 1] in range; if only spaces
                    // follow, nothing changes and the next search returns -1.
                    for (int i = index; i < wsdl.Length - 1; ++i)
                    {
                        if (wsdl[i] != ' ')
                        {
                            if (wsdl[i] == '/' && wsdl[i + 1] == '>' && validToFix)
                            {
                                wsdl = ReplaceToValidNamespace(index - ENCODING_NAMESPACE.Length, wsdl);
                                break;
                            }
                            validToFix = false;
                            break;
                        }
                    }
                }
            }


            // The lookahead requires whitespace, / or > after the prefix, so xs:anyAttribute is
            // untouched, and it skips tags that already have a namespace before their >. Only the
            // literal xs prefix matches, e.g. <xs:any minOccurs="0"/> becomes <xs:any
            // namespace="##other"  minOccurs="0"/>.
            wsdl = Regex.Replace(wsdl, Regex.Escape(XS_ANY) + @"(?=[\s/>])(?![^>]*\snamespace\s*=)", VALID_XS_ANY);



            return wsdl;
        }

        /// <summary>
        /// startIndex must be where ENCODING_NAMESPACE begins; that text is removed and the longer
        /// version is inserted at the same spot.
        /// </summary>
        private string ReplaceToValidNamespace(int startIndex, string wsdlToChange)
        {
            wsdlToChange = wsdlToChange.Remove(startIndex, ENCODING_NAMESPACE.Length); //delete invalid namespace start tag 

            wsdlToChange = wsdlToChange.Insert(startIndex, ENCODING_LOCATION); //insert ok start tag

            return wsdlToChange;
        }

        private string GetDataFromLocalSource(string path)
        {
            // Throws if the file is missing, which fails the whole load.
            return File.ReadAllText(path);
        }
        
        private string GetDataFromRemoteSource(string path, string urimainwsdl)
        {
            Uri uri = null;
            HttpWebRequest request = null;

            StringBuilder data = new StringBuilder();

            

                try
                {
                    uri = new Uri(path);
                    request = System.Net.WebRequest.Create(uri) as HttpWebRequest;
                }
                catch (UriFormatException)
                {

                    Uri uri2 = new Uri(urimainwsdl);
                    request = System.Net.WebRequest.Create(new Uri(uri2, path)) as HttpWebRequest;
                }

                if (request != null)
                {
                    if (_credentatials != null)
                    {
                        request.Credentials = _credentatials;
                    }

                    HttpWebResponse httpResponse;

                    try
                    {
                        httpResponse = request.GetResponse() as HttpWebResponse;
                    }
                    catch (WebException ex)
                    {
                        // GetResponse raises WebException both for connection failures and for
                        // non-success statuses; it is rethrown as a plain Exception without an
                        // inner exception.
                        throw new Exception(Language.Text(LanguageConstants.ErrorWhenReadingWSDLFile, path, ex.Message));
                    }

                    using (Stream httpResponseStream = httpResponse.GetResponseStream())
                    {
                        StreamReader streamReader = new StreamReader(httpResponseStream);

                        char[] buffer = new char[256];

                        // Reads the body in 256-character chunks until Read returns 0;
                        // StreamReader honours a byte-order mark and otherwise decodes as UTF-8.
                        int length = streamReader.Read(buffer, 0, 256);

                        while (length > 0)
                        {
                            data.Append(new string(buffer, 0, length));
                            length = streamReader.Read(buffer, 0, 256);
                        }
                    }
                }
           

            return data.ToString();
        }

        private string ToFullPath(string location, string path)
        {
            // Joins the base file's directory with location, e.g. C:\svc\main.wsdl and types.xsd
            // give C:\svc\types.xsd; a rooted location replaces the directory.
            return Path.Combine(Path.GetDirectoryName(path), location);
        }

        /// <summary>
        /// Yields the base for the next recursion level: an absolute URI passes through, and a
        /// relative one is resolved against a URI base or else against the base file's directory.
        /// </summary>
        private string ResolveLocation(string location, string path)
        {
            if (IsUri(location))
            {
                return location;
            }
            if (IsUri(path))
            {
                return new Uri(new Uri(path), location).AbsoluteUri;
            }
            return ToFullPath(location, path);
        }

        private bool IsLocal(string location)
        {
            try
            {
                Uri uri = new Uri(location);
                return false;
            }
            catch (UriFormatException)
            {
                return true;
            }
        }

        private string GetDataFromLocation(string location, string path)
        {


            // If either side is an absolute URI, the data is fetched over HTTP, so relative
            // references inside a downloaded document are downloaded too; the disk is read only
            // when both are plain paths.
            if (IsUri(location) || IsUri(path))
            {
                return GetDataFromRemoteSource(location, path);
            }
            else
            {
                return GetDataFromLocalSource(ToFullPath(location, path));
            }
        }

        private bool IsUri(string location)
        {
            return Uri.IsWellFormedUriString(location, UriKind.Absolute);
        }

        /// <summary>
        /// Collects schemaLocation values from every element locally named import in any namespace,
        /// in document order with duplicates kept; wsdl:import, which uses location, contributes
        /// nothing. LoadXml throws on malformed text.
        /// </summary>
        private List<string> GetImportedSchemaPaths(string wsdl)
        {
            List<string> result = new List<string>();

            XmlDocument wsdlDoc = new XmlDocument();
            wsdlDoc.LoadXml(wsdl);
            XmlNamespaceManager xmlNameSpaceMgr = new XmlNamespaceManager(wsdlDoc.NameTable);

            XmlNodeList importNodes = wsdlDoc.SelectNodes(@"//*[local-name()=""import""]", xmlNameSpaceMgr);
            if (importNodes != null)
                foreach (XmlNode import in importNodes)
                {

                    if (import.Attributes["schemaLocation"] != null)
                    {
                        string attrValue = import.Attributes["schemaLocation"].Value;
                        result.Add(attrValue);
                    }
                }
            return result;

        }


        /// <summary>
        /// Each inline schema gets its own visited list, so an include shared by two inline schemas
        /// is fetched and returned twice.
        /// </summary>
        public List<XmlSchema> GetIncludedSchemas(List<WSDLService> wsdlServices, string path)
        {
            List<XmlSchema> result = new List<XmlSchema>();

            foreach (WSDLService wsdlService in wsdlServices)
            {
                foreach (XmlSchema schema in wsdlService.ServiceDescription.Types.Schemas)
                {
                    result.AddRange(GetIncludesFromSchema(schema, path, null));
                }
            }

            return result;
        }

        /// <summary>
        /// Follows only xs:include entries and ignores imports and redefines in Includes. Recording
        /// a location before recursing stops include cycles, and nested includes resolve against
        /// the including schema's location. A null list starts a new one.
        /// </summary>
        public List<XmlSchema> GetIncludesFromSchema(XmlSchema schema, string path, List<string> alreadyVisitedLocations)
        {
            List<XmlSchema> xmlSchemas = new List<XmlSchema>();
            if (alreadyVisitedLocations == null)
            {
                alreadyVisitedLocations = new List<string>();
            }

            if (schema.Includes != null)
            {
                foreach (XmlSchemaObject includeSchemaObject in schema.Includes)
                {

                    if (includeSchemaObject is System.Xml.Schema.XmlSchemaInclude)
                    {
                        string schemaLocation = (includeSchemaObject as System.Xml.Schema.XmlSchemaInclude).SchemaLocation;

                        if (!alreadyVisitedLocations.Contains(schemaLocation))
                        {
                            string data = GetDataFromLocation(schemaLocation, path);
                            XmlSchema includedSchema = XmlSchema.Read(new StringReader(data), null);
                            xmlSchemas.Add(includedSchema);
                            alreadyVisitedLocations.Add(schemaLocation);
                            xmlSchemas.AddRange(GetIncludesFromSchema(includedSchema, ResolveLocation(schemaLocation, path), alreadyVisitedLocations));
                        }
                    }
                }
            }
            return xmlSchemas;
        }
    }
}
