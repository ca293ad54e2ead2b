/*
 * Builds one HttpOperation for each service function node. The HTTP verb comes from the function's
 * m:httpmethod attribute, and the input and output schemas come from XmlHelper. Every function
 * parameter becomes a required parameter with a matching {name} placeholder in the query string of
 * the resource path. POST functions take their parameters as URL-encoded query parameters, while
 * other verbs add them to the ordinary input parameters.
 */
using Lanrinex;
using System;
using System.Text;
using System.Xml;

namespace Tool.Parsers.ODATA
{
    internal class ServiceOperationParser:ODATAOperationParser
    {
        public ServiceOperationParser(Lanrinex.Lanrinex lanrinex, string serviceUrl, HttpWebService webService) : base(lanrinex, serviceUrl, webService)
        {
        }

      
      
        public override HttpOperation Parse(XmlNode entity, XmlDocument document)
        {
            var operationName = XmlHelper.GetAttributeValue(entity, "name");
            var operation = PreCreateOperation();
            operation.Name = operationName;
            operation.Request.Type = GetRequestType(entity);
            if (operation.Request.Type==HttpOperation.HttpOperationType.POST)
            {
                // POST functions send their values URL-encoded, which fits the query-parameter
                // collection used for them below.
                operation.Request.PostingMode = HttpOperation.RequestSettings.PostingModeEnum.UrlEncoded;
            }
            operation.Request.InputSchema = XmlHelper.BuildInputSchemaForFunction(entity);
            operation.Response.OutputSchema = XmlHelper.BuildOutputSchemaForFunction(entity);
            operation.Response.IsDataExposed = true;
            operation.Request.UseWebServiceUrl = true;
            var parameters = XmlHelper.GetFunctionInputParameters(entity);

            foreach (XmlNode parameter in parameters)
            {

                // Each parameter is created with an empty GUID and marked required; its Parent is
                // set to the GUID of the collection it joins.
                var newParameter = operation.Project.CreateParameter(Guid.Empty);
                newParameter.Name = XmlHelper.GetAttributeValue(parameter, "name");
                newParameter.Optional = false;
                // For POST the parameter is cast to SimpleParameter because the query-parameter
                // collection takes that type.
                if (operation.Request.Type == HttpOperation.HttpOperationType.POST)
                {
                    newParameter.Parent = operation.Request.HttpQueryParameters.GUID;
                    operation.Request.HttpQueryParameters.Add((SimpleParameter)newParameter);
                }
                else
                {
                    newParameter.Parent = operation.Request.InputParameters.GUID;
                    operation.Request.InputParameters.Add(newParameter);
                }
            }



            // The placeholders in the path use the same names as the parameters added above, so
            // each value can be substituted by name.
            operation.Request.ResourcePath = BuildResourcePath(operationName, parameters);


            return operation;
        }

        private string BuildResourcePath(string functionName, XmlNodeList functionParameters)
        {
            var url = new StringBuilder();
            url.Append(functionName);
            url.Append("?");                       
            foreach (XmlNode functionParameter in functionParameters)
            {
                var name= XmlHelper.GetAttributeValue(functionParameter, "name");
                url.Append(string.Format("{0}={1}", name, "{"+name+"}"));
                url.Append("&");
            }
            // Removing the last character drops either the trailing & or, when there are no
            // parameters, the ? itself: function Top with parameters a and b gives
            // Top?a={a}&b={b}, and with none it gives Top.
            url.Remove(url.Length - 1, 1);
            return url.ToString();

        }

        /// <summary>
        /// Matching ignores case; a missing attribute throws NotSupportedException, and the parser
        /// leaves that function out.
        /// </summary>
        private HttpOperation.HttpOperationType GetRequestType(XmlNode entity)
        {
            var method = XmlHelper.GetAttributeValue(entity, "m:httpmethod");
            // Any verb other than these four, such as MERGE or PATCH, reaches the default case and
            // throws, so the caller skips that function.
            switch (method.ToUpperInvariant())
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
                    throw new System.NotSupportedException(method);

            }
        }
    }
}
