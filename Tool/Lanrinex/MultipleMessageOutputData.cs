/*
 * Adds output options and an optional link to an Operation to MultipleMessageData. The link is
 * read from a DocumentSourceRef attribute holding a GUID and resolved through Project. The other
 * properties use the same reflection-based reading and writing as the rest of the chain.
 */
using System;
using System.Collections.Generic;
using System.Collections;
using System.Reflection;
using Lanrinex.Attributes;

namespace Lanrinex
{
    public class MultipleMessageOutputData : MultipleMessageData
    {

        #region Properties

        public bool NoDataIsOutput { get; set; }
        /// <summary>
        /// These attributes mark the reference as optional and tie it to the DocumentSourceRef name
        /// that OnAttributeSax handles.
        /// </summary>
        [OptionalReference]
        [LanrinexObjectReference("DocumentSourceRef")]
        public Operation DocumentSource { get; set; }
        public String MessageMappingXML { get; set; }
        public bool OutputDocumentsFromMessage { get; set; }

        #endregion
        #region Variables
        Type _selfType = MethodInfo.GetCurrentMethod().DeclaringType;
        #endregion
        #region Constructors and Destructors
        internal MultipleMessageOutputData()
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
            switch (name)
            {
                case "DocumentSourceRef":
                    // new Guid throws on text that is not a GUID, and the cast throws
                    // InvalidCastException if the object found is not an Operation; a null lookup
                    // result is assigned as null.
                    DocumentSource = (Operation)base.Project.GetRefObject(new Guid(value));
                    return;
                // An attribute named after the property itself is dropped, so only the reference
                // form can set DocumentSource.
                case "DocumentSource":
                    return;
            }

            if (!base.AssignPropertyFromAttributeSax(_selfType, name, value))
            {
                base.OnAttributeSax(name, value);
            }
        }
        #endregion
    }
}
