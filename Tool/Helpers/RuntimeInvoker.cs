using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using System.Xml;
using System.Xml.Schema;
using Dtl.Shared.Xml;
using Lanrinex;
using solvelio;
using Tool.Classes;
using Tool.Interfaces.Runtime;

namespace Tool.Helpers
{
    /// <summary>
    /// Makes one design-time call of an operation through the configuration's versioned core, with the
    /// operation wrapper the runtime uses for it (HTTP, WSDL or multiple operation), and returns what
    /// the wrapper's sample call gives back.
    /// </summary>
    public class RuntimeInvoker
    {
        /// <summary>The result of a test call; it is the result the test dialogs keep.</summary>
        public class ActionResult : RuntimeInvokeResult
        {
        }

        /// <summary>The values of the HTTP input document, named by their path in HttpInputSchemaElementInfo.</summary>
        public List<SimpleParameter> HttpInputSchemaParameters { private get; set; }

        /// <summary>The element tree of the HTTP input document.</summary>
        public SchemaNodeElementInfo HttpInputSchemaElementInfo { private get; set; }

        public List<Header> HttpInputHeaders { private get; set; }

        public List<Header> HttpGlobalHeaders { private get; set; }

        public ActionResult TestCall(Form form, Operation operation, List<SimpleParameter> parameters)
        {
            return Invoke(form, operation, parameters, "DoSampleCall");
        }

        /// <summary>
        /// Sends the request and returns the response body as it came; only HTTP operations have a raw
        /// call, the others make their sample call.
        /// </summary>
        public ActionResult TestCallRaw(Form form, Operation operation, List<SimpleParameter> parameters)
        {
            return Invoke(form, operation, parameters, "DoRawSampleCall");
        }

        private ActionResult Invoke(Form form, Operation operation, List<SimpleParameter> parameters, string sampleCall)
        {
            var result = new ActionResult();
            IWebServiceOperationCall wrapper = null;
            Cursor cursor = form.Cursor;
            form.Cursor = Cursors.WaitCursor;
            try
            {
                // The core is the one the configuration was made with, loaded from this assembly's
                // folder as the runtime loads it. The wrapper WebServiceOperationCall would pick for a
                // saved step is made here by name from that core, for the operation as it is edited.
                var core = new VersionedCore(Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location), operation.Project.CoreVersion);
                Assembly coreAssembly = core.CreateWebServiceOperationCaller().GetType().Assembly;

                wrapper = (IWebServiceOperationCall)coreAssembly.CreateInstance(WrapperTypeName(operation), false,
                    BindingFlags.Instance | BindingFlags.Public, null,
                    new object[] { operation, operation.Project, new WebServiceNamespaceResolverFactory() }, null, null);
                wrapper.InitialiseOp(null, null, null, null, InputSchemaSet(operation), null, new WebServiceNamespaceResolverFactory());

                MethodInfo call = wrapper.GetType().GetMethod(sampleCall, new[] { typeof(string) })
                    ?? wrapper.GetType().GetMethod("DoSampleCall", new[] { typeof(string) });
                object response = call.Invoke(wrapper, new object[] { CallXml(operation, parameters ?? new List<SimpleParameter>()) });

                var parsedResponse = response as Dictionary<string, string>;
                if (parsedResponse != null)
                {
                    result.ContentType = parsedResponse["Content-Type"];
                    result.Content = parsedResponse["Content"];
                    result.RawContent = parsedResponse["RawContent"];
                }
                else
                {
                    result.Content = (string)response;
                }
            }
            catch (Exception ex)
            {
                // The core's error document, when it made one, is the answer shown, else the message
                // that tells what failed.
                Exception cause = ex is TargetInvocationException && ex.InnerException != null ? ex.InnerException : ex;
                string errorXml = wrapper != null ? wrapper.ErrorXml : null;
                result.Content = string.IsNullOrEmpty(errorXml) ? cause.Message : errorXml;
                result.RawContent = cause.Message;
            }
            finally
            {
                form.Cursor = cursor;
            }
            return result;
        }

        private static string WrapperTypeName(Operation operation)
        {
            if (operation is MultipleOperation)
            {
                return "Tool.Classes.Runtime.MultipleOperationWrapper";
            }
            if (operation is HttpOperation)
            {
                return "Tool.Classes.Runtime.HttpOperationWrapper";
            }
            return "Tool.Classes.Runtime.WsdlOperationWrapper";
        }

        /// <summary>A WSDL operation's wrapper builds its call from the operation's input message schema, compiled.</summary>
        private static XmlSchemaSet InputSchemaSet(Operation operation)
        {
            var schemaSet = new XmlSchemaSet();
            var wsdlOperation = operation as WsdlOperation;
            if (wsdlOperation != null)
            {
                schemaSet.Add(XmlSchema.Read(new StringReader(wsdlOperation.InputMessageSchema.Value), null));
                schemaSet.Compile();
            }
            return schemaSet;
        }

        /// <summary>
        /// The call in the form the runtime's mapping gives it. A multiple operation's one value is its
        /// whole input. Otherwise the root is named after the operation: a WSDL operation's values are its
        /// child elements; an HTTP operation's go under Headers, GlobalHeaders and Parameters, and its input
        /// document under InputSchema. Values left empty are left out.
        /// </summary>
        private string CallXml(Operation operation, List<SimpleParameter> parameters)
        {
            if (operation is MultipleOperation)
            {
                return parameters.Select(p => p.Value).FirstOrDefault(v => !string.IsNullOrEmpty(v)) ?? "<" + operation.Name + "/>";
            }

            var document = new XmlDocument();
            XmlElement root = document.CreateElement(operation.Name);
            document.AppendChild(root);

            if (!(operation is HttpOperation))
            {
                AddValues(root, null, parameters);
                return document.OuterXml;
            }

            var headers = HttpInputHeaders ?? new List<Header>();
            var globalHeaders = HttpGlobalHeaders ?? new List<Header>();
            var schemaParameters = HttpInputSchemaParameters ?? new List<SimpleParameter>();
            AddValues(root, "Headers", parameters.Where(p => headers.Contains(p as Header)));
            AddValues(root, "GlobalHeaders", parameters.Where(p => globalHeaders.Contains(p as Header)));
            AddValues(root, "Parameters", parameters.Where(p => !headers.Contains(p as Header) && !globalHeaders.Contains(p as Header) && !schemaParameters.Contains(p)));

            if (HttpInputSchemaElementInfo != null)
            {
                var values = new Dictionary<string, string>();
                foreach (SimpleParameter parameter in schemaParameters.Where(p => !string.IsNullOrEmpty(p.Value) && p.Name != null))
                {
                    if (!values.ContainsKey(parameter.Name))
                    {
                        values.Add(parameter.Name, parameter.Value);
                    }
                }
                XmlElement inputSchema = document.CreateElement("InputSchema");
                inputSchema.AppendChild(InputElement(document, HttpInputSchemaElementInfo, "", values) ?? document.CreateElement(HttpInputSchemaElementInfo.Name));
                root.AppendChild(inputSchema);
            }
            return document.OuterXml;
        }

        /// <summary>Adds an element per value, under a new element of the given name when one is given and there are values.</summary>
        private static void AddValues(XmlElement parent, string groupName, IEnumerable<SimpleParameter> parameters)
        {
            var given = parameters.Where(p => !string.IsNullOrEmpty(p.Value)).ToList();
            if (given.Count == 0)
            {
                return;
            }
            if (groupName != null)
            {
                parent = (XmlElement)parent.AppendChild(parent.OwnerDocument.CreateElement(groupName));
            }
            foreach (SimpleParameter parameter in given)
            {
                parent.AppendChild(parent.OwnerDocument.CreateElement(parameter.Name)).InnerText = parameter.Value;
            }
        }

        /// <summary>
        /// The element with the values found under its path ("order/id", attributes "order/id@type"), or null
        /// when neither it nor anything below it has a value.
        /// </summary>
        private static XmlElement InputElement(XmlDocument document, SchemaNodeElementInfo info, string prefix, Dictionary<string, string> values)
        {
            string path = string.IsNullOrEmpty(prefix) ? info.Name : prefix + "/" + info.Name;
            XmlElement element = document.CreateElement(info.Name);
            bool hasValue = false;
            string value;

            foreach (SchemaNodeElementInfo attributeInfo in info.Attributes)
            {
                if (values.TryGetValue(path + "@" + attributeInfo.Name, out value))
                {
                    element.SetAttribute(attributeInfo.Name, value);
                    hasValue = true;
                }
            }
            if (values.TryGetValue(path, out value))
            {
                element.AppendChild(document.CreateTextNode(value));
                hasValue = true;
            }
            foreach (SchemaNodeElementInfo childInfo in info.Nodes)
            {
                XmlElement child = InputElement(document, childInfo, path, values);
                if (child != null)
                {
                    element.AppendChild(child);
                    hasValue = true;
                }
            }
            return hasValue ? element : null;
        }
    }
}
