/*
 * Binds one HttpWebService to the configuration UI by exposing its settings as properties that
 * read and write straight through to the service and its Authentication object. Groups of boolean
 * properties stand for one AuthMode or Type value, and each of their setters assigns its own mode
 * whatever value it receives. The only state kept here is the core version, the parser output slot
 * and a flag for Windows logon credentials, which the constructor seeds from the stored
 * credentials. Validate checks names, the URL, constants and the fields the current AuthMode
 * needs, and returns the first failure. Clone copies the whole owning project and binds a new
 * object to the matching service in that copy.
 */
using solvelio;
using solvelio.Interfaces.Parsers;
using System.Collections.Generic;
using System.Linq;
using System.Security.Cryptography.X509Certificates;
using Lanrinex;
using Tool.Controls;
using Tool.Helpers;

namespace Tool.HTTPConfiguration
{
    public class HTTPWebServiceConfigurationBindingObject : BindingObject, INameDescription
    {
        /// <summary>
        /// The bound service. Nearly every property reads through it, so assigning a different one
        /// through WebService changes what all of them report, while CoreVersion and the logon flag
        /// keep their values.
        /// </summary>
        private HttpWebService _webService;
        /// <summary>
        /// Used only by the WindowsAuth branch of Validate, which either requires a username or
        /// clears the credentials depending on this flag.
        /// </summary>
        private bool _specifyLogonCredentails;
        private string _coreVersion;

        public HTTPWebServiceConfigurationBindingObject(HttpWebService webService, string coreVersion)
        {
            WsdlParserData = null;
            _webService = webService;
            _coreVersion = coreVersion;
            // Only Windows mode derives the flag; in every other mode it starts false. For
            // example, a stored Username of "u" with empty Password and Domain makes it true.
            if (_webService.AuthMode == Lanrinex.HttpWebService.HttpAuthModeEnum.WindowsAuth)
            {
                // Username, Password and Domain read through _webService, so this line depends on
                // _webService being assigned above it.
                _specifyLogonCredentails = !string.IsNullOrEmpty(Username) || !string.IsNullOrEmpty(Password) || !string.IsNullOrEmpty(Domain);
            }
        }
        /// <summary>
        /// Stays null until a caller sets it; Clone does not carry it over to the copy.
        /// </summary>
        public IWSDLParserOutputData WsdlParserData { get; set; }
        public string CoreVersion
        {
            get
            {
                return _coreVersion;
            }
        }
        public Collection<Header> GlobalHttpHeaders
        {
            get
            {
                return _webService.GlobalHttpHeaders;
            }
        }

        public bool ExtendedLoggingEnabled
        {
            get
            {
                return _webService.ExtendedLoggingEnabled;
            }
            set
            {
                _webService.ExtendedLoggingEnabled = value;
            }
        }

        public bool IsAuthenticationEnabled
        {
            get
            {
                // True for every mode except NoAuth, including X509 and OAuth2.
                return _webService.AuthMode != HttpWebService.HttpAuthModeEnum.NoAuth;
            }
            set { }
        }

        public Collection<Function> Functions
        {
            get
            {
                return _webService.Functions;
            }
        }

        /// <summary>
        /// Like the other Is...Authentication properties, the setter assigns its mode for true and
        /// false alike. A mode is therefore cleared only by setting a different one.
        /// </summary>
        public bool IsWindowsAutheniction
        {
            get
            {
                return _webService.AuthMode == HttpWebService.HttpAuthModeEnum.WindowsAuth;
            }
            set
            {
                _webService.AuthMode = HttpWebService.HttpAuthModeEnum.WindowsAuth;
            }
        }

        public bool IsOpenAuthentication
        {
            get
            {
                return _webService.AuthMode == HttpWebService.HttpAuthModeEnum.OpenAuth;
            }
            set
            {
                _webService.AuthMode = HttpWebService.HttpAuthModeEnum.OpenAuth;
            }
        }

        public bool IsBasicDigestAuthentication
        {
            get
            {
                return _webService.AuthMode == HttpWebService.HttpAuthModeEnum.BasicDigestAuth;
            }
            set
            {
                _webService.AuthMode = HttpWebService.HttpAuthModeEnum.BasicDigestAuth;
            }
        }

        public bool IsNoAuthentication
        {
            get
            {
                return _webService.AuthMode == HttpWebService.HttpAuthModeEnum.NoAuth;
            }
            set
            {
                _webService.AuthMode = HttpWebService.HttpAuthModeEnum.NoAuth;
            }
        }

        public HttpWebService WebService
        {
            get
            {
                return _webService;
            }
            set
            {
                _webService = value;
            }
        }

        public string Name
        {
            get
            {
                return _webService.Name;
            }
            set
            {
                _webService.Name = value;
            }
        }

        public string Description
        {
            get
            {
                return _webService.Description;
            }
            set
            {
                _webService.Description = value;
            }
        }

        public string URL
        {
            get
            {
                return _webService.Url.Value;
            }
            set
            {
                _webService.Url.Value = value;
            }
        }


        /// <summary>
        /// The Is...DATA and IsOther properties map onto one Type value. Each setter assigns its
        /// type regardless of the value passed.
        /// </summary>
        public bool IsODATA
        {
            get
            {
                return _webService.Type == WebServiceType.ODATA;
            }
            set
            {
                _webService.Type = WebServiceType.ODATA;
            }
        }

        public bool IsGDATA
        {
            get
            {
                return _webService.Type == WebServiceType.GDATA;
            }
            set
            {
                _webService.Type = WebServiceType.GDATA;
            }
        }

        public bool IsSDATA
        {
            get
            {
                return _webService.Type == WebServiceType.SDATA;
            }
            set
            {
                _webService.Type = WebServiceType.SDATA;
            }
        }

        public bool IsOther
        {
            get
            {
                return _webService.Type == WebServiceType.Other;
            }
            set
            {
                _webService.Type = WebServiceType.Other;
            }
        }

        public object SingleOperations
        {
            get
            {
                return _webService.Operations;
            }
        }

        /// <summary>
        /// Comes from the owning project rather than the service, so the same collection is shared
        /// by every web service in that project.
        /// </summary>
        public object MultipleOperations
        {
            get
            {
                return _webService.Project.MultipleOperations;
            }
        }

        public object Constants
        {
            get
            {
                return _webService.Constants;
            }
        }

        /// <summary>
        /// This and the following credential properties read and write the Value of the matching
        /// field on _webService.Authentication.
        /// </summary>
        public string TokenSecret
        {
            get
            {
                return _webService.Authentication.TokenSecret.Value;
            }
            set
            {
                _webService.Authentication.TokenSecret.Value = value;
            }
        }

        public string SharedSecret
        {
            get
            {
                return _webService.Authentication.SharedSecret.Value;
            }
            set
            {
                _webService.Authentication.SharedSecret.Value = value;
            }
        }

        public string SignatureMethod
        {
            get
            {
                return _webService.Authentication.SignatureMethod.Value;
            }
            set
            {
                _webService.Authentication.SignatureMethod.Value = value;
            }
        }

        public string Username
        {
            get
            {
                return _webService.Authentication.Username.Value;
            }
            set
            {
                _webService.Authentication.Username.Value = value;
            }
        }

        public string Password
        {
            get
            {
                return _webService.Authentication.Password.Value;
            }
            set
            {
                _webService.Authentication.Password.Value = value;
            }
        }

        public string AccessToken
        {
            get
            {
                return _webService.Authentication.AccessToken.Value;
            }
            set
            {
                _webService.Authentication.AccessToken.Value = value;
            }
        }

        public string ConsumerKey
        {
            get
            {
                return _webService.Authentication.ConsumerKey.Value;
            }
            set
            {
                _webService.Authentication.ConsumerKey.Value = value;
            }
        }

        public string Domain
        {
            get
            {
                return _webService.Authentication.Domain.Value;
            }
            set
            {
                _webService.Authentication.Domain.Value = value;
            }
        }

        public bool SpecifyLogonCredentails
        {
            get
            {
                return _specifyLogonCredentails;
            }
            set
            {
                // Switching the flag off clears the stored username, password and domain at once.
                // Switching it back on restores nothing, so the user has to enter them again.
                _specifyLogonCredentails = value;
                if (!value)
                {
                    _webService.Authentication.Username.Value = null;
                    _webService.Authentication.Password.Value = null;
                    _webService.Authentication.Domain.Value = null;
                }
            }
        }

        public X509Certificate2 X509Certificate
        {
            get
            {
                // The certificate is stored as a serialized string, and a null or empty string
                // reads as no certificate. Each read deserializes the stored string again.
                if (string.IsNullOrEmpty(_webService.X509Certificate.Value))
                {
                    return null;
                }
                return CertificateHelper.DeserializeCertificate(_webService.X509Certificate.Value);
            }
            set
            {
                // Null clears the stored string, so the getter then returns null.
                if (value == null)
                {
                    _webService.X509Certificate.Value = null;
                }
                else
                {
                    _webService.X509Certificate.Value = CertificateHelper.SerializeCertificate(value);
                }
            }
        }

        public bool IsX509Authentication
        {
            get
            {
                return _webService.AuthMode == HttpWebService.HttpAuthModeEnum.X509Auth;
            }
            set
            {
                _webService.AuthMode = HttpWebService.HttpAuthModeEnum.X509Auth;
            }
        }

        public bool CanConfigureCertificate
        {
            get
            {
                // Certificate settings are offered only when some URL the service uses is HTTPS.
                return UsesHTTPS;
            }
        }

        public bool UsesHTTPS
        {
            get
            {
                // The service URL is checked first. Operations are consulted only where
                // UseWebServiceUrl is false, because the others use the URL already checked here.
                // Example: an http service URL with one operation whose own RootUrl is https
                // yields true.
                if (UriHelper.IsHTTPS(_webService.Url.Value))
                {
                    return true;
                }
                foreach (var operation in _webService.Operations)
                {
                    if (!operation.Request.UseWebServiceUrl && UriHelper.IsHTTPS(operation.Request.RootUrl.Value))
                    {
                        return true;
                    }
                }
                return false;
            }
        }

        public bool UseTLS12
        {
            get
            {
                return _webService.UseTLS12;
            }
            set
            {
                _webService.UseTLS12 = value;
            }
        }

        public bool IsOAuth2Authentication
        {
            get
            {
                return _webService.AuthMode == HttpWebService.HttpAuthModeEnum.OAuth2;
            }
            set
            {
                _webService.AuthMode = HttpWebService.HttpAuthModeEnum.OAuth2;
            }
        }

        /// <summary>
        /// The checks run in a fixed order, and the first one that fails is returned: name,
        /// duplicate name, operation names, project-wide multiple operation names, URL, constants,
        /// then the fields the current auth mode needs. When every check passes it returns an
        /// argument-less ValidationResult. The WindowsAuth branch can also change the service.
        /// </summary>
        public override ValidationResult Validate()
        {
            if (string.IsNullOrEmpty(Name))
            {
                return new ValidationResult(Language.Text(LanguageConstants.NAME_CANNOT_BE_EMPTY));
            }
            // Checked against every web service in the same project, excluding this one by GUID.
            if (IsDuplicateName())
            {
                return new ValidationResult(Language.Text(LanguageConstants.DUPLICATE_NAMES_FORBIDDEN));
            }

            foreach (var operation in _webService.Operations)
            {
                ValidationResult result = ValidationHelper.ValidateOperationOrParameterName(operation.Name, Language.Text(LanguageConstants.THE_NAME_OF_OPERATION_NAME_IS_INVALID, operation.Name));
                if (!result.IsValid)
                {
                    return result;
                }
            }

            // These operations belong to the project, so an invalid name among them fails
            // validation of this service too.
            foreach (var multipleOperation in _webService.Project.MultipleOperations)
            {
                ValidationResult result = ValidationHelper.ValidateOperationOrParameterName(multipleOperation.Name, Language.Text(LanguageConstants.THE_NAME_OF_OPERATION_NAME_IS_INVALID, multipleOperation.Name));
                if (!result.IsValid)
                {
                    return result;
                }
            }

            // An empty URL passes. A non-empty one must be a valid URL or pass
            // ValidateMultipleMarkerText.
            if (!string.IsNullOrEmpty(URL))
            {
                if (!ValidationHelper.ValidateUrl(URL) && !ValidationHelper.ValidateMultipleMarkerText(URL))
                {
                    return new ValidationResult(Language.Text(LanguageConstants.INVALID_URL));
                }
            }

            // Holds the constant names seen so far. For each constant the name-format check runs
            // first, then the duplicate check, then the empty name or value check. Example:
            // constants A="1" and A="2" fail on the second with the duplicate message, before its
            // value is looked at.
            HashSet<string> names = new HashSet<string>();
            foreach (var constant in _webService.Constants)
            {
                ValidationResult result = ValidationHelper.ValidateOperationOrParameterName(constant.Name, Language.Text(LanguageConstants.THE_NAME_OF_PARAMETER_OR_CONSTANT_NAME_IS_INVALID, constant.Name));
                if (!result.IsValid)
                {
                    return result;
                }

                if (names.Contains(constant.Name))
                {
                    return new ValidationResult(Language.Text(LanguageConstants.DUPLICATE_EXPORTABLE_PARAMETERS_ARE_NOT_ALLOWED));
                }
                names.Add(constant.Name);

                if (string.IsNullOrEmpty(constant.Name) || string.IsNullOrEmpty(constant.Value))
                {
                    return new ValidationResult(Language.Text(LanguageConstants.CONSTANTS_CANT_BE_EMPTY));
                }
            }

            switch (_webService.AuthMode)
            {
                // Basic or digest mode requires only a username; the password may be empty.
                case HttpWebService.HttpAuthModeEnum.BasicDigestAuth:
                    if (string.IsNullOrEmpty(Username))
                    {
                        return new ValidationResult(Language.Text(LanguageConstants.BASIC_AUTHENTICATION_REQUIRES_USERNAME));
                    }

                    break;
                case HttpWebService.HttpAuthModeEnum.OpenAuth:
                    // OAuth 1 style mode requires the consumer key, shared secret and signature
                    // method. The token secret and access token are not checked.
                    if (string.IsNullOrEmpty(SharedSecret) || string.IsNullOrEmpty(ConsumerKey) || string.IsNullOrEmpty(SignatureMethod))
                    {
                        return new ValidationResult(Language.Text(LanguageConstants.OPEN_AUTHENTICATION_REQUIRES_CONSUMERKEY_SHAREDSECRET_SIGNATUREMETHOD));
                    }

                    break;
				// OAuth2 requires a consumer key, username, redirection URL and exchange endpoint
				// URL, plus an authorization URL unless GrantType is exactly "Client Credentials".
				// Example: that grant type with an empty authorization URL passes this clause. The
				// failure text here is a fixed string, not a Language lookup.
				case HttpWebService.HttpAuthModeEnum.OAuth2:
                    if (string.IsNullOrEmpty(ConsumerKey) || string.IsNullOrEmpty(Username) || string.IsNullOrEmpty(WebService.Authentication.RedirectionURL.Value) || string.IsNullOrEmpty(WebService.Authentication.ExchangeEndpointURL.Value) ||
						((string.IsNullOrEmpty(WebService.Authentication.AuthorizationURL.Value)) && WebService.Authentication.GrantType.Value != "Client Credentials") || string.IsNullOrEmpty(WebService.Authentication.RedirectionURL.Value))
                    {
                        return new ValidationResult("Error validation");
                    }

                    break;
                case HttpWebService.HttpAuthModeEnum.WindowsAuth:
                    // With the flag on, a username is required, and the basic-auth message is
                    // reused for it.
                    if (_specifyLogonCredentails)
                    {
                        if (string.IsNullOrEmpty(Username))
                        {
                            return new ValidationResult(Language.Text(LanguageConstants.BASIC_AUTHENTICATION_REQUIRES_USERNAME));
                        }
                    }
                    else
                    {
                        // With the flag off, validating clears any stored credentials, matching
                        // what the SpecifyLogonCredentails setter does.
                        Username = null;
                        Password = null;
                        Domain = null;
                    }
                    break;
                // NoAuth and every mode without a case here, X509 included, need no fields. A
                // missing certificate is not reported by this method.
                case HttpWebService.HttpAuthModeEnum.NoAuth:
                default:
                    break;
            }

            return new ValidationResult();
        }

        public override object Clone()
        {
            // The whole project is copied so the clone can be edited without touching the
            // original. GetObjectByObject then finds the copied service that corresponds to
            // _webService.
            Lanrinex.Lanrinex clonedProject = CloneLanrinex(_webService.Project);
            // The copy takes its core version from the project rather than _coreVersion. Its logon
            // flag is recomputed by the constructor from the copied credentials, so a flag turned
            // on with no credentials entered comes back false.
            return new HTTPWebServiceConfigurationBindingObject((HttpWebService)GetObjectByObject(clonedProject, _webService), _webService.Project.CoreVersion);
        }

        /// <summary>
        /// Returns true as soon as another service in the project has the same name. The comparison
        /// uses string equality, so it is case-sensitive, and services with the same GUID count as
        /// this one.
        /// </summary>
        private bool IsDuplicateName()
        {
            bool result = false;
            foreach (var webService in _webService.Project.WebServices)
            {
                if (webService.Name == _webService.Name && webService.GUID != _webService.GUID)
                {
                    result = true;
                    break;
                }
            }
            return result;
        }
    }
}
