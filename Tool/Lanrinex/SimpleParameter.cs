/*
 * A plain named value with a friendly name, an optional flag and a description, serialized like
 * its sibling classes. Unlike ExportParameter, this class overrides no transform or filter hook.
 */
using System;
using System.Collections.Generic;
using System.Collections;
using System.Reflection;
using Lanrinex.Attributes;

namespace Lanrinex
{
    /// <summary>
    /// A replacement for the Parameter object which we can't edit.
    /// </summary>
    public class SimpleParameter : LanrinexObject
    {
        #region Properties

        public String Name { get; set; }
        public string FriendlyNameParameter { get;  set; }
        public String Value { get; set;}
        public bool Optional { get; set; }
        public String Description { get; set; }

        #endregion

        #region Variables
        /// <summary>
        /// Names SimpleParameter, so reflection covers the five properties declared here.
        /// </summary>
        Type _selfType = MethodInfo.GetCurrentMethod().DeclaringType;
        #endregion

        #region Constructors and Destructors

        /// <summary>
        /// Optional starts false and Description starts empty rather than null; Name,
        /// FriendlyNameParameter and Value stay null until they are set or read from XML.
        /// </summary>
        internal SimpleParameter()
        {
            Optional = false;
            Description = String.Empty;
        }

        #endregion

        #region Methods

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

        protected override void OnAttributeSax(string name, string value)
        {
            if (!base.AssignPropertyFromAttributeSax(_selfType, name, value))
            {
                base.OnAttributeSax(name, value);
            }
        }

        #endregion
    }
}
