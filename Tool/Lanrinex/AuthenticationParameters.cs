/*
 * Holds a fixed set of ExportParameter objects that describe how a connection authenticates, each
 * exposed read-only through a property. The constructor sets nothing, so every backing field stays
 * null until Initialize runs. Initialize runs the base setup, creates each parameter through
 * Project with this object's GUID, then calls updateNames to fill blank display names on eight of
 * them. Serialization is layered: WriteXmlElementSax streams the base class's properties before
 * this class's public ones, and OnElementSax and OnAttributeSax try this class's properties first
 * and hand anything unmatched to the base.
 */
using System;
using System.Collections.Generic;
using System.Collections;
using System.Reflection;

namespace Lanrinex
{
    public class AuthenticationParameters : LanrinexObject
    {
        #region Properties

        /// <summary>
        /// Each getter returns the field that Initialize filled; there are no setters, so callers
        /// can change a parameter object but cannot replace it.
        /// </summary>
        public ExportParameter Username 
        { 
            get 
            {
                return _username;
            } 
        }
        public ExportParameter Password 
        { 
            get
            {
                return _password;
            } 
        }
        public ExportParameter Domain 
        { 
            get 
            {
                return _domain;
            } 
        }
        public ExportParameter SharedSecret 
        { 
            get 
            {
                return _sharedSecret;
            } 
        }
        public ExportParameter ConsumerKey 
        { 
            get 
            {
                return _consumerKey;
            } 
        }
        public ExportParameter SignatureMethod 
        { 
            get 
            {
                return _signatureMethod;
            } 
        }
        public ExportParameter AccessToken 
        { 
            get 
            {
                return _accessToken;
            } 
        }
        public ExportParameter TokenSecret 
        { 
            get 
            {
                return _tokenSecret;
            } 
        }
        public ExportParameter AuthorizationURL 
        { 
            get 
            {
                return _authorizationURL;
            } 
        }
        public ExportParameter ExchangeEndpointURL 
        { 
            get 
            {
                return _exchangeEndpointURL;
            } 
        }
        public ExportParameter RedirectionMethod 
        { 
            get 
            {
                return _redirectionMethod;
            } 
        }
        public ExportParameter RedirectionURL 
        { 
            get 
            {
                return _redirectionURL;
            } 
        }
        public ExportParameter ExtractUrl 
        { 
            get 
            {
                return _extractUrl;
            } 
        }
        public ExportParameter RequiredScope 
        { 
            get 
            {
                return _requiredScope;
            }
        }
        public ExportParameter GrantType 
        { 
            get 
            {
                return _grantType;
            }
        }
        public ExportParameter Port 
        { 
            get 
            {
                return _port;
            }
        }
        public ExportParameter UseJSONForOAUTH2
        {
            get
            {
                return _useJSONForOAUTH2;
            }
        }
        #endregion

        #region Variables

        /// <summary>
        /// Backing fields for the properties above; each gets its own ExportParameter in Initialize
        /// and is null before that.
        /// </summary>
        ExportParameter _username;
        ExportParameter _password;
        ExportParameter _domain;
        ExportParameter _sharedSecret;
        ExportParameter _consumerKey;
        ExportParameter _signatureMethod;
        ExportParameter _accessToken;
        ExportParameter _tokenSecret;
        ExportParameter _authorizationURL;
        ExportParameter _exchangeEndpointURL;
        ExportParameter _redirectionMethod;
        ExportParameter _redirectionURL;
        ExportParameter _extractUrl;
        ExportParameter _requiredScope;
        ExportParameter _grantType;
        ExportParameter _port;
        ExportParameter _useJSONForOAUTH2;

        /// <summary>
        /// The initializer runs inside this class's constructor, so GetCurrentMethod's declaring
        /// type is AuthenticationParameters even for a subclass instance; it limits the
        /// reflection-based writers and readers to properties declared on this class.
        /// </summary>
        Type _selfType = MethodInfo.GetCurrentMethod().DeclaringType;
        #endregion

        #region Constructors and Destructors

        /// <summary>
        /// Empty on purpose: all setup is in Initialize, which has to run before any property is
        /// read.
        /// </summary>
        internal AuthenticationParameters()
        {
        }

        #endregion

        #region Methods
        internal override void Initialize()
        {
            base.Initialize();
            // Each call makes a separate ExportParameter tied to this object's GUID; all of them
            // have to exist before updateNames reads their Name.
            _username = Project.CreateExportParameter(GUID);
            _password = Project.CreateExportParameter(GUID);
            _domain = Project.CreateExportParameter(GUID);
            _sharedSecret = Project.CreateExportParameter(GUID);
            _consumerKey = Project.CreateExportParameter(GUID);
            _signatureMethod = Project.CreateExportParameter(GUID);
            _accessToken = Project.CreateExportParameter(GUID);
            _tokenSecret = Project.CreateExportParameter(GUID);
            _authorizationURL = Project.CreateExportParameter(GUID);
            _exchangeEndpointURL = Project.CreateExportParameter(GUID);
            _redirectionMethod = Project.CreateExportParameter(GUID);
            _requiredScope = Project.CreateExportParameter(GUID);
            _grantType = Project.CreateExportParameter(GUID);
            _port = Project.CreateExportParameter(GUID);
            _redirectionURL = Project.CreateExportParameter(GUID);
            _extractUrl = Project.CreateExportParameter(GUID);
            _useJSONForOAUTH2 = Project.CreateExportParameter(GUID);
            // Must come after the creations above, because updateNames dereferences the first
            // eight fields and would throw NullReferenceException on a null one.
            updateNames();
        }

        internal override IEnumerable<LanrinexObjectProperty> WriteXmlElementSax()
        {
            // Iterator: nothing runs until the caller enumerates, and then base properties come
            // out before the ones declared here.
            foreach (var it in base.WriteXmlElementSax())
                yield return it;

            foreach (var it in writePublicPropertiesSax(_selfType))
                yield return it;
        }

        /// <summary>
        /// Properties declared here are matched first; anything else goes to LanrinexObject.
        /// </summary>
        protected override void OnElementSax(string name)
        {
            if (!AssignPropertyFromReaderSax(_selfType, name))
            {
                base.OnElementSax(name);
            }
        }

        protected override void OnAttributeSax(string name, string value)
        {
            // A false result means no property of this class has that attribute name, so the base
            // gets a chance to assign it.
            if (!base.AssignPropertyFromAttributeSax(_selfType, name, value))
            {
                base.OnAttributeSax(name, value);
            }
        }

        /// <summary>
        /// Only these eight parameters get a fallback name. A Name that is already set and not
        /// blank is kept; otherwise the text LangaugeConstants.GetStringDefault returns for the
        /// given number and bracketed default is used. The other parameters keep the Name they were
        /// created with.
        /// </summary>
        private void updateNames()
        {
            _username.Name = firstNotBlankValue(_username.Name, LangaugeConstants.GetStringDefault(6, "<Username>"));
            _password.Name = firstNotBlankValue(_password.Name, LangaugeConstants.GetStringDefault(7, "<Password>"));
            _domain.Name = firstNotBlankValue(_domain.Name, LangaugeConstants.GetStringDefault(8, "<Domain>"));
            _sharedSecret.Name = firstNotBlankValue(_sharedSecret.Name, LangaugeConstants.GetStringDefault(9, "<Shared Secret>"));
            _consumerKey.Name = firstNotBlankValue(_consumerKey.Name, LangaugeConstants.GetStringDefault(10, "<Consumer Key>"));
            _signatureMethod.Name = firstNotBlankValue(_signatureMethod.Name, LangaugeConstants.GetStringDefault(11, "<Signature Method>"));
            _accessToken.Name = firstNotBlankValue(_accessToken.Name, LangaugeConstants.GetStringDefault(12, "<Access Token>"));
            _tokenSecret.Name = firstNotBlankValue(_tokenSecret.Name, LangaugeConstants.GetStringDefault(13, "<Token Secret>"));
        }
        /// <summary>
        /// Returns the first argument that is not null, empty or whitespace, exactly as passed in
        /// and not trimmed; if none qualifies, the result is an empty string. Example: (null, "  ",
        /// " abc ") gives " abc ", and ("", " ") gives "".
        /// </summary>
        private string firstNotBlankValue(params string[] args)
        {
            foreach(var arg in args)
            {
                // Null is treated as empty so that Trim cannot throw.
                if((arg??"").Trim()!="")
                {
                    return arg;
                }
            }
            return "";
        }
        #endregion
    }
}
