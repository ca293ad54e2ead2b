/*
 * Builds one OData changeset body from a changeset design and turns the changeset's response back
 * into combined output and error XML. The constructor wraps each HTTP operation of the design in
 * an internal container. LoadCallData stores the call XML and resets the body.
 * GenerateBatchMessage maps that XML once per operation and writes one multipart part for each
 * resulting node. Each part is also recorded in _batchParts, in send order, and setBatchBody then
 * fills the Content-Type and Content-Length headers. Assigning BatchResponse splits the reply and
 * gives its parts, by position, to the recorded wrappers.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Xml;
using Lanrinex;
using Tool.Interfaces.Runtime;
using solvelio.Exceptions;

namespace Tool.Classes.Runtime
{
    public class ChangesetOperationWrapper : BatchOperationWrapper, ICanBeSentInABatch, IWebServiceOperationCall
    {
        /// <summary>
        /// Header names, used as keys in both boundary header dictionaries.
        /// </summary>
        private class BoundaryHeader
        {
            public const string CONTENT_TYPE = "Content-Type";
            public const string CONTENT_LENGTH = "Content-Length";
            public const string CONTENT_TRANSFER_ENCODING = "Content-Transfer-Encoding";
        }

        /// <summary>
        /// Holds "changeset_" plus the GUID; each part starts with "--" plus this value, and the
        /// body ends with "--" plus it plus "--".
        /// </summary>
        private string _changesetBoundary;
        private string _outputXml;
        private string _outputErrorXml;
        /// <summary>
        /// The GUID alone, which setBatchBody reuses to build the Content-Type header.
        /// </summary>
        private string _changesetBoundaryValue = string.Empty;
        /// <summary>
        /// Starts with empty placeholders; ParseChangesetResponse replaces it with the headers
        /// parsed from the response's first line.
        /// </summary>
        private Dictionary<string, string> _batchHttpBoundaryHeaders;
        private string _cookies;
        private string _xmlCallData;
        /// <summary>
        /// The first HTTP operation met in the design; its project supplies ConnectionConstants.
        /// </summary>
        private HttpOperation _firstHttpOperation;

        /// <summary>
        /// Collects the parts across AddChangesetPart calls and is replaced only in LoadCallData.
        /// </summary>
        private StringWriter _batchBodyBuilder = new StringWriter();

        protected ChangeSetDesign _changeSetDesign;
        public Dictionary<string, string> BatchHttpBoundaryHeaders { get { return _batchHttpBoundaryHeaders; } }
        /// <summary>
        /// Built from _batchBoundaryHeaders, not from BatchHttpBoundaryHeaders.
        /// </summary>
        public string BatchHttpBoundaryHeadersString { get { return boundaryHeadersAsString(); } }
        public string BatchHttpBody { get { return _batchBody; } }
        public string BatchXmlBody { get { throw new NotSupportedException(); } }

        /// <summary>
        /// Parses as soon as it is assigned; the results are read through OutputXml and ErrorXml.
        /// </summary>
        public string BatchResponse { set { ParseChangesetResponse(value); } }

        public ChangesetOperationWrapper(ChangeSetDesign changesetDesign, Lanrinex.Lanrinex thisWebServiceConfiguration, StepProgressUpdateHelper stepProgressUpdateHelper, solvelio.Interfaces.IWebServiceNamespaceResolverFactory resolverFactory)
            : base(resolverFactory)
        {
            _changeSetDesign = changesetDesign;

            _internalOps = new List<BatchOperationInternalOperationContainer>();

            SetupBatchBoundaryHeaders();

            foreach (var seq in changesetDesign.Sequence)
            {
                // Entries that are not OperationDesign, or whose looked-up operation is not an
                // HttpOperation, get no container and add no part.
                if (seq is OperationDesign)
	            {
		            var currentSeq = seq as OperationDesign;
		            var actualOperation = LanrinexRuntimeUtils.LookupOperationFromId(seq.GUID, thisWebServiceConfiguration);
		
		            if (actualOperation is HttpOperation)
		            {
			            var op1 = new BatchOperationInternalOperationContainer(new HttpOperationWrapper((HttpOperation)actualOperation,thisWebServiceConfiguration, resolverFactory),
				            currentSeq.Operation.Name, currentSeq.MappingXML, currentSeq.AlternativeOutputSchemaRootNodeName);

			            var op2 = new BatchOperationInternalOperationContainer(new HttpOperationWrapper((HttpOperation)actualOperation,seq.Project, resolverFactory),
				            currentSeq.Operation.Name, currentSeq.MappingXML, currentSeq.AlternativeOutputSchemaRootNodeName);

                        // Containers keep the design's order, which fixes the order of parts in
                        // the body and in _batchParts.
                        _internalOps.Add(op2);
                        if (_firstHttpOperation == null)
                        {
                            _firstHttpOperation = (HttpOperation)actualOperation;
                        }
		            }
                }
            }

            _batchType = BatchType.Odata;
            // Each wrapper draws a new GUID, so each changeset gets its own boundary.
            _changesetBoundaryValue = Guid.NewGuid().ToString();

            _changesetBoundary = "changeset_" + _changesetBoundaryValue;
            _stepProgressUpdateHelper = stepProgressUpdateHelper;
        }

        private void SetupBatchBoundaryHeaders()
        {
            _batchHttpBoundaryHeaders = new Dictionary<string, string>();
            // Empty values until setBatchBody fills the batch headers once the body exists.
            _batchHttpBoundaryHeaders.Add(BoundaryHeader.CONTENT_LENGTH,"");
            _batchHttpBoundaryHeaders.Add(BoundaryHeader.CONTENT_TYPE,"");

            _batchBoundaryHeaders = new Dictionary<string, string>();
            _batchBoundaryHeaders.Add(BoundaryHeader.CONTENT_LENGTH,"");
            _batchBoundaryHeaders.Add(BoundaryHeader.CONTENT_TYPE,"");
        }

        /// <summary>
        /// Each part declares itself as application/http and takes its transfer encoding from the
        /// inner operation; if that key is missing, the indexer throws KeyNotFoundException.
        /// </summary>
        private string GetHttpHeadersString(ICanBeSentInABatch operation)
        {
            var httpHeaders = "Content-Type:application/http" + "\r\n";
            httpHeaders += "Content-Transfer-Encoding:" + operation.BatchHttpBoundaryHeaders["Content-Transfer-Encoding"] + "\r\n";

            return httpHeaders;
        }

        /// <summary>
        /// Only the call XML is stored; the stream, content type and cookies are not kept. A new
        /// builder is needed before GenerateBatchMessage, because GenerateBatchMessage only
        /// appends.
        /// </summary>
        public void LoadCallData(string xmlCallData, Stream documentStream, string documentContentType, string cookies)
        {
            _xmlCallData = xmlCallData;

            _batchBodyBuilder = new StringWriter();

            if (_batchParts != null)
            {
                _batchParts.Clear();
            }
        }

        public string OutputXml { get { return _outputXml; } }
        public string ErrorXml { get { return _outputErrorXml; } }
        public override string Cookies { get { throw new NotImplementedException(); } }
        public Stream OutputDocumentStream { get { throw new NotImplementedException(); } }
        public string OutputDocumentContentType { get { throw new NotImplementedException(); } }
        public Dictionary<string, string> ConnectionConstants { get { return GetConnectionConstants(); } }

        /// <summary>
        /// Returns an empty dictionary when there are no internal operations or no HTTP operation.
        /// When names repeat, the first constant wins.
        /// </summary>
        private Dictionary<string, string> GetConnectionConstants()
        {
            var constants = new Dictionary<string, string>();

            if (_internalOps == null || _internalOps.Count == 0)
            {
                return constants;
            }

            var httpOperation = _firstHttpOperation;

            if (httpOperation != null)
            {
                foreach (ExportParameter constant in httpOperation.Project.Constants)
                {
                    if (!constants.ContainsKey(constant.Name))
                    {
                        constants.Add(constant.Name, constant.Value);
                    }
                    
                }   
            }

            return constants;
        }

        public void GenerateBatchMessage(bool isInChangeSet)
        {
            _batchParts.Clear();

            foreach (var internalOp in _internalOps)
            {
                var thisOperation = internalOp.Operation;
     
                if (thisOperation is HttpOperationWrapper)
                {
                    // The mapping turns the whole call XML into this operation's input; each node
                    // returned by GetCallXmlNodes becomes one request in the changeset.
                    var thisCallSubXml = performMapping(_xmlCallData, internalOp.Mapping);

                    var nodeList = GetCallXmlNodes(thisCallSubXml);
                    var count = 0;
                    foreach (XmlNode xmlNode in nodeList)
                    {
                        count++;
                        // Progress is reported only for several nodes; with 3 nodes the updates
                        // are 1 of 3, 2 of 3, then 3 of 3.
                        if (nodeList.Count > 1)
                        {
                            _stepProgressUpdateHelper.UpdateStepProgressBatch(_parentOperationName, count, nodeList.Count);
                        }
                        ((IWebServiceOperationCall)thisOperation).LoadCallData(xmlNode.OuterXml,null,null,null);
                        thisOperation.GenerateBatchMessage(true);

                        AddChangesetPart(thisOperation);
                        _batchParts.Add(new BatchRequestInformation(thisOperation, internalOp.NodeName));
                        
                    }
                }

            }

            // Closing delimiter, written without a trailing newline; for example
            // "--changeset_<guid>--".
            _batchBodyBuilder.Write(string.Format("--{0}--", _changesetBoundary));

            setBatchBody(_batchBodyBuilder.ToString());
        }

        /// <summary>
        /// A part is the delimiter line, then the header lines. The header text ends in CRLF, so
        /// WriteLine leaves a blank line before the inner body, which is followed by a line break.
        /// </summary>
        private void AddChangesetPart(ICanBeSentInABatch changesetOperation)
        {
            _batchBodyBuilder.WriteLine(string.Format("--{0}", _changesetBoundary));
            _batchBodyBuilder.WriteLine(GetHttpHeadersString(changesetOperation));
            _batchBodyBuilder.Write(changesetOperation.BatchHttpBody);
            _batchBodyBuilder.WriteLine("");
        }

        private string boundaryHeadersAsString()
        {
            StringBuilder builder = new StringBuilder();
            foreach (var boundaryHeader in _batchBoundaryHeaders)
            {
                // Each header ends in a bare "\n", not CRLF.
                builder.Append(string.Format("{0}: {1}\n", boundaryHeader.Key, boundaryHeader.Value));
            }
            return builder.ToString();
        }

        private void ParseChangesetResponse(string changesetMessage)
        {
            _outputXml = "<changeset>";
            _outputErrorXml = "<changeset>";

            // Splits at the first CRLF only; for example, "Content-Type: multipart/mixed;
            // boundary=b\r\n\r\n--b..." gives the header line and everything after it.
            var responseArr = changesetMessage.Split(new[] {"\r\n"}, 2, StringSplitOptions.RemoveEmptyEntries);

            _batchHttpBoundaryHeaders = HttpUtilities.ParseHttpHeaders(responseArr[0]);
                                                
            // The boundary comes from the first line, so the response must begin with its
            // Content-Type header.
            string boundary = HttpUtilities.GetBoundaryFromMultipartMixedContentTypeHeader(GetContentType(responseArr[0]));

            // A failed changeset is answered with the failed request's part alone, without a
            // boundary, and nothing of it is kept: that part is the changeset's error, and it has
            // no output.
            if (string.IsNullOrEmpty(boundary))
            {
                _batchParts[0].Wrapper.BatchResponse = changesetMessage;
                // On this path OutputXml is empty rather than an empty changeset element.
                _outputXml = string.Empty;
                _outputErrorXml += XmlUtilities.ChangeNodeName(((IWebServiceOperationCall)_batchParts[0].Wrapper).ErrorXml, _batchParts[0].NodeName) + "</changeset>";
                return;
            }
            var boundaryString = new string[] { "--" + boundary };

            // The text before the first delimiter and the text after the last one are also
            // elements. For example, "x--b A--b B--b--" gives ["x", " A", " B", "--"], and
            // StripFirstAndLast leaves [" A", " B"].
            var responseParts = responseArr[1].Split(boundaryString, StringSplitOptions.None);

            responseParts = StripFirstAndLast(responseParts);

            // Each part answers the request of the same place, as a batch's parts do.
            for (int i = 0; i < responseParts.Length; i++)
            {
                IWebServiceOperationCall block = (IWebServiceOperationCall)_batchParts[i].Wrapper;
                _batchParts[i].Wrapper.BatchResponse = responseParts[i];
                // A part adds its output if it has any, and otherwise its error. A part with
                // neither adds nothing, but both wrappers are still closed.
                if (!string.IsNullOrEmpty(block.OutputXml))
                {
                    _outputXml += XmlUtilities.ChangeNodeName(block.OutputXml, _batchParts[i].NodeName);
                }
                else if (!string.IsNullOrEmpty(block.ErrorXml))
                {
                    _outputErrorXml += XmlUtilities.ChangeNodeName(block.ErrorXml, _batchParts[i].NodeName);
                }
            }

            _outputXml += "</changeset>";
            _outputErrorXml += "</changeset>";
        }

        private string GetContentType(string contentLine)
        {
            // Returns the text between the first and second colon, trimmed; for example,
            // "Content-Type: multipart/mixed; boundary=b" gives "multipart/mixed; boundary=b".
            var lineParts = contentLine.Split(':');
            return lineParts[1].Trim();
        }

        
        private void setBatchBody(string batchBody)
        {
            _batchBody = batchBody;
            _batchBoundaryHeaders[BoundaryHeader.CONTENT_TYPE] = string.Format("multipart/mixed; boundary=changeset_{0}", _changesetBoundaryValue);
            // The body's character count plus two; a 100-character body gives "102".
            _batchBoundaryHeaders[BoundaryHeader.CONTENT_LENGTH] = (_batchBody.Length + 2).ToString();
        }

    }
}
