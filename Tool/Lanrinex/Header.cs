/*
 * Declares four project items that write and read themselves the same way. Writing yields the base
 * class's properties and then the public properties of the declaring class. Reading offers each
 * attribute, and for Header and PortOperationCollection each element, to the declaring class's
 * properties first, and hands it to the base only when none of them takes it.
 */
using System;
using System.Collections.Generic;
using System.Reflection;

namespace Lanrinex
{
    /// <summary>
    /// A named HTTP header with its value. AllowMapping lets the step map a value into it.
    /// </summary>
    public class Header : SimpleParameter
    {
        #region Properties

        public bool AllowMapping { get; set; }

        #endregion

        #region Variables
        /// <summary>
        /// This is set by a field initializer, which runs inside the constructor, so it is always
        /// Header even for a derived instance, unlike GetType(). It is the type passed to the
        /// property writer and readers below.
        /// </summary>
        Type _selfType = MethodInfo.GetCurrentMethod().DeclaringType;
        #endregion

        /// <summary>
        /// Internal, so code outside this assembly cannot construct a Header directly. Collection's
        /// reader can still make one through Activator with non-public access when no constructor
        /// is registered for it.
        /// </summary>
        internal Header()
        {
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
            // Only an element that no property of Header takes is passed on to the base class.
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
    }

    /// <summary>
    /// Tells whether an operation's schema was made from JSON, and whether that JSON is a plain array.
    /// </summary>
    public class OperationSchemaInfo : LanrinexObject
    {
        public bool IsJson { get; set; }
        public bool IsPlainArray { get; set; }

        Type _selfType = MethodInfo.GetCurrentMethod().DeclaringType;

        public OperationSchemaInfo()
        {
        }

        internal override IEnumerable<LanrinexObjectProperty> WriteXmlElementSax()
        {
            foreach (var it in base.WriteXmlElementSax())
                yield return it;

            foreach (var it in writePublicPropertiesSax(_selfType))
                yield return it;
        }

        /// <summary>
        /// There is no OnElementSax override here, so child elements are handled only by the base
        /// class.
        /// </summary>
        protected override void OnAttributeSax(string name, string value)
        {
            if (!base.AssignPropertyFromAttributeSax(_selfType, name, value))
            {
                base.OnAttributeSax(name, value);
            }
        }
    }

    /// <summary>
    /// A value kept with the project, such as a certificate, that is written only in a dump of the
    /// project and never in an exported one.
    /// </summary>
    public class NonExportableField : LanrinexObject
    {
        public string Value { get; set; }

        Type _selfType = MethodInfo.GetCurrentMethod().DeclaringType;

        internal NonExportableField()
        {
        }

        internal override IEnumerable<LanrinexObjectProperty> WriteXmlElementSax()
        {
            foreach (var it in base.WriteXmlElementSax())
                yield return it;

            foreach (var it in writePublicPropertiesSax(_selfType))
                yield return it;
        }

        protected override bool FilterProperty(string propertyName)
        {
            // Returns true for every property except Value, and for Value only in Dump mode. For
            // example, when CurrentXmlMode is not Dump, "Value" gives false and is left out, while
            // any other name gives true.
            return Project.CurrentXmlMode == Lanrinex.XmlMode.Dump || propertyName != "Value";
        }

        protected override void OnAttributeSax(string name, string value)
        {
            if (!base.AssignPropertyFromAttributeSax(_selfType, name, value))
            {
                base.OnAttributeSax(name, value);
            }
        }
    }

    /// <summary>
    /// The operations that one port (endpoint) of a WSDL service offers.
    /// </summary>
    public class PortOperationCollection : LanrinexObject
    {
        /// <summary>
        /// The owning service is captured at construction because the item constructor set in
        /// Initialize needs it to create each WsdlOperation that is read.
        /// </summary>
        private WsdlWebService _service;
        /// <summary>
        /// Initialize assigns a new collection to this field through an out parameter, so items
        /// added here before Initialize are not kept.
        /// </summary>
        private Collection<WsdlOperation> _operations = new Collection<WsdlOperation>();

        Type _selfType = MethodInfo.GetCurrentMethod().DeclaringType;

        internal PortOperationCollection(WsdlWebService service)
        {
            _service = service;
        }

        public string PortName { get; set; }

        public Collection<WsdlOperation> Operations
        {
            get { return _operations; }
        }

        internal override void Initialize()
        {
            base.Initialize();
            // Only WsdlOperation is allowed, and each item read is made by CreateWsdlOperation for
            // the owning service with this port's GUID.
            Project.CreateCollection(out _operations, new Type[] { typeof(WsdlOperation) },
                new Attributes.ObjectConstructor[] { lanrinex => lanrinex.CreateWsdlOperation(_service, GUID) }, GUID);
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
    }
}
