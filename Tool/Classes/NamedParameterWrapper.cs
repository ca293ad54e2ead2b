/*
 * Puts a schema element and a parameter detail behind one Name property, so that the two kinds can
 * be matched against each other by name.
 */
using System;
using System.Xml.Schema;
using System.Runtime.InteropServices.ComTypes;
using Tool.Interfaces;

namespace Tool.Classes
{
    internal class NamedParameterWrapper
    {
        private XmlSchemaElement _parameterElement;
        private IParameterDetails _parameterDetail;
        public NamedParameterWrapper(XmlSchemaElement parameter)
        {
            this._parameterElement = parameter;
        }

        public NamedParameterWrapper(IParameterDetails parameter)
        {
            this._parameterDetail = parameter;
        }

        public string Name
        {
            get
            {
                // Parameter details take precedence. Their FriendlyName is used unless it is null
                // or empty, in which case Name is used. A wrapper with neither source set throws.
                if (this._parameterDetail != null)
                {
                    if (!String.IsNullOrEmpty(this._parameterDetail.FriendlyName))
                        return this._parameterDetail.FriendlyName;
                    return this._parameterDetail.Name;
                }
                if (this._parameterElement != null)
                    return this._parameterElement.Name;
                throw new NotSupportedException("No XmlSchemaElement nor IParameterDetails set");
            }
        }

        /// <summary>
        /// Equality is by Name only, and List.Contains in the validator relies on it.
        /// </summary>
        public override bool Equals(object obj)
        {
            return (obj as NamedParameterWrapper).Name.Equals(this.Name);
        }
    }

}
