/*
 * Builds one HTTP operation from an OData service function element. Parse reads the function's
 * name and HTTP method, copies the input and output schemas from the element, and creates one
 * required parameter per function input. Each parameter goes into the query parameters for POST
 * and into the input parameters otherwise. The resource path is the function name followed by a
 * query string that names every input as a placeholder. An unrecognized HTTP method makes Parse
 * throw NotSupportedException, which ODATAParser catches to leave that function out.
 */
using System;
using System.Text;
using System.Xml;
using Lanrinex;

namespace Tool.Parsers.ODATA
{
    class ServiceOperationParser : ODATAOperationParser
    {
        public ServiceOperationParser(Lanrinex.Lanrinex lanrinex
                                          ,string serviceUrl
                                          , HttpWebService webService) : base(lanrinex
                                                                            , serviceUrl
                                                                            , webService)
        {
        }

        public override HttpOperation Parse(XmlNode entity, XmlDocument document)
        {
            string functionName = XmlHelper.GetAttributeValue(entity, "name");
            HttpOperation operation = PreCreateOperation();

            operation.Name = functionName;
            // The request type is set before the parameter loop because that loop uses it to
            // decide where each parameter goes.
            operation.Request.Type = GetRequestType(entity);

            // For POST the parameters are sent as an HTTP query, which matches the query parameter
            // collection they are added to below.
            if (operation.Request.Type ==  HttpOperation.HttpOperationType.POST)
            { operation.Request.PostingMode = HttpOperation.RequestSettings.PostingModeEnum.HttpQuery; }

            operation.Request.InputSchema = XmlHelper.BuildInputSchemaForFunction(entity);
            operation.Response.OutputSchema = XmlHelper.BuildOutputSchemaForFunction(entity);

            operation.Response.IsDataExposed = true;
            operation.Request.UseWebServiceUrl = true;

            XmlNodeList inputParams = XmlHelper.GetFunctionInputParameters(entity);
            foreach (XmlNode parameter in inputParams)
            {
                // Each parameter is marked required, and its Parent is set to the GUID of the
                // collection it joins.
                Parameter param = operation.Project.CreateParameter(Guid.Empty);
                param.Name = XmlHelper.GetAttributeValue(parameter, "name");
                param.Optional = false;
                if (operation.Request.Type == HttpOperation.HttpOperationType.POST)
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

            // Every input appears in the path as a placeholder even for POST, where the same names
            // are also added as query parameters.
            operation.Request.ResourcePath = BuildResourcePath(functionName, inputParams);

            return operation;
        }

        /// <summary>
        /// Each parameter appends "name={name}&amp;". The final Remove drops the trailing '&amp;',
        /// or the '?' when there are no parameters. For example, function Search with inputs q and
        /// top gives "Search?q={q}&amp;top={top}", and a function with no inputs gives just
        /// "Search".
        /// </summary>
        private string BuildResourcePath(string functionName, XmlNodeList functionParameters)
        {
            StringBuilder builder = new StringBuilder();
            builder.Append(functionName);
            builder.Append("?");

            foreach (var param in functionParameters)
            {
                string attrValue = XmlHelper.GetAttributeValue((XmlNode)param, "name");
                builder.Append(string.Format("{0}={1}", attrValue, "{" + attrValue + "}"));
                builder.Append("&");
            }

            builder.Remove(builder.Length - 1, 1);

            return builder.ToString();
        }

        private HttpOperation.HttpOperationType GetRequestType(XmlNode entity)
        {
            // The method name is matched in any case; anything else, including a missing attribute,
            // throws NotSupportedException, and the parser leaves that function out.
            string httpMethod = XmlHelper.GetAttributeValue(entity, "m:httpmethod");

            switch (httpMethod.ToUpperInvariant())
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
                    throw new NotSupportedException(httpMethod);
            }
        }
    }
}
