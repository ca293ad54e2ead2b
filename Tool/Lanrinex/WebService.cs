/*
 * Abstract base class for service definitions. It holds a name, a description, logging and TLS
 * switches, a Basic/Digest mode, an AuthenticationParameters object and an X509 certificate field.
 * Initialize creates the authentication parameters and the certificate field through Project with
 * this object's GUID. Writing yields base properties before this class's public ones, and reading
 * tries this class's properties before LanrinexObject.
 */
using System;
using System.Collections.Generic;
using System.Collections;
using System.Reflection;
using Lanrinex.Attributes;


namespace Lanrinex
{
    public abstract class WebService : LanrinexObject
    {
        #region Variables

        /// <summary>
        /// Both are created in Initialize; Authentication exposes the first read-only, while
        /// X509Certificate also lets callers replace the second.
        /// </summary>
        AuthenticationParameters _authenticationParameters;
        NonExportableField _x509Cetificate;
        
        /// <summary>
        /// Set in WebService's constructor, so it names WebService even in a concrete subclass, and
        /// only properties declared here are handled at this level.
        /// </summary>
        Type _selfType = MethodInfo.GetCurrentMethod().DeclaringType;
        #endregion

        #region Properties
        public bool ExtendedLoggingEnabled { get; set; }
        public bool UseTLS12 { get; set; }
        public BasicDigestAuthenticationMode BasicDigestAuthMode { get; set; }
        public String Name { get; set; }
        public String Description { get; set; }
        public AuthenticationParameters Authentication { get { return _authenticationParameters; } }
        public NonExportableField X509Certificate
        {
            get
            {
                return _x509Cetificate;
            }
            set
            {
                _x509Cetificate = value;
            }
        }
        #endregion
        #region Constructors and Destructors

        internal WebService()
        {
        }

        #endregion

        /// <summary>
        /// Creates the two owned objects; until this runs, Authentication and X509Certificate
        /// return null.
        /// </summary>
        internal override void Initialize()
        {
            _authenticationParameters = Project.CreateAuthenticationParameters(GUID);
            _x509Cetificate = Project.CreateNonExportableField(GUID);
        }

        internal override IEnumerable<LanrinexObjectProperty> WriteXmlElementSax()
        {
            foreach (var it in base.WriteXmlElementSax())
                yield return it;

            foreach (var it in writePublicPropertiesSax(_selfType))
                yield return it;
        }

        protected override void OnElementSax(string name)
        {
            if (!AssignPropertyFromReaderSax(_selfType, name))
            {
                base.OnElementSax(name);
            }
        }

        /// <summary>
        /// Attributes this class does not declare continue up to LanrinexObject.
        /// </summary>
        protected override void OnAttributeSax(string name, string value)
        {
            if (!base.AssignPropertyFromAttributeSax(_selfType, name, value))
            {
                base.OnAttributeSax(name, value);
            }
        }
    }
}
