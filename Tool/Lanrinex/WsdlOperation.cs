/*
 * Models one operation of a WSDL web service as a project object that keeps its owning service,
 * three message schemas and a collection of HTTP headers. Initialize creates the schemas and the
 * header collection through the project, with this operation's GUID as owner. The schema setters
 * copy text into those objects, so Initialize must run before any schema is set. Saving writes the
 * base properties, a ParentWebServiceRef GUID and the remaining public properties, and loading
 * turns that GUID back into the service object. Copy builds a sibling operation under a name no
 * other operation of the service has.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Lanrinex.Attributes;

namespace Lanrinex
{
    /// <summary>
    /// An operation of a WSDL service: the method it calls, its input, output and fault message
    /// schemas, and the HTTP headers sent with its requests.
    /// </summary>
    public class WsdlOperation : Operation
    {
        /// <summary>
        /// Assigned while the constructor runs, so it is WsdlOperation; the reflection helpers use
        /// it to choose which public properties to write and read.
        /// </summary>
        Type _selfType = System.Reflection.MethodBase.GetCurrentMethod().DeclaringType;

        private WsdlWebService _parentWebService;
        private LanrinexLargeString _inputMessageSchema;
        private LanrinexLargeString _outputMessageSchema;
        private LanrinexLargeString _faultMessageSchema;
        private Collection<Header> _inputHttpHeaders = new Collection<Header>();

        internal WsdlOperation(WsdlWebService parentWebService)
        {
            _parentWebService = parentWebService;
        }

        [LanrinexObjectReference("ParentWebServiceRef")]
        public WsdlWebService ParentWebService
        {
            get { return _parentWebService; }
        }

        public string MethodName { get; set; }

        public LanrinexLargeString InputMessageSchema
        {
            get { return _inputMessageSchema; }
            // Copies the text into this operation's own large string rather than storing the given
            // object, so the caller's object is not shared.
            set { _inputMessageSchema.CopyFrom(value); }
        }

        public LanrinexLargeString OutputMessageSchema
        {
            get { return _outputMessageSchema; }
            set { _outputMessageSchema.CopyFrom(value); }
        }

        public LanrinexLargeString FaultMessageSchema
        {
            get { return _faultMessageSchema; }
            set { _faultMessageSchema.CopyFrom(value); }
        }

        [TypeConstraint(typeof(Header))]
        public Collection<Header> InputHttpHeaders
        {
            get { return _inputHttpHeaders; }
        }

        internal override void Initialize()
        {
            base.Initialize();
            _inputMessageSchema = Project.CreateLargeString(GUID);
            _outputMessageSchema = Project.CreateLargeString(GUID);
            _faultMessageSchema = Project.CreateLargeString(GUID);
            Project.CreateCollection(out _inputHttpHeaders, new Type[] { typeof(Header) },
                new ObjectConstructor[] { lanrinex => lanrinex.CreateHeader(GUID) }, GUID);
        }

        internal override IEnumerable<LanrinexObjectProperty> WriteXmlElementSax()
        {
            foreach (var property in base.WriteXmlElementSax())
            {
                yield return property;
            }

            // The parent web service is written as a GUID reference, not as a nested object.
            foreach (var property in writeXml("ParentWebServiceRef", ParentWebService.GUID))
                yield return property;
            {
                var exclude = new List<string>();
                // ParentWebService is left out because it is already written above as
                // ParentWebServiceRef.
                exclude.Add("ParentWebService");

                foreach (var property in writePublicPropertiesSax(_selfType, exclude))
                    yield return property;
            }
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
            if (name == "ParentWebServiceRef")
            {
                // new Guid throws on text that is not a GUID, and the cast throws if the object
                // found is not a WsdlWebService. Because the attribute name ends in Ref, XmlHelper
                // remaps it together with the service's own GUID.
                _parentWebService = (WsdlWebService)Project.GetRefObject(new Guid(value));
            }
            else if (!AssignPropertyFromAttributeSax(_selfType, name, value))
            {
                base.OnAttributeSax(name, value);
            }
        }

        /// <summary>
        /// Creates a copy of this operation in the same web service, under a name that no other
        /// operation of the service has.
        /// </summary>
        public WsdlOperation Copy()
        {
            WsdlOperation newOp = Project.CreateWsdlOperation(this.ParentWebService, this.ParentWebService.GUID);
            string newName = Name;
            // Adds the copy marker in front of the name again until no operation of the service
            // uses it; GetStringDefault with no arguments returns "<Copy_of_>" unchanged. Example:
            // copying "Get" gives "<Copy_of_>Get", or "<Copy_of_><Copy_of_>Get" if that name is
            // taken.
            do
            {
                newName = LangaugeConstants.GetStringDefault(17, "<Copy_of_>") + newName;
            }
            while (ParentWebService.Operations.Any(op => op.Name == newName));
            newOp.Name = newName;
            newOp.Description = this.Description;
            newOp.Available = this.Available;
            newOp.BatchUrl = this.BatchUrl;
            newOp.SupportsBatchProcessing = this.SupportsBatchProcessing;
            newOp.MethodName = this.MethodName;
            newOp.InputMessageSchema = this.InputMessageSchema;
            newOp.OutputMessageSchema = this.OutputMessageSchema;
            newOp.FaultMessageSchema = this.FaultMessageSchema;
            // Each header is rebuilt as a new Header owned by the new operation, so the copy does
            // not hold the source's header objects.
            foreach (var inputHttpHeader in this.InputHttpHeaders)
            {
                Header newInputHttpHeader = Project.CreateHeader(newOp.GUID);
                newInputHttpHeader.Name = inputHttpHeader.Name;
                newInputHttpHeader.Value = inputHttpHeader.Value;
                newInputHttpHeader.AllowMapping = inputHttpHeader.AllowMapping;
                newOp.InputHttpHeaders.Add(newInputHttpHeader);
            }
            return newOp;
        }
    }
}
