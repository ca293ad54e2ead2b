/*
 * Carries the HTTP method, input XML, request headers and URL of one request. They are fixed at
 * construction and exposed only through getters.
 */
using System.Collections.Generic;
using Tool.Interfaces.Runtime;

namespace Tool.Classes.Runtime
{
    public class AtomMessageBuilderXmlInput : IAtomMessageBuilderXmlInput
    {
        string _httpMethod;
        string _inputXml;
        Dictionary<string, string> _requestHeaders;
	    string _url;

        public string HttpMethod
        {
            get
            {
                return _httpMethod;
            }
        }

        public string InputXml
        {
            get
            {
                return _inputXml;
            }
        }

        public Dictionary<string, string> RequestHeaders
        {
            get
            {
                return _requestHeaders;
            }
        }
        public string Url
        {
            get
            {
                return _url;
            }
        }

        public AtomMessageBuilderXmlInput(string httpMethod, string inputXml, Dictionary<string, string> requestHeaders, string url)
        {
            _httpMethod = httpMethod;
            _inputXml = inputXml;
            // The headers dictionary is stored by reference, so changes the caller makes to it
            // after construction show through RequestHeaders.
            _requestHeaders = requestHeaders;
	        _url = url;
        }
    }
}
