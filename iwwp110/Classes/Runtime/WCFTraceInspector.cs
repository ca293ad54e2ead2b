/*
 * Hooks into a WCF client's send and receive path. Each call replaces the stored text, so the two
 * properties describe only the latest exchange. ResponseString stays null until a reply has
 * arrived.
 */
using System.ServiceModel.Dispatcher;
using System.ServiceModel.Channels;
using System.ServiceModel;

namespace Tool.Classes.Runtime
{
    /// <summary>
    /// The messages go to the tracer; the last request and reply are also kept as text.
    /// </summary>
    internal class WCFTraceInspector : IClientMessageInspector
    {
        private string _requestString;
        private string _responseString;

        public string RequestString
        {
            get
            {
                return _requestString;
            }
        }

        public string ResponseString
        {
            get
            {
                return _responseString;
            }
        }

        public void AfterReceiveReply(ref Message reply, object correlationState)
        {
            _responseString = reply.ToString();
            WebServiceRuntimeTracer.Tracer.SaveTraceData(string.Format("Reply SOAP message: {0}", _responseString));
        }

        public object BeforeSendRequest(ref Message request, IClientChannel channel)
        {
            _requestString = request.ToString();
            WebServiceRuntimeTracer.Tracer.SaveTraceData(string.Format("Request SOAP message: {0}", _requestString));
            // Null is the correlation state WCF hands back to AfterReceiveReply, which does not
            // use it.
            return null;
        }
    }
}
