/*
 * Turns a Lanrinex's variables, service URLs, shared constants and authentication fields into one
 * flat list of ExportParameter objects, and can strip the service-name prefixes again.
 * FlattenParameters collects the same objects that the Lanrinex holds, so renaming them "<service
 * name>_<name>" and filling empty values from defaults changes the Lanrinex itself. Editing an
 * entry in the returned list also changes the Lanrinex. RemovePrefixes reverses the "<service
 * name>_" prefix on the same fields through an anchored regex.
 */
using System.Collections.Generic;
using System.Text.RegularExpressions;
using Lanrinex;

namespace Tool.Helpers
{
	public static class ExportParametersHelper
	{
		/// <summary>
		/// Removes all prefixes from on each web service. Leaves authentication parameters unchanged
		/// since they are not shared accross web services.
		/// </summary>
		/// <param name="lanrinex">lanrinex file to remove prefixes from</param>
		public static void RemovePrefixes (Lanrinex.Lanrinex lanrinex)
		{
			// A new remover is built for each service because the prefix depends on that service's
			// own name; for service "Orders" it strips a leading "Orders_".
			foreach (var webService in lanrinex.WebServices) {
				var remover = new PrefixRemover (webService.Name + "_");
				// The URL name is stripped unconditionally, matching FlattenParameters, which
				// prefixes it in every mode.
				if (webService is HttpWebService) {
					var httpWs = (HttpWebService)webService;
					var auth = httpWs.Authentication;
					// Remove prefix from url
					httpWs.Url.Name = remover.Remove (httpWs.Url.Name);
					// remove prefix from shared parameters
					foreach (var sharedParam in httpWs.Constants) {
						sharedParam.Name = remover.Remove (sharedParam.Name);
					}
					switch (httpWs.AuthMode) {
						case HttpWebService.HttpAuthModeEnum.BasicDigestAuth:
							auth.Username.Name = remover.Remove (auth.Username.Name);
							auth.Password.Name = remover.Remove (auth.Password.Name);
							break;
						case HttpWebService.HttpAuthModeEnum.WindowsAuth:
							// Windows credentials are stripped only when a username value exists,
							// the same test FlattenParameters applies before prefixing them.
							if (auth.Username != null && !string.IsNullOrEmpty (auth.Username.Value)) {
								auth.Username.Name = remover.Remove (auth.Username.Name);
								auth.Password.Name = remover.Remove (auth.Password.Name);
								auth.Domain.Name = remover.Remove (auth.Domain.Name);
							}
							break;
						case HttpWebService.HttpAuthModeEnum.OpenAuth:
							auth.SignatureMethod.Name = remover.Remove (auth.SignatureMethod.Name);
							auth.AccessToken.Name = remover.Remove (auth.AccessToken.Name);
							auth.ConsumerKey.Name = remover.Remove (auth.ConsumerKey.Name);
							auth.SharedSecret.Name = remover.Remove (auth.SharedSecret.Name);
							auth.TokenSecret.Name = remover.Remove (auth.TokenSecret.Name);
							break;
					}
				} else {
					// Any service that is not an HttpWebService is cast to WsdlWebService, so any
					// other subtype throws InvalidCastException.
					var wsdlWs = (WsdlWebService)webService;
					foreach (var sharedParam in wsdlWs.Constants) {
						sharedParam.Name = remover.Remove (sharedParam.Name);
					}
					var auth = wsdlWs.Authentication;
					switch (wsdlWs.AuthMode) {
						case WsdlWebService.WsdlAuthModeEnum.BasicDigest:
							auth.Username.Name = remover.Remove (auth.Username.Name);
							auth.Password.Name = remover.Remove (auth.Password.Name);
							break;
						case WsdlWebService.WsdlAuthModeEnum.Windows:
							if (auth.Username != null && !string.IsNullOrEmpty (auth.Username.Value)) {
								auth.Username.Name = remover.Remove (auth.Username.Name);
								auth.Password.Name = remover.Remove (auth.Password.Name);
								auth.Domain.Name = remover.Remove (auth.Domain.Name);
							}
							break;

					}
				}
			}
		}

		/// <summary>
		/// Convert given lanrinex settings to list of exportParameters to be viewed or
		/// edited for exported file view.
		/// </summary>
		/// <param name="lanrinex">LANRINEX to convert</param>
		/// <returns>A parameter list containing all retrieved variables, web service and operation settings</returns>
		public static List<ExportParameter> FlattenParameters (Lanrinex.Lanrinex lanrinex, WorkMode mode)
		{
			// The list order is the global constants first, then each service's entries in
			// collection order.
			var parameters = new List<ExportParameter> ();

			foreach (var variable in lanrinex.Constants) {
				addParameter (parameters, variable);
			}
			foreach (var webService in lanrinex.WebServices) {
				if (webService is HttpWebService) {
					var httpWs = (HttpWebService)webService;
					var auth = httpWs.Authentication;
					// Prefixed in both modes; for service "Orders" the name "URL" becomes
					// "Orders_URL".
					httpWs.Url.Name = webService.Name + "_" + httpWs.Url.Name;
					addParameter (parameters, httpWs.Url);
					foreach (var sharedParam in httpWs.Constants) {
						// Shared constants are prefixed only in Export mode but are listed in
						// every mode.
						if (mode == WorkMode.Export) {
							sharedParam.Name = webService.Name + "_" + sharedParam.Name;
						}
						addParameter (parameters, sharedParam);
					}
					switch (httpWs.AuthMode) {
						case HttpWebService.HttpAuthModeEnum.BasicDigestAuth:
							if (mode == WorkMode.Export) {
								auth.Username.Name = webService.Name + "_" + auth.Username.Name;
								auth.Password.Name = webService.Name + "_" + auth.Password.Name;
							}
							addParameter (parameters, auth.Username);
							addParameter (parameters, auth.Password);
							break;
						case HttpWebService.HttpAuthModeEnum.WindowsAuth:
							// The renaming also needs Export mode, but all three fields are listed
							// either way; a null Username is dropped by addParameter.
							if (auth.Username != null && !string.IsNullOrEmpty (auth.Username.Value) && mode == WorkMode.Export) {
								auth.Username.Name = webService.Name + "_" + auth.Username.Name;
								auth.Password.Name = webService.Name + "_" + auth.Password.Name;
								auth.Domain.Name = webService.Name + "_" + auth.Domain.Name;
							}
							addParameter (parameters, auth.Username);
							addParameter (parameters, auth.Password);
							addParameter (parameters, auth.Domain);
							break;
						case HttpWebService.HttpAuthModeEnum.OpenAuth:
							if (mode == WorkMode.Export) {
								auth.SignatureMethod.Name = webService.Name + "_" + auth.SignatureMethod.Name;
								auth.AccessToken.Name = webService.Name + "_" + auth.AccessToken.Name;
								auth.ConsumerKey.Name = webService.Name + "_" + auth.ConsumerKey.Name;
								auth.SharedSecret.Name = webService.Name + "_" + auth.SharedSecret.Name;
								auth.TokenSecret.Name = webService.Name + "_" + auth.TokenSecret.Name;
							}
							addParameter (parameters, auth.SignatureMethod);
							addParameter (parameters, auth.AccessToken);
							addParameter (parameters, auth.ConsumerKey);
							addParameter (parameters, auth.SharedSecret);
							addParameter (parameters, auth.TokenSecret);
							break;
					}
				} else {
					var wsdlWs = (WsdlWebService)webService;
					if (wsdlWs.OverrideWebServiceUrl) {
						// The name is assigned outright rather than prefixed, so repeated calls
						// always give "<name>_URL".
						wsdlWs.OverriddenWebServiceUrl.Name = wsdlWs.Name + "_URL";
						addParameter (parameters, wsdlWs.OverriddenWebServiceUrl);
					}
					foreach (var endpointUrl in wsdlWs.ServiceUrls) {
						if (mode == WorkMode.Export) {
							// Every embedded WSDL is searched, and a later WSDL that locates the
							// endpoint overwrites the default set by an earlier one. If none
							// locates it, the existing default stays.
							foreach (string wsdl in wsdlWs.EmbeddedWsdls) {
								string endpoint = WsdlHelper.GetLocationOfEndPoint (wsdl, endpointUrl.Name);
								if (!string.IsNullOrEmpty (endpoint)) {
									endpointUrl.DefaultValue = endpoint;
								}
							}
							// An endpoint without a friendly name shows its raw name.
							if (string.IsNullOrEmpty (endpointUrl.FriendlyName)) {
								endpointUrl.FriendlyName = endpointUrl.Name;
							}
						}
						addParameter (parameters, endpointUrl);
					}
					foreach (var sharedParam in wsdlWs.Constants) {
						if (mode == WorkMode.Export) {
							sharedParam.Name = wsdlWs.Name + "_" + sharedParam.Name;
						}
						addParameter (parameters, sharedParam);
					}
					var auth = wsdlWs.Authentication;
					switch (wsdlWs.AuthMode) {
						case WsdlWebService.WsdlAuthModeEnum.BasicDigest:
							auth.Username.Name = wsdlWs.Name + "_" + auth.Username.Name;
							auth.Password.Name = wsdlWs.Name + "_" + auth.Password.Name;
							addParameter (parameters, auth.Username);
							addParameter (parameters, auth.Password);
							break;
						case WsdlWebService.WsdlAuthModeEnum.Windows:
							if (auth.Username != null && !string.IsNullOrEmpty (auth.Username.Value)) {
								auth.Username.Name = wsdlWs.Name + "_" + auth.Username.Name;
								auth.Password.Name = wsdlWs.Name + "_" + auth.Password.Name;
								auth.Domain.Name = wsdlWs.Name + "_" + auth.Domain.Name;
							}
							addParameter (parameters, auth.Username);
							addParameter (parameters, auth.Password);
							addParameter (parameters, auth.Domain);
							break;

					}
				}
			}
			return parameters;
		}

		/// <summary>
		/// Null parameters are skipped. A null or empty Value is replaced by DefaultValue on the
		/// object itself, so the fill persists in the Lanrinex.
		/// </summary>
		private static void addParameter (List<ExportParameter> parameters, ExportParameter parameter)
		{
			if (parameter != null) {
				parameter.Value = string.IsNullOrEmpty (parameter.Value) ? parameter.DefaultValue : parameter.Value;
				parameters.Add (parameter);
			}
		}

        /// <summary>
        /// Strips one fixed leading prefix from names.
        /// </summary>
        private class PrefixRemover
		{
			private Regex _remover;

			public PrefixRemover (string prefix)
			{
				// Escaping makes characters such as "." in a service name match literally. The "^"
				// anchor limits matches to the start, so "MyOrders_User" is left unchanged by
				// prefix "Orders_".
				this._remover = new Regex ("^" + Regex.Escape (prefix));
			}

			public string Remove (string val)
			{
				// Because of the anchor, at most one copy of the prefix goes: "Orders_Orders_X"
				// becomes "Orders_X". Regex.Replace throws ArgumentNullException on a null name.
				return this._remover.Replace (val, "");
			}
		}
	}
}
