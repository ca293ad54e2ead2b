/*
 * Holds the inputs for building a request's authorization: consumer key and secret, token and
 * token secret, signature method name, and the request's URL, HTTP method and query parameters.
 * OAuth2Helper reads only Token.
 */
using System.Collections.Generic;


namespace Tool.Classes.Runtime
{
    class AuthorizationData
    {
        public string Key
        {
            get;
            set;
        }

        public string Token
        {
            get;
            set;
        }

        public string TokenSecret
        {
            get;
            set;
        }

        public string ConsumerSecret
        {
            get;
            set;
        }

        public string SignatureMethod
        {
            get;
            set;
        }

        public string Url
        {
            get;
            set;
        }

        public string HttpMethod
        {
            get;
            set;
        }

        /// <summary>
        /// Stays null unless a caller assigns a dictionary, because no instance is created here.
        /// </summary>
        public Dictionary<string, string> QueryParameters
        {
            get;
            set;
        }
    }
}
