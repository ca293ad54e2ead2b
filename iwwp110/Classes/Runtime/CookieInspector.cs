/*
 * Cookies is the only state. Whatever is assigned before the first call is what the first request
 * sends, and afterwards a later request sends the most recent Set-Cookie value received.
 */
using System.ServiceModel;
using System.ServiceModel.Channels;
using System.ServiceModel.Dispatcher;
using System.Net;

namespace Tool.Classes.Runtime
{
    /// <summary>
    /// Sends the stored Cookie header on each request and replaces it with the Set-Cookie header of
    /// each HTTP reply that carries one.
    /// </summary>
    public class CookieInspector : IClientMessageInspector
    {
        public string Cookies { get; set; }
       
        public void AfterReceiveReply(ref System.ServiceModel.Channels.Message reply,
    object correlationState)
        {
            // Replies without an HTTP response property leave Cookies unchanged.
            if (reply.Properties.ContainsKey(HttpResponseMessageProperty.Name))
            {
                HttpResponseMessageProperty httpResponse = (HttpResponseMessageProperty)reply.Properties[HttpResponseMessageProperty.Name];
                // Overwritten only when the reply carries a Set-Cookie header.
                string setCookie = httpResponse.Headers[HttpResponseHeader.SetCookie];
                if (!string.IsNullOrEmpty(setCookie))
                {
                    Cookies = setCookie;
                }
            }
        }

        public object BeforeSendRequest(ref System.ServiceModel.Channels.Message request,
            IClientChannel channel)
        {
            HttpRequestMessageProperty httpRequest;
            // Reuses the request's HTTP property if present, otherwise adds one, so that the
            // header reaches the HTTP transport.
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
            // No correlation state is needed, since AfterReceiveReply reads only the reply.
            return null;
        }
    }
}
