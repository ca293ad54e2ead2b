using System.ServiceModel.Channels;
using System.ServiceModel.Description;
using System.ServiceModel.Dispatcher;

namespace Tool.Classes.Runtime
{
    /// <summary>
    /// Endpoint behaviour that WebServiceAssemblyWrapper adds to each new WCF client before its credentials
    /// are set. The client's messages keep the XML format that the generated proxy gives them, so the
    /// behaviour changes neither the binding nor the client runtime.
    /// </summary>
    public class FormatXMLBehaviour : IEndpointBehavior
    {
        public void AddBindingParameters(ServiceEndpoint endpoint, BindingParameterCollection bindingParameters)
        {
        }

        public void ApplyClientBehavior(ServiceEndpoint endpoint, ClientRuntime clientRuntime)
        {
        }

        public void ApplyDispatchBehavior(ServiceEndpoint endpoint, EndpointDispatcher endpointDispatcher)
        {
        }

        public void Validate(ServiceEndpoint endpoint)
        {
        }
    }
}
