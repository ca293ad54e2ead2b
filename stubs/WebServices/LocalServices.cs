// Local stand-in service for tries and tests: one HttpListener on http://127.0.0.1:<port>/ that serves the
// SOAP service, the plain HTTP resources, basic auth, OAuth 1.0/2.0, OData and SData from one in-memory Store.
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;

namespace WebServices
{
    public class LocalServices : IDisposable
    {
        private readonly HttpListener _listener = new HttpListener();
        private Thread _thread;
        private bool _stopped;

        public LocalServices(int port)
        {
            Port = port;
            Soap = new SoapService(this);
            Rest = new RestService(this);
            Auth = new AuthServices(this);
            OData = new ODataService(this);
            SData = new SDataService(this);
        }

        public int Port { get; }
        /// <summary>http://127.0.0.1:port/ (with the trailing slash).</summary>
        public string BaseUrl => "http://127.0.0.1:" + Port + "/";
        public Store Store { get; } = new Store();
        public SoapService Soap { get; }
        public RestService Rest { get; }
        public AuthServices Auth { get; }
        public ODataService OData { get; }
        public SDataService SData { get; }
        /// <summary>Raised for each call served, once it is answered (Server.exe prints its request headers).</summary>
        public event Action<Call> Served;

        /// <summary>Starts the services on a free loopback port (for tests); Dispose stops them.</summary>
        public static LocalServices StartOnFreePort()
        {
            for (int attempt = 0; ; attempt++)
            {
                var probe = new TcpListener(IPAddress.Loopback, 0);
                probe.Start();
                int port = ((IPEndPoint)probe.LocalEndpoint).Port;
                probe.Stop();
                var services = new LocalServices(port);
                try
                {
                    services.Start();
                    return services;
                }
                catch (HttpListenerException) when (attempt < 5)
                {
                    services.Dispose();
                }
            }
        }

        public void Start()
        {
            _listener.Prefixes.Add(BaseUrl);
            _listener.Start();
            _thread = new Thread(Loop) { IsBackground = true, Name = "LocalServices:" + Port };
            _thread.Start();
        }

        public void Stop()
        {
            if (_stopped) return;
            _stopped = true;
            if (_listener.IsListening) _listener.Stop();
            _listener.Close();
        }

        public void Dispose() => Stop();

        /// <summary>The endpoints, one a line (Server.exe prints them).</summary>
        public IEnumerable<string> Describe()
        {
            yield return "SOAP 1.1   " + Soap.Url + "   (WSDL: " + Soap.Url + "?wsdl)";
            yield return "HTTP       " + BaseUrl + "rest/customers[.json|.xml], rest/customers/{id}, rest/orders, rest/orders/{id}";
            yield return "basic auth " + BaseUrl + "secure/<any path above>, e.g. secure/soap/customers   (" + Auth.UserName + " / " + Auth.Password + ")";
            yield return "OAuth 2.0  " + BaseUrl + "oauth2/authorize, oauth2/token; bearer-protected: " + BaseUrl + "bearer/<any path>   (client " + Auth.ClientId + " / " + Auth.ClientSecret + ")";
            yield return "OAuth 1.0  " + BaseUrl + "oauth1/request_token, oauth1/authorize, oauth1/access_token; signed: " + BaseUrl + "oauth1/signed/<any path>   (consumer " + Auth.ConsumerKey + " / " + Auth.ConsumerSecret + ")";
            yield return "OData v2   " + OData.Root + "  ($metadata, Customers, Orders, $links, $batch)";
            yield return "SData      " + SData.Root + "  ($schema, customers, orders, $batch)";
        }

        private void Loop()
        {
            while (_listener.IsListening)
            {
                HttpListenerContext context;
                try { context = _listener.GetContext(); }
                catch (Exception) { return; }
                new Thread(() => Handle(context)) { IsBackground = true }.Start();
            }
        }

        private void Handle(HttpListenerContext context)
        {
            try
            {
                var request = context.Request;
                string body;
                using (var reader = new StreamReader(request.InputStream, request.ContentEncoding ?? Encoding.UTF8))
                    body = reader.ReadToEnd();
                var call = new Call(request.HttpMethod, request.Url, request.Headers, body);
                Run(call);
                var response = context.Response;
                response.StatusCode = call.Status;
                response.KeepAlive = false;
                foreach (var h in call.ResponseHeaders) response.AddHeader(h.Key, h.Value);
                var bytes = Encoding.UTF8.GetBytes(call.ResponseBody ?? string.Empty);
                if (call.ResponseBody != null) response.ContentType = call.ResponseType + (call.ResponseType.Contains("charset") ? "" : "; charset=utf-8");
                response.ContentLength64 = bytes.Length;
                response.OutputStream.Write(bytes, 0, bytes.Length);
                response.OutputStream.Close();
            }
            catch (Exception)
            {
                try { context.Response.StatusCode = 500; context.Response.Close(); } catch (Exception) { }
            }
        }

        /// <summary>Serves one call: 404 when no service answers it, 500 with the message when one fails.</summary>
        public void Run(Call call)
        {
            try
            {
                Dispatch(call, call.Path);
                if (!call.Answered) call.Text(404, "Not found: " + call.Path);
            }
            catch (Exception ex)
            {
                call.Text(500, ex.Message);
            }
            Served?.Invoke(call);
        }

        /// <summary>Routes a request by its path; the auth prefixes check the caller, then route the rest of the path.</summary>
        public void Dispatch(Call call, string path)
        {
            if (Starts(path, "/secure/")) { if (Auth.CheckBasic(call)) Dispatch(call, path.Substring(7)); }
            else if (Starts(path, "/bearer/")) { if (Auth.CheckBearer(call)) Dispatch(call, path.Substring(7)); }
            else if (Starts(path, "/oauth1/signed/")) { if (Auth.CheckOAuth1(call)) Dispatch(call, path.Substring(14)); }
            else if (Starts(path, "/soap/")) Soap.Handle(call, path);
            else if (Starts(path, "/rest/")) Rest.Handle(call, path.Substring(6));
            else if (Starts(path, "/oauth1/") || Starts(path, "/oauth2/")) Auth.Handle(call, path);
            else if (Starts(path, "/odata/") || path == "/odata") OData.Handle(call, path.Length > 7 ? path.Substring(7) : string.Empty);
            else if (Starts(path, "/sdata/") || path == "/sdata") SData.Handle(call, path.Length > 7 ? path.Substring(7) : string.Empty);
        }

        internal static bool Starts(string path, string prefix) => path.StartsWith(prefix, StringComparison.OrdinalIgnoreCase);
    }
}
