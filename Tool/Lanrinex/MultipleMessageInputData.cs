/*
 * Adds one flag, UseDocumentFromAnotherTaskAsInput, to MultipleMessageData. XML handling follows
 * the same chain: base properties are written before the flag, and a name read from XML is checked
 * against this class first, then MultipleMessageData, then LanrinexObject.
 */
using System;
using System.Collections.Generic;
using System.Collections;
using System.Reflection;
using Lanrinex.Attributes;

namespace Lanrinex
{
    public class MultipleMessageInputData : MultipleMessageData
    {

        #region Properties
        /// <summary>
        /// No constructor assigns this flag, so it reads as false until it is set or read from XML.
        /// </summary>
        public bool UseDocumentFromAnotherTaskAsInput { get; set; }
        #endregion
        #region Variables
        Type _selfType = MethodInfo.GetCurrentMethod().DeclaringType;
        #endregion
        #region Constructors and Destructors

        internal MultipleMessageInputData()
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
