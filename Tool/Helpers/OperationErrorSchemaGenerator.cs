using System;
using System.IO;
using System.Xml;
using System.Xml.Schema;
using Lanrinex;
using Tool.Interfaces;
using Tool.Enums;
using System.Collections.Generic;

namespace Tool.Helpers
{
    /// <summary>
    /// Helper class that generates an operation error Schema,
    /// from the static data held on an IOperationDetails object
    /// </summary>
    class OperationErrorSchemaGenerator
    {
        #region constants

        /// <summary>
        /// Soap encoding namespace url
        /// </summary>
        private const string ENCODING_NS = @"http://schemas.xmlsoap.org/soap/encoding/";

        /// <summary>
        /// Allador namespace url
        /// </summary>
        private const string ALLADOR_NAMESPACE = @"http://www.allador-software.com/WebSvcCon";

        /// <summary>
        /// Allador namespace prefix
        /// </summary>
        private const string ALLADOR_NAMESPACE_PREFIX = @"orbWSC";
    
        /// <summary>
        /// Default schema namespace url
        /// </summary>
        private const string DEFAULT_SCHEMA_NAMESPACE = @"http://www.w3.org/2001/XMLSchema";
        #endregion

        /// <summary>
        /// create a schema that contains the error structures for an operation
        /// </summary>
        /// <param name="opDetails"></param>
        /// <param name="destinationSchemaSet"></param>
        /// <returns></returns>
        public static XmlSchemaSet CreateOperationErrorSchemaSet(IOperationDetails opDetails, XmlSchemaSet destinationSchemaSet)
        {
            // The schema is built in the product namespace; the root element names found later in
            // getSchemaSetRootElement are matched against this same namespace.
            XmlSchema schema = new XmlSchema();
            XmlSchemaSet operationErrorSchemaSet = new XmlSchemaSet();

            schema.Namespaces.Add(ALLADOR_NAMESPACE_PREFIX, ALLADOR_NAMESPACE);
            schema.TargetNamespace = ALLADOR_NAMESPACE;

            XmlSchemaSequence rootParticle = produceRootParticle(schema, @"WebService");

            // Input and error schemas are copied into operationErrorSchemaSet while the particle
            // tree is built, so it must run before the merge below.
            AddOperationErrorParticle(opDetails, destinationSchemaSet, operationErrorSchemaSet, rootParticle);

            try
            {
                // Folds the copied external schemas and the generated one into a single schema,
                // then replaces the set so only the merged result is compiled.
                XmlSchema mergedSchema = new SchemaMerger(operationErrorSchemaSet, schema).MergeSchemaSet();
                operationErrorSchemaSet = new XmlSchemaSet();
                operationErrorSchemaSet.Add(mergedSchema);
                // Static error schemas go into the caller's destinationSchemaSet, not the returned
                // set, so the caller can resolve error detail types.
                if (opDetails.StaticErrorSchemaSet != null)
                {
                    foreach (XmlSchema innerDataSchema in opDetails.StaticErrorSchemaSet.Schemas())
                    {
                        destinationSchemaSet.Add(innerDataSchema);
                    }
                }
                operationErrorSchemaSet.Compile();
            }
            catch (Exception)
            {
                // Any merge or compile failure yields null rather than a partial schema set;
                // callers must handle null.
                return null;
            }

            return operationErrorSchemaSet;
        }

        /// <summary>
        /// create a complet operation error particle
        /// </summary>
        /// <param name="opDetails"></param>
        /// <param name="destinationSchemaSet"></param>
        /// <param name="destinationSchema"></param>
        /// <param name="parentParticle"></param>
        public static void AddOperationErrorParticle(IOperationDetails opDetails, XmlSchemaSet destinationSchemaSet, XmlSchemaSet destinationSchema, XmlSchemaGroupBase parentParticle)
        {
            AddOperationErrorParticle(opDetails, destinationSchemaSet, destinationSchema, parentParticle, null);
        }

        public static void AddErrorParticle(IOperationDetails opDetails, XmlSchemaSet destinationSchemaSet, XmlSchemaSet destinationSchema, XmlSchemaGroupBase parentParticle)
        {
            // Produces ErrorData containing, in order, SupplementaryReference, InputData and
            // ErrorInformation; this order becomes the sequence order instances must follow.
            XmlSchemaSequence errorDataSequence = addNamedSequenceElement(@"ErrorData", parentParticle);

            XmlSchemaElement suppRef = prepareSupplementaryReference();
            errorDataSequence.Items.Add(suppRef);

            // Note the argument order: destinationSchema receives copied types,
            // destinationSchemaSet supplies the input data root.
            XmlSchemaElement inputData = prepareInputDataElement(destinationSchema, destinationSchemaSet);

            errorDataSequence.Items.Add(inputData);

            XmlSchemaSequence errorInformationParticle =
                addNamedSequenceElement(@"ErrorInformation", errorDataSequence);

            prepareErrorInformation(opDetails, destinationSchema, errorInformationParticle);
        }

        private static XmlSchemaElement prepareSupplementaryReference()
        {
            return produceStringElement(@"SupplementaryReference");
        }

        /// <summary>
        /// create a complet operation error particle
        /// using an overidden operation name
        /// </summary>
        /// <param name="opDetails"></param>
        /// <param name="destinationSchemaSet"></param>
        /// <param name="destinationSchema"></param>
        /// <param name="parentParticle"></param>
        /// <param name="overiddenOperationNodeName"></param>
        public static void AddOperationErrorParticle(IOperationDetails opDetails, XmlSchemaSet destinationSchemaSet, XmlSchemaSet destinationSchema, XmlSchemaGroupBase parentParticle, string overiddenOperationNodeName)
        {
            XmlSchemaSequence operationParticle = AddOperationParticle(opDetails, parentParticle, overiddenOperationNodeName);
            AddErrorParticle(opDetails, destinationSchemaSet, destinationSchema, operationParticle);
        }

        public static XmlSchemaSequence AddOperationParticle(IOperationDetails opDetails, XmlSchemaGroupBase parentParticle, string overiddenOperationNodeName)
        {
            // A null or empty override falls back to the operation's own name, so an empty string
            // never becomes an element name.
            return addNamedSequenceElement(String.IsNullOrEmpty(overiddenOperationNodeName) ? opDetails.Name : overiddenOperationNodeName, parentParticle);
        }
        /// <summary>
        /// produces the root element for the schema
        /// </summary>
        /// <param name="schema"></param>
        /// <param name="name"></param>
        /// <returns></returns>
        private static XmlSchemaSequence produceRootParticle(XmlSchema schema, String name)
        {
            // Anonymous complex type: the element carries its own inline sequence instead of
            // referencing a named type.
            XmlSchemaElement element = new XmlSchemaElement
            {
                Name = name
            };

            XmlSchemaSequence sequence = produceSequence(element);

            schema.Items.Add(element);

            return sequence;
        }

        /// <summary>
        /// adds the role element to the schema
        /// </summary>
        /// <param name="errorInformationParticle"></param>
        private static void addRoleElement(XmlSchemaGroupBase errorInformationParticle)
        {
            XmlSchemaElement roleElement = produceStringElement(@"Role");
            errorInformationParticle.Items.Add(roleElement);
        }

        /// <summary>
        /// works out whether the operation is the old style or the
        /// new soap API style
        /// </summary>
        /// <param name="opDetails"></param>
        /// <returns></returns>
        private static bool operationUsesOldStyleWrappers(IOperationDetails opDetails)
        {   
            return opDetails.UsesOldStyleWrappers;
        }

        /// <summary>
        /// creates a named element that contains an xml structure 
        /// </summary>
        /// <param name="name"></param>
        /// <param name="parentParticle"></param>
        /// <returns></returns>
        private static XmlSchemaSequence addNamedSequenceElement(String name, XmlSchemaGroupBase parentParticle)
        {
            XmlSchemaElement element = new XmlSchemaElement
            {
                Name = name
            };
    
            XmlSchemaSequence sequence = produceSequence(element);
            parentParticle.Items.Add(element);
            return sequence;
        }

        /// <summary>
        /// creates a sequence
        /// </summary>
        /// <param name="operation"></param>
        /// <returns></returns>
        private static XmlSchemaSequence produceSequence(XmlSchemaElement operation)
        {
            XmlSchemaComplexType type = new XmlSchemaComplexType();

            XmlSchemaSequence sequence = new XmlSchemaSequence();
            type.Particle = sequence;

            operation.SchemaType = type;

            return sequence;
        }

        /// <summary>
        /// produce a number of string elements from an array of names
        /// </summary>
        /// <param name="errorInformationParticle"></param>
        /// <param name="elements"></param>
        private static void addStringElements(XmlSchemaGroupBase errorInformationParticle, String[] elements)
        {
            foreach (XmlSchemaElement element in produceStringElements(elements))
            {
                errorInformationParticle.Items.Add(element);
            }
        }

        /// <summary>
        /// produce a list of string elements from an array of names
        /// </summary>
        /// <param name="elementNames"></param>
        /// <returns></returns>
        private static IEnumerable<XmlSchemaElement> produceStringElements(string[] elementNames)
        {
            // Array.ConvertAll keeps the input order, so elements appear in the schema in the same
            // order as the name array.
            return Array.ConvertAll(elementNames, produceStringElement);
        }

        /// <summary>
        /// produce a single string element from a name
        /// </summary>
        /// <param name="name"></param>
        /// <returns></returns>
        private static XmlSchemaElement produceStringElement(string name)
        {
            return new XmlSchemaElement
            {
                Name = name,
                SchemaTypeName = XmlSchemaType.GetBuiltInSimpleType(XmlTypeCode.String).QualifiedName
            };
        }

        /// <summary>
        /// prdouces the error detail element
        /// from storage ( the opDetails provided schema set object )
        /// </summary>
        /// <param name="schema"></param>
        /// <param name="errorSchemaSet"></param>
        /// <returns></returns>
        private static XmlSchemaElement prepareErrorDetail(XmlSchemaSet schema, XmlSchemaSet errorSchemaSet)
        {
            // No error schema set means no Detail element; callers skip adding null.
            return errorSchemaSet != null ?
                prepareExternalSchemaSetRootElement(schema, @"Detail", errorSchemaSet, true) :
                    null;
        }

        /// <summary>
        /// serialises a schema ( this is intended to
        /// expand references )
        /// </summary>
        /// <param name="schema"></param>
        /// <returns></returns>
        private static LargeString schemaToString(XmlSchema schema)
        {
            LargeString result = new LargeString();
            using (TextWriter textWriter = result.CreateWriter())
            {
                schema.Write(textWriter);
            }

            return result;
        }

        /// <summary>
        /// based on the operation type, and on (for http) the
        /// type of error input found, 
        /// produces the error information element
        /// </summary>
        /// <param name="opDetails"></param>
        /// <param name="schema"></param>
        /// <param name="errorInformationParticle"></param>
        private static void prepareErrorInformation(IOperationDetails opDetails, XmlSchemaSet schema, XmlSchemaGroupBase errorInformationParticle)
        {
            // Operation types not listed add nothing, leaving ErrorInformation an empty sequence.
            switch (opDetails.OperationType)
            {
                case OperationType.HTTP:
                    prepareHttpOperationErrorInformation(opDetails, schema, errorInformationParticle);
                    break;

                case OperationType.WSDL:
                    prepareWsdlOperationErrorInformation(opDetails, schema, errorInformationParticle);
                    break;

                case OperationType.MULTIOP:
                    prepareMultiOpErrorInformation(opDetails, schema, errorInformationParticle);
                    break;
            }
        }

        /// <summary>
        /// prepares the error information for multiop
        /// </summary>
        /// <param name="opDetails"></param>
        /// <param name="schema"></param>
        /// <param name="errorInformationParticle"></param>
        private static void prepareMultiOpErrorInformation(IOperationDetails opDetails, XmlSchemaSet schema, XmlSchemaGroupBase errorInformationParticle)
        {
            // for multiop we always have http errors etc
            XmlSchemaSet errorSchemaSet = opDetails.StaticErrorSchemaSet;
            XmlSchemaElement errorDetail = prepareErrorDetail(schema, errorSchemaSet);
            if (errorDetail != null)
            {
                errorInformationParticle.Items.Add(errorDetail);
            }
        }

        /// <summary>
        /// Constructs an XMLSchemaSet from the provider fault schema text
        /// </summary>
        /// <param name="faultSchema">Schema text as declared in the wsdl fault message</param>
        /// <returns></returns>
        private static XmlSchemaSet BuildFaultSchemaSet(string faultSchema)
        {
            XmlSchemaSet output = new XmlSchemaSet();
            try
            {
                using (StringReader stringReader = new StringReader(faultSchema))
                using (XmlReader xmlReader = XmlReader.Create(stringReader, new XmlReaderSettings { DtdProcessing = DtdProcessing.Ignore, XmlResolver = null }))
                {
                    // DTDs are ignored and no resolver is set, so reading the fault schema never
                    // fetches external resources.
                    output.Add(XmlSchema.Read(xmlReader, null));
                    output.Compile();
                }
            }
            catch (Exception)
            {
                // Unreadable fault schema text yields null; prepareExternalSchemaSetRootElement
                // then receives a null set.
                return null;
            }

            return output;
        }

        /// <summary>
        /// Prepares the error information for a wsdl operation.
        /// </summary>
        /// <param name="opDetails">Interface with all wsdl operation information</param>
        /// <param name="schema">Xml schema used for this wsdl call</param>
        /// <param name="errorInformationParticle">Xml information particle</param>
        private static void prepareWsdlOperationErrorInformation(IOperationDetails opDetails, XmlSchemaSet schema, XmlSchemaGroupBase errorInformationParticle)
        {
            // Order matters: Code, Reason, Language, Source, then optional Role, optional Detail,
            // then SubFaultCode, matching the sequence in the produced schema.
            String[] elements = new String[] { @"Code", @"Reason", @"Language", @"Source" };
            addStringElements(errorInformationParticle, elements);

            if (operationUsesOldStyleWrappers(opDetails))
            {
                addRoleElement(errorInformationParticle);
            }

            String faultSchema = opDetails.FaultSchema;
            if (!String.IsNullOrEmpty(faultSchema))
            {
                // false selects the first child of the fault root as Detail's type, unlike the
                // HTTP and multi-op paths, which use the root's own type.
                XmlSchemaSet faultSchemaSet = BuildFaultSchemaSet(faultSchema);
                if (faultSchemaSet != null)
                {
                    XmlSchemaElement detail = prepareExternalSchemaSetRootElement(schema, @"Detail", faultSchemaSet, false);
                    errorInformationParticle.Items.Add(detail);
                }
            }

            elements = new String[] { @"Namespace", @"FaultCode" };
            XmlSchemaGroupBase subFaultCodeParticle = addNamedSequenceElement(@"SubFaultCode", errorInformationParticle);
            addStringElements(subFaultCodeParticle, elements);

        }

        /// <summary>
        /// prepares the error information for an http operation
        /// </summary>
        /// <param name="opDetails"></param>
        /// <param name="schema"></param>
        /// <param name="errorInformationParticle"></param>
        private static void prepareHttpOperationErrorInformation(IOperationDetails opDetails, XmlSchemaSet schema, XmlSchemaGroupBase errorInformationParticle)
        {
            string[] elements = new string[] { @"HTTPCode", @"HTTPDescription" };
            addStringElements(errorInformationParticle, elements);
            XmlSchemaElement errorDetail = prepareErrorDetail(schema, opDetails.StaticErrorSchemaSet);
            if (errorDetail != null)
            {
                errorInformationParticle.Items.Add(errorDetail);
            }
        }

        /// <summary>
        /// prepares the input data element
        /// </summary>
        /// <param name="schema"></param>
        /// <param name="dtlDestinationSchemaSet">The XmlSchemaSet that contains the operation's input data schema.</param>
        /// <returns></returns>
        private static XmlSchemaElement prepareInputDataElement(XmlSchemaSet schema, XmlSchemaSet dtlDestinationSchemaSet)
        {
            return prepareExternalSchemaSetRootElement(schema, @"InputData", dtlDestinationSchemaSet, false);
        }

        /// <summary>
        /// produces a named element whose type is taken from the root element
        /// of an external schema set, copying that set's types into the destination
        /// </summary>
        /// <param name="destSchema"></param>
        /// <param name="name"></param>
        /// <param name="externalSet"></param>
        /// <param name="errorInformationMode"></param>
        /// <returns></returns>
        public static XmlSchemaElement prepareExternalSchemaSetRootElement(XmlSchemaSet destSchema, string name, System.Xml.Schema.XmlSchemaSet externalSet, bool errorInformationMode)
        {
            XmlSchemaElement Data = new XmlSchemaElement
            {
                Name = name
            };

            System.Xml.Schema.XmlSchemaType schemaType = null;
            
            // Types are copied before the root lookup so that types referenced by the chosen
            // element exist in destSchema.
            copyTypesFromSet(destSchema, externalSet);

            System.Xml.Schema.XmlSchemaElement rootElement = getSchemaSetRootElement(externalSet);

            // With no qualifying root, the element is returned with no SchemaType, which XML
            // Schema treats as anyType.
            if (rootElement != null)
            {
                if (errorInformationMode)
                {
                    schemaType = rootElement.SchemaType;
                }
                else
                {
                    // Unwraps one level: the first particle of the root's sequence or choice, when
                    // it is an element, supplies the type.
                    System.Xml.Schema.XmlSchemaElement innerElement = GetInnerElement(rootElement);
                    if (innerElement != null)
                        schemaType = innerElement.SchemaType;
                    else
                        schemaType = rootElement.SchemaType;
                }
            }

            Data.SchemaType = schemaType;
            
            return Data;
        }

        private static System.Xml.Schema.XmlSchemaElement GetInnerElement(System.Xml.Schema.XmlSchemaElement outerElement)
        {
            System.Xml.Schema.XmlSchemaComplexType complexType = outerElement.SchemaType as System.Xml.Schema.XmlSchemaComplexType;

            if (complexType != null)
            {
                System.Xml.Schema.XmlSchemaGroupBase groupBase = complexType.Particle as System.Xml.Schema.XmlSchemaGroupBase;

                if (groupBase != null && groupBase.Items.Count > 0)
                {
                    // Only the first item is considered; if it is not an element, for example a
                    // nested group or any, null is returned and the root type is used instead.
                    return groupBase.Items[0] as System.Xml.Schema.XmlSchemaElement;
                }
            }

            return null;
        }
        /// <summary>
        /// copies types from one schema set to another
        /// </summary>
        /// <param name="destSchema"></param>
        /// <param name="sourceSet"></param>
        private static void copyTypesFromSet(XmlSchemaSet destSchema, System.Xml.Schema.XmlSchemaSet sourceSet)
        {
            foreach (System.Xml.Schema.XmlSchema schema in sourceSet.Schemas())
            {
                // A whole schema is added only when no schema with its target namespace is present
                // yet; otherwise its items are merged one by one below.
                if (!destSchema.Contains(schema.TargetNamespace))
                {
                    destSchema.Add(schema);
                }
            }

            foreach (System.Xml.Schema.XmlSchema schema in sourceSet.Schemas())
            {
                // For a newly added schema this finds the same instance, so every item already
                // exists and nothing is duplicated.
                XmlSchema destinationSchema = GetSchemaByNamespace(destSchema, schema.TargetNamespace);
                if (destinationSchema != null)
                {
                    foreach (System.Xml.Schema.XmlSchemaObject XmlSchemaObject in schema.Items)
                    {
                        System.Xml.Schema.XmlSchemaType type = XmlSchemaObject as System.Xml.Schema.XmlSchemaType;
                        System.Xml.Schema.XmlSchemaElement element = XmlSchemaObject as System.Xml.Schema.XmlSchemaElement;

                        if (type != null)
                        {
                            AddIfNotExists(destinationSchema, type);
                        }

                        if (element != null)
                        {
                            AddIfNotExists(destinationSchema, element);
                        }
                    }
                }
            }
        }

        private static void AddIfNotExists(XmlSchema schema, System.Xml.Schema.XmlSchemaType type)
        {
            foreach (System.Xml.Schema.XmlSchemaObject schemaObject in schema.Items)
            {
                System.Xml.Schema.XmlSchemaType x = schemaObject as System.Xml.Schema.XmlSchemaType;

                // Duplicates are detected by qualified name, which is only populated after
                // compilation; on an uncompiled schema both names may be empty and every later
                // type is skipped.
                if (x != null && x.QualifiedName == type.QualifiedName)
                {
                    return;
                }
            }

            schema.Items.Add(type);
        }

        private static void AddIfNotExists(XmlSchema schema, System.Xml.Schema.XmlSchemaElement element)
        {
            foreach (System.Xml.Schema.XmlSchemaObject schemaObject in schema.Items)
            {
                System.Xml.Schema.XmlSchemaElement x = schemaObject as System.Xml.Schema.XmlSchemaElement;

                if (x != null && x.QualifiedName == element.QualifiedName)
                {
                    return;
                }
            }

            schema.Items.Add(element);
        }

        private static XmlSchema GetSchemaByNamespace(XmlSchemaSet set, string targetNamespace)
        {
            foreach (XmlSchema schema in set.Schemas())
            {
                if (schema.TargetNamespace == targetNamespace)
                {
                    return schema;
                }
            }

            return null;
        }

        /// <summary>
        /// adds the non built-in global type definitions of the src schema set
        /// to the end of the dest schema.
        /// </summary>
        /// <param name="destSchema"></param>
        /// <param name="sourceSchema"></param>
        private static void copyRawTypes(XmlSchema destSchema, XmlSchemaSet sourceSchema)
        {
            foreach (System.Collections.DictionaryEntry node in sourceSchema.GlobalTypes)
            {
                XmlSchemaType schemaType = node.Value as XmlSchemaType;
                // Built-in XSD types are excluded because they cannot be redeclared in a user
                // schema.
                if (schemaType != null && schemaType.QualifiedName.Namespace != DEFAULT_SCHEMA_NAMESPACE)
                {
                    destSchema.Items.Add(schemaType);
                }
            }

            // Writing the schema forces serialisation, but the text produced is discarded.
            using (TextWriter writer = new StringWriter())
            {
                destSchema.Write(writer);
                writer.ToString();
            }
        }

        /// <summary>
        /// get the root element of a schema
        /// We don't know the name of the element, as we are using
        /// schema that are loaded from files, so we need to
        /// iterate to find an element of type XmlSchemaElement
        /// with the correct target namespace
        /// </summary>
        /// <param name="schema"></param>
        /// <returns></returns>
        private static XmlSchemaElement getSchemaRootElement(XmlSchema schema)
        {
            // Compiling is required before GlobalElements is populated.
            XmlSchemaSet schemaSet = new XmlSchemaSet();
            schemaSet.Add(schema);
            schemaSet.Compile();
            return getSchemaSetRootElement(schemaSet);
        }
        /// <summary>
        /// get the root element of a schema set
        /// We don't know the name of the element, as we are using
        /// schema that are loaded from files, so we need to
        /// iterate to find an element of type XmlSchemaElement
        /// with the correct target namespace
        /// </summary>
        /// <param name="set"></param>
        /// <returns></returns>
        private static XmlSchemaElement getSchemaSetRootElement(XmlSchemaSet set)
        {
            XmlSchemaElement result = null;
            // find an element that matches the target namespace
            // and is not abstract - should be the root element of the schema
            foreach (XmlSchemaElement element in set.GlobalElements.Values)
            {
                // The first non-abstract global element in the product namespace is taken as the
                // root; GlobalElements has no guaranteed order, so a schema with several
                // candidates may yield any one of them.
                if (!element.IsAbstract && element.QualifiedName.Namespace == ALLADOR_NAMESPACE)
                {
                    result = element;
                    break;
                }
            }

            return result;
        }
    }

}
