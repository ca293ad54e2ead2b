/*
 * Holds an ordered Sequence that may contain OperationDesign and BatchDesign entries; through
 * BatchDesign and ChangeSetDesign, further designs nest below it. Initialize builds the collection
 * with one factory per allowed type, each creating the child from this object's GUID.
 * Serialization writes base properties first and reads by trying this class before the base, as
 * the other classes do.
 */
using System;
using System.Collections.Generic;
using System.Collections;
using System.Reflection;
using Lanrinex.Attributes;

namespace Lanrinex
{
    public class MultipleOperationDesignRoot : LanrinexObject
    {
        #region Properties
        /// <summary>
        /// The allowed types here have to match the Type array in Initialize, whose factories are
        /// listed in the same order.
        /// </summary>
        [TypeConstraint(typeof(OperationDesign))]
        [TypeConstraint(typeof(BatchDesign))]
        public Collection<LanrinexObject> Sequence { get { return _sequence; } }
        #endregion
        #region Variables
        Collection<LanrinexObject> _sequence;
        Type _selfType = MethodInfo.GetCurrentMethod().DeclaringType;
        #endregion
        #region Constructors and Destructors

        internal MultipleOperationDesignRoot()
        {
        }
        #endregion
        #region Methods
        internal override void Initialize()
        {
            base.Initialize();
            // Runs after base.Initialize; _sequence is an out argument, so CreateCollection
            // assigns the field directly.
            Project.CreateCollection<LanrinexObject>(
                out _sequence,
                new Type[]{
                    typeof(OperationDesign),
                    typeof(BatchDesign)},
                new ObjectConstructor[]{
                    delegate(Lanrinex lanrinex){
                    return lanrinex.CreateOperationDesign(GUID);},
                    delegate(Lanrinex lanrinex){
                    return lanrinex.CreateBatchDesign(GUID);}},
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
