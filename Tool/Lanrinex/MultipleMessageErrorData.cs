/*
 * Adds a mapping string and a flag to MultipleMessageData. Writing yields everything from
 * MultipleMessageData first, including DataStructureXML, and then these two properties. Reading
 * tries them before passing the name to MultipleMessageData, which tries DataStructureXML before
 * LanrinexObject.
 */
using System;
using System.Collections.Generic;
using System.Collections;
using System.Reflection;
using Lanrinex.Attributes;

namespace Lanrinex
{
    public class MultipleMessageErrorData : MultipleMessageData
    {
        #region Properties
        public String MessageMappingXML { get; set; }
        public bool IsStandardErrorDataOutputOverriden { get; set; }
        #endregion
        #region Variables
        /// <summary>
        /// Names MultipleMessageErrorData; the base class's field of the same name is separate and
        /// still names MultipleMessageData.
        /// </summary>
        Type _selfType = MethodInfo.GetCurrentMethod().DeclaringType;
        #endregion
        #region Constructors and Destructors

        internal MultipleMessageErrorData()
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
