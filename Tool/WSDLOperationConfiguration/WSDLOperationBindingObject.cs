/*
 * Wraps one WSDL operation for the header dialog, exposing its input HTTP headers for grid binding
 * and checking them before they are accepted. Validate starts from a valid result and stops at the
 * first header whose name is empty, is changed by XmlConvert.EncodeName, or is shared with another
 * header. At that point it adds one message and marks the result invalid. Clone passes the
 * operation's project to CloneLanrinex and wraps the object that the returned project's
 * GetRefObject gives for the same GUID.
 */
using System;
using System.Linq;
using Lanrinex;
using Tool.BCL;
using talridor;
using iwdtl;
using System.Xml;
using Tool.Helpers;

namespace Tool.WSDLOperationConfiguration
{
    /// <summary>
    /// Binding object for the dialog <see cref="WSDLOperationConfiguration"/>.
    /// </summary>
    public class WSDLOperationBindingObject : BindingObject
    {
        private WsdlOperation _operation;

        public WSDLOperationBindingObject(WsdlOperation operation)
        {
            _operation = operation;
        }

        /// <summary>
        /// Gets the current WSDL operation. 
        /// </summary>
        public WsdlOperation Operation
        {
            get { return _operation; }
        }

        /// <summary>
        /// Gets the input request headers.
        /// </summary>
        public Collection<Header> InputHeaders
        {
            // The dialog's binding source reaches this property through the DataMember name
            // "InputHeaders", so renaming it breaks that binding.
            get { return _operation.InputHttpHeaders; }
        }

        /// <summary>
        /// Creates a new binding object.
        /// </summary>
        public override object Clone()
        {
            var project = CloneLanrinex(_operation.Project);
            // The cast throws if the object found for this GUID is not a WsdlOperation.
            return new WSDLOperationBindingObject((WsdlOperation)project.GetRefObject(_operation.GUID));
        }

        /// <summary>
        /// Validates the header collection.
        /// </summary>
        public override ValidationResult Validate()
        {
            ValidationResult result = new ValidationResult();
            // ValidateInputHeaders changes and returns the same instance it is given.
            result = ValidateInputHeaders(result);
            return result;
        }

        private ValidationResult ValidateInputHeaders(ValidationResult result)
        {
            // The checks run in this order for each header, and any failure ends the whole loop,
            // so at most one message is added per validation.
            foreach (Header aHeader in InputHeaders)
            {
                if (string.IsNullOrEmpty(aHeader.Name))
                {
                    result.IsValid = false;
                    result.ErrorMessages.Add(Language.Text(LanguageConstants.IWW_SERVICE_CONFIG_TEXT_STRING198199));
                    break;
                }
                if (ContainsInvalidCharacters(aHeader.Name))
                {
                    result.IsValid = false;
                    result.ErrorMessages.Add(Language.Text(LanguageConstants.IWW_SERVICE_CONFIG_TEXT_STRING68199));
                    break;
                }
                if (!HasUniqueName(aHeader))
                {
                    result.IsValid = false;
                    result.ErrorMessages.Add(Language.Text(LanguageConstants.IWW_SERVICE_CONFIG_TEXT_STRING68299));
                    break;
                }
            }
            return result;
        }

        private bool HasUniqueName(Header header)
        {
            // The count includes the header itself, so exactly one means unique; == compares
            // ordinally and case-sensitively, so "Accept" and "accept" count as different.
            return InputHeaders.Where(aHeader => aHeader.Name == header.Name).Count() == 1;
        }

        private bool ContainsInvalidCharacters(string name)
        {
            // Reached only with a non-empty name; EncodeName escapes characters not allowed in an
            // XML name, e.g. "a b" becomes "a_x0020_b", so any difference marks the name invalid.
            string correctName = XmlConvert.EncodeName(name);
            return !name.Equals(correctName);
        }
    }
}
