/*
 * Adds an HttpHeaders element to an XML Schema element so that an operation's mappable HTTP input
 * headers show up as child elements. InjectHttpHeaders builds that element from the operation's
 * InputHttpHeaders. For a complex type, it prepends the element to a particle group or sets up a
 * new sequence. For a simple type, it replaces the type with a new complex type. Before inserting,
 * it compiles the schema if needed and walks down the base-type chain to pick the complex type
 * that receives the headers.
 */
using System;
using System.Xml.Schema;
using System.Xml;
using Lanrinex;
using solvelio.Interfaces;
namespace solvelio
{
    public static class HttpHeadersHelper
    {
        private static XmlSchemaType GetBaseTypeFittedForInsertingHeaders(XmlSchema schema, XmlSchemaType derivedType)
        {
            // A null schema, or a compile that throws, stops the descent at the type given,
            // because BaseXmlSchemaType is only filled in by schema compilation.
            if (ShouldReturnCurrentTypeBaseOnSchemaCheck(schema))
            {
                return derivedType;
            }

            // The descent continues while the base is a complex type other than xs:anyType. For C
            // extends B, B extends A, and A rests on anyType, the calls go C to B to A, and A is
            // returned.
            if (ShouldGoDeeper(derivedType))
            {
                return GetBaseTypeFittedForInsertingHeaders(schema, derivedType.BaseXmlSchemaType);
            }

            return derivedType;
        }

        private static bool ShouldGoDeeper(XmlSchemaType type)
        {
            return type.BaseXmlSchemaType is XmlSchemaComplexType && !IsAnyType(type.BaseXmlSchemaType);
        }

        /// <summary>
        /// Returns true when the descent must stop. Any exception from compiling is swallowed here
        /// and treated as a stop.
        /// </summary>
        private static bool ShouldReturnCurrentTypeBaseOnSchemaCheck(XmlSchema schema)
        {
            if (schema == null)
            {
                return true;
            }

            if (!schema.IsCompiled)
            {
                try
                {
                    Compile(schema);
                }
                catch (Exception) { return true; }
            }

            return false;
        }

        private static bool IsAnyType(XmlSchemaType compiledType)
        {
            XmlQualifiedName xsdAnyType = new XmlQualifiedName("anyType", "http://www.w3.org/2001/XMLSchema");
            return compiledType.QualifiedName == xsdAnyType;
        }

        private static void Compile(XmlSchema schema)
        {
            // Compiles through a separate XmlSchemaSet. With no validation handler attached,
            // schema errors are thrown as exceptions, which the caller above catches.
            XmlSchemaSet schemaSet = new XmlSchemaSet();
            schemaSet.Add(schema);
            schemaSet.Compile();
        }

        private static XmlSchemaElement BuildHttpHeadersForWSDL(WsdlOperation operation)
        {
            XmlSchemaElement httpHeadersElement = new XmlSchemaElement { Name = "HttpHeaders" };
            XmlSchemaComplexType complexType = new XmlSchemaComplexType();
            XmlSchemaSequence sequence = new XmlSchemaSequence();
            complexType.Particle = sequence;
            httpHeadersElement.SchemaType = complexType;
            // Only headers with AllowMapping set become children. If none qualify, HttpHeaders is
            // still built, with an empty sequence.
            foreach (Header namedHeader in operation.InputHttpHeaders)
            {
                if (namedHeader.AllowMapping)
                {
                    XmlSchemaElement headerElement = new XmlSchemaElement { Name = namedHeader.Name };
                    sequence.Items.Add(headerElement);
                }
            }
            return httpHeadersElement;
        }

        public static void InjectHttpHeaders(XmlSchema schema, XmlSchemaElement element, WsdlOperation operation)
        {
            // A null element leaves the schema unchanged.
            if (element == null) { return; }
            XmlSchemaElement httpHeadersElement = BuildHttpHeadersForWSDL(operation);

            if (element.SchemaType is XmlSchemaComplexType)
            {
                XmlSchemaComplexType complexType = element.SchemaType as XmlSchemaComplexType;
                XmlSchemaType compiledType = GetBaseTypeFittedForInsertingHeaders(schema, element.SchemaType);

                // When the descent returns a complex type, that type replaces the element's own
                // type as the insertion target.
                if (compiledType is XmlSchemaComplexType)
                {
                    complexType = compiledType as XmlSchemaComplexType;
                }

                // Looks for a sequence, choice or all group first as the type's own particle, then
                // as the particle of a complexContent extension.
                XmlSchemaGroupBase group = complexType.Particle as XmlSchemaGroupBase;
                if (group == null)
                {
                    var complexContent = complexType.ContentModel as XmlSchemaComplexContent;
                    if (complexContent != null)
                    {
                        var extensionType = complexContent.Content as XmlSchemaComplexContentExtension;
                        if (extensionType != null)
                        {
                            group = extensionType.Particle as XmlSchemaGroupBase;
                        }
                    }
                }

                if (group != null)
                {
                    // Inserting at index 0 puts HttpHeaders ahead of all existing children.
                    group.Items.Insert(0, httpHeadersElement);
                }
                else
                {
                    // When no group is found, the type's particle is replaced by a new sequence
                    // that holds only HttpHeaders, so any non-group particle it had is dropped.
                    XmlSchemaSequence newSequenceToInject = new XmlSchemaSequence();
                    complexType.Particle = newSequenceToInject;
                    newSequenceToInject.Items.Add(httpHeadersElement);
                }

                return;
            }
            else if (element.SchemaType is XmlSchemaSimpleType)
            {
                XmlSchemaSimpleType simpleType = element.SchemaType as XmlSchemaSimpleType;
                // A simple type cannot hold child elements, so the element gets a new complex type
                // that contains only HttpHeaders. Of the old simple type, only its unhandled
                // attributes are carried over.
                XmlSchemaComplexType complexType = new XmlSchemaComplexType();
                XmlSchemaSequence sequence = new XmlSchemaSequence();
                complexType.Particle = sequence;
                sequence.Items.Add(httpHeadersElement);
                complexType.UnhandledAttributes = simpleType.UnhandledAttributes;
                element.SchemaType = complexType;
            }
            // An element whose SchemaType is null, such as one that names its type by
            // SchemaTypeName, matches neither branch and is left unchanged.
            return;
        }
    }
}
