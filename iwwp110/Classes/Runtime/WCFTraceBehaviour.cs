using System.ServiceModel.Channels;
using System.ServiceModel.Description;
using System.ServiceModel.Dispatcher;

namespace Tool.Classes.Runtime
{
    /// <summary>
    /// Attaches a WCFTraceInspector to a WCF client, so that the SOAP messages go to the tracer and the last
    /// reply can be read back as text.
    /// </summary>
    public class WCFTraceBehaviour : IEndpointBehavior
    {
        WCFTraceInspector _traceInspector = new WCFTraceInspector();

        public string ResponseString
        {
            get { return _traceInspector.ResponseString; }
        }

        public void AddBindingParameters(ServiceEndpoint endpoint, BindingParameterCollection bindingParameters)
        {
        }

        public void ApplyClientBehavior(ServiceEndpoint endpoint, ClientRuntime clientRuntime)
        {
            clientRuntime.MessageInspectors.Add(_traceInspector);
        }

        public void ApplyDispatchBehavior(ServiceEndpoint endpoint, EndpointDispatcher endpointDispatcher)
        {
        }

        public void Validate(ServiceEndpoint endpoint)
        {
        }
    }
}
