/*
 * Base class for the message data classes, adding a DataStructureXML string. Each subclass keeps
 * its own _selfType, so writing walks up the chain and yields LanrinexObject's properties, then
 * this class's, then the subclass's. Reading hands a name it cannot match up one level at a time.
 */
using System;
using System.Collections.Generic;
using System.Collections;
using System.Reflection;
using Lanrinex.Attributes;

namespace Lanrinex
{
    public class MultipleMessageData : LanrinexObject
    {
        #region Properties

        public String DataStructureXML { get; set; }

        #endregion
        #region Variables
        /// <summary>
        /// Private and set in this class's constructor, so a subclass's own _selfType field does
        /// not replace it.
        /// </summary>
        Type _selfType = MethodInfo.GetCurrentMethod().DeclaringType;
        #endregion
        #region Constructors and Destructors
        internal MultipleMessageData()
        {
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
        /// <summary>
        /// Unmatched attributes continue to LanrinexObject.
        /// </summary>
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
