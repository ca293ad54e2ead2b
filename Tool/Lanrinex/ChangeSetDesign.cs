/*
 * Holds an ordered Sequence that accepts only OperationDesign entries. Initialize creates it with
 * a single factory that builds each new OperationDesign from this object's GUID. Serialization
 * follows the other classes: base properties are written first, and elements and attributes that
 * do not match this class go on to LanrinexObject.
 */
using System;
using System.Collections.Generic;
using System.Collections;
using System.Reflection;
using Lanrinex.Attributes;

namespace Lanrinex
{
    public class ChangeSetDesign : LanrinexObject
    {

        #region Properties
        /// <summary>
        /// The single allowed type matches the one entry in the Type and ObjectConstructor arrays
        /// given to CreateCollection.
        /// </summary>
        [TypeConstraint(typeof(OperationDesign))]
        public Collection<LanrinexObject> Sequence { get { return _sequence; } }
        #endregion

        #region Variables
        Collection<LanrinexObject> _sequence;
        Type _selfType = MethodInfo.GetCurrentMethod().DeclaringType;
        #endregion

        #region Constructors and Destructors

        internal ChangeSetDesign()
        {
        }

        #endregion

        #region Methods
        internal override void Initialize()
        {
            // Base setup comes before the collection is created, and _sequence stays null until
            // this method runs.
            base.Initialize();
            Project.CreateCollection<LanrinexObject>(
                out _sequence,
                new Type[]{
                    typeof(OperationDesign)},
                new ObjectConstructor[]{
                    delegate(Lanrinex lanrinex){
                    return lanrinex.CreateOperationDesign(GUID);}},
            GUID);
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
