/*
 * Sends all of the batch's internal operations as one OData multipart/mixed POST and splits the
 * reply back into per-operation output and error XML. GenerateOdataBatch writes one body part per
 * request into _odataBatchBodyBuilder and records a matching BatchRequestInformation in
 * _batchParts in the same order. ExtractOdataOutputs depends on that order, pairing the n-th
 * response part with the n-th recorded request. The writer is not reset here; only LoadCallData
 * replaces it, so each call needs a fresh LoadCallData first or old parts stay in the body.
 */
namespace Tool.Classes.Runtime
{
    using System;

    using solvelio.Exceptions;
    using Argotic;

    using Tool.Interfaces.Runtime;

    using Lanrinex;
    using System.Xml;

    /// <summary>
    /// Wrapper for DTL - ODATA Bits
    /// </summary>
    public partial class BatchOperationWrapper
    {
        /// <summary>
        /// Add a ODATA batch part into the ODATA batch builder
        /// </summary>
        /// <param name="batchOperation">The batch sendable operation</param>
        private void AddODataBatchPart(ICanBeSentInABatch batchOperation)
        {
            // Each part is the delimiter line "--batch_<guid>", the part's header line, its body,
            // and a blank line ending the part.
            _odataBatchBodyBuilder.WriteLine(string.Format("--{0}", _batchBoundary));
            _odataBatchBodyBuilder.WriteLine(batchOperation.BatchHttpBoundaryHeadersString);
            _odataBatchBodyBuilder.Write(batchOperation.BatchHttpBody);
            _odataBatchBodyBuilder.WriteLine(string.Empty);
        }

        /// <summary>
        /// Generate OData batch
        /// </summary>
        private void GenerateOdataBatch()
        {
            // Cleared so that part indices start at zero and line up with the response parts
            // counted later.
            _batchParts.Clear();

            foreach (BatchOperationInternalOperationContainer container in _internalOps)
            {
                // A container whose operation does not implement the interface yields null,
                // matches neither branch, and adds no part.
                ICanBeSentInABatch batchOperation = container.Operation as ICanBeSentInABatch;

                if (batchOperation is ChangesetOperationWrapper)
                {
                    (batchOperation as ChangesetOperationWrapper).LoadCallData(_xmlCallData, null, null, null);

                    // A changeset takes the whole unmapped call data and yields exactly one part.
                    batchOperation.GenerateBatchMessage(false);

                    this.AddODataBatchPart(batchOperation);

                    _batchParts.Add(new BatchRequestInformation(batchOperation, container.NodeName));
                }
                else if (batchOperation is HttpOperationWrapper)
                {
                    HttpOperationWrapper operationWrapper = batchOperation as HttpOperationWrapper;

                    // The operation's mapping is applied, then each child of the result's root
                    // becomes its own request; a root with three children gives three parts, with
                    // progress shown as 1/3, 2/3, 3/3, while a single child reports no progress.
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

                        // The same wrapper is loaded again for each node, so its message is
                        // written out before the next node replaces its data; _batchParts then
                        // holds that one wrapper once per node.
                        operationWrapper.LoadCallData(node.OuterXml, null, null, null);

                        batchOperation.GenerateBatchMessage(false);

                        this.AddODataBatchPart(batchOperation);

                        _batchParts.Add(new BatchRequestInformation(batchOperation, container.NodeName));
                    }
                }
            }

            // The closing delimiter "--boundary--" ends the multipart body.
            _odataBatchBodyBuilder.Write(string.Format("--{0}--", _batchBoundary));

            _batchBody = _odataBatchBodyBuilder.ToString();
        }

        /// <summary>
        /// Do ODATA web service call
        /// </summary>
        private void DoOdataCall()
        {
            this.GenerateOdataBatch();

            try
            {
                _webClient.Url = _batchUrl;
                _webClient.RequestMessageType = "POST";
                _webClient.RequestMessageBodyString = _batchBody;
                // The boundary in this header is what lets the server tell the parts apart.
                _webClient.RequestHeaders["Content-Type"] = string.Format("multipart/mixed; boundary={0}", _batchBoundary);

                _webClient.ConnectionTimeoutSecs = GlobalSettings.Instance.ConnectionTimeout;

                this.SetWebClientAuthentication();

                _webClient.SendMessage();
            }
            catch (solvelio.Exceptions.WebServiceCallFailedException ex)
            {
                // A status of zero means no response arrived, so a communication error entry is
                // built for every container before the exception is rethrown.
                if (_webClient.ResponseStatusCode == 0) // Failed to send message, so create batch output
                {
                    this.GenerateBatchCallFailErrorOutput(ex.Message);
                }
                // rethrow the exception, it will get caught in the transaction.
                throw ex;
            }

            // A failure the client flags without throwing is turned into an exception from its
            // HRESULT.
            if (_webClient.ExceptionRaised)
            {
                throw new solvelio.Exceptions.MultipleOperationException("Error occured when requesting data.", System.Runtime.InteropServices.Marshal.GetExceptionForHR(_webClient.ExceptionHresult));
            }

            // Only 202 leads to parsing; any other status leaves the output and error XML
            // unchanged, which is null right after LoadCallData.
            if (_webClient.ResponseStatusCode == 202)
            {
                this.ExtractOdataOutputs();
            }
        }

        /// <summary>
        /// Generate batch call fail error output information
        /// </summary>
        /// <param name="message">The message to output</param>
        private void GenerateBatchCallFailErrorOutput(string message)
        {
            // Changesets have a null operation name, so they use the "changeset" constant as their
            // element name.
            _errorXml = "<batch>";

            foreach (BatchOperationInternalOperationContainer container in _internalOps)
            {
                // The name used here is the container's operation name, or "changeset" for
                // changesets, which have no operation name, as their output is named.
                _errorXml += this.GetOperationCallFailErrorOutput(container.OperationName ?? CHANGESET, message);
            }

            _errorXml += "</batch>";
        }

        /// <summary>
        /// Generate batch call fail error output information
        /// </summary>
        /// <param name="operationName">The operation name</param>
        /// <param name="message">The message to output</param>
        /// <returns>Error call fail output</returns>
        private string GetOperationCallFailErrorOutput(string operationName, string message)
        {
            XmlDocument doc = new XmlDocument();

            // The result has the shape <name><ErrorData><ErrorInformation> with HTTPCode
            // "CommunicationError" and HTTPDescription set to the message.
            XmlNode operationErrorInformation = doc
                .AppendChild(doc.CreateElement(operationName))
                .AppendChild(doc.CreateElement("ErrorData"))
                .AppendChild(doc.CreateElement("ErrorInformation"));
            
            operationErrorInformation.AppendChild(doc.CreateElement("HTTPCode")).InnerText = "CommunicationError";
            operationErrorInformation.AppendChild(doc.CreateElement("HTTPDescription")).InnerText = message;

            return doc.OuterXml;
        }
        
        /// <summary>
        /// Extract ODATA output from the batch response
        /// </summary>
        private void ExtractOdataOutputs()
        {
            // The response picks its own boundary, which is read from its Content-Type and need
            // not equal the request's.
            string boundary = HttpUtilities.GetBoundaryFromMultipartMixedContentTypeHeader(_webClient.ResponseHeaders["Content-Type"]);

            _errorXml = "<batch>";
            _outputXml = "<batch>";

            if (string.IsNullOrEmpty(boundary))
            {
                throw new MultipleOperationException("Boundary is empty.");
            }

            string[] boundaryParms = new string[] { "--" + boundary };
            // Splitting on "--boundary" gives the preamble first and the trailing "--" of the
            // closing delimiter last; for two responses that is four pieces, and two remain after
            // stripping.
            string[] parts = _webClient.ResponseBodyString.Split(boundaryParms, StringSplitOptions.None);

            // Remove the first and last parts
            parts = this.StripFirstAndLast(parts);

            // If the batch request data and the response data differ in length, something has gone wrong with the request
            if (_batchParts.Count != parts.Length)
            {
                // Without a one-to-one match, responses could not be paired with the requests that
                // produced them.
                throw new MultipleOperationException("Parts returned don't match requested parts");
            }

            // Append the returned data into the respective properties
            for (int i = 0; i < parts.Length; i++)
            {
                ICanBeSentInABatch block = _batchParts[i].Wrapper;
                string blockNodeName = _batchParts[i].NodeName;
                // The result is read right after the response is assigned, because one wrapper can
                // appear at several indices and the next assignment overwrites it.
                block.BatchResponse = parts[i];

                if (block is ChangesetOperationWrapper)
                {
                    if (!string.IsNullOrEmpty((block as IWebServiceOperationCall).OutputXml))
                    {
                        // Output is used when present and error only otherwise, in each case
                        // renamed to the node name recorded for that request.
                        _outputXml += XmlUtilities.ChangeNodeName((block as IWebServiceOperationCall).OutputXml, blockNodeName);
                    }
                    else if (!string.IsNullOrEmpty((block as IWebServiceOperationCall).ErrorXml))
                    {
                        _errorXml += XmlUtilities.ChangeNodeName((block as IWebServiceOperationCall).ErrorXml, blockNodeName);
                    }
                }
                else if (block != null)
                {
                    if (!string.IsNullOrEmpty((block as IWebServiceOperationCall).OutputXml))
                    {
                        _outputXml += XmlUtilities.ChangeNodeName((block as IWebServiceOperationCall).OutputXml, blockNodeName);
                    }
                    else if (!string.IsNullOrEmpty((block as IWebServiceOperationCall).ErrorXml))
                    {
                        _errorXml += XmlUtilities.ChangeNodeName((block as IWebServiceOperationCall).ErrorXml, blockNodeName);
                    }
                }
            }

            _errorXml += "</batch>";
            _outputXml += "</batch>";
        }
    }
}
