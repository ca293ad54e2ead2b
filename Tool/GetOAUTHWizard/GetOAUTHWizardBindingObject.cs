using Lanrinex;
using Tool.AdvancedHTTPMessageSettings;

namespace Tool.GetOAUTHWizard
{
    /// <summary>
    /// The OAuth 1.0 access-token wizard's data: the three URLs, the verification code, the
    /// advanced settings of the request-token and access-token requests, and the service's
    /// authentication parameters, where the access token and its secret are written.
    /// </summary>
    public class GetOAUTHWizardBindingObject : BindingObject
    {
        public GetOAUTHWizardBindingObject(HttpWebService webService)
        {
            WebService = webService;
            RequestTokenSettings = new AdvancedHTTPMessageSettingsBindingObject();
            AccessTokenSettings = new AdvancedHTTPMessageSettingsBindingObject();
        }

        public HttpWebService WebService { get; private set; }

        public AuthenticationParameters Parameters
        {
            get { return WebService.Authentication; }
        }

        public string RequestTokenRoot { get; set; }

        public string AuthorizeTokenURL { get; set; }

        public string VerificationCode { get; set; }

        public string GetAccessTokenURL { get; set; }

        public AdvancedHTTPMessageSettingsBindingObject RequestTokenSettings { get; private set; }

        public AdvancedHTTPMessageSettingsBindingObject AccessTokenSettings { get; private set; }
    }
}
