/*
 * Runs the OAuth token flows of an HTTP configuration against local providers in a
 * RuntimeTestStore, then checks that a step on the configuration returns the stored customer.
 * Customers builds the shared service and RunStep adds and runs the step. Each test sets the
 * authentication mode and values first, and saves the project only before the step runs. The OAuth
 * 1.0 test drives the wizard form and reads the verifier from the authorisation page. The OAuth
 * 2.0 tests read the panel's fields, or call the panel's controller directly and check the token
 * kept in the global settings entry.
 */
using System.IO;
using System.Linq;
using System.Net;
using System.Windows.Forms;
using Host;
using Lanrinex;
using TIAPI.StrongTypes;
using Tool.Controls.OAuth2;
using Tool.GetOAUTHWizard;
using Tool.HTTPConfiguration;
using Tool.ImportWebServiceConfiguration;
using Tool.NewConfiguration;
using Tool.Tests.Runtime;
using Tool.WebServiceConfigurations;
using Xunit;

namespace Tool.Tests.Dialogs
{
    /// <summary>
    /// The token wizards of an HTTP service, OAuth 1.0 (from the authentication tab) and OAuth 2.0
    /// (on import), against the local providers; then a step on the configuration runs with the token.
    /// </summary>
    public class HttpAuthenticationTests
    {
        /// <summary>
        /// One call of GetCustomers with no parameters, used both as the step's input and as the
        /// source of the schema given to AddStep.
        /// </summary>
        private const string Input = "<Calls xmlns=\"http://www.allador-software.com/WebSvcCon\"><GetCustomers><Parameters /></GetCustomers></Calls>";

        /// <summary>
        /// Adds customer Ann of Oslo to the local service and a configuration named Rest with one
        /// GET operation on customers. It points the root at the base URL plus path, and the path
        /// picks the local endpoint, such as the signed or the bearer one. The project is not saved
        /// here; callers save it after setting authentication.
        /// </summary>
        private static HttpWebService Customers(RuntimeTestStore test, string path)
        {
            test.Services.Store.AddCustomer("Ann", "Oslo");
            HttpWebService service = test.AddHttpConfiguration("Rest", new RuntimeTestStore.HttpOperationSettings
            {
                Name = "GetCustomers",
                Method = HttpOperation.HttpOperationType.GET,
                ResourcePath = "customers",
                OutputSample = "<Customers><Customer><Id>1</Id><Name>Ann</Name><City>Oslo</City></Customer></Customers>"
            });
            service.Url.Value = test.Services.BaseUrl + path;
            return service;
        }

        private static string RunStep(RuntimeTestStore test, string configuration, Operation operation)
        {
            test.AddStep("step", configuration, operation, "calls", RuntimeTestStore.SchemaOf(Input),
                StepFailOptions.StepContinueOnError, TaskFailOptions.TaskContinueOnError);
            string printed;
            // The run must end with 0. The printed output is the assertion message, so a failure
            // shows what the run printed, and it is returned for the caller to search.
            Assert.True(test.Run("step", test.Input("calls", Input), out printed) == 0, printed);
            return printed;
        }

        /// <summary>
        /// Get access token: request token, authorisation (the user's browser reads the verification
        /// code), access token; the token and its secret land in the service, and calls are signed.
        /// </summary>
        [Fact]
        public void OAuth1WizardGetsTheAccessTokenAndAStepOnItRuns()
        {
            using (var test = new RuntimeTestStore())
            {
                HttpWebService service = Customers(test, "oauth1/signed/rest/");
                service.AuthMode = HttpWebService.HttpAuthModeEnum.OpenAuth;
                service.Authentication.ConsumerKey.Value = "consumer";
                service.Authentication.SharedSecret.Value = "consumer-secret";
                service.Authentication.SignatureMethod.Value = "HMAC-SHA1";
                // Base of the request-token, authorise and access-token URLs typed on the wizard's
                // pages.
                string provider = test.Services.BaseUrl + "oauth1/";
                bool got;
                using (var script = new UserScript().On<GetOAUTHWizardForm>(f =>
                {
                    FormDriver.Type(f, "requestTokenURL", provider + "request_token");
                    FormDriver.Click(f, "cancel");
                    FormDriver.Type(f, "authorizeTokenURL", provider + "authorize");
                    FormDriver.Click(f, "cancel");
                    // The authorisation URL shown on the wizard's third page is fetched as the
                    // user's browser would fetch it. The response body is read as key=value pairs
                    // joined by &.
                    string page = new WebClient().DownloadString(FormDriver.Find<TextBox>(f, "authorizeTokenURLPage3").Text);
                    // Single throws unless exactly one pair is named oauth_verifier, so a missing
                    // or repeated verifier fails here; that pair's value is typed as the
                    // verification code.
                    FormDriver.Type(f, "verificationCode", page.Split('&').Select(pair => pair.Split('=')).Single(pair => pair[0] == "oauth_verifier")[1]);
                    FormDriver.Click(f, "cancel");
                    FormDriver.Type(f, "accessTokenURL", provider + "access_token");
                    FormDriver.Click(f, "cancel");
                }))
                {
                    got = new GetOAUTHWizardController(new GetOAUTHWizardBindingObject(service)).Process();
                    Assert.Null(script.Failure);
                }
                Assert.True(got);
                // Only non-emptiness is checked, since the token value comes from the provider.
                Assert.False(string.IsNullOrEmpty(service.Authentication.AccessToken.Value));
                // The project is saved after the wizard, so the stored project carries the token
                // that the step's call uses.
                test.Save(service.Project);

                Assert.Contains("<Name>Ann</Name>", RunStep(test, "Rest", service.Operations.Single()));
            }
        }

        /// <summary>
        /// The authorisation panel that the import opens for an OAuth 2.0 service shows the service's
        /// client and token endpoint.
        /// </summary>
        [Fact]
        public void OAuth2PanelShowsTheSettingsOfTheService()
        {
            using (var test = new RuntimeTestStore())
            {
                // Same bearer-protected root as the next test, but here only the panel's display
                // is checked.
                HttpWebService service = Customers(test, "bearer/rest/");
                service.AuthMode = HttpWebService.HttpAuthModeEnum.OAuth2;
                service.Authentication.Username.Value = "client";
                service.Authentication.ExchangeEndpointURL.Value = test.Services.BaseUrl + "oauth2/token";
                string shown = null;
                using (var script = new UserScript().On<OAuth2Container>(f =>
                {
                    // Client ID and token endpoint are joined with a bar and compared as one
                    // string below, so a mismatch in either shows both values.
                    shown = FormDriver.Find<TextBox>(f, "txtClientID").Text + "|" + FormDriver.Find<TextBox>(f, "txtOAuth2TokentExchangeEndpointURL").Text;
                    // Setting DialogResult on a modal form closes it, so ShowDialog returns and
                    // the using block can end.
                    f.DialogResult = DialogResult.Cancel;
                }))
                {
                    new OAuth2Container { WebService = service }.ShowDialog();
                    Assert.Null(script.Failure);
                }
                Assert.Equal("client|" + test.Services.BaseUrl + "oauth2/token", shown);
            }
        }

        /// <summary>
        /// OAuth 2.0 as the import's authorisation panel runs it for a service of a .lanrinex (its
        /// controller with the panel's model): the client-credentials grant gets a token from the local
        /// provider, the token is kept in the global settings, and a step calls the bearer-protected
        /// resource with it.
        /// </summary>
        [Fact]
        public void OAuth2TokenIsSavedAsAGlobalAndAStepOnTheServiceRuns()
        {
            using (var test = new RuntimeTestStore())
            {
                HttpWebService service = Customers(test, "bearer/rest/");
                service.AuthMode = HttpWebService.HttpAuthModeEnum.OAuth2;
                // These values are the names of the global variables that hold the tokens. They
                // match the controller's AccessTokenVariable and RefreshTokenVariable below and
                // the field read back at the end.
                service.Authentication.AccessToken.Value = "RestAccessToken";
                service.Authentication.TokenSecret.Value = "RestRefreshToken";
                test.Save(service.Project);

                // The global entry is opened from the test folder and given its OAuth 2.0 settings
                // before the controller authorises, as the configuration tests' Edit helper also
                // does.
                StoreEntry global = Runner.OpenGlobal(test.Folder);
                OAUTH2TokenManager.InitGlobalSettings(global);
                var controller = new OAuth2ControlController
                {
                    Model = new Model
                    {
                        ClientID = "client",
                        ClientSecret = "client-secret",
                        OAuth2TokenExchangeEndpointUrl = test.Services.BaseUrl + "oauth2/token",
                        RedirectionMethod = "URL Extract",
                        GrantType = "Client Credentials",
                        AccessTokenVariable = "RestAccessToken",
                        RefreshTokenVariable = "RestRefreshToken"
                    }
                };
                string answer = null;
                bool authorised;
                // Any form opened during authorisation is captured as its caption plus its
                // controls' texts and then closed. That text is the assertion message if
                // authorisation fails.
                using (var script = new UserScript().On<Form>(f => { answer = f.Text + ": " + string.Join(" ", f.Controls.Cast<Control>().Select(c => c.Text)); f.Close(); }))
                {
                    authorised = controller.OnAuthorise();
                    Assert.Null(script.Failure);
                }
                Assert.True(authorised, answer);
                // The form shown after the token arrives must have a caption starting with
                // Information.
                Assert.StartsWith("Information", answer);
                // The global entry is reopened from the folder, so the token is read from what was
                // saved, not from memory.
                Assert.False(string.IsNullOrEmpty((string)Runner.OpenGlobal(test.Folder).GetField("RestAccessToken")));

                // Ann in the output shows that the call to the bearer-protected path returned the
                // stored customer.
                Assert.Contains("<Name>Ann</Name>", RunStep(test, "Rest", service.Operations.Single()));
            }
        }
    }
}
