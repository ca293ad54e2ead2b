/*
 * An operation call that exposes batch-part headers, HTTP and XML bodies, and a write-only
 * BatchResponse property.
 */
using System.Collections.Generic;

namespace Tool.Interfaces.Runtime
{
    public interface ICanBeSentInABatch : IWebServiceOperationCall
    {
		Dictionary<string, string> BatchHttpBoundaryHeaders { get; }
		string BatchHttpBoundaryHeadersString { get; }
		string BatchHttpBody { get; }
		string BatchXmlBody { get; }

		string BatchResponse { set; }

		void GenerateBatchMessage(bool isInChangeSet);
    }    
}
