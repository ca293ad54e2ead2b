/*
 * Read-only holder for one request's HTTP method, input XML, headers and URL, all set by the
 * constructor; InputsToAtomFeed reads only the method and the XML.
 */
using Tool.Interfaces.Runtime;
using System.Collections.Generic;

namespace Tool.Classes.Runtime
{
    public class AtomMessageBuilderXmlInput : IAtomMessageBuilderXmlInput
	{
		private string _httpMethod;
		public string HttpMethod
		{
			get { return _httpMethod; }
		}

		private string _inputXml;
		public string InputXml
		{
			get { return _inputXml;}
		}

		private Dictionary<string, string> _requestHeaders;
		public Dictionary<string, string> RequestHeaders
		{
			get { return _requestHeaders; }
		}

		private string _url;
		public string Url
		{
			get { return _url; }
		}

		public AtomMessageBuilderXmlInput(string httpMethod, string inputXml, Dictionary<string,string> requestHeaders, string url)
		{
			_httpMethod = httpMethod;
			_inputXml = inputXml;
			_requestHeaders = requestHeaders;
			_url = url;
		}
	}
}
