/*
 * Common base for the OData operation parsers. It keeps the Lanrinex object, the service URL and
 * the target web service given to the constructor. Each subclass's Parse starts from
 * PreCreateOperation to get an operation already tied to that service and its batch endpoint.
 */
using System;
using System.Xml;
using Lanrinex;

namespace Tool.Parsers.ODATA
{
    abstract class ODATAOperationParser
    {
        protected Lanrinex.Lanrinex _lanrinex = null;
        protected string _serviceUrl;
        protected HttpWebService _webService;
        protected SchemaBuilder _schemaBuilder = new SchemaBuilder();
        protected const string BATCH = "$batch";

        public ODATAOperationParser(Lanrinex.Lanrinex lanrinex, string serviceUrl, HttpWebService webService)
        {
            _lanrinex = lanrinex;
            _serviceUrl = serviceUrl;
            _webService = webService;
        }

        public abstract HttpOperation Parse(XmlNode element, XmlDocument document);

        /// <summary>
        /// Returns null when no web service was given. Otherwise the new operation and its request
        /// both carry the same batch URL.
        /// </summary>
        internal HttpOperation PreCreateOperation()
        {
            HttpOperation httpOperation = null;
            if (_webService != null)
            {
                httpOperation = _lanrinex.CreateHttpOperation(_webService, _webService.GUID);
                httpOperation.BatchUrl = CreateBatchUrl();
                httpOperation.Request.BatchUrl = httpOperation.BatchUrl;
            }
            return httpOperation;
        }

        protected string GetEntityName(XmlNode entity)
        {
            return XmlHelper.GetAttributeValue(entity, "name");
        }

        /// <summary>
        /// Appends $batch with exactly one slash between, so both "svc" and "svc/" give
        /// "svc/$batch".
        /// </summary>
        protected string CreateBatchUrl()
        {
            if (_serviceUrl.EndsWith("/"))
            {
                return _serviceUrl + BATCH;
            }
            return _serviceUrl + "/" + BATCH;
        }
    }
}
