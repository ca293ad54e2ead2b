/*
 * Holds an ordered Sequence whose entries may be OperationDesign or ChangeSetDesign objects.
 * Initialize creates the collection through Project, giving it the allowed types and, in the same
 * order, a factory for each that builds the child from this object's GUID. Writing yields base
 * properties before this class's, and reading tries this class's properties before passing the
 * name to the base.
 */
using System;
using System.Collections.Generic;
using System.Collections;
using System.Reflection;
using Lanrinex.Attributes;

namespace Lanrinex
{
    public class BatchDesign : LanrinexObject
    {
        #region Properties
        /// <summary>
        /// These attributes name the same two types that Initialize passes to CreateCollection; a
        /// new child type has to be added in both places.
        /// </summary>
        [TypeConstraint(typeof(OperationDesign))]
        [TypeConstraint(typeof(ChangeSetDesign))]
        public Collection<LanrinexObject> Sequence { get { return _sequence; } }
        #endregion
        #region Variables
        Collection<LanrinexObject> _sequence;
        /// <summary>
        /// Set in this class's constructor, so it names BatchDesign and limits reflection to the
        /// properties declared here.
        /// </summary>
        Type _selfType = MethodInfo.GetCurrentMethod().DeclaringType;
        #endregion
        #region Constructors and Destructors
        internal BatchDesign()
        {
        }
        #endregion
        #region Methods
        internal override void Initialize()
        {
            base.Initialize();
            Project.CreateCollection<LanrinexObject>(
                out _sequence,
                new Type[]{
                    typeof(OperationDesign),
                    typeof(ChangeSetDesign)},
                new ObjectConstructor[]{
                    delegate(Lanrinex lanrinex){
                    return lanrinex.CreateOperationDesign(GUID);},
                    delegate(Lanrinex lanrinex){
                    return lanrinex.CreateChangeSetDesign(GUID);}},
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

        /// <summary>
        /// Unmatched attributes are passed to LanrinexObject.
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
