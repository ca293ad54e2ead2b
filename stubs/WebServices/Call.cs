// Local stand-in service for tries and tests: one HTTP exchange. The request is read once; the answer is kept
// here and written by LocalServices (so an OData $batch can run its parts as calls of their own).
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Web;

namespace WebServices
{
    public class Call
    {
        public Call(string method, Uri url, NameValueCollection headers, string body)
        {
            Method = method.ToUpperInvariant();
            Url = url;
            Headers = headers ?? new NameValueCollection();
            Body = body ?? string.Empty;
            Path = Uri.UnescapeDataString(url.AbsolutePath);
            Query = HttpUtility.ParseQueryString(url.Query);
        }

        public string Method { get; }
        public Uri Url { get; }
        public NameValueCollection Headers { get; }
        public string Path { get; }
        public NameValueCollection Query { get; }
        public string Body { get; }

        public bool Answered { get; private set; }
        public int Status { get; private set; }
        public string ResponseType { get; private set; }
        public string ResponseBody { get; private set; }
        public List<KeyValuePair<string, string>> ResponseHeaders { get; } = new List<KeyValuePair<string, string>>();

        public string Header(string name) => Headers[name];

        public string ContentType => (Header("Content-Type") ?? string.Empty).Split(';')[0].Trim().ToLowerInvariant();

        /// <summary>The body's form fields (application/x-www-form-urlencoded), else an empty collection.</summary>
        public NameValueCollection Form => ContentType == "application/x-www-form-urlencoded"
            ? HttpUtility.ParseQueryString(Body) : new NameValueCollection();

        /// <summary>Answers once; later answers are ignored. A null body sends no content.</summary>
        public void Reply(int status, string contentType, string body, params string[] headers)
        {
            if (Answered) return;
            Answered = true;
            Status = status;
            ResponseType = contentType;
            ResponseBody = body;
            for (int i = 0; i + 1 < headers.Length; i += 2)
                ResponseHeaders.Add(new KeyValuePair<string, string>(headers[i], headers[i + 1]));
        }

        public void Text(int status, string text, params string[] headers) => Reply(status, "text/plain", text, headers);
    }
}
