namespace Tool.Parsers
{
	using Enums;
	using dratedor6;
	using System;
	using System.IO;
	using System.Linq;
	using System.Net;
	using System.Net.Security;
	using System.Security.Cryptography.X509Certificates;
	using System.Text;
	using System.Web.Services.Description;
	using System.Xml;
	using solvelio;
	using solvelio.Interfaces.Parsers;
	using solvelio.Interfaces.Runtime;
	using solvelio.Exceptions;

	public abstract class Parser : ICertificateSupport
	{
		public const string NO_AUTHORIZATION = "NO AUTHORIZATION";
		public const string TRANSPARENT_AUTHORIZATION = "TRANSPARENT AUTHORIZATION";
		public const string USERDEFINED_AUTHORIZATION = "USER DEFINED AUTHORIZATION";

		public bool RequiresAuthorization { get; set; }
		public ICredentials Credentials { get; set; }

		public HttpStatusCode ResponseStatusCode { get; set; }

		public bool RequiresClientCertificate { get; set; }
		public string Response { get; set; }

		protected string _servicePath;
		protected string _serviceName;
		protected bool _isLocalSource;
		protected Lanrinex.Lanrinex _lanrinex;
		protected WebException _lastException;

		public Parser(string serviceDescriptionPath, bool isLocalSource, Lanrinex.Lanrinex lanrinex)
		{
			this._lanrinex = lanrinex;
			this._isLocalSource = isLocalSource;
			if (!string.IsNullOrEmpty(serviceDescriptionPath))
			{
				serviceDescriptionPath = serviceDescriptionPath.Trim();
			}
			if (!this._isLocalSource && !string.IsNullOrEmpty(serviceDescriptionPath) && !serviceDescriptionPath.EndsWith("/") && serviceDescriptionPath != string.Empty)
			{
				serviceDescriptionPath += "/";
			}
			this._servicePath = serviceDescriptionPath;
		}

		public abstract void Parse();

		#region "Schema Loading"
		public string GetSchemaFromUrl(string url)
		{
			string returnValue = string.Empty;

			this._lastException = null;

			try
			{
				// Swaps the global certificate callback for the duration of the request, so
				// concurrent requests in the process are affected.
				var response = this.getResponseWithWrappedCertificateValidation(url);
				this.ResponseStatusCode = response.StatusCode;

				StringBuilder sb = new StringBuilder();
				using (Stream responseStream = response.GetResponseStream())
				{

					StreamReader sr = new StreamReader(responseStream);
					Char[] read = new Char[256];
					int count = sr.Read(read, 0, 256);
					while (count > 0)
					{
						sb.Append(new String(read, 0, count));
						count = sr.Read(read, 0, 256);
					}
				}

				returnValue = sb.ToString();
			}
			catch (WebException ex)
			{
				
				this._lastException = ex;
				// Responses without HTTP, such as DNS or TLS failures, leave ex.Response null.
				HttpWebResponse errorResponse = (HttpWebResponse)ex.Response;

				if (errorResponse != null)
				{
					this.ResponseStatusCode = errorResponse.StatusCode;
					this.Response = ex.Message;
				}
				// A TLS handshake failure is taken as a hint that the server wants a client
				// certificate.
				if (ex.Status == WebExceptionStatus.SecureChannelFailure)
				{
					// Not sure if it maintains for all the services, but it could be an indicator that 
					// the service has required a certificate.
					this.RequiresClientCertificate = true;
					this.Response = ex.Message;
				}
				// Every WebException yields an empty string; callers check _lastException or
				// ResponseStatusCode to tell failure apart.
				returnValue = string.Empty;
			}
			return returnValue;
		}

		private HttpWebRequest prepareRequest(string url)
		{
			HttpWebRequest request = null;

			// If URL is just a quered string, we try to complete
			try
			{
				request = (HttpWebRequest)WebRequest.Create(url);
			}
			catch (UriFormatException ex)
			{
				// Yes, only WSDLParser can complete the URL when just a
				// query string is provided.
				if (this is WSDLParser)
				{
					// We know this is coming from a WSDL Click, so it is safe just to concatenate 
					// segments, they should be quite similar (not segments, but structured urls and options),
					// If you recall, WSDLParser.WSDLUrl holds the full address of the wsdl

					var urlStr = new StringBuilder();
					var wsdlParser = (WSDLParser)this;
					var originalUrl = new Uri(wsdlParser.WSDLUrl);
					var builder = new UriBuilder(wsdlParser.WSDLUrl);
					var completedUri = originalUrl.GetLeftPart(UriPartial.Path).Remove(originalUrl.GetLeftPart(UriPartial.Path).Length - originalUrl.Segments.Last().Length) + url;

					// We will try this with the same request but with the new url.
					request = (HttpWebRequest)WebRequest.Create(completedUri);
				} // If is not WSDLParser, just let's throw the error!
				else
				{
					throw ex;
				}
			}

			// KeepAlive is off so each request opens its own connection.
			request.KeepAlive = false;

			// If authorization is required (only when source is absolute),
			// it sets Credentials in order to access protected wsdl or schema
			if (this.RequiresAuthorization)
			{
				// We assign first by the structure - finally we will pick the type, because if it is anonymous,
				// we will provide the credentials that the user inputed
				var credentialsData = this.Credentials as CredentialsData;
				// Non-CredentialsData credentials are assigned directly. Other modes set nothing
				// on the request.
				if (credentialsData != null) {
					switch (credentialsData.Mode)
					{
						case CredentialsMode.Credentials:
							request.Credentials = credentialsData.Credentials;
							break;

						case CredentialsMode.Certificate:
							CertificateHelper.SetCertificate(credentialsData.Certificate, request.ClientCertificates);
							break;
					}
				} else {
					request.Credentials = this.Credentials;
				}
			}
	
			return request;
		}

		private HttpWebResponse getResponseWithWrappedCertificateValidation(string url)
		{
			var backup = System.Net.ServicePointManager.ServerCertificateValidationCallback;
			System.Net.ServicePointManager.ServerCertificateValidationCallback = new RemoteCertificateValidationCallback(this.validateServerCertificate);

			try {
				return (HttpWebResponse) this.prepareRequest(url).GetResponse();
			} 
			// finally will be exectued always.
			finally 
			{
				// Restored in finally so the global callback is put back even when GetResponse
				// throws.
				System.Net.ServicePointManager.ServerCertificateValidationCallback = backup;
			}
		}

		/// <summary>
		/// Accepts certificates without policy errors, defers errors to
		/// InvalidServerCertificateCallback when it is set, and rejects them otherwise.
		/// </summary>
		private bool validateServerCertificate(object sender, X509Certificate certificate, X509Chain chain, System.Net.Security.SslPolicyErrors sslPolicyErrors)
		{
			// If the previous validator does not have errors, we will return true indicating that we are 
			// certain that everything is ok for server certificate
			if (sslPolicyErrors == System.Net.Security.SslPolicyErrors.None) {
				return true;
			}

			// If there are errors and the event has been configured, we handle it to the client and leave.
			if (this.InvalidServerCertificateCallback != null) {
				return this.InvalidServerCertificateCallback(sender, certificate, chain, sslPolicyErrors);
			}

			return false;
		}

		protected XmlDocument CreateXmlRepresentation(string documentData)
		{
			XmlDocument document = new XmlDocument();
			document.LoadXml(documentData);

			return document;
		}

		protected string GetSchemaFromFile(string filePath)
		{
			using (var reader = File.OpenText(filePath))
			{
				return reader.ReadToEnd();
			}
		}

		public RemoteCertificateValidationCallback InvalidServerCertificateCallback { get; set; }

		#endregion

		private delegate void Proc();
	} 
}
