/*
 * Builds one Atom feed from every HTTP operation in the batch, POSTs it to the batch URL, and
 * keeps the whole response body as the output. GenerateSdataBatch maps the call data, splits it
 * into one feed entry per child node and records each request in _batchParts. DoSdataCall then
 * sends the feed and accepts only status 200.
 */
namespace Tool.Classes.Runtime
{
    using Argotic.Syndication;
    using Tool.Interfaces.Runtime;
    using Lanrinex;
    using System;
    using System.Xml;

    /// <summary>
    /// Wrapper for DTL
    /// </summary>
    public partial class BatchOperationWrapper
    {
        /// <summary>
        /// Generate SData batch
        /// </summary>
        private void GenerateSdataBatch()
        {
            SDataMessageBuilderReader sdmbr;
            _batchParts.Clear();

            foreach (BatchOperationInternalOperationContainer container in _internalOps)
            {
                ICanBeSentInABatch batchOperation = container.Operation as ICanBeSentInABatch;

                // Only HTTP operation wrappers add entries; changeset containers put nothing into
                // an SData batch.
                if (batchOperation is HttpOperationWrapper)
                {
                    HttpOperationWrapper operationWrapper = batchOperation as HttpOperationWrapper;

                    string mappedInput = this.performMapping(_xmlCallData, container.Mapping);
                    XmlNodeList nodes = this.GetCallXmlNodes(mappedInput);

                    int i = 0;
                    foreach (XmlNode node in nodes)
                    {
                        i++;
                        if (nodes.Count > 1)
                        {
                            _stepProgressUpdateHelper.UpdateStepProgressBatch(_parentOperationName, i, nodes.Count);
                        }

                        operationWrapper.LoadCallData(node.OuterXml, null, null, null);

                        string operation = string.Empty;
                        // The request type becomes the verb for the entry; types other than
                        // DELETE, GET, POST and PUT throw ArgumentException.
                        operation = requestTypeToString(operationWrapper.HttpOperation.Request.Type);

                        batchOperation.GenerateBatchMessage(false);

                        // Each entry carries the verb, the generated XML body, the boundary
                        // headers and that operation's own batch URL.
                        _sdataBatchBodyBuilder.Add(new AtomMessageBuilderXmlInput(operation, operationWrapper.BatchXmlBody, operationWrapper.BatchHttpBoundaryHeaders, operationWrapper.HttpOperation.BatchUrl));
                        _batchParts.Add(new BatchRequestInformation(batchOperation, container.NodeName));
                    }
                }
            }

            sdmbr = new SDataMessageBuilderReader();
            // This is a workaround because there is no way to easily transfer headers from the call to the entry builders in AtomMessageBuilderBody for batches
            _batchBody = sdmbr.InputsToAtomFeed(new AtomId(new Uri(_batchUrl)), _sdataBatchBodyBuilder);
        }

        /// <summary>
        /// Extract sdata output from the batch response
        /// </summary>
        private void ExtractSdataOutputs()
        {
            // The response is not split per part; the raw body becomes the output and no error XML
            // is set.
            _outputXml = _webClient.ResponseBodyString;
        }

        /// <summary>
        /// Change request type to string.
        /// </summary>
        /// <param name="type">The request type to convert.</param>
        /// <returns>A string representation of the request type.</returns>
        private static string requestTypeToString(HttpOperation.HttpOperationType type)
        {
            string operation;
            switch (type)
            {
                case HttpOperation.HttpOperationType.DELETE:
                    operation = "DELETE";
                    break;
                case HttpOperation.HttpOperationType.GET:
                    operation = "GET";
                    break;
                case HttpOperation.HttpOperationType.POST:
                    operation = "POST";
                    break;
                case HttpOperation.HttpOperationType.PUT:
                    operation = "PUT";
                    break;
                default:
                    throw new ArgumentException("Invalid operation type", "type");
            }
            return operation;
        }

        /// <summary>
        /// Do SData web service call
        /// </summary>
        private void DoSdataCall()
        {
            this.GenerateSdataBatch();

            _webClient.Url = _batchUrl;
            _webClient.RequestMessageType = "POST";
            _webClient.RequestMessageBodyString = _batchBody;
            // The body is a single Atom feed, not a multipart message, so no boundary is sent.
            _webClient.RequestHeaders["Content-Type"] = "application/atom+xml; type=feed";

            _webClient.ConnectionTimeoutSecs = GlobalSettings.Instance.ConnectionTimeout;
            this.SetWebClientAuthentication();

            // No exception handling here, so a failed send propagates without the per-operation
            // error XML the OData path builds.
            _webClient.SendMessage();

            if (_webClient.ExceptionRaised)
            {
                throw new solvelio.Exceptions.MultipleOperationException("Error occured when requesting data.", System.Runtime.InteropServices.Marshal.GetExceptionForHR(_webClient.ExceptionHresult));
            }

            // Any status other than 200 throws, with the status code included in the message.
            if (_webClient.ResponseStatusCode == 200)
            {
                this.ExtractSdataOutputs();
            }
            else
            {
                throw new solvelio.Exceptions.MultipleOperationException("Error occured when requesting data. Status code: " + _webClient.ResponseStatusCode, null);
            }
        }
    }
}
