/*
 * Carries a Name and a Body string and has no logic beyond XML handling. Writing yields
 * LanrinexObject's properties and then these two. Reading assigns an element or attribute to one
 * of them when the name matches and otherwise passes it to the base.
 */
using System;
using System.Collections.Generic;
using System.Collections;
using System.Reflection;

namespace Lanrinex
{
    public class Function : LanrinexObject
    {

        #region Properties

        public String Name { get; set; }
        public String Body { get; set; }

        #endregion

        #region Variables

        /// <summary>
        /// Set by this class's constructor, so at this level reflection covers only Name and Body.
        /// </summary>
        Type _selfType = MethodInfo.GetCurrentMethod().DeclaringType;
        #endregion

        #region Constructors and Destructors

        internal Function()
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
