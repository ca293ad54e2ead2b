using System.ServiceModel.Dispatcher;
using System.ServiceModel.Channels;
using System.ServiceModel;

namespace Tool.Classes.Runtime
{
    /// <summary>
    /// The captured string properties are never set here, so they stay null; the messages go only
    /// to the tracer.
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
            // Message.ToString renders the message without consuming the body, so the reply can
            // still be read afterwards.
            WebServiceRuntimeTracer.Tracer.SaveTraceData(string.Format("Reply SOAP message: {0}", reply.ToString()));
        }

        public object BeforeSendRequest(ref Message request, IClientChannel channel)
        {
            WebServiceRuntimeTracer.Tracer.SaveTraceData(string.Format("Request SOAP message: {0}", request.ToString()));
            // No correlation state is needed since the reply is traced on its own.
            return null;
        }
    }
}
