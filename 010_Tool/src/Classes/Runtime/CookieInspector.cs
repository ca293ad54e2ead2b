using System.ServiceModel;
using System.ServiceModel.Channels;
using System.ServiceModel.Dispatcher;
using System.Net;

namespace Tool.Classes.Runtime
{
    /// <summary>
    /// Sends the stored Cookie header on each request and replaces it with the Set-Cookie header of
    /// each HTTP reply.
    /// </summary>
    public class CookieInspector : IClientMessageInspector
    {
        public string Cookies { get; set; }
       
        public void AfterReceiveReply(ref System.ServiceModel.Channels.Message reply,
    object correlationState)
        {
            if (reply.Properties.ContainsKey(HttpResponseMessageProperty.Name))
            {
                HttpResponseMessageProperty httpResponse = (HttpResponseMessageProperty)reply.Properties[HttpResponseMessageProperty.Name];
                // Overwritten even when the reply has no Set-Cookie header, in which case the
                // value becomes null.
                Cookies = httpResponse.Headers[HttpResponseHeader.SetCookie];
            }
        }

        public object BeforeSendRequest(ref System.ServiceModel.Channels.Message request,
            IClientChannel channel)
        {
            HttpRequestMessageProperty httpRequest;
            // Reuses an existing HTTP request property so headers set elsewhere are kept;
            // otherwise it creates one.
            if (request.Properties.ContainsKey(HttpRequestMessageProperty.Name))
            {
                httpRequest = (HttpRequestMessageProperty)request.Properties[HttpRequestMessageProperty.Name];
            }
            else
            {
                httpRequest = new HttpRequestMessageProperty();
                request.Properties.Add(HttpRequestMessageProperty.Name, httpRequest);
            }
            httpRequest.Headers.Add(HttpRequestHeader.Cookie, Cookies);
            return null;
        }
    }
}
