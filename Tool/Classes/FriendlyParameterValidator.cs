/*
 * Decides whether the parameter names of an operation still match those declared in an XML schema
 * set. The constructor builds NamedParameterWrapper lists once. One side holds the supplied
 * query/header details and the global header details. The other side holds the elements of three
 * named complex types in the schema. AreTheSame() compares the two pairs by name through
 * NamedParameterWrapper.Equals, so a parameter's friendly name counts wherever one is set.
 */
using System;
using System.Collections.Generic;
using System.Xml;
using System.Xml.Schema;
using Tool.Interfaces;
using System.Linq;

namespace Tool.Classes
{
    internal class FriendlyParameterValidator : IFriendlyParameterValidator
    {
        private IList<NamedParameterWrapper> _newQueryAndHttpHeaderParameters;
        private IList<NamedParameterWrapper> _orginalQueryParameters;
        private IList<NamedParameterWrapper> _orginalHttpHeaderParameters;
        private IList<NamedParameterWrapper> _orginalQueryAndHttpHeaderParameters; 
        private IList<NamedParameterWrapper> _newGlobalHttpHeaderParameters;
        private IList<NamedParameterWrapper> _orginalGlobalHttpHeaderParameters;

        public FriendlyParameterValidator(XmlSchemaSet originalSet, IList<IParameterDetails> queryAndHttpHeaderParameters,
            IList<IParameterDetails> globalHttpHeaderParameters)
        {
            // Query and header details arrive as one list, so the schema's separate query and
            // header types are concatenated below to compare like with like. Global headers form
            // their own pair.
            this._newQueryAndHttpHeaderParameters = this.GetNewParameters(queryAndHttpHeaderParameters);
            this._orginalQueryParameters = this.GetOriginalParameters(originalSet, "QueryParametersType");
            this._orginalHttpHeaderParameters = this.GetOriginalParameters(originalSet, "HTTPHeaderParametersType");
            this._orginalQueryAndHttpHeaderParameters = this._orginalQueryParameters.Concat(this._orginalHttpHeaderParameters).ToList();
            this._newGlobalHttpHeaderParameters = this.GetNewParameters(globalHttpHeaderParameters);
            this._orginalGlobalHttpHeaderParameters = this.GetOriginalParameters(originalSet, "GlobalHTTPHeaderParametersType");
        }

        public bool AreTheSame()
        {
            return this.AreTheSame(this._newQueryAndHttpHeaderParameters, this._orginalQueryAndHttpHeaderParameters) &&
                this.AreTheSame(this._newGlobalHttpHeaderParameters, this._orginalGlobalHttpHeaderParameters); 
        }

        /// <summary>
        /// Swaps so that first is the list with at least as many items, then requires each of its
        /// items to have a same-named item in the other list. For example, new {A, B} against
        /// original {A, B, C} is swapped, C is not found, and the result is false. Two empty lists
        /// give true.
        /// </summary>
        public bool AreTheSame(IList<NamedParameterWrapper> first, IList<NamedParameterWrapper> second)
        {
            if (first.Count < second.Count)
            { 
                var temp = first;
                first = second;
                second = temp;
            }

            foreach (var item in first)
            {
                if (!second.Contains(item))
                    return false;
            }

            return true;
        }

        private IList<NamedParameterWrapper> GetNewParameters(IList<IParameterDetails> currentParameters)
        {
            List<NamedParameterWrapper> tempNew = new List<NamedParameterWrapper>();
            if (currentParameters != null)
                foreach (var item in currentParameters)
                    tempNew.Add(new NamedParameterWrapper(item));

            return tempNew;
        }

        /// <summary>
        /// A null set, or no complex type of that name in the fixed target namespace, gives an
        /// empty list. Otherwise each item of the type's top-level sequence is wrapped as a schema
        /// element.
        /// </summary>
        private IList<NamedParameterWrapper> GetOriginalParameters(XmlSchemaSet schemaSet, string typeName)
        {
            List<NamedParameterWrapper> tempOrginal = new List<NamedParameterWrapper>();
            if (schemaSet != null)
            {
                var parameterType = schemaSet.GlobalTypes[new XmlQualifiedName(typeName, "http://www.allador-software.com/WebSvcCon")] as XmlSchemaComplexType;
                if (parameterType != null)
                {
                    foreach (var item in (parameterType.Particle as XmlSchemaSequence).Items)
                        tempOrginal.Add(new NamedParameterWrapper(item as XmlSchemaElement));
                }
            }

            return tempOrginal;
        }
    }
}
