/*
 * Turns one service function from the metadata into an operation whose HTTP method comes from the
 * function's m:httpmethod attribute. Input and output schemas are built from the function. Each
 * function parameter becomes a required parameter, stored as an HTTP query parameter for POST and
 * as an input parameter otherwise. The resource path is the function name followed by a query
 * string that names every parameter.
 */
namespace Tool.Parsers.ODATA
{
    using System;
    using System.Text;
    using System.Xml;
    using Lanrinex;

    class ServiceOperationParser : ODATAOperationParser
    {
        public ServiceOperationParser(Lanrinex.Lanrinex lanrinex, string serviceUrl, HttpWebService webService) : base(lanrinex, serviceUrl, webService) { }

        public override HttpOperation Parse(XmlNode entity, XmlDocument document)
        {
            string name = XmlHelper.GetAttributeValue(entity, "name");

            HttpOperation operation = PreCreateOperation();

            operation.Name = name;
            operation.Request.Type = GetRequestType(entity);
            // POST requests use binary message posting mode. Other methods leave the posting mode
            // as PreCreateOperation created it.
            if(operation.Request.Type == HttpOperation.HttpOperationType.POST)
            {
                operation.Request.PostingMode = HttpOperation.RequestSettings.PostingModeEnum.BinaryMessage;
            }
            operation.Request.InputSchema = XmlHelper.BuildInputSchemaForFunction(entity);
            operation.Response.OutputSchema = XmlHelper.BuildOutputSchemaForFunction(entity);
            operation.Response.IsDataExposed = true;
            operation.Request.UseWebServiceUrl = true;

            XmlNodeList parameters = XmlHelper.GetFunctionInputParameters(entity);

            foreach (XmlNode parameter in parameters)
            {
                // Unlike the extension helpers, the parameter is created with an empty parent
                // GUID, and its Parent is set below to the collection it joins.
                Parameter param = operation.Project.CreateParameter(Guid.Empty);
                param.Name = XmlHelper.GetAttributeValue(parameter, "name");
                param.Optional = false;
                if(operation.Request.Type == HttpOperation.HttpOperationType.POST)
                {
                    param.Parent = operation.Request.HttpQueryParameters.GUID;
                    operation.Request.HttpQueryParameters.Add(param);
                }
                else
                {
                    param.Parent = operation.Request.InputParameters.GUID;
                    operation.Request.InputParameters.Add(param);
                }                
            }
            // The query string lists all parameters whichever collection holds them, so POST
            // functions name them in the path as well.
            operation.Request.ResourcePath = BuildResourcePath(name, parameters);

            return operation;
        }

        private string BuildResourcePath(string functionName, XmlNodeList functionParameters)
        {
            StringBuilder builder = new StringBuilder();

            builder.Append(functionName);
            builder.Append("?");
            foreach (XmlNode node in functionParameters)
            {
                string parameterName = XmlHelper.GetAttributeValue(node, "name");
                builder.Append(string.Format("{0}={1}", parameterName, "{" + parameterName + "}"));
                builder.Append("&");
            }
            // Removes the last character: the trailing "&" after the final parameter, or the "?"
            // when there are none. For example, "Search" with "q" and "top" gives
            // "Search?q={q}&top={top}", and with no parameters it gives just "Search".
            builder.Remove(builder.Length - 1, 1);

            return builder.ToString();
        }

        private HttpOperation.HttpOperationType GetRequestType(XmlNode entity)
        {
            // Any method other than the four listed (in any case), including a missing attribute,
            // throws NotSupportedException, and the parser leaves that function out.
            string type = XmlHelper.GetAttributeValue(entity, "m:httpmethod");
            switch (type.ToUpperInvariant())
            {
                case "POST":
                    return HttpOperation.HttpOperationType.POST;
                case "GET":
                    return HttpOperation.HttpOperationType.GET;
                case "PUT":
                    return HttpOperation.HttpOperationType.PUT;
                case "DELETE":
                    return HttpOperation.HttpOperationType.DELETE;
                default:
                    throw new NotSupportedException(type);
            }
        }
    }
}
