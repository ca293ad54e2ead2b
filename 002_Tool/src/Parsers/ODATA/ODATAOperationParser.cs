/*
 * Base class for the OData operation builders, holding the library object, service path and target
 * web service that every subclass uses. Subclasses call PreCreateOperation to get a new operation
 * on the web service with its batch URL set. They then fill in the name, method, path and schemas
 * inside Parse.
 */
namespace Tool.Parsers.ODATA
{
    using System;
    using System.Xml;
    using Lanrinex;

    abstract class ODATAOperationParser
    {
        protected Lanrinex.Lanrinex _lanrinex;
        protected string _serviceUrl;
        protected HttpWebService _webService;

        protected const string BATCH = "$batch";

        public abstract HttpOperation Parse(XmlNode element, XmlDocument document);

        protected SchemaBuilder _schemaBuilder = new SchemaBuilder();

        public ODATAOperationParser(Lanrinex.Lanrinex lanrinex, string serviceUrl, HttpWebService webService)
        {
            _lanrinex = lanrinex;
            _serviceUrl = serviceUrl;
            _webService = webService;
        }

        internal HttpOperation PreCreateOperation()
        {
            HttpOperation operation = null;
            // Without a web service no operation is created, and null is returned.
            if (_webService != null)
            {
                operation = _lanrinex.CreateHttpOperation(_webService, _webService.GUID);
                operation.BatchUrl = CreateBatchUrl();
                operation.Request.BatchUrl = operation.BatchUrl;
            }
            return operation;
        }

        protected string GetEntityName(XmlNode entity)
        {
            return XmlHelper.GetAttributeValue(entity, "name");
        }

        /// <summary>
        /// Appends "$batch" with exactly one slash before it, so "svc/" and "svc" both give
        /// "svc/$batch".
        /// </summary>
        protected string CreateBatchUrl()
        {
            if(_serviceUrl.EndsWith("/"))
            {
                return _serviceUrl + BATCH;
            }
            return _serviceUrl + "/$batch";
        }
    }
}
