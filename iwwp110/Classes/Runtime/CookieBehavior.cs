/*
 * Attaches one cookie inspector to a WCF client runtime so that a cookie string is sent with
 * requests and updated from replies. Cookies reads and writes the inspector's value directly, so
 * after calls it shows the latest Set-Cookie value. The behavior's other interface members do
 * nothing.
 */
using System.ServiceModel.Channels;
using System.ServiceModel.Dispatcher;
using System.Web.Services.Protocols;
using System.ServiceModel.Description;

namespace Tool.Classes.Runtime
{
    public class CookieBehavior : IEndpointBehavior
    {
        /// <summary>
        /// One inspector per behavior; each client runtime this behavior is applied to shares it
        /// and its cookie string.
        /// </summary>
        CookieInspector _cookieInspector = new CookieInspector();

        public string Cookies
        {
            get { return _cookieInspector.Cookies; }
            set { _cookieInspector.Cookies = value; }
        }

        public CookieBehavior(string cookies)
        {
            Cookies = cookies;
        }

        public void AddBindingParameters(System.ServiceModel.Description.ServiceEndpoint endpoint, System.ServiceModel.Channels.BindingParameterCollection bindingParameters)
        {
        }

        public void ApplyClientBehavior(System.ServiceModel.Description.ServiceEndpoint endpoint, System.ServiceModel.Dispatcher.ClientRuntime clientRuntime)
        {
            clientRuntime.MessageInspectors.Add(_cookieInspector);
        }

        public void ApplyDispatchBehavior(System.ServiceModel.Description.ServiceEndpoint endpoint, System.ServiceModel.Dispatcher.EndpointDispatcher endpointDispatcher)
        {
        }

        public void Validate(System.ServiceModel.Description.ServiceEndpoint endpoint)
        {
        }
    }
}
