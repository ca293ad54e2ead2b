using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Text;
using System.Text.RegularExpressions;
using System.Xml;
using System.Xml.Schema;
using System.Xml.Serialization;
using solvelio;
using iwntypen.Constants;
using Allador.Utils;
using Lanrinex;
using OperationDesigner = talridor.OperationDesigner;

namespace Tool
{
    /// <summary>
    /// Static front for schema building. Every public call is forwarded to whichever layout
    /// implementation SetCoreVersion last selected. The selection is process-wide static state, so
    /// one call affects every later caller, including callers on other threads.
    /// </summary>
    [Serializable]
    public class MessageMappingHelper
    {
        /// <summary>
        /// Both outcomes only reassign the shared implementation field through the two Use methods,
        /// so nothing is built or cleared. For example, "103" selects the older layout, while
        /// "10.3", "104" or " 103" with a leading space select the newer one.
        /// </summary>
        public static void SetCoreVersion(string coreVersion)
        {
            // Only the exact strings "10", "101", "102" and "103" select the older layout. Any
            // other value, including null, an empty string or an unrecognised version, selects the
            // newer layout.
            if (coreVersion == "10" || coreVersion == "101"
                || coreVersion == "102" || coreVersion == "103")
                UsePre104MessageMappingHelper ();
            else
                UsePost104MessageMappingHelper ();
        }

        /// <summary>
        /// Public, unlike its older counterpart, so a caller can return to the newer layout without
        /// a version string; the older layout is reachable only through SetCoreVersion.
        /// </summary>
        public static void UsePost104MessageMappingHelper ()
        {
            _messageMappingHelperImplementation = _post104MessageMappingHelperImplementation;
        }

        private static void UsePre104MessageMappingHelper ()
        {
            _messageMappingHelperImplementation = _pre104MessageMappingHelperImplementation;
        }

        /// <summary>
        /// Each forwarder reads the shared field at the moment of the call. A caller that builds an
        /// output schema with one call and its error schema with another gets matching layouts only
        /// if no SetCoreVersion call falls between them.
        /// </summary>
        public static XmlSchemaSet CreateOperationErrorSchemaSet (Interfaces.IOperationDetails opDetails, XmlSchemaSet destinationSchemaSet)
        {
            return _messageMappingHelperImplementation.CreateOperationErrorSchemaSet (opDetails, destinationSchemaSet);
        }

        /// <summary>
        /// Returns the names of document-output HTTP operations that come before currentOperation
        /// in the design; the overload without an operation lists them for the whole design.
        /// </summary>
        public static List<string> GetOperationsWithDocumentOutput (MultipleOperationDesignRoot designRoot, Operation currentOperation)
        {
            return _messageMappingHelperImplementation.GetOperationsWithDocumentOutput (designRoot, currentOperation);
        }

        public static List<string> GetOperationsWithDocumentOutput(MultipleOperationDesignRoot designRoot)
        {
            return _messageMappingHelperImplementation.GetOperationsWithDocumentOutput (designRoot);
        }

        /// <summary>
        /// Returns preceding operation designs of every operation kind, not only document-output
        /// ones, in the order the design lists them.
        /// </summary>
        public static List<OperationDesign> GetPreceedingOperations (OperationDesign currenOperationDesign, MultipleOperationDesignRoot designRoot)
        {
            return _messageMappingHelperImplementation.GetPreceedingOperations (currenOperationDesign, designRoot);
        }

        /// <summary>
        /// The result is null when the combined set fails to compile. With a non-null
        /// previousOperation the set passed as previousSchema is the one extended and returned, so
        /// repeated calls grow a single set.
        /// </summary>
        public static XmlSchemaSet BuildInputDataAndMessageOutputsSchema (OperationDesigner.Operation previousOperation, XmlSchemaSet previousSchema, MultipleOperationDesignRoot designRoot, MultipleMessageInputData inputData)
        {
            return _messageMappingHelperImplementation.BuildInputDataAndMessageOutputsSchema (previousOperation, previousSchema, designRoot, inputData);
        }

        /// <summary>
        /// Builds a fresh set on every call and adds one element per operation in the whole design;
        /// no earlier set is passed in.
        /// </summary>
        public static XmlSchemaSet BuildInputDataAndMessageErrorOutputsSchema (OperationDesigner.Operation previousOperation, MultipleOperationDesignRoot designRoot, MultipleMessageInputData inputData)
        {
            return _messageMappingHelperImplementation.BuildInputDataAndMessageErrorOutputsSchema (previousOperation, designRoot, inputData);
        }
        /// <summary>
        /// Builds the request-side schema of one operation, independent of the design and of any
        /// earlier operation.
        /// </summary>
        public static XmlSchemaSet BuildMessageInput (Operation operation)
        {
            return _messageMappingHelperImplementation.BuildMessageInput (operation);
        }
        /// <summary>
        /// Matches by local type name; only the set overload of the contract is exposed here.
        /// </summary>
        public static bool ContainsType (XmlSchemaSet schema, XmlSchemaType type)
        {
            return _messageMappingHelperImplementation.ContainsType(schema, type);
        }
        /// <summary>
        /// The two overloads differ in source: this one compiles the caller's set in place, the
        /// next parses a new one-schema set from a LargeString.
        /// </summary>
        public static XmlSchemaSet CreateSchemaSet (XmlSchemaSet schemaSet, OperationDesign currentOperationDesign, MultipleOperationDesignRoot designRoot)
        {
            return _messageMappingHelperImplementation.CreateSchemaSet(schemaSet, currentOperationDesign, designRoot);
        }

        public static XmlSchemaSet CreateSchemaSet (LargeString schemaData, OperationDesign currentOperationDesign, MultipleOperationDesignRoot designRoot)
        {
            return _messageMappingHelperImplementation.CreateSchemaSet(schemaData, currentOperationDesign, designRoot);
        }

        /// <summary>
        /// Both implementations are created once and reused. Switching layouts swaps the reference
        /// only and builds no new objects.
        /// </summary>
        private static Post104MessageMappingHelper _post104MessageMappingHelperImplementation = new Post104MessageMappingHelper();
        private static Pre104MessageMappingHelper _pre104MessageMappingHelperImplementation = new Pre104MessageMappingHelper();

        /// <summary>
        /// The newer layout is the default, so calls made before SetCoreVersion behave as for a
        /// current core version.
        /// </summary>
        private static MessageMappingHelperImplementationBase _messageMappingHelperImplementation = _post104MessageMappingHelperImplementation;

        /// <summary>
        /// Contract shared by both layouts. The two layouts must produce the same element names
        /// (root node, "WebService", "InputSchema", "OutputSchema") because callers do not know
        /// which layout is active.
        /// </summary>
        abstract class MessageMappingHelperImplementationBase
        {
            /// <summary>
            /// The two GetOperationsWithDocumentOutput overloads differ only in whether the walk
            /// stops at the given operation.
            /// </summary>
            public abstract List<string> GetOperationsWithDocumentOutput(MultipleOperationDesignRoot designRoot, Operation currentOperation);
            public abstract List<string> GetOperationsWithDocumentOutput(MultipleOperationDesignRoot designRoot);
            public abstract XmlSchemaSet CreateOperationErrorSchemaSet(Interfaces.IOperationDetails opDetails, XmlSchemaSet destinationSchemaSet);

            public abstract List<OperationDesign> GetPreceedingOperations(OperationDesign currenOperationDesign, MultipleOperationDesignRoot designRoot);
            public abstract XmlSchemaSet BuildInputDataAndMessageOutputsSchema(OperationDesigner.Operation previousOperation, XmlSchemaSet previousSchema, MultipleOperationDesignRoot designRoot, MultipleMessageInputData inputData);
            public abstract XmlSchemaSet BuildInputDataAndMessageErrorOutputsSchema(OperationDesigner.Operation previousOperation, MultipleOperationDesignRoot designRoot, MultipleMessageInputData inputData);
            public abstract XmlSchemaSet BuildMessageInput(Operation operation);
            public abstract bool ContainsType(XmlSchemaSet schema, XmlSchemaType type);
            /// <summary>
            /// The XmlSchema overload scans one schema's items and needs no compilation; the set
            /// overload reads GlobalTypes, which only a compiled set fills.
            /// </summary>
            public abstract bool ContainsType(XmlSchema schema, XmlSchemaType type);
            public abstract XmlSchemaSet CreateSchemaSet(XmlSchemaSet schemaSet, OperationDesign currentOperationDesign, MultipleOperationDesignRoot designRoot);
            public abstract XmlSchemaSet CreateSchemaSet(LargeString schemaData, OperationDesign currentOperationDesign, MultipleOperationDesignRoot designRoot);

        }
        
        /// <summary>
        /// Compared with the older layout: each operation's output lives in its own namespace, the
        /// WSDL output root is renamed to OutputSchema behind a wrapper element, HTTP output
        /// schemas are retargeted, global HTTP headers are added to the request input, and added
        /// operation elements go through supplementary reference decoration.
        /// </summary>
        [Serializable]
        class Post104MessageMappingHelper : MessageMappingHelperImplementationBase
        {
            private const string INPUT_DATA = "InputData";
            private const string DATA = "Data";
            /// <summary>
            /// Shared base namespace: the root, input and parameter schemas use it, and
            /// per-operation namespaces are formed by appending "/MMO/" and the unique operation
            /// name to the same text.
            /// </summary>
            private const string NSORBISWSTCFG = "http://www.allador-software.com/WebSvcCon";
            private const string DEFAULT_NS = "http://www.w3.org/2001/XMLSchema";
            private const string HTTP = "HTTP";
            /// <summary>
            /// HTTP and WSDL only label the operation kind passed from BuildMessageInput to the
            /// input-schema builders.
            /// </summary>
            private const string WSDL = "WSDL";
            /// <summary>
            /// SetCookie goes into output types, Cookie into the WSDL request input.
            /// </summary>
            private const string SET_COOKIE = "SetCookie";
            private const string COOKIE = "Cookie";
            /// <summary>
            /// Prefix bound to the base namespace in generated schemas;
            /// SetTargetNamespaceOnWsdlSchemas rebinds an xmlns:orbWSC declaration that uses this
            /// same prefix.
            /// </summary>
            private const string ORBWSCPREFIX = "orbWSC";

            /// <summary>
            /// Walks three levels: top-level operations and batches, then operations and change
            /// sets inside each batch, then operations inside those change sets. A change set
            /// sitting directly in the top-level sequence is not entered. Example: [A(document),
            /// B(other mode), Batch[C(document), D], E(document)] with D current gives ["A", "C"].
            /// </summary>
            public override List<string> GetOperationsWithDocumentOutput (MultipleOperationDesignRoot designRoot, Operation currentOperation)
            {
                List<string> operations = new List<string>();
                // Only operations before the current one are returned. Reaching the current one
                // inside a batch or change set ends the whole walk, so later top-level items are
                // not examined.
                foreach (LanrinexObject item in designRoot.Sequence)
                {
                    if (item is OperationDesign)
                    {
                        Operation op = (item as OperationDesign).Operation;
                        // Operations are compared with ==; at the top level break and return give
                        // the same result because nothing follows the loop.
                        if (op == currentOperation) break;
                        // Only HTTP operations whose response is exposed as a document count. WSDL
                        // operations never do.
                        if (OutputsDocument(op))
                            operations.Add(op.Name);
                    }
                    else if (item is BatchDesign)
                    {
                        foreach (LanrinexObject batchItem in (item as BatchDesign).Sequence)
                        {
                            if (batchItem is OperationDesign)
                            {
                                Operation op2 = (batchItem as OperationDesign).Operation;
                                if (op2 == currentOperation) return operations;
                                if (OutputsDocument(op2))
                                    operations.Add(op2.Name);
                            }
                            else if (batchItem is ChangeSetDesign)
                            {
                                foreach (LanrinexObject changeSetItem in (batchItem as ChangeSetDesign).Sequence)
                                {
                                    if (changeSetItem is OperationDesign)
                                    {
                                        Operation op3 = (changeSetItem as OperationDesign).Operation;
                                        if (op3 == currentOperation) return operations;
                                        if (OutputsDocument(op3))
                                            operations.Add(op3.Name);
                                    }
                                }
                            }
                        }
                    }
                }
                return operations;
            }

            /// <summary>
            /// The same walk with no stopping point. It lists every document-output operation in
            /// the design.
            /// </summary>
            public override List<string> GetOperationsWithDocumentOutput (MultipleOperationDesignRoot designRoot)
            {
                // Top-level change sets are skipped here too, so their operations never appear.
                // Example: [A(document), ChangeSet[B(document)], Batch[ChangeSet[C(document)]]]
                // gives ["A", "C"].
                List<string> operations = new List<string> ();
                foreach (LanrinexObject item in designRoot.Sequence)
                {
                    if (item is OperationDesign)
                    {
                        Operation op = (item as OperationDesign).Operation;
                        if (OutputsDocument(op))
                        operations.Add(op.Name);
                    }
                    else if (item is BatchDesign)
                    {
                        foreach (LanrinexObject batchItem in (item as BatchDesign).Sequence)
                        {
                            if (batchItem is OperationDesign)
                            {
                                Operation op2 = (batchItem as OperationDesign).Operation;
                                if (OutputsDocument(op2))
                                    operations.Add(op2.Name);
                            }
                            else if (batchItem is ChangeSetDesign)
                            {
                                foreach (LanrinexObject changeSetItem in (batchItem as ChangeSetDesign).Sequence)
                                {
                                    if (changeSetItem is OperationDesign)
                                    {
                                        Operation op3 = (changeSetItem as OperationDesign).Operation;
                                        if (OutputsDocument(op3))
                                            operations.Add(op3.Name);
                                    }
                                }
                            }
                        }
                    }
                }
                return operations;
            }


            /// <summary>
            /// Collects designs of every operation kind. A current design that sits in a top-level
            /// change set is never reached, because such change sets are not entered, so every
            /// collected design is returned instead. Example: [A, Batch[B, ChangeSet[C, D]], E]
            /// with D current gives [A, B, C].
            /// </summary>
            public override List<OperationDesign> GetPreceedingOperations(OperationDesign currenOperationDesign, MultipleOperationDesignRoot designRoot)
            {
                List<OperationDesign> preceedingOperations = new List<OperationDesign>();
                // A null current design gives an empty list instead of all operations.
                if (currenOperationDesign == null)
                {
                    return preceedingOperations;
                }

                foreach (LanrinexObject item in designRoot.Sequence)
                {
                    if (item is OperationDesign)
                    {
                        Operation op = (item as OperationDesign).Operation;
                        // Designs are compared by reference. A design that is equal but a
                        // different object does not stop the walk.
                        if (item == currenOperationDesign)
                            break;
                        preceedingOperations.Add(item as OperationDesign);
                    }
                    else if (item is BatchDesign)
                    {
                        foreach (LanrinexObject batchItem in (item as BatchDesign).Sequence)
                        {
                            if (batchItem is OperationDesign)
                            {
                                Operation op2 = (batchItem as OperationDesign).Operation;
                                // Reaching the current design here ends the whole walk. Later
                                // top-level items are not visited.
                                if (batchItem == currenOperationDesign)
                                    return preceedingOperations;
                                preceedingOperations.Add(batchItem as OperationDesign);
                            }
                            else if (batchItem is ChangeSetDesign)
                            {
                                foreach (LanrinexObject changeSetItem in (batchItem as ChangeSetDesign).Sequence)
                                {
                                    if (changeSetItem is OperationDesign)
                                    {
                                        Operation op3 = (changeSetItem as OperationDesign).Operation;
                                        if (changeSetItem == currenOperationDesign)
                                            return preceedingOperations;
                                        preceedingOperations.Add(changeSetItem as OperationDesign);
                                    }
                                }
                            }
                        }
                    }
                }
                return preceedingOperations;
            }

            /// <summary>
            /// With a null previousOperation it starts a new set holding the root element; with an
            /// operation it extends previousSchema. The extension path needs previousSchema to
            /// contain the root element, whose content sequence GetMainElementSequence finds and
            /// addOperationElement then scans, and it reads previousOperation's definition and
            /// project for the version stamp.
            /// </summary>
            public override XmlSchemaSet BuildInputDataAndMessageOutputsSchema (OperationDesigner.Operation previousOperation, XmlSchemaSet previousSchema, MultipleOperationDesignRoot designRoot, MultipleMessageInputData inputData)
            {
                LargeString messageOutputSchema = new LargeString();
                List<string> batchOutputs = new List<string>();

                LanguageProvider language = new LanguageProvider();

                var schema = new XmlSchemaSet();
                // UPA checking is switched off because merged operation outputs can form content
                // models that the unique particle attribution rule would reject.
                schema.CompilationSettings = new XmlSchemaCompilationSettings() { EnableUpaCheck = false };
                XmlSchema docRoot = null;
                // A null previous operation means this is the first operation in the chain. A
                // fresh root holding only the input data is built. Otherwise the previous
                // operation's output is appended to the existing set.
                if ( previousOperation == null )
                {
                    docRoot = new XmlSchema();
                    docRoot.ElementFormDefault = XmlSchemaForm.Qualified;
                    docRoot.AttributeFormDefault = XmlSchemaForm.Unqualified;
                    docRoot.TargetNamespace = NSORBISWSTCFG;

                    XmlSchemaElement mainElement = new XmlSchemaElement();
                    // The root name comes from Language.Text with a fixed key, so it is not
                    // spelled out in this code; the error-schema builders use the same key.
                    mainElement.Name = Language.Text(LanguageConstants.FIRST_OPERATION_NODE_NAME);
                    // The root attribute marks this element as the root for the DTL layer; the
                    // error-schema builder marks its root the same way.
                    AddMainElementAttribute(mainElement);

                    XmlSchemaComplexType mainType = new XmlSchemaComplexType();
                    XmlSchemaSequence mainSeq = new XmlSchemaSequence();

                    // The InputData node is added only when input data is present and non-empty.
                    // Otherwise the root has an empty sequence.
                    if ( inputData != null && ( ! string.IsNullOrEmpty(inputData.DataStructureXML) ) )
                    {
                        XmlSchemaElement inputElem = new XmlSchemaElement();

                        inputElem.Name = Language.Text(LanguageConstants.INPUTDATA_NODE_NAME);

                        XmlSchemaComplexType inputElemType = new XmlSchemaComplexType();

                        // The input data XML is loaded as a schema, and the type of its first
                        // global element becomes the type of the InputData node. If that schema
                        // has no global element, the node has no type.
                        inputElemType = CreateSchemaObject(BuildSchemaSetFromSchemaData(new List<string>() { inputData.DataStructureXML }), null) as XmlSchemaComplexType;

                        inputElem.SchemaType = inputElemType as XmlSchemaType;
                        mainSeq.Items.Add(inputElem as XmlSchemaObject);
                    } 
                    mainType.Particle = mainSeq as XmlSchemaParticle;
                    mainElement.SchemaType = mainType as XmlSchemaType;
                    docRoot.Items.Add(mainElement as XmlSchemaObject);             
                    schema.Add(docRoot);
                }
                else
                {
                    // In this branch the caller's set is modified in place and returned. The
                    // caller's previousSchema object therefore changes as well.
                    schema = previousSchema;
                    // The first global complex element found is taken as the root. This relies on
                    // the root element being the only global complex element with a content
                    // particle.
                    XmlSchemaGroupBase mainSequence = GetMainElementSequence(previousSchema);
                    // The returned element is ignored, so a previous operation whose element name
                    // is already in the root sequence adds nothing, while the set is still stamped
                    // and compiled below.
                    addOperationElement(previousOperation,
                                        previousSchema, 
                                        mainSequence);

                    foreach (object pSchema in schema.Schemas())
                    {
                        // Every schema in the set is stamped with the core version of the previous
                        // operation's project, so later readers can tell which layout produced it.
                        WsctAppInfoHelper.SetCoreVersionAnnotation((XmlSchema)pSchema, previousOperation.OperationDefinition.Project.CoreVersion);
                    }
                        
                }

                // A compile failure returns null instead of a partial set, so callers must handle
                // null.
                try
                {
                    // Only XmlSchemaException is caught; any other exception from Compile reaches
                    // the caller.
                    schema.Compile();
                }
                catch (XmlSchemaException)
                {
                    return null;
                }

                return schema;
            }

            /// <summary>
            /// Convenience overload: a null override makes the element name fall back to
            /// previousOperation's alternative output root name.
            /// </summary>
            private XmlSchemaElement addOperationElement(talridor.OperationDesigner.Operation previousOperation,
                                                         XmlSchemaSet schema,
                                                         XmlSchemaGroupBase mainSequence)
            {
                return addOperationElement(previousOperation, schema, mainSequence, null);
            }

            /// <summary>
            /// Example: override "OrdersStep" gives an element named OrdersStep; override null or
            /// "" with an alternative root name "Orders" gives Orders.
            /// </summary>
            private XmlSchemaElement addOperationElement(talridor.OperationDesigner.Operation previousOperation,
                                                         XmlSchemaSet schema,
                                                         XmlSchemaGroupBase mainSequence,
                                                         string overriddenName)
            {
                // An explicit override name wins. Otherwise the operation's alternative root node
                // name is used. An empty override counts as absent.
                string operationElementName = (!string.IsNullOrEmpty(overriddenName)) ? overriddenName : previousOperation.AlternativeOutputSchemaRootNodeName;

                // Adding an element whose name is already in the main sequence is skipped and null
                // is returned. Callers that dereference the result must expect null on a duplicate
                // name.
                if (!ContainsElement(operationElementName, mainSequence))
                {
                    // The element is built in full, including merging its types into schema,
                    // before it is attached; a duplicate name is caught above, so no types are
                    // merged for it.
                    XmlSchemaElement operationElement = getOperationSchemaElement(previousOperation, schema, operationElementName);
                    mainSequence.Items.Add(operationElement as XmlSchemaObject);
                    // Decorate runs after the element is attached to the sequence. Callers that
                    // only want the plain structure call Remove afterwards, as
                    // addOperationParticle does.
                    new Tool.Helpers.SupplementaryReferenceDecorator (operationElement).Decorate ();
                    return operationElement;
                }
                else return null;
            }

            /// <summary>
            /// Compares the Name of direct element children only. Ref elements have no Name and
            /// elements inside nested groups are not searched, so a matching name there does not
            /// count as a duplicate.
            /// </summary>
            private bool ContainsElement(string name, XmlSchemaGroupBase mainSequence)
            {
                foreach (XmlSchemaObject xmlSchemaObject in mainSequence.Items)
                {
                    if (xmlSchemaObject is XmlSchemaElement && (xmlSchemaObject as XmlSchemaElement).Name == name)
                        return true;
                }
                return false;
            }



            /// <summary>
            /// Each branch first builds the operation's schema set and merges its types into the
            /// destination set; the element's type is then attached from CreateOperationType. The
            /// merged declarations include those that the attached wrapper type refers to by
            /// qualified name.
            /// </summary>
            private XmlSchemaElement getOperationSchemaElement(OperationDesigner.Operation previousOperation,
                                                               XmlSchemaSet schema, 
                                                               string name)
            {
                XmlSchemaElement operationElement = new XmlSchemaElement();         //Schema operation element
                operationElement.Name = name;
                XmlSchemaComplexType opElementType = new XmlSchemaComplexType();    //Schema operational element type

                // Any operation that is not a WSDL operation is treated as HTTP. Another operation
                // type gives a null definition in the else branch and fails there.
                if (previousOperation.OperationDefinition is Lanrinex.WsdlOperation)
                {
                    // Read first because it also decides the cookie insertion after the branches.
                    bool allowCookieMapping = GetAllowCookieMappingOptionValue(previousOperation.OperationDefinition);

                    Lanrinex.WsdlOperation previousWSOperation = (previousOperation.OperationDefinition as Lanrinex.WsdlOperation);
                    // The element name doubles as the unique operation name, so it also determines
                    // the per-operation namespace built for this operation.
                    XmlSchemaSet messageSet = CreateOperationSchemaSet(name, previousWSOperation);
                    messageSet.CompilationSettings = new XmlSchemaCompilationSettings() { EnableUpaCheck = false };
                    // Looks up the wrapper element by previousOperation.Name, while
                    // CreateOperationSchemaSet names the wrapper after the definition's own Name.
                    // When those differ the lookup returns null unless some other global element
                    // has that name.
                    opElementType = CreateSchemaObject(messageSet, previousOperation.Name) as XmlSchemaComplexType;

                    // SetCookie is inserted at position 0 so that it precedes the message parts in
                    // the sequence. This assumes the type's particle is a sequence. A null type or
                    // a non-sequence particle throws here.
                    if (allowCookieMapping)
                    {
                        XmlSchemaElement setCookieElement = new XmlSchemaElement { Name = SET_COOKIE };
                        (opElementType.Particle as XmlSchemaSequence).Items.Insert(0, setCookieElement);
                    }

                    // The operation's types are merged into the destination set. Duplicates are
                    // skipped by the loader, so adding the same operation twice does not redeclare
                    // types.
                    AddSchemaTypes(schema, messageSet);                                                    //Add other custom schemetypes if any are defined
                }
                else
                {
                    Lanrinex.HttpOperation currentHttpOperation = (previousOperation.OperationDefinition as Lanrinex.HttpOperation);

                    // The HTTP set also holds the output schemas, so AddSchemaTypes merges both
                    // the wrapper and the output declarations.
                    XmlSchemaSet prevOperationSet = CreateOperationSchemaSet(name, currentHttpOperation);
                    opElementType = CreateSchemaObject(prevOperationSet, previousOperation.Name) as XmlSchemaComplexType;
                    AddSchemaTypes(schema, prevOperationSet);
                }
                // The element's type is rebuilt from a fresh schema set. SetCookie is inserted
                // into this type as well when cookie mapping is allowed.
                operationElement.SchemaType = CreateOperationType(name, previousOperation.OperationDefinition);
                // Insertion is repeated because the type attached to the element is a new object
                // without the earlier SetCookie. Example: a WSDL service with cookie mapping gives
                // the sequence SetCookie, then the ref to OutputSchema.
                if (GetAllowCookieMappingOptionValue(previousOperation.OperationDefinition))
                {
                    ((operationElement.SchemaType as XmlSchemaComplexType).Particle as XmlSchemaSequence).Items.Insert(0, new XmlSchemaElement { Name = SET_COOKIE });
                }

                return operationElement;
            }
            /// <summary>
            /// Builds a whole new operation schema set on each call and returns the inline type of
            /// its element named after the operation definition, or null when that element has no
            /// inline type.
            /// </summary>
            private XmlSchemaComplexType CreateOperationType(string name, Operation operation)
            {
                XmlSchemaSet opSet = CreateOperationSchemaSet(name, operation);
                return CreateSchemaObject(opSet, operation.Name) as XmlSchemaComplexType;
            }
            /// <summary>
            /// Builds the error view of the whole design. Every operation element is named from its
            /// own design, but getOperationSchemaElement builds each element's type and merged
            /// types from previousOperation's definition, so previousOperation is read for every
            /// element added.
            /// </summary>
            public override XmlSchemaSet BuildInputDataAndMessageErrorOutputsSchema (OperationDesigner.Operation previousOperation, MultipleOperationDesignRoot designRoot, MultipleMessageInputData inputData)
            {
                List<string> batchOutputs = new List<string>();
                LanguageProvider m_language = new LanguageProvider();

                var schema = new XmlSchemaSet();
                schema.CompilationSettings = new XmlSchemaCompilationSettings() { EnableUpaCheck = false };

                XmlSchema docRoot = null;
                // The newer layout adds the root schema to the set before the operations are
                // walked, so the error generator can resolve against it while it adds particles.
                docRoot = new XmlSchema();
                docRoot.ElementFormDefault = XmlSchemaForm.Qualified;
                docRoot.AttributeFormDefault = XmlSchemaForm.Unqualified;
                docRoot.TargetNamespace = NSORBISWSTCFG;
                schema.Add(docRoot);

                XmlSchemaElement mainElement = new XmlSchemaElement();
                // Same root name key and root attribute as the outputs schema, so both sets share
                // the root element's name.
                mainElement.Name = Language.Text(LanguageConstants.FIRST_OPERATION_NODE_NAME);
                AddMainElementAttribute(mainElement);

                XmlSchemaComplexType mainType = new XmlSchemaComplexType();
                XmlSchemaSequence mainSeq = new XmlSchemaSequence();

                // With no input data the root sequence holds only the operation elements added by
                // the walk below.
                if (inputData != null && (!string.IsNullOrEmpty(inputData.DataStructureXML)))
                {
                    XmlSchemaElement inputElem = new XmlSchemaElement();

                    inputElem.Name = Language.Text(LanguageConstants.INPUTDATA_NODE_NAME);

                    XmlSchemaComplexType inputElemType = new XmlSchemaComplexType();

                    inputElemType = CreateSchemaObject(BuildSchemaSetFromSchemaData(new List<string>() { inputData.DataStructureXML }), null) as XmlSchemaComplexType;

                    inputElem.SchemaType = inputElemType as XmlSchemaType;
                    mainSeq.Items.Add(inputElem as XmlSchemaObject);
                } 
                mainType.Particle = mainSeq as XmlSchemaParticle;
                mainElement.SchemaType = mainType as XmlSchemaType;
                docRoot.Items.Add(mainElement as XmlSchemaObject);

                // The walk covers every operation in the design, not only those preceding the
                // current one. Each operation gets its own element with an error particle under
                // the root sequence.
                foreach (LanrinexObject item in designRoot.Sequence)
                {
                    // Unlike the document-output walks, this one also enters change sets placed
                    // directly in the top-level sequence. Items of any other type are skipped.
                    OperationDesign operationDesign = item as OperationDesign;
                    ChangeSetDesign changeSetDesign = item as ChangeSetDesign;
                    BatchDesign batchDesign = item as BatchDesign;
                    if (operationDesign != null)
                    {
                        // Each call appends one element to mainSeq unless an element with the same
                        // node name is already there, so two designs with the same node name yield
                        // one element.
                        addOperationParticle(previousOperation, operationDesign, mainSeq, schema);
                    }
                    else if (changeSetDesign != null)
                    {
                        // A change set directly under the root is expected to hold only operation
                        // designs. Any other item type fails the implicit cast in the foreach.
                        foreach (OperationDesign changeSetItem in changeSetDesign.Sequence)
                        {
                            addOperationParticle(previousOperation, changeSetItem, mainSeq, schema);
                        }
                    }
                    else if (batchDesign != null)
                    {
                        foreach (LanrinexObject batchItem in batchDesign.Sequence)
                        {
                            OperationDesign batchOperationDesign = batchItem as OperationDesign;
                            ChangeSetDesign batchChangeSetDesign = batchItem as ChangeSetDesign;
                            if (batchOperationDesign != null)
                            {
                                addOperationParticle(previousOperation, batchOperationDesign, mainSeq, schema);
                            }
                            else if (batchChangeSetDesign != null)
                            {
                                foreach (OperationDesign changeSetItem in batchChangeSetDesign.Sequence)
                                {
                                    addOperationParticle(previousOperation, changeSetItem, mainSeq, schema);
                                }
                            }
                        }
                    }
                }

                // A single operation whose merged types do not compile turns the whole result into
                // null.
                try
                {
                    schema.Compile();
                }
                catch (XmlSchemaException)
                {
                    return null;
                }

                return schema;
            }

            /// <summary>
            /// The mapping XML is read and the operation details are built before the
            /// duplicate-name check, so a design whose mapping cannot be read fails the call even
            /// when its element would be skipped.
            /// </summary>
            private void addOperationParticle(OperationDesigner.Operation previousOperation,
                                              OperationDesign opDesign, 
                                              XmlSchemaSequence parentParticle, 
                                              XmlSchemaSet destinationSchema)
            {
                // Read out the schemaSet being resulted as the output of the operation
                var operationSchemaSet = ((Dtl.Shared.DataObjects.Elements.ConfigurableSchemasElement)Tool.Helpers.DtlHelper.ReadTransformation(opDesign.MappingXML).DestinationElement).SchemaSet;

                // Operation details are built over a header cache of the operation. The error
                // generator reads the operation's error settings through them.
                var opDetails = new Tool.Classes.OperationDetails(new Tool.LanrinexCache.OpeartionHeaderCache(opDesign.Operation));

                // Creation of the element holding the complexType holding the schemas being transferred. 
                var operationElement = addOperationElement(
                    previousOperation, 
                    destinationSchema, 
                    parentParticle, 
                    getOperationNodeName(opDesign));
                // Duplicate node name: the first design that used it keeps its element and no
                // error particle is added for this one.
                if (operationElement == null) return;

                // Remove the decorator-debris
                new Tool.Helpers.SupplementaryReferenceDecorator (operationElement).Remove ();


                // The element's type comes from CreateOperationType, a complex type whose particle
                // is a sequence.
                var operationElementContext = operationElement.SchemaType as XmlSchemaComplexType;
                var contextParticle = GetOperationTypeParticle(operationElementContext);

                // The generator receives the operation element's own content particle, not the
                // root sequence mainSeq. contextParticle may be null when the type has neither a
                // sequence nor an extension particle.
                Tool.Helpers.OperationErrorSchemaGenerator.AddErrorParticle(opDetails, operationSchemaSet, destinationSchema, contextParticle);
            }

            /// <summary>
            /// Differs from GetParticle: a choice or all particle gives null here, as does a
            /// complex-content restriction. Example: a type whose particle is xs:choice falls
            /// through to ContentModel, which is null for a particle-based type, so the result is
            /// null.
            /// </summary>
            private XmlSchemaGroupBase GetOperationTypeParticle (XmlSchemaComplexType ctx)
            {
                // A sequence is tried first. Otherwise the particle of a complex-content extension
                // is used. Restrictions and simple content yield null.
                XmlSchemaGroupBase ctxParticle = (ctx.Particle as XmlSchemaSequence);
                if (ctxParticle == null)
                {
                    var cc = (ctx.ContentModel as XmlSchemaComplexContent);
                    if (cc != null)
                    {
                        var cce = (cc.Content as XmlSchemaComplexContentExtension);
                        if (cce != null)
                        {
                            ctxParticle = (cce.Particle as XmlSchemaGroupBase);
                        }
                    }
                }

                return ctxParticle;
            }

            /// <summary>
            /// Unlike addOperationParticle, no operation element is created here: the parent
            /// particle and the design's node name are passed to the generator together with the
            /// operation details.
            /// </summary>
            private void addOperationErrorParticle(OperationDesign opDesign,
                                              XmlSchemaGroupBase parentParticle, 
                                              XmlSchemaSet destinationSchema)
            {
                var operationSchemaSet = ((Dtl.Shared.DataObjects.Elements.ConfigurableSchemasElement)Tool.Helpers.DtlHelper.ReadTransformation(opDesign.MappingXML).DestinationElement).SchemaSet;

                Tool.Helpers.OperationErrorSchemaGenerator.AddOperationErrorParticle(new Tool.Classes.OperationDetails(new Tool.LanrinexCache.OpeartionHeaderCache(opDesign.Operation)), operationSchemaSet, destinationSchema, parentParticle, getOperationNodeName(opDesign));
            }

            /// <summary>
            /// Reads the alternative root name from the design, whereas addOperationElement without
            /// an override reads it from the designer operation. Example: "" or null gives the
            /// operation's Name, "OrderResult" gives OrderResult.
            /// </summary>
            private string getOperationNodeName (OperationDesign operationDesign)
            {
                if (operationDesign.AlternativeOutputSchemaRootNodeName != null &&
                             !(string.Empty == operationDesign.AlternativeOutputSchemaRootNodeName))
                {
                    return operationDesign.AlternativeOutputSchemaRootNodeName;
                }
                else
                {
                    return operationDesign.Operation.Name;
                }
            }


            /// <summary>
            /// Returns a set that is not compiled here. HTTP operations go to
            /// CreateOverallHTTPInputSchema; any other operation is cast as a WSDL operation and
            /// goes through CreateOverallInputSchema.
            /// </summary>
            public override XmlSchemaSet BuildMessageInput (Operation operation)
            {
                string operationType = string.Empty;    //Operation type string
                string inputSchemaString = string.Empty;

                bool allowCookieMapping = GetAllowCookieMappingOptionValue(operation);
                // The parameters and headers schema is generated for every operation type. For
                // WSDL operations all source collections are null, so it holds only empty helper
                // types.
                string parametersHeadersSchemaString = GenerateParametersHeadersSchema(operation);

                // For HTTP operations the input schema set has priority. The single input schema
                // string is used only when the set is empty.
                if (operation is HttpOperation)     //If we're using a HttpOperation
                {
                    inputSchemaString = (operation as Lanrinex.HttpOperation).Request.InputSchema;
                    operationType = HTTP;
                }
                else                                //If we're using a WSDL Operation then...
                {
                    // Any operation that is not HTTP is cast to a WSDL operation; another type
                    // makes the cast null and the property read throws.
                    inputSchemaString = (operation as Lanrinex.WsdlOperation).InputMessageSchema.Value;
                    operationType = WSDL;
                }

                if (operation is HttpOperation)
                {

                    HttpOperation currentHttpOperation = operation as HttpOperation;
                    XmlSchemaSet httpInputSchemaSet;
                    // Invalid or empty HTTP input schemas collapse to an empty set. The result
                    // then has no InputSchema element instead of failing.
                    if (currentHttpOperation.Request.InputSchemaSet.Count > 0)
                    {
                        httpInputSchemaSet = CreateSchemaSetFromSchemas(currentHttpOperation.Request.InputSchemaSet);
                    }
                    else httpInputSchemaSet = CreateSchemaSetFromSchemas(currentHttpOperation.Request.InputSchema);
                    
                    return CreateOverallHTTPInputSchema(httpInputSchemaSet, parametersHeadersSchemaString, operationType, operation.Name, allowCookieMapping);                   //Return an XmlSchemaSet containing the Schemas
                }

                // Only non-HTTP operations reach this call, and operationType is WSDL for them, so
                // CreateOverallInputSchema takes its WSDL branch from here.
                return CreateOverallInputSchema(
                    operation, 
                    inputSchemaString, 
                    parametersHeadersSchemaString, 
                    operationType, 
                    operation.Name, 
                    allowCookieMapping);        //Return an XmlSchemaSet containing the Schemas
            }

            /// <summary>
            /// Any exception from loading or compiling, of any type, is replaced by a new empty
            /// set, so the caller cannot tell an invalid schema from an absent one.
            /// </summary>
            private XmlSchemaSet CreateSchemaSetFromSchemas(string schemaString)
            {
                // Test to see if the schema is valid
                var schemas = new List<string>() { schemaString };
                XmlSchemaSet schemaSet;
                try
                {
                    schemaSet = Tool.Helpers.SchemaLoader.RestoreSchemaSet(schemas);

                    schemaSet.Compile();
                }
                catch (Exception) { schemaSet = new XmlSchemaSet(); }

                return schemaSet;
            }

            /// <summary>
            /// All or nothing: one schema in the collection that fails to load or compile turns the
            /// whole collection into an empty set.
            /// </summary>
            private XmlSchemaSet CreateSchemaSetFromSchemas(Collection <string> schemas)
            {
                XmlSchemaSet schemaSet;
                try
                {
                    schemaSet = Tool.Helpers.SchemaLoader.RestoreSchemaSet(schemas);
                    schemaSet.Compile();
                }
                catch (Exception) { schemaSet = new XmlSchemaSet(); }

                return schemaSet;

            }

            /// <summary>
            /// Methode die uitleest wat de waarde is van de optie 'Support Cookies' die aangeeft of het Cookie element wordt toegevoegd aan het I/O schema.
            /// </summary>
            /// <param name="operation">De Operatie waarvan we de waarde willen weten.</param>
            /// <returns>Kan op dit moment alleen voor WSDL operaties en geeft in het andere geval false terug. De wsdl opies bepaald of het element moet worden toegevoegd aan het I/O schema.</returns>
            private bool GetAllowCookieMappingOptionValue (Operation operation)
            {
                // Only WSDL operations can enable cookie mapping. HTTP operations always return
                // false.
                bool allowCookieMapping = false;
                if (operation is WsdlOperation)
                {
                    // Read from the parent service, so every WSDL operation of one service shares
                    // the setting.
                    allowCookieMapping = (operation as WsdlOperation).ParentWebService.AllowCookieMapping;
                }
                return allowCookieMapping;
            }

            /// <summary>
            /// Copies the child elements of the global element typed ParametersAndHeadersType into
            /// the given sequence. The source schema must be compiled first, because
            /// ElementSchemaType is only set by compilation.
            /// </summary>
            private void AddParametersAndHeaders(XmlSchemaGroupBase sequence, XmlSchema schemaParamsHead)
            {
                string schemaTypeName = "ParametersAndHeadersType";
                // Of the generated schema's items only the ParametersAndHeaders element matches.
                // Its children are the wrapper elements Headers, GlobalHeaders and Parameters,
                // which refer to their types by qualified name, so callers also copy the schema's
                // global types to make those names resolve.
                foreach (XmlSchemaObject xmlSchemaObject in schemaParamsHead.Items)
                {
                    XmlSchemaElement xmlSchemaElement = xmlSchemaObject as XmlSchemaElement;
                    // Matching is on the local type name only, so any namespace with a type of
                    // that name would match.
                    if (xmlSchemaElement != null && schemaTypeName == xmlSchemaElement.SchemaTypeName.Name)
                    {
                        // ElementSchemaType is filled in only after compilation. On an uncompiled
                        // schema this is null and nothing is copied.
                        XmlSchemaComplexType schemaType = xmlSchemaElement.ElementSchemaType as XmlSchemaComplexType;
                        if (schemaType != null)
                        {
                            XmlSchemaSequence xmlSchemaSequence = schemaType.Particle as XmlSchemaSequence;
                            if (xmlSchemaSequence != null)
                            {
                                foreach (XmlSchemaObject item in xmlSchemaSequence.Items)
                                {
                                    if (item is XmlSchemaElement)
                                    {
                                        // The same element objects are shared, not copied, between
                                        // the parameters schema and the sequence.
                                        sequence.Items.Add(item);
                                    }
                                }
                            }
                        }
                    }
                }
            }

            /// <summary>
            /// Builds a standalone schema in the shared base namespace. Headers, global headers and
            /// parameters each get their own complex type, wrapped by ParametersAndHeadersType and
            /// the global element ParametersAndHeaders. The schema is returned as serialized text.
            /// </summary>
            private string GenerateParametersHeadersSchema(Operation operation)
            {
                // The cast decides the source: only an HTTP operation supplies request headers,
                // input parameters, query parameters and its service's global headers.
                var httpOperation = operation as HttpOperation;
                Collection<Parameter> inputParameters = null;
                Collection<SimpleParameter> httpQueryParameters = null;
                Collection<Header> inputHttpHeaders = null;
                Collection<Header> globalHttpHeaders = null;

                String inputParamSchemaName = "InputParameters";
                if (httpOperation != null)
                {
                    inputHttpHeaders = httpOperation.Request.InputHttpHeaders;
                    inputParameters = httpOperation.Request.InputParameters;
                    httpQueryParameters = httpOperation.Request.HttpQueryParameters;
                    // Global headers come from the parent service, so operations of one service
                    // share them.
                    globalHttpHeaders = httpOperation.ParentWebService.GlobalHttpHeaders;
                }

                //If we use the httpOperation we have to add all elements that are global and specific to the operation to one complexType
                var schemaParamsHead = new XmlSchema();
                // 1024 is only the starting capacity; the stream grows as the schema is written.
                MemoryStream ms = new MemoryStream(1024);
                schemaParamsHead.ElementFormDefault = XmlSchemaForm.Qualified;
                schemaParamsHead.AttributeFormDefault = XmlSchemaForm.Unqualified;
                schemaParamsHead.Version = "1.0";

                // Binding the prefix makes the serialized qualified type names use orbWSC.
                XmlSerializerNamespaces nsp = new XmlSerializerNamespaces();
                nsp.Add(ORBWSCPREFIX, NSORBISWSTCFG);
                schemaParamsHead.Namespaces = nsp;

                // QueryParametersType keeps an empty sequence in this method; query parameters are
                // written into the input parameters sequence further down.
                var queryParamsType = new XmlSchemaComplexType();
                queryParamsType.Name = "QueryParametersType";
                schemaParamsHead.Items.Add(queryParamsType);

                var httpHeadersType = new XmlSchemaComplexType();
                httpHeadersType.Name = "HTTPHeaderParametersType";
                schemaParamsHead.Items.Add(httpHeadersType);

                XmlSchemaComplexType inputParamsType = new XmlSchemaComplexType();
                inputParamsType.Name = "InputParametersType";
                schemaParamsHead.Items.Add(inputParamsType);

                var queryParamsSequence = new XmlSchemaSequence();
                queryParamsType.Particle = queryParamsSequence;
                // One and one are the XSD defaults, so each helper sequence occurs exactly once.
                queryParamsSequence.MinOccurs = decimal.One;
                queryParamsSequence.MaxOccurs = decimal.One;

                var headerParamsSequence = new XmlSchemaSequence();
                httpHeadersType.Particle = headerParamsSequence;
                headerParamsSequence.MinOccurs = decimal.One;
                headerParamsSequence.MaxOccurs = decimal.One;

                var inputParamsSequence = new XmlSchemaSequence();
                inputParamsType.Particle = inputParamsSequence;
                inputParamsSequence.MinOccurs = decimal.One;
                inputParamsSequence.MaxOccurs = decimal.One;

                // Helper type declaration for globalHttpheaders
                var globalHttpHeadersType = new XmlSchemaComplexType();
                globalHttpHeadersType.Name = "GlobalHTTPHeaderParametersType";
                schemaParamsHead.Items.Add(globalHttpHeadersType);

                var globalHeaderParamsSequence = new XmlSchemaSequence();
                globalHttpHeadersType.Particle = globalHeaderParamsSequence;
                globalHeaderParamsSequence.MinOccurs = decimal.One;
                globalHeaderParamsSequence.MaxOccurs = decimal.One;

                //Add parameter nodes
                if (inputHttpHeaders != null)
                {
                    foreach (var header in inputHttpHeaders)
                    {
                        // Only headers marked for mapping appear. An operation whose headers are
                        // all unmapped gets no Headers element.
                        if (header.AllowMapping)
                        {
                            var xmlSchemaElement = CreateElement(header.Name);
                            headerParamsSequence.Items.Add(xmlSchemaElement);
                        }
                    }
                }

                // Global headers use the same AllowMapping filter as the operation's own headers.
                if (globalHttpHeaders != null)
                {
                    foreach (var header in globalHttpHeaders)
                    {
                        if (header.AllowMapping)
                        {
                            var xmlSchemaElement = CreateElement(header.Name);
                            globalHeaderParamsSequence.Items.Add(xmlSchemaElement);
                        }
                    }
                }
                if (inputParameters != null)
                {
                    foreach (var inputParameter in inputParameters)
                    {
                        // Example: a required parameter "id" gives a string element id with
                        // minOccurs 1 and nillable false; an optional "filter" gives minOccurs 0
                        // and nillable true.
                        XmlSchemaElement xmlSchemaElement = CreateElement(inputParameter.Name);
                        // Optional parameters are both nillable and may be absent (minOccurs 0).
                        // Required ones must appear exactly once.
                        xmlSchemaElement.IsNillable = inputParameter.Optional;
                        // Unlike input parameters, query parameters keep the default minOccurs of
                        // 1, so they must appear even when they are optional.
                        xmlSchemaElement.MinOccurs = inputParameter.Optional ? 0 : 1;
                        // Ids are prefixed with "X" because an XML id must not start with a digit,
                        // and a GUID may.
                        xmlSchemaElement.Id = "X" + inputParameter.GUID;
                        inputParamsSequence.Items.Add(xmlSchemaElement);
                    }
                    // Query parameters are only processed when input parameters are present. A
                    // null query collection alongside non-null input parameters throws here.
                    foreach (var query in httpQueryParameters)
                    {
                        // The friendly name, when set, replaces the raw query name as the element
                        // name.
                        string queryParameterName = string.IsNullOrEmpty(query.FriendlyNameParameter) ? query.Name : query.FriendlyNameParameter;
                        XmlSchemaElement xmlSchemaElement = CreateElement(queryParameterName);
                        xmlSchemaElement.Id = "X" + query.GUID;
                        xmlSchemaElement.IsNillable = query.Optional;
                        inputParamsSequence.Items.Add(xmlSchemaElement);
                    }
                }

                //This will be the enevelop
                var parametersAndHeadersType = new XmlSchemaComplexType();
                // The envelope type lists one wrapper element per non-empty group, in the order
                // Headers, GlobalHeaders, Parameters.
                parametersAndHeadersType.Name = "ParametersAndHeadersType";
                schemaParamsHead.Items.Add(parametersAndHeadersType);
                // Setting the namespace after the items were added is enough, because it is read
                // when the schema is written; the qualified type names below use the same
                // namespace, so they refer to types in this schema.
                schemaParamsHead.TargetNamespace = NSORBISWSTCFG;

                var parametersAndHeadersSequence = new XmlSchemaSequence();
                parametersAndHeadersType.Particle = parametersAndHeadersSequence;
                parametersAndHeadersSequence.MinOccurs = decimal.One;
                parametersAndHeadersSequence.MaxOccurs = decimal.One;


                //Create node which will hold all headers
                var headersXmlSchemaElement = new XmlSchemaElement();

                //Add the Headers namespace to the ParametersAndHeadersType
                if (headerParamsSequence.Items.Count > 0)
                {
                    // Each wrapper element is added to the sequence only when its child sequence
                    // is non-empty. Empty groups are left out of the mapping tree entirely.
                    parametersAndHeadersSequence.Items.Add(headersXmlSchemaElement);
                }
                headersXmlSchemaElement.Name = "Headers";
                headersXmlSchemaElement.SchemaTypeName = new XmlQualifiedName("HTTPHeaderParametersType", NSORBISWSTCFG);

                var globalHeadersXmlSchemaElement = new XmlSchemaElement();

                //Add the GlobalHeaders namespace to the ParametersAndHeadersType
                if (globalHeaderParamsSequence.Items.Count > 0)
                {
                    parametersAndHeadersSequence.Items.Add(globalHeadersXmlSchemaElement);
                }
                globalHeadersXmlSchemaElement.Name = "GlobalHeaders";
                globalHeadersXmlSchemaElement.SchemaTypeName = new XmlQualifiedName("GlobalHTTPHeaderParametersType", NSORBISWSTCFG);

                //Create node which will hold all query parameters
                XmlSchemaElement inputParamsXmlSchemaElement = new XmlSchemaElement();

                //Add the Parameters namespace to the ParametersAndHeadersType
                if (inputParamsSequence.Items.Count > 0)
                {
                    parametersAndHeadersSequence.Items.Add(inputParamsXmlSchemaElement);
                }
                inputParamsXmlSchemaElement.Name = "Parameters";
                inputParamsXmlSchemaElement.SchemaTypeName = new XmlQualifiedName("InputParametersType", NSORBISWSTCFG);

                // This element is built but never added to the schema.
                XmlSchemaElement inputParametersSchemaElement = new XmlSchemaElement();
                inputParametersSchemaElement.Name = inputParamSchemaName;
                inputParametersSchemaElement.SchemaTypeName = new XmlQualifiedName("InputParametersType", NSORBISWSTCFG);

                //Create a node holding all the elements
                XmlSchemaElement xse = new XmlSchemaElement();
                // Added before its properties are set, which works for the same reason as the
                // wrappers above.
                schemaParamsHead.Items.Add(xse);
                xse.Name = "ParametersAndHeaders";
                xse.SchemaTypeName = new XmlQualifiedName("ParametersAndHeadersType", NSORBISWSTCFG);

                try
                {
                    // The schema is written to memory and read back as text. Any failure produces
                    // an empty string, which GetCompiledSchema then turns into null.
                    schemaParamsHead.Write(ms);
                    ms.Seek(0, SeekOrigin.Begin);
                    // Disposing the reader also closes the memory stream.
                    using (StreamReader sr = new StreamReader(ms))
                    {
                        return sr.ReadToEnd();
                    }

                }
                catch (Exception)
                {
                }
                return "";
            }

            /// <summary>
            /// Every generated parameter and header is typed as xs:string.
            /// </summary>
            private XmlSchemaElement CreateElement(string name)
            {
                return new XmlSchemaElement
                    {
                        Name = name,
                        SchemaTypeName = new XmlQualifiedName("string", DEFAULT_NS)
                    };
            }

            /// <summary>
            /// For non-WSDL input the result is one schema in the base namespace: WebService holds
            /// an element named after the operation, whose sequence holds first the copied
            /// parameter and header wrappers and then an InputSchema element with the input
            /// schema's global elements. The global types of both parsed schemas sit at the top
            /// level.
            /// </summary>
            private XmlSchemaSet CreateOverallInputSchema(Operation operation, string inputSchemaString, string parametersAndHeadersSchemaString, string operationType, string operationName, bool allowCookieMapping)
            {
                // WSDL operations take the dedicated path. Everything below applies to non-WSDL,
                // non-HTTP callers only.
                if (operationType == WSDL)          //When we have a WSDL Operation a special case needs to hanlde differently
                {
                    return BuildWSDLInputSchema(operation, inputSchemaString, allowCookieMapping);
                }

                // Either parse may give null; each null leaves out its part of the structure.
                var inputSchema = GetCompiledSchema(inputSchemaString);
                var parametersAndHeadersSchema = GetCompiledSchema(parametersAndHeadersSchemaString);
                var schemaElement = GetOverallSchemaElement();

                var operationNameElement = new XmlSchemaElement();
                var operationNameElementType = new XmlSchemaComplexType();
                var operationNameElementSequence = new XmlSchemaSequence();
                operationNameElement.SchemaType = operationNameElementType;
                operationNameElementType.Particle = (operationNameElementSequence);
                operationNameElement.Name = "WebService";
                // WebService is attached before its content is built; later additions go into the
                // same objects.
                schemaElement.Items.Add(operationNameElement);


                var inputRequestElement = new XmlSchemaElement();
                var inputRequestElementType = new XmlSchemaComplexType();
                var inputRequestSequence = new XmlSchemaSequence();
                inputRequestElement.SchemaType = inputRequestElementType;
                inputRequestElementType.Particle = (inputRequestSequence);
                operationNameElementSequence.Items.Add(inputRequestElement);

                if (inputSchema != null)
                {
                    // The type objects are added to the new schema while still listed in the input
                    // schema, so both schemas now contain them.
                    foreach (XmlSchemaObject xmlSchemaObject in inputSchema.Items)
                    {
                        if (xmlSchemaObject is XmlSchemaType)
                        {
                            // Only global types are copied from the input schema. Global elements
                            // are placed later under InputSchema.
                            schemaElement.Items.Add(xmlSchemaObject);
                        }
                    }
                }
                if (parametersAndHeadersSchema != null)
                {
                    // Needs the compiled parameters schema, which GetCompiledSchema provides,
                    // because AddParametersAndHeaders reads ElementSchemaType.
                    AddParametersAndHeaders(inputRequestSequence, parametersAndHeadersSchema);

                    foreach (XmlSchemaObject xmlSchemaObject in parametersAndHeadersSchema.Items)
                    {
                        if (xmlSchemaObject is XmlSchemaType)
                        {
                            schemaElement.Items.Add(xmlSchemaObject);
                        }
                    }
                }

                if (inputSchema != null)
                {
                    XmlSchemaElement xse = new XmlSchemaElement();
                    XmlSchemaComplexType xsct = new XmlSchemaComplexType();
                    XmlSchemaSequence xss = new XmlSchemaSequence();
                    xsct.Particle = xss;
                    xse.SchemaType = xsct;
                    xse.Name = "InputSchema";
                    foreach (XmlSchemaObject xsi in inputSchema.Items)
                    {
                        if (xsi is XmlSchemaElement)
                        {
                            // The element objects are moved into a local sequence, so they become
                            // local declarations rather than refs.
                            xss.Items.Add(xsi);
                        }
                    }
                    inputRequestSequence.Items.Add(xse);
                }

                // The operation element's name is set only now; until here it was unnamed.
                inputRequestElement.Name = operationName;

                XmlSchemaSet outputSchema = new XmlSchemaSet();

                // Returned uncompiled; compilation is left to whoever uses the set.
                outputSchema.Add(schemaElement);

                return outputSchema;
            }

            /// <summary>
            /// Replaces any unhandled attributes the element already had.
            /// </summary>
            private void AddMainElementAttribute(XmlSchemaElement rootElement)
            {
                rootElement.UnhandledAttributes = CreateRootAttribute();
            }

            /// <summary>
            /// Marks the element as the root for the DTL layer through an unhandled attribute,
            /// "root" set to "true" in the DTL namespace.
            /// </summary>
            private XmlAttribute[] CreateRootAttribute()
            {
                // Each call creates a throwaway document to own the attribute, so separate roots
                // never share one attribute object.
                XmlAttribute xmlAttribute = new XmlDocument().CreateAttribute("root", "http://allador-software.com/Schemas/DTL");
                xmlAttribute.Value = "true";
                return new XmlAttribute[] {xmlAttribute};
            }

            /// <summary>
            /// Layout: WebService, then the operation element, then parameters, headers and
            /// InputSchema. The cookie flag is not used on this path.
            /// </summary>
            private XmlSchemaSet CreateOverallHTTPInputSchema (XmlSchemaSet inputSchemaSet, string parametersAndHeadersSchemaString, string operationType, string operationName, bool allowCookieMapping)
            {
                // Parsed and compiled the same way as for other operation types; a null result
                // leaves out the parameters and headers and their types.
                var parametersAndHeadersSchema = GetCompiledSchema(parametersAndHeadersSchemaString);
                var schemaElement = GetOverallSchemaElement();

                var operationNameElement = new XmlSchemaElement();
                var operationNameElementType = new XmlSchemaComplexType();
                var operationNameElementSequence = new XmlSchemaSequence();

                operationNameElement.SchemaType = operationNameElementType;
                operationNameElementType.Particle = (operationNameElementSequence);
                operationNameElement.Name = "WebService";

                // Here WebService itself carries the DTL root attribute, which
                // CreateOverallInputSchema does not add.
                AddMainElementAttribute(operationNameElement);

                schemaElement.Items.Add(operationNameElement);

                XmlSchemaElement inputRequestElement = new XmlSchemaElement();

                XmlSchemaComplexType inputRequestElementType = new XmlSchemaComplexType();
                XmlSchemaSequence inputRequestSequence = new XmlSchemaSequence();


                inputRequestElement.SchemaType = inputRequestElementType;
                // The operation element is named up front here, unlike in
                // CreateOverallInputSchema.
                inputRequestElement.Name = operationName;
                inputRequestElementType.Particle = (inputRequestSequence);

                operationNameElementSequence.Items.Add(inputRequestElement);

                if (parametersAndHeadersSchema != null)
                {
                    AddParametersAndHeaders(inputRequestSequence, parametersAndHeadersSchema);

                    foreach (XmlSchemaObject xmlSchemaObject in parametersAndHeadersSchema.Items)
                    {
                        if (xmlSchemaObject is XmlSchemaType)
                        {
                            schemaElement.Items.Add(xmlSchemaObject);
                        }
                    }
                }

                // The operation element is decorated before InputSchema is appended, so the
                // decorator sees only the parameters and headers children.
                new Tool.Helpers.SupplementaryReferenceDecorator (inputRequestElement).Decorate ();

                XmlSchemaSet outputSchema = new XmlSchemaSet();
                // InputSchema and the input schemas are added only when the HTTP input loaded into
                // a non-empty set.
                if (inputSchemaSet.Count > 0)
				{
                        // InputSchema is added after the decoration and therefore is not part of
                        // it.
                        addInputSchemaElement(inputSchemaSet, inputRequestSequence);
                        // The input schemas go into the output set first, then the wrapper schema
                        // below.
                        Tool.Helpers.SchemaLoader.IncorporateSchemas(outputSchema, inputSchemaSet);
				}

                // The wrapper schema is incorporated last, after the input schemas that its refs
                // point to.
                Tool.Helpers.SchemaLoader.IncorporateSchema(outputSchema, schemaElement);



                // Returned uncompiled, like the other input builders.
                return outputSchema;
            }
			
			/// <summary>
			/// Adds an InputSchema element holding a ref to each non-abstract global element of
			/// every input schema. Abstract elements are skipped because they cannot occur in an
			/// instance.
			/// </summary>
			private void addInputSchemaElement(XmlSchemaSet inputSchemaSet, XmlSchemaSequence mainSchemaSequnce)
			{
				XmlSchemaElement xmlSchemaElement = new XmlSchemaElement();
                XmlSchemaComplexType xmlSchemaComplexType = new XmlSchemaComplexType();
                XmlSchemaSequence xmlSchemaSequence = new XmlSchemaSequence();
				xmlSchemaComplexType.Particle = xmlSchemaSequence;
                xmlSchemaElement.SchemaType = xmlSchemaComplexType;
                xmlSchemaElement.Name = "InputSchema";

                // QualifiedName is filled in only by compilation; CreateSchemaSetFromSchemas
                // compiled inputSchemaSet, so it is set here. Example: a global Order in namespace
                // urn:shop gives a ref to urn:shop:Order; an element in a schema with no target
                // namespace gives a ref with an empty namespace.
                foreach (object schema in inputSchemaSet.Schemas())
                {
                    foreach (XmlSchemaObject item in (schema as XmlSchema).Items)                    
                    {
                        if (item is XmlSchemaElement)
                        {
                            XmlSchemaElement element = item as XmlSchemaElement;
                            if (!element.IsAbstract)
                            {
                                XmlSchemaElement refElement = new XmlSchemaElement();
                                refElement.RefName = new XmlQualifiedName(element.QualifiedName.Name, element.QualifiedName.Namespace);
                                xmlSchemaSequence.Items.Add(refElement);
                            }
                        }
                    }
                }

				mainSchemaSequnce.Items.Add(xmlSchemaElement);	
			}

            /// <summary>
            /// Headers are injected only for WSDL operations with at least one header marked for
            /// mapping.
            /// </summary>
            private bool HttpHeadersMustBeAdded(Operation operation)
            {
                // The type test runs first, so InputHttpHeaders is read only for WSDL operations;
                // the Count test only shortcuts the scan for an empty list.
                return operation is WsdlOperation && (operation as WsdlOperation).InputHttpHeaders.Count > 0 && ContainsMappableHeaders(operation);
            }

            /// <summary>
            /// Returns true at the first header with AllowMapping set; an empty list or all
            /// unmapped headers give false.
            /// </summary>
            private bool ContainsMappableHeaders(Operation operation)
            {
                WsdlOperation wsdlOperation = operation as WsdlOperation;
                if (wsdlOperation == null)
                {
                    return false;
                }

                foreach (Header header in wsdlOperation.InputHttpHeaders)
                {
                    if (header.AllowMapping)
                    {
                        return true;
                    }
                }
                return false;
            }

            /// <summary>
            /// Global types of the WSDL input schema go to the top level. Its global elements are
            /// moved under WebService, so the message parts become children instead of extra roots.
            /// </summary>
            private XmlSchemaSet BuildWSDLInputSchema (Operation operation, string inputSchemaString, bool allowCookieMapping)
            {
                // Read and compiled once; both loops below walk the same Items list.
                var inputSchema = GetCompiledSchema(inputSchemaString);
                var schemaElement = GetOverallSchemaElement();

                var operationNameElement = new XmlSchemaElement();
                var operationNameElementType = new XmlSchemaComplexType();
                var operationNameElementSequence = new XmlSchemaSequence();
                operationNameElement.SchemaType = operationNameElementType;
                operationNameElement.Name = "WebService";
                var operationSchemaSet = new XmlSchemaSet();

                // The input schema is not null-checked. An unreadable WSDL input schema makes
                // GetCompiledSchema return null and this loop throws.
                foreach (XmlSchemaObject xmlSchemaObject in inputSchema.Items)
                {
                    // First pass: every non-element item, types and any other global object, goes
                    // to the top-level schema.
                    if (!(xmlSchemaObject is XmlSchemaElement))                              //Don't add a global element to the schema
                    {
                        schemaElement.Items.Add(xmlSchemaObject);
                    }
                }


                // Cookie is placed ahead of the message elements, so it comes first in the
                // WebService sequence.
                if (allowCookieMapping)
                {
                    // The Cookie element has no type, which in XSD means xs:anyType content.
                    XmlSchemaElement setCookieElement = new XmlSchemaElement { Name = COOKIE };
                    operationNameElementSequence.Items.Add(setCookieElement);
                }

                foreach (XmlSchemaObject wsdlSchemaElement in inputSchema.Items)
                {
                    if (wsdlSchemaElement is XmlSchemaElement)
                    {
                        // The test depends only on the operation, so it gives the same answer for
                        // every message element.
                        if (HttpHeadersMustBeAdded(operation))
                        {
                            // Headers are injected into each message element before it is
                            // decorated and moved, so the decoration includes the header children.
                            HttpHeadersHelper.InjectHttpHeaders(inputSchema, wsdlSchemaElement as XmlSchemaElement, operation as WsdlOperation);
                        }

                        new Tool.Helpers.SupplementaryReferenceDecorator (wsdlSchemaElement as XmlSchemaElement).Decorate ();

                        // The element object is added to the local sequence while still listed in
                        // the input schema's Items.
                        operationNameElementSequence.Items.Add(wsdlSchemaElement);
                    }
                }
                operationNameElementType.Particle = operationNameElementSequence;
                operationNameElement.SchemaType = operationNameElementType;
                schemaElement.Items.Add(operationNameElement);

                // The returned set holds only the new schema and is not compiled here.
                operationSchemaSet.Add(schemaElement);

                return operationSchemaSet;
            }


            /// <summary>
            /// Prefixes an underscore when the name starts with a non-word character or a digit.
            /// Listed punctuation and whitespace become underscores. For example, "1 my(svc)"
            /// becomes "_1_my_svc_".
            /// </summary>
            private string ChangeNameToValidXml(string serviceName)
            {
                var substituteString = "_";

                // Three passes run in order: prefix, punctuation, whitespace. Example: "#tag"
                // becomes "_#tag" after the first pass and "__tag" after the second.
                var cleanedName =
                    Regex.Replace(
                        Regex.Replace(
                            Regex.Replace(serviceName, "(^\\W)|(^\\d)", substituteString + "$&"),
                            "[(),&<>'\":*!@#$%^+=\\[\\]\\{}|;/?~\\\\`]", substituteString), "(\\s)", substituteString);

                return cleanedName;
            }

            /// <summary>
            /// Each call returns a new schema object, so callers never share a root schema.
            /// </summary>
            private XmlSchema GetOverallSchemaElement()
            {
                var overallHtmlSchema =
                    new XmlSchema
                    {
                        ElementFormDefault = XmlSchemaForm.Qualified,
                        AttributeFormDefault = XmlSchemaForm.Unqualified,
                        TargetNamespace = NSORBISWSTCFG,
                        Version = "1.0"
                    };

                var nsp = new XmlSerializerNamespaces();
                nsp.Add(ORBWSCPREFIX, NSORBISWSTCFG);
                overallHtmlSchema.Namespaces = nsp;

                return overallHtmlSchema;
            }

            /// <summary>
            /// Returns null when reading fails. A compile failure alone does not make it return
            /// null, because CompileSchema reports the result only through its return value, which
            /// is ignored here.
            /// </summary>
            private XmlSchema GetCompiledSchema(string schemaString)
            {
                XmlSchema inputSchema = null;

                try
                {
                    // A null string makes the StringReader constructor throw and an empty string
                    // makes the read fail; both end in the catch and give null.
                    inputSchema = XmlSchema.Read(new StringReader(schemaString), null);
                    CompileSchema(inputSchema);
                }
                catch (Exception)
                {
                    inputSchema = null;
                }
                return inputSchema;
            }

            /// <summary>
            /// Compiles the schema through a throwaway set, then writes it indented without an XML
            /// declaration. A compile failure skips the writing and returns the LargeString as
            /// created.
            /// </summary>
            private LargeString WriteSchema(XmlSchema schema)
            {
                LargeString schemaString = new LargeString();
                XmlSchemaSet schemaSet = new XmlSchemaSet();

                try
                {
                    schemaSet.Add(schema);
                    schemaSet.Compile();

                    StringBuilder sb = new StringBuilder();
                    using (TextWriter tw = schemaString.CreateWriter())
                    {
                        XmlWriter xw = XmlWriter.Create(tw, new XmlWriterSettings { OmitXmlDeclaration = true, Indent = true });
                        schema.Write(xw);
                        xw.Close();
                    }
                }
                catch (XmlSchemaException)
                {
                }

                return schemaString;
            }

            /// <summary>
            /// Compiling through a throwaway set fills in post-compilation properties such as
            /// ElementSchemaType on the schema objects.
            /// </summary>
            private bool CompileSchema(XmlSchema schema)
            {
                bool isValid = true;

                var schemaSet = new XmlSchemaSet();

                try
                {
                    // Only XmlSchemaException counts as invalid; other exceptions from Add or
                    // Compile reach the caller.
                    schemaSet.Add(schema);
                    schemaSet.Compile();
                }
                catch (XmlSchemaException)
                {
                    isValid = false;
                }

                return isValid;
            }

            /// <summary>
            /// Compiles the set if needed, then returns the content particle of the first global
            /// complex element. It returns null when there is none.
            /// </summary>
            private XmlSchemaGroupBase GetMainElementSequence(XmlSchemaSet set)
            {
                // Compiled first because GlobalElements is empty until compilation.
                AssureIsCompiled(set);

                if (set.GlobalElements.Count > 0)
                {
                    foreach (DictionaryEntry item in set.GlobalElements)
                    {
                        if (item.Value is XmlSchemaElement)
                        {
                            XmlSchemaElement element = item.Value as XmlSchemaElement;
                            // SchemaType is the inline anonymous type only. A global element
                            // declared with a type attribute has a null SchemaType and is skipped,
                            // so the root must be declared with an inline complex type.
                            if (element.SchemaType is XmlSchemaComplexType)
                            {
                                return GetParticle(element.SchemaType as XmlSchemaComplexType);
                            }
                        }
                    }
                }
                return null;
            }

            /// <summary>
            /// Accepts any group particle, sequence, choice or all, and looks into both extension
            /// and restriction content; simple content or no content gives null.
            /// </summary>
            private XmlSchemaGroupBase GetParticle(XmlSchemaComplexType ctx)
            {
                if (ctx.Particle != null)
                {
                    return ctx.Particle as XmlSchemaGroupBase;
                }
                else if (ctx.ContentModel is XmlSchemaComplexContent)
                {
                    XmlSchemaComplexContent ct = ctx.ContentModel as XmlSchemaComplexContent;
                    XmlSchemaComplexContentExtension extension = ct.Content as XmlSchemaComplexContentExtension;
                    XmlSchemaComplexContentRestriction restriction = ct.Content as XmlSchemaComplexContentRestriction;

                    if (extension != null)
                    {
                        return extension.Particle as XmlSchemaGroupBase;
                    }
                    else if (restriction != null)
                    {
                        return restriction.Particle as XmlSchemaGroupBase;
                    }
                }
                return null;
            }

            private void AddSchemaTypes(XmlSchemaSet schemaSet, XmlSchemaSet messageSet)
            {
                if (messageSet == null)
                {
                    return;
                }

                // Compile errors from either set are not caught here and reach the caller as
                // XmlSchemaException.
                AssureIsCompiled(schemaSet);
                AssureIsCompiled(messageSet);

                // These loops serialize each schema and discard the text. Any write failure still
                // surfaces here, before merging.
                foreach (XmlSchema schema in schemaSet.Schemas())
                {
                    StringBuilder sb = new StringBuilder();
                    using (StringWriter sw = new StringWriter(sb))
                    {
                        schema.Write(sw);
                    }
                    sb.ToString();
                }
                foreach (XmlSchema schema in messageSet.Schemas())
                {
                    StringBuilder sb = new StringBuilder();
                    using (StringWriter sw = new StringWriter(sb))
                    {
                        schema.Write(sw);
                    }
                    sb.ToString();
                }
                // Types already present in the destination set are skipped, so repeated merges of
                // the same operation do not add duplicates.
                Tool.Helpers.SchemaLoader.IncorporateSchemasOmitDuplicates(schemaSet, messageSet);
            }

            /// <summary>
            /// Merges in three steps: namespaced message schemas whose namespace the destination
            /// lacks are added whole; no-namespace schemas are added unless a check against the
            /// message set's base-namespace schema finds a matching item; finally base-namespace
            /// types of the message set are copied one by one into base-namespace schemas of the
            /// destination.
            /// </summary>
            private void AddSchemaTypesOld(XmlSchemaSet schemaSet, XmlSchemaSet messageSet)
            {


                if (messageSet == null)
                {
                    return;
                }

                AssureIsCompiled(schemaSet);
                AssureIsCompiled(messageSet);

                foreach (XmlSchema schema in messageSet.Schemas())
                {
                    if (schema.TargetNamespace != null && !schemaSet.Contains(schema.TargetNamespace))
                    {
                        schemaSet.Add(schema);
                    }
                }

                foreach (var wss in messageSet.Schemas())
                {
                    if ((wss as XmlSchema).TargetNamespace == null)
                    {
                        var ofs = GetSchemaByNamespace(NSORBISWSTCFG, messageSet);

                        if (ofs != null)
                        {
                            bool exists = false;
                            foreach (XmlSchemaObject schemaObject in (wss as XmlSchema).Items)
                            {
                                XmlSchemaType xmlSchemaType = schemaObject as XmlSchemaType;
                                XmlSchemaElement xmlSchemaElement = schemaObject as XmlSchemaElement;
                                if (xmlSchemaType != null)
                                {
                                    // exists is reassigned for each type or element and the loop
                                    // stops at the first true, so the outcome reflects whether any
                                    // checked item matched.
                                    exists = ContainsType(ofs, xmlSchemaType);
                                }
                                if (xmlSchemaElement != null)
                                {
                                   exists = ContainsElement(xmlSchemaElement, ofs);
                                }
                                if (exists) break;
                            }

                            if (!exists)
                                schemaSet.Add(wss as XmlSchema);
                        }
                    }
                }

                foreach (var os in schemaSet.Schemas())
                {
                    if ((os as XmlSchema).TargetNamespace == NSORBISWSTCFG)
                    {

                        var ofs = GetSchemaByNamespace(NSORBISWSTCFG, messageSet);

                        foreach (XmlSchemaObject schemaObject in ofs.Items)
                        {
                            if (schemaObject is XmlSchemaType)
                            {
                                XmlSchemaType xmlSchemaType = schemaObject as XmlSchemaType;
                                if (!ContainsType(os as XmlSchema, xmlSchemaType))
                                {
                                    (os as XmlSchema).Items.Add(xmlSchemaType);
                                }

                            }
                        }
                    }
                }
            }

            /// <summary>
            /// Assumes every item is an element. Any other item type gives a null reference here.
            /// </summary>
            private bool ContainsElement(XmlSchemaElement element, XmlSchema schema)
            {
                foreach (XmlSchemaObject item in schema.Items)
                {
                    if ((item as XmlSchemaElement).Name == element.Name)
                    {
                        return true;
                    }
                }
                return false;
            }

            /// <summary>
            /// Returns the first schema with the given target namespace, or null when the set has
            /// none.
            /// </summary>
            private XmlSchema GetSchemaByNamespace(string ns, XmlSchemaSet set)
            {
                foreach (var targetNs in set.Schemas(ns))
                {
                    return (XmlSchema)targetNs;
                }

                return null;
            }

            /// <summary>
            /// Compares local names only. Types with the same name in different namespaces count as
            /// present.
            /// </summary>
            public override bool ContainsType(XmlSchemaSet schema, XmlSchemaType type)
            {
                // GlobalTypes is filled only by compilation; on an uncompiled set nothing matches
                // and the result is false.
                foreach (var objSchemaObject in schema.GlobalTypes.Values)
                {
                    if ((objSchemaObject as XmlSchemaType) != null)
                    {
                        if ((objSchemaObject as XmlSchemaType).Name == type.Name)
                        {
                            return true;
                        }
                    }
                }
                return false;
            }
            public override bool ContainsType(XmlSchema schema, XmlSchemaType type)
            {
                // Scans the schema's own top-level items only; types from included or imported
                // schemas are not seen.
                foreach (XmlSchemaObject item in schema.Items)
                {
                    XmlSchemaType t = item as XmlSchemaType;
                    if (t != null)
                    {
                        if (t.Name == type.Name)
                        {
                            return true;
                        }
                    }
                }
                return false;
            }
            /// <summary>
            /// The set is compiled in place and errors are ignored, so the result may be
            /// uncompiled.
            /// </summary>
            public override XmlSchemaSet CreateSchemaSet (XmlSchemaSet schemaSet, OperationDesign currentOperationDesign, MultipleOperationDesignRoot designRoot)
            {
                try
                {

                    // A null schemaSet makes this throw inside the try; it is caught and null is
                    // returned.
                    schemaSet.Compile();
                }
                catch (Exception)
                {

                }
                return schemaSet;
            }

            public override XmlSchemaSet CreateSchemaSet (LargeString schemaData, OperationDesign currentOperationDesign, MultipleOperationDesignRoot designRoot)
            {
                // Read errors are not caught here. Only compile errors are ignored.
                XmlSchema schema = XmlSchema.Read(schemaData.NonClosableRewindedStream, null);
                XmlSchemaSet schemaSet = new XmlSchemaSet();
                schemaSet.Add(schema);
                try
                {
                    schemaSet.Compile();
                }
                catch (Exception)
                {

                }
                return schemaSet;
            }
            /// <summary>
            /// With no operation name, the type of the first global element is returned. With a
            /// name, only an element with that exact local name matches, and null is returned when
            /// none does.
            /// </summary>
            private XmlSchemaType CreateSchemaObject(XmlSchemaSet set, string operationName)
            {
                // The set is compiled before the null check, so a null set throws here.
                AssureIsCompiled(set);

                XmlSchemaType complexType = null;
                if (set != null)
                {
                    // Example: in a set with global GetOrder and OutputSchema, the name GetOrder
                    // returns GetOrder's inline type; a null name returns the inline type of
                    // whichever element the table enumerates first. An element with a named type
                    // returns null here.
                    foreach (XmlSchemaObject item in set.GlobalElements.Values)
                    {
                        if (item is XmlSchemaElement)
                        {
                            XmlSchemaElement element = item as XmlSchemaElement;
                            if (string.IsNullOrEmpty(operationName))
                            {
                                return element.SchemaType;
                            }

                            if (element.Name == operationName)
                            {
                                return element.SchemaType;
                            }
                        }
                    }
                }

                return complexType;
            }

            public override XmlSchemaSet CreateOperationErrorSchemaSet(Interfaces.IOperationDetails opDetails, XmlSchemaSet destinationSchemaSet)
            {
                // Pure delegation; both layouts call the same generator, so the layout choice does
                // not change this result.
                return Tool.Helpers.OperationErrorSchemaGenerator.CreateOperationErrorSchemaSet(opDetails, destinationSchemaSet);
            }
            /// <summary>
            /// XmlSchema.Read without a validation handler throws on an invalid schema; the reader
            /// is disposed either way.
            /// </summary>
            private XmlSchema BuildSchemaFromSchemaData(string schemaData)
            {
                XmlSchema schema = null;

                using (StringReader sr = new StringReader(schemaData))
                {
                    schema = XmlSchema.Read(sr, null);
                }

                return schema;
            }


            private XmlSchemaSet BuildSchemaSetFromSchemaData (string schemaData)
            {
                List<string> schemas = new List<string>() { schemaData };
                return BuildSchemaSetFromSchemaData(schemas);
             }

            private XmlSchemaSet BuildSchemaSetFromSchemaData (IEnumerable<string> schemaDataCollection)
            {
                // Loading is delegated to SchemaLoader; no compilation happens here.
                return Tool.Helpers.SchemaLoader.RestoreSchemaSet(schemaDataCollection);
            }

            /// <summary>
            /// The newer layout gives each operation its own target namespace, formed by appending
            /// the unique operation name to the shared base namespace. Two operations that both
            /// have an "OutputSchema" or same-named types therefore do not clash in the combined
            /// set. For example, unique name "GetOrder" yields the base namespace followed by
            /// "/MMO/GetOrder".
            /// </summary>
            private XmlSchemaSet CreateOperationSchemaSet (string uniqueOperationName, Operation op)
            {
                // Example for WSDL: unique name "Step2" and definition name "GetOrder" give a
                // wrapper element GetOrder in the base namespace plus "/MMO/Step2", containing a
                // ref to OutputSchema in that namespace.
                if (op is WsdlOperation)
                {
                    XmlSchemaSet messageSet = new XmlSchemaSet();
                    XmlSchema schema = new XmlSchema();
                    messageSet.CompilationSettings = new XmlSchemaCompilationSettings() { EnableUpaCheck = false };

                    schema.ElementFormDefault = XmlSchemaForm.Qualified;
                    schema.AttributeFormDefault = XmlSchemaForm.Unqualified;
                    schema.TargetNamespace = "http://www.allador-software.com/WebSvcCon/MMO/" + uniqueOperationName;

                    var wsdl = op as WsdlOperation;
                    XmlSchemaElement operationElement = new XmlSchemaElement();
                    operationElement.Name = wsdl.Name;
                    XmlSchemaComplexType operationElementType = new XmlSchemaComplexType();
                    XmlSchemaSequence operationSequence = new XmlSchemaSequence();
                    operationElementType.Particle = operationSequence;
                    operationElement.SchemaType = operationElementType;
                    schema.Items.Add(operationElement);

                    var embeddedWsdls = new List<string>();
                    // Only the output message schema is used here.
                    embeddedWsdls.Add(wsdl.OutputMessageSchema.Value);

                    // Output schemas that have no target namespace, or that use the shared base
                    // namespace, are moved into the operation's own namespace. After this, the
                    // lookup below can find the root element by name in that namespace.
                    var embeddedWsdlsModifiedTargetNamespace = SetTargetNamespaceOnWsdlSchemas(schema.TargetNamespace, embeddedWsdls);
                    var schemaSet = BuildSchemaSetFromSchemaData(embeddedWsdlsModifiedTargetNamespace);
                    schemaSet.CompilationSettings = new XmlSchemaCompilationSettings() { EnableUpaCheck = false };
                    // Compiled before the lookup because GlobalElements is empty until then.
                    AssureIsCompiled(schemaSet);

                    // The lookup key is the WSDL operation's Name in the rewritten namespace, so
                    // the output message must declare a global element with exactly that name.
                    var operationName = new XmlQualifiedName(wsdl.Name, schema.TargetNamespace);

                    // The global element named after the WSDL operation must exist in the
                    // rewritten namespace. If the output message schema declares no such element,
                    // this is null and the rename on the next line throws.
                    XmlSchemaElement operationSchemaElement = schemaSet.GlobalElements[operationName] as XmlSchemaElement;
                    // Renaming also keeps two declarations apart: the wrapper element built above
                    // has the same local name, wsdl.Name, in the same rewritten namespace as the
                    // output message root.
                    var QualifiedOutputSchemaRootName = new XmlQualifiedName("OutputSchema", schema.TargetNamespace);
                    // The message root is renamed to "OutputSchema" on the compiled object, and
                    // the wrapper refers to it by that qualified name. The ref and the rename must
                    // stay in step, or compiling the combined set fails with an unresolved
                    // reference.
                    operationSchemaElement.Name = QualifiedOutputSchemaRootName.Name;

                    // The wrapper holds a ref, not a copy, so OutputSchema stays a global element
                    // of the operation namespace.
                    operationSequence.Items.Add(BuildRelatedRefElement(QualifiedOutputSchemaRootName));

                    // The operation schemas are incorporated before the wrapper schema is added,
                    // so the wrapper's ref can resolve when the set is compiled.
                    Tool.Helpers.SchemaLoader.IncorporateSchemas(messageSet, schemaSet);

                    messageSet.Add(schema);

                    return messageSet;
                }

                if (op is HttpOperation)
                {

                    //Also check if we have a defined response http header and add it here
                    XmlSchemaSet outputSchemaSet = new XmlSchemaSet();

                    XmlSchema schema = new XmlSchema();
                    schema.ElementFormDefault = XmlSchemaForm.Qualified;
                    schema.AttributeFormDefault = XmlSchemaForm.Unqualified;
                    schema.TargetNamespace = "http://www.allador-software.com/WebSvcCon/MMO/" + uniqueOperationName;


                    HttpOperation httpOperation = (op as HttpOperation);
                    XmlSchemaElement operationElement = new XmlSchemaElement();
                    // The HTTP wrapper is named after the definition's Name and placed in the
                    // operation namespace.
                    operationElement.Name = httpOperation.Name;
                    XmlSchemaComplexType operationElementType = new XmlSchemaComplexType();
                    XmlSchemaSequence operationSequence = new XmlSchemaSequence();
                    operationElementType.Particle = operationSequence;
                    operationElement.SchemaType = operationElementType;
                    schema.Items.Add(operationElement);

                    // Header names become element names as they are. A header name that is not a
                    // valid XML name makes the later compile fail.
                    if (httpOperation.Response.AreResponseHttpHeadersAvailable)
                    {
                        XmlSchemaElement headerElement = new XmlSchemaElement();
                        headerElement.Name = "Headers";
                        XmlSchemaComplexType headerElementType = new XmlSchemaComplexType();
                        XmlSchemaSequence headerSequence = new XmlSchemaSequence();
                        headerElementType.Particle = (headerSequence);
                        headerElement.SchemaType = headerElementType;

                        // Example: headers "ETag" and "X-Count" give Headers with two untyped
                        // children ETag and X-Count.
                        foreach (string httpHeader in httpOperation.Response.OutputHttpHeaders)
                        {
                            XmlSchemaElement headerElementSingle = new XmlSchemaElement();
                            headerElementSingle.Name = httpHeader;
                            headerSequence.Items.Add(headerElementSingle);
                        }
                        // The Headers element is added only when at least one response header is
                        // listed. An empty header list produces no element, even when headers are
                        // marked as available.
                        if (httpOperation.Response.OutputHttpHeaders.Count > 0)
                        {
                            operationSequence.Items.Add(headerElement);
                        }
                    }

                    // An OutputSchema element is emitted when there is a schema set or a single
                    // schema string. The set takes precedence when both are present.
                    if (httpOperation.Response.OutputSchemaSet.Count > 0 || !string.IsNullOrEmpty(httpOperation.Response.OutputSchema))
                    {
                        XmlSchemaElement docOutputElement = new XmlSchemaElement();
                        docOutputElement.Name = "OutputSchema";
                        XmlSchemaComplexType docOutputElementType = new XmlSchemaComplexType();
                        XmlSchemaSequence docOutputSequence = new XmlSchemaSequence();
                        docOutputElementType.Particle = docOutputSequence;
                        docOutputElement.SchemaType = docOutputElementType;
                        IEnumerable<string> outputSchemas;
                        if (httpOperation.Response.OutputSchemaSet.Count > 0)
                        {
                            outputSchemas = httpOperation.Response.OutputSchemaSet;
                        }
                        else outputSchemas = new List<string>() { httpOperation.Response.OutputSchema };
                        // HTTP output schemas are retargeted to the operation's namespace. The
                        // same document shape returned by several operations then yields separate
                        // global elements.
                        List<string> outputSchemasWithNamespace = AddTargetNamespaceToSchemasWithoutNamespace(schema.TargetNamespace, outputSchemas);
                        XmlSchemaSet set = BuildSchemaSetFromSchemaData(outputSchemasWithNamespace);
                        // Only the first global element of the output set is referenced. Any
                        // further global elements are incorporated into the set but do not appear
                        // under OutputSchema.
                        docOutputSequence.Items.Add(GetOperationElement(set));

                        operationSequence.Items.Add(docOutputElement);

                        // The output schemas join outputSchemaSet before the wrapper schema, which
                        // is added last.
                        Tool.Helpers.SchemaLoader.IncorporateSchemas(outputSchemaSet, set);

                    }

                    // Without headers and output schemas the wrapper element has an empty sequence
                    // but is still added.
                    outputSchemaSet.Add(schema);

                    return outputSchemaSet;
                }
                // Any other operation type gets no set.
                return null;
            }

            /// <summary>
            /// Works on the schema text: loads each string as XML, adjusts the root's attributes
            /// and serializes it again, so the result list has one string per input in the same
            /// order.
            /// </summary>
            private List<string> AddTargetNamespaceToSchemasWithoutNamespace (string targetNamespace, IEnumerable<string> schemas)
            {
                List<string> returnValue = new List<string>();

                foreach (string schema in schemas)
                {
                    XmlDocument xmlDocument = new XmlDocument();
                    // Malformed XML throws from LoadXml and is not caught here.
                    xmlDocument.LoadXml(schema);
                    XmlElement rootElement = xmlDocument.DocumentElement;
                    // Schemas already in the shared base namespace are also redirected. Because
                    // the existing attribute is replaced by the appended one, such schemas end up
                    // in the per-operation namespace just like schemas without a namespace.
                    if (rootElement.Attributes["targetNamespace"] == null || rootElement.Attributes["targetNamespace"].Value == NSORBISWSTCFG )
                    {
                        XmlAttribute namespaceAttribute = xmlDocument.CreateAttribute("targetNamespace");
                        namespaceAttribute.Value = targetNamespace;
                        // Append replaces an existing attribute of the same name; an xmlns:orbWSC
                        // binding is not touched, unlike in SetTargetNamespaceOnWsdlSchemas.
                        rootElement.Attributes.Append(namespaceAttribute);
                        // A default xmlns is added only when none exists, so unprefixed type
                        // references inside the schema resolve to the new target namespace. An
                        // existing default namespace is left untouched.
                        if (rootElement.Attributes["xmlns"] == null)
                        {
                            XmlAttribute defaultAttribute = xmlDocument.CreateAttribute("xmlns");
                            defaultAttribute.Value = targetNamespace;
                            rootElement.Attributes.Append(defaultAttribute);
                        }
                    }
                    StringWriter rightOutString = new StringWriter();
                    XmlTextWriter rightOutXmlWriter = new XmlTextWriter(rightOutString);
                    xmlDocument.WriteTo(rightOutXmlWriter);
                    returnValue.Add(rightOutString.ToString());
                }

                return returnValue;
            }

            private List<string> SetTargetNamespaceOnWsdlSchemas (string targetNamespace, IEnumerable<string> schemas)
            {
                List<string> returnValue = new List<string>();

                foreach (string schema in schemas)
                {
                    XmlDocument xmlDocument = new XmlDocument();
                    xmlDocument.LoadXml(schema);
                    XmlElement rootElement = xmlDocument.DocumentElement;
                    // This differs from the HTTP variant. A schema in any foreign namespace is
                    // left as is, and only schemas with no namespace or the shared base namespace
                    // are retargeted.
                    if (rootElement.Attributes["targetNamespace"] == null)
                    {
                        XmlAttribute namespaceAttribute = xmlDocument.CreateAttribute("targetNamespace");
                        namespaceAttribute.Value = targetNamespace;
                        rootElement.Attributes.Append(namespaceAttribute);
                        if (rootElement.Attributes["xmlns"] == null)
                        {
                            XmlAttribute defaultAttribute = xmlDocument.CreateAttribute("xmlns");
                            defaultAttribute.Value = targetNamespace;
                            rootElement.Attributes.Append(defaultAttribute);
                        }
                    }
                    else if (rootElement.Attributes["targetNamespace"].Value == NSORBISWSTCFG)
                    {
                        rootElement.Attributes["targetNamespace"].Value = targetNamespace;
                        // The "orbWSC" prefix is rebound together with the target namespace, so
                        // prefixed references inside the schema keep pointing at its own
                        // declarations.
                        if (rootElement.Attributes["xmlns:orbWSC"] != null)
                        {
                            rootElement.Attributes["xmlns:orbWSC"].Value = targetNamespace;
                        }
                    }
                    StringWriter rightOutString = new StringWriter();
                    XmlTextWriter rightOutXmlWriter = new XmlTextWriter(rightOutString);
                    xmlDocument.WriteTo(rightOutXmlWriter);
                    returnValue.Add(rightOutString.ToString());
                }

                return returnValue;
            }
            private XmlSchemaElement GetOperationElement(XmlSchemaSet set)
            {
                // Compiled first so that GlobalElements and QualifiedName are filled before the
                // ref is built.
                AssureIsCompiled(set);

                foreach (DictionaryEntry item in set.GlobalElements)
                {
                    XmlSchemaObject schemaObject = item.Value as XmlSchemaObject;
                    if (schemaObject is XmlSchemaElement)
                    {
                        return BuildRelatedRefElement(schemaObject as XmlSchemaElement);
                    }
                }

                return null;
            }

            /// <summary>
            /// Identical to GetOperationElement and kept for the WSDL path.
            /// </summary>
            private XmlSchemaElement GetWsdlOperationElement(XmlSchemaSet set)
            {
                AssureIsCompiled(set);

                foreach (DictionaryEntry item in set.GlobalElements)
                {
                    XmlSchemaObject schemaObject = item.Value as XmlSchemaObject;
                    if (schemaObject is XmlSchemaElement)
                    {
                        return BuildRelatedRefElement( schemaObject as XmlSchemaElement );
                    }
                }

                return null;
            }

            private XmlSchemaElement BuildRelatedRefElement(XmlSchemaElement element)
            {
                // The ref carries no occurrence settings, so it occurs exactly once by the XSD
                // defaults.
                return new XmlSchemaElement()
                {
                    RefName = element.QualifiedName
                };
            }

            private XmlSchemaElement BuildRelatedRefElement(XmlQualifiedName qualifiedName)
            {
                return new XmlSchemaElement()
                {
                    RefName = qualifiedName
                };
            }

            /// <summary>
            /// Compiles only when needed, because recompiling an already compiled set can reset
            /// post-compilation data that other objects depend on.
            /// </summary>
            private void AssureIsCompiled(XmlSchemaSet set)
            {
                if (!set.IsCompiled)
                {
                    set.Compile();
                }
            }

            /// <summary>
            /// Only HTTP operations whose response mode is Document count; WSDL operations and
            /// other modes give false.
            /// </summary>
            private bool OutputsDocument(Operation operation)
            {
                bool outputsDocument = false;
                if (operation is HttpOperation)
                {
                    if ((operation as HttpOperation).Response.MakingDataAvailableMode == HttpOperation.ResponseSettings.ExposingDataMode.Document)
                    {
                        outputsDocument = true;
                    }
                }
                return outputsDocument;
            }

            /// <summary>
            /// Collects the schemas from the embedded WSDLs of the services behind the preceding
            /// WSDL operations. Only consecutive operations on the same service are de-duplicated,
            /// so a service that reappears after another one is read again.
            /// </summary>
            private List<XmlSchema> GetTypeSchemas(OperationDesign currentOperationDesign, MultipleOperationDesignRoot designRoot)
            {

                List<XmlSchema> schemas = new List<XmlSchema>();
                // Built on GetPreceedingOperations, so a null current design gives an empty list
                // and top-level change sets are not searched.
                List<OperationDesign> preceedingOperations = GetPreceedingOperations(currentOperationDesign, designRoot);
                WebService lastWebService = null;
                foreach (OperationDesign preceedingOperationDesign in preceedingOperations)
                {
                    if (preceedingOperationDesign.Operation is WsdlOperation)
                    {
                        WsdlWebService webService = (preceedingOperationDesign.Operation as WsdlOperation).ParentWebService;
                        if (lastWebService == null || lastWebService != webService)
                        {
                            lastWebService = webService;

                            foreach (string embWsdl in webService.EmbeddedWsdls)
                            {
                                // ServiceDescription.Read parses each embedded WSDL text; every
                                // schema in its types section is added as is, so the same schema
                                // can appear more than once.
                                System.Web.Services.Description.ServiceDescription serviceDescription = System.Web.Services.Description.ServiceDescription.Read(new StringReader(embWsdl));
                                foreach (XmlSchema schema in serviceDescription.Types.Schemas)
                                {
                                    schemas.Add(schema);
                                }
                            }
                        }
                    }

                }
                return schemas;
            }
        }
        /// <summary>
        /// Layout for older core versions. It uses the shared base namespace for everything, does
        /// not rename the WSDL output root, and does not apply the supplementary decoration.
        /// </summary>
        [Serializable]
        class Pre104MessageMappingHelper : MessageMappingHelperImplementationBase
        {
            /// <summary>
            /// Same constant values as the newer layout; this class has no prefix constant and
            /// writes "orbWSC" inline.
            /// </summary>
            private const string INPUT_DATA = "InputData";
            private const string DATA = "Data";
            private const string NSORBISWSTCFG = "http://www.allador-software.com/WebSvcCon";
            private const string DEFAULT_NS = "http://www.w3.org/2001/XMLSchema";
            private const string HTTP = "HTTP";
            private const string WSDL = "WSDL";
            private const string SET_COOKIE = "SetCookie";
            private const string COOKIE = "Cookie";

            /// <summary>
            /// Same walk as the newer layout, so both layouts list the same names. Example:
            /// [Batch[ChangeSet[X(document), Cur]], Y(document)] gives ["X"], since reaching Cur
            /// inside the change set ends the walk.
            /// </summary>
            public override List<string> GetOperationsWithDocumentOutput (MultipleOperationDesignRoot designRoot, Operation currentOperation)
            {
                List<string> operations = new List<string>();
                foreach (LanrinexObject item in designRoot.Sequence)
                {
                    if (item is OperationDesign)
                    {
                        Operation op = (item as OperationDesign).Operation;
                        if (op == currentOperation) break;
                        if (OutputsDocument(op))
                            operations.Add(op.Name);
                    }
                    else if (item is BatchDesign)
                    {
                        foreach (LanrinexObject batchItem in (item as BatchDesign).Sequence)
                        {
                            if (batchItem is OperationDesign)
                            {
                                Operation op2 = (batchItem as OperationDesign).Operation;
                                if (op2 == currentOperation) return operations;
                                if (OutputsDocument(op2))
                                    operations.Add(op2.Name);
                            }
                            else if (batchItem is ChangeSetDesign)
                            {
                                foreach (LanrinexObject changeSetItem in (batchItem as ChangeSetDesign).Sequence)
                                {
                                    if (changeSetItem is OperationDesign)
                                    {
                                        Operation op3 = (changeSetItem as OperationDesign).Operation;
                                        if (op3 == currentOperation) return operations;
                                        if (OutputsDocument(op3))
                                            operations.Add(op3.Name);
                                    }
                                }
                            }
                        }
                    }
                }
                return operations;
            }

            /// <summary>
            /// Example: [A(document), ChangeSet[B(document)], Batch[C(document)]] gives ["A", "C"];
            /// B sits in a top-level change set, which this walk does not enter.
            /// </summary>
            public override List<string> GetOperationsWithDocumentOutput (MultipleOperationDesignRoot designRoot)
            {
                List<string> operations = new List<string> ();
                foreach (LanrinexObject item in designRoot.Sequence)
                {
                    if (item is OperationDesign)
                    {
                        Operation op = (item as OperationDesign).Operation;
                        if (OutputsDocument(op))
                        operations.Add(op.Name);
                    }
                    else if (item is BatchDesign)
                    {
                        foreach (LanrinexObject batchItem in (item as BatchDesign).Sequence)
                        {
                            if (batchItem is OperationDesign)
                            {
                                Operation op2 = (batchItem as OperationDesign).Operation;
                                if (OutputsDocument(op2))
                                    operations.Add(op2.Name);
                            }
                            else if (batchItem is ChangeSetDesign)
                            {
                                foreach (LanrinexObject changeSetItem in (batchItem as ChangeSetDesign).Sequence)
                                {
                                    if (changeSetItem is OperationDesign)
                                    {
                                        Operation op3 = (changeSetItem as OperationDesign).Operation;
                                        if (OutputsDocument(op3))
                                            operations.Add(op3.Name);
                                    }
                                }
                            }
                        }
                    }
                }
                return operations;
            }

            /// <summary>
            /// Reference comparison as in the newer layout. Example: [A, Batch[Cur], B] with Cur
            /// current gives [A].
            /// </summary>
            public override List<OperationDesign> GetPreceedingOperations(OperationDesign currenOperationDesign, MultipleOperationDesignRoot designRoot)
            {
                List<OperationDesign> preceedingOperations = new List<OperationDesign>();
                if (currenOperationDesign == null)
                {
                    return preceedingOperations;
                }

                foreach (LanrinexObject item in designRoot.Sequence)
                {
                    if (item is OperationDesign)
                    {
                        Operation op = (item as OperationDesign).Operation;
                        if (item == currenOperationDesign)
                            break;
                        preceedingOperations.Add(item as OperationDesign);
                    }
                    else if (item is BatchDesign)
                    {
                        foreach (LanrinexObject batchItem in (item as BatchDesign).Sequence)
                        {
                            if (batchItem is OperationDesign)
                            {
                                Operation op2 = (batchItem as OperationDesign).Operation;
                                if (batchItem == currenOperationDesign)
                                    return preceedingOperations;
                                preceedingOperations.Add(batchItem as OperationDesign);
                            }
                            else if (batchItem is ChangeSetDesign)
                            {
                                foreach (LanrinexObject changeSetItem in (batchItem as ChangeSetDesign).Sequence)
                                {
                                    if (changeSetItem is OperationDesign)
                                    {
                                        Operation op3 = (changeSetItem as OperationDesign).Operation;
                                        if (changeSetItem == currenOperationDesign)
                                            return preceedingOperations;
                                        preceedingOperations.Add(changeSetItem as OperationDesign);
                                    }
                                }
                            }
                        }
                    }
                }
                return preceedingOperations;
            }

            /// <summary>
            /// Same flow as the newer layout, but UPA checking keeps its default setting here.
            /// </summary>
            public override XmlSchemaSet BuildInputDataAndMessageOutputsSchema (OperationDesigner.Operation previousOperation, XmlSchemaSet previousSchema, MultipleOperationDesignRoot designRoot, MultipleMessageInputData inputData)
            {
                LargeString messageOutputSchema = new LargeString();
                List<string> batchOutputs = new List<string>();

                LanguageProvider language = new LanguageProvider();

                // The new set keeps default compilation settings. In the extension branch the set
                // is previousSchema, which keeps the settings it was created with.
                var schema = new XmlSchemaSet();

                XmlSchema docRoot = null;
                if ( previousOperation == null )
                {
                    docRoot = new XmlSchema();
                    docRoot.ElementFormDefault = XmlSchemaForm.Qualified;
                    docRoot.AttributeFormDefault = XmlSchemaForm.Unqualified;
                    docRoot.TargetNamespace = NSORBISWSTCFG;

                    XmlSchemaElement mainElement = new XmlSchemaElement();
                    mainElement.Name = Language.Text(LanguageConstants.FIRST_OPERATION_NODE_NAME);
                    AddMainElementAttribute(mainElement);

                    XmlSchemaComplexType mainType = new XmlSchemaComplexType();
                    XmlSchemaSequence mainSeq = new XmlSchemaSequence();

                    if ( inputData != null && ( ! string.IsNullOrEmpty(inputData.DataStructureXML) ) )
                    {
                        XmlSchemaElement inputElem = new XmlSchemaElement();

                        inputElem.Name = Language.Text(LanguageConstants.INPUTDATA_NODE_NAME);

                        XmlSchemaComplexType inputElemType = new XmlSchemaComplexType();

                        // As in the newer layout, only an inline complex type on a global element
                        // of the input data schema types the InputData node.
                        inputElemType = CreateSchemaObject(BuildSchemaSetFromSchemaData(new List<string>() { inputData.DataStructureXML }), null) as XmlSchemaComplexType;

                        inputElem.SchemaType = inputElemType as XmlSchemaType;
                        mainSeq.Items.Add(inputElem as XmlSchemaObject);
                    } 
                    mainType.Particle = mainSeq as XmlSchemaParticle;
                    mainElement.SchemaType = mainType as XmlSchemaType;
                    docRoot.Items.Add(mainElement as XmlSchemaObject);             
                    schema.Add(docRoot);
                }
                else
                {
                    schema = previousSchema;
                    XmlSchemaGroupBase mainSequence = GetMainElementSequence(previousSchema);
                    // No decoration is applied on this path; the element is added as built.
                    addOperationElement(previousOperation,
                                        previousSchema, 
                                        mainSequence);

                    foreach (object pSchema in schema.Schemas())
                        WsctAppInfoHelper.SetCoreVersionAnnotation((XmlSchema)pSchema, previousOperation.OperationDefinition.Project.CoreVersion);
                        
                }

                try
                {
                    schema.Compile();
                }
                catch (XmlSchemaException)
                {
                    return null;
                }

                return schema;
            }

            private XmlSchemaElement addOperationElement(talridor.OperationDesigner.Operation previousOperation,
                                                         XmlSchemaSet schema,
                                                         XmlSchemaGroupBase mainSequence)
            {
                return addOperationElement(previousOperation, schema, mainSequence, null);
            }

            /// <summary>
            /// Same name resolution and duplicate check as the newer layout, without the decoration
            /// step, so callers here have nothing to remove.
            /// </summary>
            private XmlSchemaElement addOperationElement(talridor.OperationDesigner.Operation previousOperation,
                                                         XmlSchemaSet schema,
                                                         XmlSchemaGroupBase mainSequence,
                                                         string overriddenName)
            {
                string operationElementName = (!string.IsNullOrEmpty(overriddenName)) ? overriddenName : previousOperation.AlternativeOutputSchemaRootNodeName;

                if (!ContainsElement(operationElementName, mainSequence))
                {
                    XmlSchemaElement operationElement = getOperationSchemaElement(previousOperation, schema, operationElementName);
                    mainSequence.Items.Add(operationElement as XmlSchemaObject);
                    return operationElement;
                }
                else return null;
            }

            private bool ContainsElement(string name, XmlSchemaGroupBase mainSequence)
            {
                foreach (XmlSchemaObject xmlSchemaObject in mainSequence.Items)
                {
                    if (xmlSchemaObject is XmlSchemaElement && (xmlSchemaObject as XmlSchemaElement).Name == name)
                        return true;
                }
                return false;
            }



            /// <summary>
            /// Without a unique name there is no per-operation namespace. For WSDL operations the
            /// set is the output message schema as loaded, so the lookup below needs a global
            /// element there named like previousOperation.
            /// </summary>
            private XmlSchemaElement getOperationSchemaElement(OperationDesigner.Operation previousOperation,
                                                               XmlSchemaSet schema, 
                                                               string name)
            {
                XmlSchemaElement operationElement = new XmlSchemaElement();         //Schema operation element
                operationElement.Name = name;
                XmlSchemaComplexType opElementType = new XmlSchemaComplexType();    //Schema operational element type

                if (previousOperation.OperationDefinition is Lanrinex.WsdlOperation)
                {
                    bool allowCookieMapping = GetAllowCookieMappingOptionValue(previousOperation.OperationDefinition);

                    Lanrinex.WsdlOperation previousWSOperation = (previousOperation.OperationDefinition as Lanrinex.WsdlOperation);
                    XmlSchemaSet messageSet = CreateOperationSchemaSet(previousWSOperation);
                    // Looks for a global element of the output message named
                    // previousOperation.Name; its inline type, or null, becomes opElementType.
                    opElementType = CreateSchemaObject(messageSet, previousOperation.Name) as XmlSchemaComplexType;

                    if (allowCookieMapping)
                    {
                        XmlSchemaElement setCookieElement = new XmlSchemaElement { Name = SET_COOKIE };
                        (opElementType.Particle as XmlSchemaSequence).Items.Insert(0, setCookieElement);
                    }

                    // The older layout merges the raw output message schema, not the wrapped
                    // operation set.
                    AddSchemaTypes(schema, BuildSchemaSetFromSchemaData(previousWSOperation.OutputMessageSchema.Value));                                                    //Add other custom schemetypes if any are defined
                }
                else
                {
                    Lanrinex.HttpOperation currentHttpOperation = (previousOperation.OperationDefinition as Lanrinex.HttpOperation);

                    XmlSchemaSet prevOperationSet = CreateOperationSchemaSet(currentHttpOperation);
                    opElementType = CreateSchemaObject(prevOperationSet, previousOperation.Name) as XmlSchemaComplexType;
                    AddSchemaTypes(schema, prevOperationSet);
                }
                // For a WSDL operation this is the inline type of the output message's global
                // element named after the definition, or null when no such element has an inline
                // type.
                operationElement.SchemaType = CreateOperationType(previousOperation.OperationDefinition);
                if (GetAllowCookieMappingOptionValue(previousOperation.OperationDefinition))
                {
                    ((operationElement.SchemaType as XmlSchemaComplexType).Particle as XmlSchemaSequence).Items.Insert(0, new XmlSchemaElement { Name = SET_COOKIE });
                }

                return operationElement;
            }
            /// <summary>
            /// Builds the operation schema set again; for HTTP the lookup finds the wrapper element
            /// named after the operation.
            /// </summary>
            private XmlSchemaComplexType CreateOperationType(Operation operation)
            {
                XmlSchemaSet opSet = CreateOperationSchemaSet(operation);
                return CreateSchemaObject(opSet, operation.Name) as XmlSchemaComplexType;
            }
            /// <summary>
            /// Same structure as the newer error builder; elements added through
            /// addOperationElement here carry no decoration.
            /// </summary>
            public override XmlSchemaSet BuildInputDataAndMessageErrorOutputsSchema (OperationDesigner.Operation previousOperation, MultipleOperationDesignRoot designRoot, MultipleMessageInputData inputData)
            {
                List<string> batchOutputs = new List<string>();
                LanguageProvider m_language = new LanguageProvider();

                var schema = new XmlSchemaSet();
                // In the older layout, UPA checking is disabled on the error set before anything
                // is added. Repeated optional elements from several operations then compile
                // without ambiguity errors.
                schema.CompilationSettings.EnableUpaCheck = false;
                XmlSchema docRoot = null;
                docRoot = new XmlSchema();
                docRoot.ElementFormDefault = XmlSchemaForm.Qualified;
                docRoot.AttributeFormDefault = XmlSchemaForm.Unqualified;
                docRoot.TargetNamespace = NSORBISWSTCFG;

                XmlSchemaElement mainElement = new XmlSchemaElement();
                mainElement.Name = Language.Text(LanguageConstants.FIRST_OPERATION_NODE_NAME);
                AddMainElementAttribute(mainElement);

                XmlSchemaComplexType mainType = new XmlSchemaComplexType();
                XmlSchemaSequence mainSeq = new XmlSchemaSequence();

                if (inputData != null && (!string.IsNullOrEmpty(inputData.DataStructureXML)))
                {
                    XmlSchemaElement inputElem = new XmlSchemaElement();

                    inputElem.Name = Language.Text(LanguageConstants.INPUTDATA_NODE_NAME);

                    XmlSchemaComplexType inputElemType = new XmlSchemaComplexType();

                    inputElemType = CreateSchemaObject(BuildSchemaSetFromSchemaData(new List<string>() { inputData.DataStructureXML }), null) as XmlSchemaComplexType;

                    inputElem.SchemaType = inputElemType as XmlSchemaType;
                    mainSeq.Items.Add(inputElem as XmlSchemaObject);
                } 
                mainType.Particle = mainSeq as XmlSchemaParticle;
                mainElement.SchemaType = mainType as XmlSchemaType;
                docRoot.Items.Add(mainElement as XmlSchemaObject);
                // The root schema is added after the root element is complete and before the walk.
                schema.Add(docRoot);

                foreach (LanrinexObject item in designRoot.Sequence)
                {
                    OperationDesign operationDesign = item as OperationDesign;
                    ChangeSetDesign changeSetDesign = item as ChangeSetDesign;
                    BatchDesign batchDesign = item as BatchDesign;
                    if (operationDesign != null)
                    {
                        addOperationParticle(previousOperation, operationDesign, mainSeq, schema);
                    }
                    else if (changeSetDesign != null)
                    {
                        // Top-level change sets are entered here as well.
                        foreach (OperationDesign changeSetItem in changeSetDesign.Sequence)
                        {
                            addOperationParticle(previousOperation, changeSetItem, mainSeq, schema);
                        }
                    }
                    else if (batchDesign != null)
                    {
                        foreach (LanrinexObject batchItem in batchDesign.Sequence)
                        {
                            OperationDesign batchOperationDesign = batchItem as OperationDesign;
                            ChangeSetDesign batchChangeSetDesign = batchItem as ChangeSetDesign;
                            if (batchOperationDesign != null)
                            {
                                addOperationParticle(previousOperation, batchOperationDesign, mainSeq, schema);
                            }
                            else if (batchChangeSetDesign != null)
                            {
                                foreach (OperationDesign changeSetItem in batchChangeSetDesign.Sequence)
                                {
                                    addOperationParticle(previousOperation, changeSetItem, mainSeq, schema);
                                }
                            }
                        }
                    }
                }

                try
                {
                    schema.Compile();
                }
                catch (XmlSchemaException)
                {
                    return null;
                }

                return schema;
            }

            /// <summary>
            /// No Remove step here, because the older addOperationElement does not decorate.
            /// </summary>
            private void addOperationParticle (OperationDesigner.Operation previousOperation, OperationDesign opDesign, XmlSchemaSequence parentParticle, XmlSchemaSet destinationSchema)
            {
                // Read out the schemaSet being resulted as the output of the operation
                var operationSchemaSet = ((Dtl.Shared.DataObjects.Elements.ConfigurableSchemasElement)Tool.Helpers.DtlHelper.ReadTransformation(opDesign.MappingXML).DestinationElement).SchemaSet;

                var opDetails = new Tool.Classes.OperationDetails(new Tool.LanrinexCache.OpeartionHeaderCache(opDesign.Operation));

                // Creation of the element holding the complexType holding the schemas being transferred. 
                var operationName = getOperationNodeName(opDesign);
                // A second operation that shares a node name makes addOperationElement return
                // null, and it is then skipped.
                var operationElement = addOperationElement(previousOperation,
                    destinationSchema,
                    parentParticle,
                    operationName);
                if (operationElement == null) return;
                var operationElementContext = operationElement.SchemaType as XmlSchemaComplexType;
                var contextParticle = GetOperationTypeParticle(operationElementContext);

                // The error particle is handed the operation element's own content particle, which
                // may be null.
                Tool.Helpers.OperationErrorSchemaGenerator.AddErrorParticle(opDetails, operationSchemaSet, destinationSchema, contextParticle);
            }

            /// <summary>
            /// Same rules as the newer layout: only a direct sequence or an extension's particle is
            /// returned.
            /// </summary>
            private XmlSchemaGroupBase GetOperationTypeParticle (XmlSchemaComplexType ctx)
            {
                XmlSchemaGroupBase ctxParticle = (ctx.Particle as XmlSchemaSequence);
                if (ctxParticle == null)
                {
                    var cc = (ctx.ContentModel as XmlSchemaComplexContent);
                    if (cc != null)
                    {
                        var cce = (cc.Content as XmlSchemaComplexContentExtension);
                        if (cce != null)
                        {
                            ctxParticle = (cce.Particle as XmlSchemaGroupBase);
                        }
                    }
                }

                return ctxParticle;
            }

            private void addOperationErrorParticle (OperationDesign opDesign, XmlSchemaGroupBase parentParticle, XmlSchemaSet destinationSchema)
            {
                var operationSchemaSet = ((Dtl.Shared.DataObjects.Elements.ConfigurableSchemasElement)Tool.Helpers.DtlHelper.ReadTransformation(opDesign.MappingXML).DestinationElement).SchemaSet;

                Tool.Helpers.OperationErrorSchemaGenerator.AddOperationErrorParticle(new Tool.Classes.OperationDetails(new Tool.LanrinexCache.OpeartionHeaderCache(opDesign.Operation)), operationSchemaSet, destinationSchema, parentParticle, getOperationNodeName(opDesign));
            }

            /// <summary>
            /// Same fallback as the newer layout: the design's alternative root name unless null or
            /// empty, else the operation's Name.
            /// </summary>
            private string getOperationNodeName (OperationDesign operationDesign)
            {
                if (operationDesign.AlternativeOutputSchemaRootNodeName != null &&
                             !(string.Empty == operationDesign.AlternativeOutputSchemaRootNodeName))
                {
                    return operationDesign.AlternativeOutputSchemaRootNodeName;
                }
                else
                {
                    return operationDesign.Operation.Name;
                }
            }


            /// <summary>
            /// Same dispatch as the newer layout; the differences come from the helpers it calls:
            /// no global headers in the parameters schema and no decoration of the HTTP operation
            /// element.
            /// </summary>
            public override XmlSchemaSet BuildMessageInput (Operation operation)
            {
                string operationType = string.Empty;    //Operation type string
                string inputSchemaString = string.Empty;

                bool allowCookieMapping = GetAllowCookieMappingOptionValue(operation);
                string parametersHeadersSchemaString = GenerateParametersHeadersSchema(operation);

                if (operation is HttpOperation)     //If we're using a HttpOperation
                {
                    inputSchemaString = (operation as Lanrinex.HttpOperation).Request.InputSchema;
                    operationType = HTTP;
                }
                else                                //If we're using a WSDL Operation then...
                {
                    inputSchemaString = (operation as Lanrinex.WsdlOperation).InputMessageSchema.Value;
                    operationType = WSDL;
                }

                if (operation is HttpOperation)
                {

                    HttpOperation currentHttpOperation = operation as HttpOperation;
                    XmlSchemaSet httpInputSchemaSet;
                    if (currentHttpOperation.Request.InputSchemaSet.Count > 0)
                    {
                        httpInputSchemaSet = CreateSchemaSetFromSchemas(currentHttpOperation.Request.InputSchemaSet);
                    }
                    else httpInputSchemaSet = CreateSchemaSetFromSchemas(currentHttpOperation.Request.InputSchema);
                    
                    return CreateOverallHTTPInputSchema(httpInputSchemaSet, parametersHeadersSchemaString, operationType, operation.Name, allowCookieMapping);                   //Return an XmlSchemaSet containing the Schemas
                }

                return CreateOverallInputSchema(
                    operation, 
                    inputSchemaString, 
                    parametersHeadersSchemaString, 
                    operationType, 
                    operation.Name, 
                    allowCookieMapping);        //Return an XmlSchemaSet containing the Schemas
            }

            /// <summary>
            /// Same all-or-empty behavior as the newer layout's string overload.
            /// </summary>
            private XmlSchemaSet CreateSchemaSetFromSchemas(string schemaString)
            {
                // Test to see if the schema is valid
                var schemas = new List<string>() { schemaString };
                XmlSchemaSet schemaSet;
                try
                {
                    schemaSet = Tool.Helpers.SchemaLoader.RestoreSchemaSet(schemas);

                    schemaSet.Compile();
                }
                catch (Exception) { schemaSet = new XmlSchemaSet(); }

                return schemaSet;
            }

            private XmlSchemaSet CreateSchemaSetFromSchemas(Collection <string> schemas)
            {
                XmlSchemaSet schemaSet;
                try
                {
                    schemaSet = Tool.Helpers.SchemaLoader.RestoreSchemaSet(schemas);
                    schemaSet.Compile();
                }
                catch (Exception) { schemaSet = new XmlSchemaSet(); }

                return schemaSet;

            }

            /// <summary>
            /// Methode die uitleest wat de waarde is van de optie 'Support Cookies' die aangeeft of het Cookie element wordt toegevoegd aan het I/O schema.
            /// </summary>
            /// <param name="operation">De Operatie waarvan we de waarde willen weten.</param>
            /// <returns>Kan op dit moment alleen voor WSDL operaties en geeft in het andere geval false terug. De wsdl opies bepaald of het element moet worden toegevoegd aan het I/O schema.</returns>
            private bool GetAllowCookieMappingOptionValue (Operation operation)
            {
                bool allowCookieMapping = false;
                if (operation is WsdlOperation)
                {
                    allowCookieMapping = (operation as WsdlOperation).ParentWebService.AllowCookieMapping;
                }
                return allowCookieMapping;
            }

            /// <summary>
            /// Copies the Headers and Parameters wrappers; the older parameters schema has no
            /// GlobalHeaders wrapper.
            /// </summary>
            private void AddParametersAndHeaders(XmlSchemaGroupBase sequence, XmlSchema schemaParamsHead)
            {
                string schemaTypeName = "ParametersAndHeadersType";
                foreach (XmlSchemaObject xmlSchemaObject in schemaParamsHead.Items)
                {
                    XmlSchemaElement xmlSchemaElement = xmlSchemaObject as XmlSchemaElement;
                    if (xmlSchemaElement != null && schemaTypeName == xmlSchemaElement.SchemaTypeName.Name)
                    {
                        XmlSchemaComplexType schemaType = xmlSchemaElement.ElementSchemaType as XmlSchemaComplexType;
                        if (schemaType != null)
                        {
                            XmlSchemaSequence xmlSchemaSequence = schemaType.Particle as XmlSchemaSequence;
                            if (xmlSchemaSequence != null)
                            {
                                foreach (XmlSchemaObject item in xmlSchemaSequence.Items)
                                {
                                    if (item is XmlSchemaElement)
                                    {
                                        sequence.Items.Add(item);
                                    }
                                }
                            }
                        }
                    }
                }
            }

            /// <summary>
            /// The older layout has no global headers. Only operation headers and parameters are
            /// emitted.
            /// </summary>
            private string GenerateParametersHeadersSchema(Operation operation)
            {
                // Only operation headers, input parameters and query parameters are read; the
                // service's global headers are not.
                var httpOperation = operation as HttpOperation;
                Collection<Parameter> inputParameters = null;
                Collection<SimpleParameter> httpQueryParameters = null;
                Collection<Header> inputHttpHeaders = null;

                String inputParamSchemaName = "InputParameters";
                if (httpOperation != null)
                {
                    inputHttpHeaders = httpOperation.Request.InputHttpHeaders;
                    inputParameters = httpOperation.Request.InputParameters;
                    httpQueryParameters = httpOperation.Request.HttpQueryParameters;
                }

                //If we use the httpOperation we have to add all elements that are global and specific to the operation to one complexType
                var schemaParamsHead = new XmlSchema();
                MemoryStream ms = new MemoryStream(1024);
                schemaParamsHead.ElementFormDefault = XmlSchemaForm.Qualified;
                schemaParamsHead.AttributeFormDefault = XmlSchemaForm.Unqualified;
                schemaParamsHead.Version = "1.0";

                XmlSerializerNamespaces nsp = new XmlSerializerNamespaces();
                // Binds the same prefix text as the newer layout's constant.
                nsp.Add("orbWSC", NSORBISWSTCFG);
                schemaParamsHead.Namespaces = nsp;

                // As in the newer layout, QueryParametersType gets no children here.
                var queryParamsType = new XmlSchemaComplexType();
                queryParamsType.Name = "QueryParametersType";
                schemaParamsHead.Items.Add(queryParamsType);

                var httpHeadersType = new XmlSchemaComplexType();
                httpHeadersType.Name = "HTTPHeaderParametersType";
                schemaParamsHead.Items.Add(httpHeadersType);

                XmlSchemaComplexType inputParamsType = new XmlSchemaComplexType();
                inputParamsType.Name = "InputParametersType";
                schemaParamsHead.Items.Add(inputParamsType);

                var queryParamsSequence = new XmlSchemaSequence();
                queryParamsType.Particle = queryParamsSequence;
                queryParamsSequence.MinOccurs = decimal.One;
                queryParamsSequence.MaxOccurs = decimal.One;

                var headerParamsSequence = new XmlSchemaSequence();
                httpHeadersType.Particle = headerParamsSequence;
                headerParamsSequence.MinOccurs = decimal.One;
                headerParamsSequence.MaxOccurs = decimal.One;

                var inputParamsSequence = new XmlSchemaSequence();
                inputParamsType.Particle = inputParamsSequence;
                inputParamsSequence.MinOccurs = decimal.One;
                inputParamsSequence.MaxOccurs = decimal.One;

                //Add parameters and headers if there are any declared
                if (inputHttpHeaders != null)
                {
                    foreach (var header in inputHttpHeaders)
                    {
                        if (header.AllowMapping)
                        {
                            var xmlSchemaElement = CreateElement(header.Name);
                            headerParamsSequence.Items.Add(xmlSchemaElement);
                        }
                    }
                }
                if (inputParameters != null)
                {
                    foreach (var inputParameter in inputParameters)
                    {
                        XmlSchemaElement xmlSchemaElement = CreateElement(inputParameter.Name);
                        xmlSchemaElement.IsNillable = inputParameter.Optional;
                        xmlSchemaElement.MinOccurs = inputParameter.Optional ? 0 : 1;
                        xmlSchemaElement.Id = "X" + inputParameter.GUID;
                        inputParamsSequence.Items.Add(xmlSchemaElement);
                    }
                    // Query parameters are read only inside the input-parameters block, so they
                    // need a non-null input parameter collection.
                    foreach (var query in httpQueryParameters)
                    {
                        // Example: query "page" with no friendly name gives element page; nillable
                        // follows Optional, while minOccurs stays 1.
                        string queryParameterName = string.IsNullOrEmpty(query.FriendlyNameParameter) ? query.Name : query.FriendlyNameParameter;
                        XmlSchemaElement xmlSchemaElement = CreateElement(queryParameterName);
                        xmlSchemaElement.Id = "X" + query.GUID;
                        xmlSchemaElement.IsNillable = query.Optional;
                        inputParamsSequence.Items.Add(xmlSchemaElement);
                    }
                }

                //This will be the enevelop
                var parametersAndHeadersType = new XmlSchemaComplexType();
                parametersAndHeadersType.Name = "ParametersAndHeadersType";
                schemaParamsHead.Items.Add(parametersAndHeadersType);
                schemaParamsHead.TargetNamespace = NSORBISWSTCFG;

                var parametersAndHeadersSequence = new XmlSchemaSequence();
                parametersAndHeadersType.Particle = parametersAndHeadersSequence;
                parametersAndHeadersSequence.MinOccurs = decimal.One;
                parametersAndHeadersSequence.MaxOccurs = decimal.One;


                //Create node which will hold all headers
                var headersXmlSchemaElement = new XmlSchemaElement();

                //Add the Headers namespace to the ParametersAndHeadersType
                if (headerParamsSequence.Items.Count > 0)
                {
                    parametersAndHeadersSequence.Items.Add(headersXmlSchemaElement);
                }
                headersXmlSchemaElement.Name = "Headers";
                headersXmlSchemaElement.SchemaTypeName = new XmlQualifiedName("HTTPHeaderParametersType", NSORBISWSTCFG);


                //Create node which will hold all parameters
                XmlSchemaElement inputParamsXmlSchemaElement = new XmlSchemaElement();

                //Add the parameters namespace to the ParametersAndHeadersType
                if (inputParamsSequence.Items.Count > 0)
                {
                    parametersAndHeadersSequence.Items.Add(inputParamsXmlSchemaElement);
                }
                inputParamsXmlSchemaElement.Name = "Parameters";
                inputParamsXmlSchemaElement.SchemaTypeName = new XmlQualifiedName("InputParametersType", NSORBISWSTCFG);

                XmlSchemaElement inputParametersSchemaElement = new XmlSchemaElement();
                inputParametersSchemaElement.Name = inputParamSchemaName;
                inputParametersSchemaElement.SchemaTypeName = new XmlQualifiedName("InputParametersType", NSORBISWSTCFG);

                //Create a node holding all the elements
                XmlSchemaElement xse = new XmlSchemaElement();
                schemaParamsHead.Items.Add(xse);
                xse.Name = "ParametersAndHeaders";
                xse.SchemaTypeName = new XmlQualifiedName("ParametersAndHeadersType", NSORBISWSTCFG);

                try
                {
                    schemaParamsHead.Write(ms);
                    ms.Seek(0, SeekOrigin.Begin);
                    using (StreamReader sr = new StreamReader(ms))
                    {
                        return sr.ReadToEnd();
                    }

                }
                catch (Exception)
                {
                }
                return "";
            }

            private XmlSchemaElement CreateElement(string name)
            {
                return new XmlSchemaElement
                    {
                        Name = name,
                        SchemaTypeName = new XmlQualifiedName("string", DEFAULT_NS)
                    };
            }

            /// <summary>
            /// Same layout as the newer non-WSDL builder; WSDL operations go to the older
            /// BuildWSDLInputSchema, which does not decorate.
            /// </summary>
            private XmlSchemaSet CreateOverallInputSchema(Operation operation, string inputSchemaString, string parametersAndHeadersSchemaString, string operationType, string operationName, bool allowCookieMapping)
            {
                if (operationType == WSDL)          //When we have a WSDL Operation a special case needs to hanlde differently
                {
                    return BuildWSDLInputSchema(operation, inputSchemaString, allowCookieMapping);
                }

                var inputSchema = GetCompiledSchema(inputSchemaString);
                var parametersAndHeadersSchema = GetCompiledSchema(parametersAndHeadersSchemaString);
                var schemaElement = GetOverallSchemaElement();

                var operationNameElement = new XmlSchemaElement();
                var operationNameElementType = new XmlSchemaComplexType();
                var operationNameElementSequence = new XmlSchemaSequence();
                operationNameElement.SchemaType = operationNameElementType;
                operationNameElementType.Particle = (operationNameElementSequence);
                operationNameElement.Name = "WebService";
                schemaElement.Items.Add(operationNameElement);


                var inputRequestElement = new XmlSchemaElement();
                var inputRequestElementType = new XmlSchemaComplexType();
                var inputRequestSequence = new XmlSchemaSequence();
                inputRequestElement.SchemaType = inputRequestElementType;
                inputRequestElementType.Particle = (inputRequestSequence);
                operationNameElementSequence.Items.Add(inputRequestElement);

                if (inputSchema != null)
                {
                    foreach (XmlSchemaObject xmlSchemaObject in inputSchema.Items)
                    {
                        if (xmlSchemaObject is XmlSchemaType)
                        {
                            schemaElement.Items.Add(xmlSchemaObject);
                        }
                    }
                }
                if (parametersAndHeadersSchema != null)
                {
                    AddParametersAndHeaders(inputRequestSequence, parametersAndHeadersSchema);

                    foreach (XmlSchemaObject xmlSchemaObject in parametersAndHeadersSchema.Items)
                    {
                        if (xmlSchemaObject is XmlSchemaType)
                        {
                            schemaElement.Items.Add(xmlSchemaObject);
                        }
                    }
                }

                if (inputSchema != null)
                {
                    XmlSchemaElement xse = new XmlSchemaElement();
                    XmlSchemaComplexType xsct = new XmlSchemaComplexType();
                    XmlSchemaSequence xss = new XmlSchemaSequence();
                    xsct.Particle = xss;
                    xse.SchemaType = xsct;
                    xse.Name = "InputSchema";
                    foreach (XmlSchemaObject xsi in inputSchema.Items)
                    {
                        if (xsi is XmlSchemaElement)
                        {
                            xss.Items.Add(xsi);
                        }
                    }
                    inputRequestSequence.Items.Add(xse);
                }

                inputRequestElement.Name = operationName;

                XmlSchemaSet outputSchema = new XmlSchemaSet();

                outputSchema.Add(schemaElement);

                return outputSchema;
            }

            private void AddMainElementAttribute(XmlSchemaElement rootElement)
            {
                rootElement.UnhandledAttributes = CreateRootAttribute();
            }

            private XmlAttribute[] CreateRootAttribute()
            {
                XmlAttribute xmlAttribute = new XmlDocument().CreateAttribute("root", "http://allador-software.com/Schemas/DTL");
                xmlAttribute.Value = "true";
                return new XmlAttribute[] {xmlAttribute};
            }


            /// <summary>
            /// Same layout as the newer HTTP builder except that the operation element is not
            /// decorated.
            /// </summary>
            private XmlSchemaSet CreateOverallHTTPInputSchema (XmlSchemaSet inputSchemaSet, string parametersAndHeadersSchemaString, string operationType, string operationName, bool allowCookieMapping)
            {
                var parametersAndHeadersSchema = GetCompiledSchema(parametersAndHeadersSchemaString);
                var schemaElement = GetOverallSchemaElement();

                var operationNameElement = new XmlSchemaElement();
                var operationNameElementType = new XmlSchemaComplexType();
                var operationNameElementSequence = new XmlSchemaSequence();

                operationNameElement.SchemaType = operationNameElementType;
                operationNameElementType.Particle = (operationNameElementSequence);
                operationNameElement.Name = "WebService";

                // WebService carries the DTL root attribute here too.
                AddMainElementAttribute(operationNameElement);

                schemaElement.Items.Add(operationNameElement);

                XmlSchemaElement inputRequestElement = new XmlSchemaElement();

                XmlSchemaComplexType inputRequestElementType = new XmlSchemaComplexType();
                XmlSchemaSequence inputRequestSequence = new XmlSchemaSequence();


                inputRequestElement.SchemaType = inputRequestElementType;
                inputRequestElement.Name = operationName;
                inputRequestElementType.Particle = (inputRequestSequence);

                operationNameElementSequence.Items.Add(inputRequestElement);

                if (parametersAndHeadersSchema != null)
                {
                    AddParametersAndHeaders(inputRequestSequence, parametersAndHeadersSchema);

                    foreach (XmlSchemaObject xmlSchemaObject in parametersAndHeadersSchema.Items)
                    {
                        if (xmlSchemaObject is XmlSchemaType)
                        {
                            schemaElement.Items.Add(xmlSchemaObject);
                        }
                    }
                }


                XmlSchemaSet outputSchema = new XmlSchemaSet();
                // An empty input set, from a missing or invalid input schema, leaves out
                // InputSchema and the incorporation.
                if (inputSchemaSet.Count > 0)
				{
                        addInputSchemaElement(inputSchemaSet, inputRequestSequence);
                        Tool.Helpers.SchemaLoader.IncorporateSchemas(outputSchema, inputSchemaSet);
				}

                Tool.Helpers.SchemaLoader.IncorporateSchema(outputSchema, schemaElement);



                return outputSchema;
            }
			
			/// <summary>
			/// Same ref-building rules as the newer layout: non-abstract global elements only,
			/// using their compiled qualified names.
			/// </summary>
			private void addInputSchemaElement(XmlSchemaSet inputSchemaSet, XmlSchemaSequence mainSchemaSequnce)
			{
				XmlSchemaElement xmlSchemaElement = new XmlSchemaElement();
                XmlSchemaComplexType xmlSchemaComplexType = new XmlSchemaComplexType();
                XmlSchemaSequence xmlSchemaSequence = new XmlSchemaSequence();
				xmlSchemaComplexType.Particle = xmlSchemaSequence;
                xmlSchemaElement.SchemaType = xmlSchemaComplexType;
                xmlSchemaElement.Name = "InputSchema";

                foreach (object schema in inputSchemaSet.Schemas())
                {
                    foreach (XmlSchemaObject item in (schema as XmlSchema).Items)                    
                    {
                        if (item is XmlSchemaElement)
                        {
                            XmlSchemaElement element = item as XmlSchemaElement;
                            if (!element.IsAbstract)
                            {
                                XmlSchemaElement refElement = new XmlSchemaElement();
                                refElement.RefName = new XmlQualifiedName(element.QualifiedName.Name, element.QualifiedName.Namespace);
                                xmlSchemaSequence.Items.Add(refElement);
                            }
                        }
                    }
                }

				mainSchemaSequnce.Items.Add(xmlSchemaElement);	
			}

            private bool HttpHeadersMustBeAdded(Operation operation)
            {
                return operation is WsdlOperation && (operation as WsdlOperation).InputHttpHeaders.Count > 0 && ContainsMappableHeaders(operation);
            }

            private bool ContainsMappableHeaders(Operation operation)
            {
                WsdlOperation wsdlOperation = operation as WsdlOperation;
                if (wsdlOperation == null)
                {
                    return false;
                }

                foreach (Header header in wsdlOperation.InputHttpHeaders)
                {
                    if (header.AllowMapping)
                    {
                        return true;
                    }
                }
                return false;
            }

            /// <summary>
            /// Same as the newer WSDL builder without decoration: non-element items go to the top
            /// level, then Cookie when enabled, then each message element with headers injected
            /// when required.
            /// </summary>
            private XmlSchemaSet BuildWSDLInputSchema(Operation operation, string inputSchemaString, bool allowCookieMapping)
            {
                var inputSchema = GetCompiledSchema(inputSchemaString);
                var schemaElement = GetOverallSchemaElement();

                var operationNameElement = new XmlSchemaElement();
                var operationNameElementType = new XmlSchemaComplexType();
                var operationNameElementSequence = new XmlSchemaSequence();
                operationNameElement.SchemaType = operationNameElementType;
                operationNameElement.Name = "WebService";
                var operationSchemaSet = new XmlSchemaSet();

                foreach (XmlSchemaObject xmlSchemaObject in inputSchema.Items)
                {
                    if (!(xmlSchemaObject is XmlSchemaElement))                              //Don't add a global element to the schema
                    {
                        schemaElement.Items.Add(xmlSchemaObject);
                    }
                }


                if (allowCookieMapping)
                {
                    XmlSchemaElement setCookieElement = new XmlSchemaElement { Name = COOKIE };
                    operationNameElementSequence.Items.Add(setCookieElement);
                }

                foreach (XmlSchemaObject wsdlSchemaElement in inputSchema.Items)
                {
                    if (wsdlSchemaElement is XmlSchemaElement)
                    {
                        if (HttpHeadersMustBeAdded(operation))
                        {
                            HttpHeadersHelper.InjectHttpHeaders(inputSchema, wsdlSchemaElement as XmlSchemaElement, operation as WsdlOperation);
                        }

                        operationNameElementSequence.Items.Add(wsdlSchemaElement);
                    }
                }
                operationNameElementType.Particle = operationNameElementSequence;
                operationNameElement.SchemaType = operationNameElementType;
                schemaElement.Items.Add(operationNameElement);

                operationSchemaSet.Add(schemaElement);

                return operationSchemaSet;
            }


            /// <summary>
            /// Example: "a&amp;b c" keeps its first character, turns &amp; into _ in the second
            /// pass and the space into _ in the third, giving "a_b_c".
            /// </summary>
            private string ChangeNameToValidXml(string serviceName)
            {
                var substituteString = "_";

                var cleanedName =
                    Regex.Replace(
                        Regex.Replace(
                            Regex.Replace(serviceName, "(^\\W)|(^\\d)", substituteString + "$&"),
                            "[(),&<>'\":*!@#$%^+=\\[\\]\\{}|;/?~\\\\`]", substituteString), "(\\s)", substituteString);

                return cleanedName;
            }

            private XmlSchema GetOverallSchemaElement()
            {
                var overallHtmlSchema =
                    new XmlSchema
                    {
                        ElementFormDefault = XmlSchemaForm.Qualified,
                        AttributeFormDefault = XmlSchemaForm.Unqualified,
                        TargetNamespace = NSORBISWSTCFG,
                        Version = "1.0"
                    };

                var nsp = new XmlSerializerNamespaces();
                nsp.Add("orbWSC", NSORBISWSTCFG);
                overallHtmlSchema.Namespaces = nsp;

                return overallHtmlSchema;
            }

            /// <summary>
            /// Same as in the newer layout: a null or empty string gives null, and the compile
            /// result is not checked.
            /// </summary>
            private XmlSchema GetCompiledSchema(string schemaString)
            {
                XmlSchema inputSchema = null;

                try
                {
                    inputSchema = XmlSchema.Read(new StringReader(schemaString), null);
                    CompileSchema(inputSchema);
                }
                catch (Exception)
                {
                    inputSchema = null;
                }
                return inputSchema;
            }

            private LargeString WriteSchema(XmlSchema schema)
            {
                LargeString schemaString = new LargeString();
                XmlSchemaSet schemaSet = new XmlSchemaSet();

                try
                {
                    schemaSet.Add(schema);
                    schemaSet.Compile();

                    StringBuilder sb = new StringBuilder();
                    using (TextWriter tw = schemaString.CreateWriter())
                    {
                        XmlWriter xw = XmlWriter.Create(tw, new XmlWriterSettings { OmitXmlDeclaration = true, Indent = true });
                        schema.Write(xw);
                        xw.Close();
                    }
                }
                catch (XmlSchemaException)
                {
                }

                return schemaString;
            }

            private bool CompileSchema(XmlSchema schema)
            {
                bool isValid = true;

                var schemaSet = new XmlSchemaSet();

                try
                {
                    schemaSet.Add(schema);
                    schemaSet.Compile();
                }
                catch (XmlSchemaException)
                {
                    isValid = false;
                }

                return isValid;
            }

            /// <summary>
            /// Finds the root through compiled GlobalElements; only elements with an inline complex
            /// type are considered.
            /// </summary>
            private XmlSchemaGroupBase GetMainElementSequence(XmlSchemaSet set)
            {
                AssureIsCompiled(set);

                if (set.GlobalElements.Count > 0)
                {
                    foreach (DictionaryEntry item in set.GlobalElements)
                    {
                        if (item.Value is XmlSchemaElement)
                        {
                            XmlSchemaElement element = item.Value as XmlSchemaElement;
                            if (element.SchemaType is XmlSchemaComplexType)
                            {
                                return GetParticle(element.SchemaType as XmlSchemaComplexType);
                            }
                        }
                    }
                }
                return null;
            }

            private XmlSchemaGroupBase GetParticle(XmlSchemaComplexType ctx)
            {
                if (ctx.Particle != null)
                {
                    return ctx.Particle as XmlSchemaGroupBase;
                }
                else if (ctx.ContentModel is XmlSchemaComplexContent)
                {
                    XmlSchemaComplexContent ct = ctx.ContentModel as XmlSchemaComplexContent;
                    XmlSchemaComplexContentExtension extension = ct.Content as XmlSchemaComplexContentExtension;
                    XmlSchemaComplexContentRestriction restriction = ct.Content as XmlSchemaComplexContentRestriction;

                    if (extension != null)
                    {
                        return extension.Particle as XmlSchemaGroupBase;
                    }
                    else if (restriction != null)
                    {
                        return restriction.Particle as XmlSchemaGroupBase;
                    }
                }
                return null;
            }

            /// <summary>
            /// Unlike the newer layout, nothing is serialized before merging. The merge skips
            /// duplicates the same way.
            /// </summary>
            private void AddSchemaTypes(XmlSchemaSet schemaSet, XmlSchemaSet messageSet)
            {
                if (messageSet == null)
                {
                    return;
                }

                AssureIsCompiled(schemaSet);
                AssureIsCompiled(messageSet);

                Tool.Helpers.SchemaLoader.IncorporateSchemasOmitDuplicates(schemaSet, messageSet);
            }

            /// <summary>
            /// Precondition: schema.Items holds only elements; any other item makes the as-cast
            /// null before Name is read.
            /// </summary>
            private bool ContainsElement(XmlSchemaElement element, XmlSchema schema)
            {
                foreach (XmlSchemaObject item in schema.Items)
                {
                    if ((item as XmlSchemaElement).Name == element.Name)
                    {
                        return true;
                    }
                }
                return false;
            }

            private XmlSchema GetSchemaByNamespace(string ns, XmlSchemaSet set)
            {
                foreach (var targetNs in set.Schemas(ns))
                {
                    return (XmlSchema)targetNs;
                }

                return null;
            }

            /// <summary>
            /// Local-name comparison over compiled global types; false on an uncompiled set.
            /// </summary>
            public override bool ContainsType(XmlSchemaSet schema, XmlSchemaType type)
            {
                foreach (var objSchemaObject in schema.GlobalTypes.Values)
                {
                    if ((objSchemaObject as XmlSchemaType) != null)
                    {
                        if ((objSchemaObject as XmlSchemaType).Name == type.Name)
                        {
                            return true;
                        }
                    }
                }
                return false;
            }
            public override bool ContainsType(XmlSchema schema, XmlSchemaType type)
            {
                foreach (XmlSchemaObject item in schema.Items)
                {
                    XmlSchemaType t = item as XmlSchemaType;
                    if (t != null)
                    {
                        if (t.Name == type.Name)
                        {
                            return true;
                        }
                    }
                }
                return false;
            }
            /// <summary>
            /// Compile errors, and any other exception, are swallowed; the caller's set is
            /// returned.
            /// </summary>
            public override XmlSchemaSet CreateSchemaSet (XmlSchemaSet schemaSet, OperationDesign currentOperationDesign, MultipleOperationDesignRoot designRoot)
            {
                try
                {

                    schemaSet.Compile();
                }
                catch (Exception)
                {

                }
                return schemaSet;
            }

            /// <summary>
            /// Read errors reach the caller; compile errors are swallowed.
            /// </summary>
            public override XmlSchemaSet CreateSchemaSet (LargeString schemaData, OperationDesign currentOperationDesign, MultipleOperationDesignRoot designRoot)
            {
                XmlSchema schema = XmlSchema.Read(schemaData.NonClosableRewindedStream, null);
                XmlSchemaSet schemaSet = new XmlSchemaSet();
                schemaSet.Add(schema);
                try
                {
                    schemaSet.Compile();
                }
                catch (Exception)
                {

                }
                return schemaSet;
            }
            private XmlSchemaType CreateSchemaObject(XmlSchemaSet set, string operationName)
            {
                AssureIsCompiled(set);

                XmlSchemaType complexType = null;
                if (set != null)
                {
                    foreach (XmlSchemaObject item in set.GlobalElements.Values)
                    {
                        if (item is XmlSchemaElement)
                        {
                            XmlSchemaElement element = item as XmlSchemaElement;
                            if (string.IsNullOrEmpty(operationName))
                            {
                                return element.SchemaType;
                            }

                            if (element.Name == operationName)
                            {
                                return element.SchemaType;
                            }
                        }
                    }
                }

                return complexType;
            }

            public override XmlSchemaSet CreateOperationErrorSchemaSet(Interfaces.IOperationDetails opDetails, XmlSchemaSet destinationSchemaSet)
            {
                return Tool.Helpers.OperationErrorSchemaGenerator.CreateOperationErrorSchemaSet(opDetails, destinationSchemaSet);
            }

            private XmlSchema BuildSchemaFromSchemaData(string schemaData)
            {
                XmlSchema schema = null;

                using (StringReader sr = new StringReader(schemaData))
                {
                    schema = XmlSchema.Read(sr, null);
                }

                return schema;
            }


            private XmlSchemaSet BuildSchemaSetFromSchemaData (string schemaData)
            {
                List<string> schemas = new List<string>() { schemaData };
                return BuildSchemaSetFromSchemaData(schemas);
             }

            private XmlSchemaSet BuildSchemaSetFromSchemaData (IEnumerable<string> schemaDataCollection)
            {
                return Tool.Helpers.SchemaLoader.RestoreSchemaSet(schemaDataCollection);
            }

            /// <summary>
            /// Older layout: WSDL operations get their output message schema as loaded, and HTTP
            /// operations get a wrapper in the shared base namespace with no retargeting of output
            /// schemas.
            /// </summary>
            private XmlSchemaSet CreateOperationSchemaSet(Operation op)
            {
                if (op is WsdlOperation)
                {
                    Lanrinex.WsdlOperation wsdl = (op as Lanrinex.WsdlOperation);
                    // The older layout returns the WSDL output message schema unchanged, with no
                    // wrapper and no renaming to "OutputSchema".
                    return BuildSchemaSetFromSchemaData(new List<string> () { wsdl.OutputMessageSchema.Value });
                }

                if (op is HttpOperation)
                {
                    //First compile all schemas within the httpouput schemaset and add it to the Httpoperation output
                    //than create an additional wrapper element with whcih an operational xmlschemaobject can be made and pass it on. for the httpoperation this is fine.

                    //Also check if we have a defined response http header and add it here
                    XmlSchemaSet outputSchemaSet = new XmlSchemaSet();

                    XmlSchema schema = new XmlSchema();
                    schema.ElementFormDefault = XmlSchemaForm.Qualified;
                    schema.AttributeFormDefault = XmlSchemaForm.Unqualified;
                    // The older layout places every HTTP wrapper in the one shared base namespace.
                    // Two operations with the same name or the same output types can collide here,
                    // unlike in the newer per-operation namespaces.
                    schema.TargetNamespace = NSORBISWSTCFG;

                    HttpOperation httpOperation = (op as HttpOperation);
                    XmlSchemaElement operationElement = new XmlSchemaElement();
                    operationElement.Name = httpOperation.Name;
                    XmlSchemaComplexType operationElementType = new XmlSchemaComplexType();
                    XmlSchemaSequence operationSequence = new XmlSchemaSequence();
                    operationElementType.Particle = operationSequence;
                    operationElement.SchemaType = operationElementType;
                    schema.Items.Add(operationElement);

                    if (httpOperation.Response.AreResponseHttpHeadersAvailable)
                    {
                        XmlSchemaElement headerElement = new XmlSchemaElement();
                        headerElement.Name = "Headers";
                        XmlSchemaComplexType headerElementType = new XmlSchemaComplexType();
                        XmlSchemaSequence headerSequence = new XmlSchemaSequence();
                        headerElementType.Particle = (headerSequence);
                        headerElement.SchemaType = headerElementType;

                        foreach (string httpHeader in httpOperation.Response.OutputHttpHeaders)
                        {
                            XmlSchemaElement headerElementSingle = new XmlSchemaElement();
                            headerElementSingle.Name = httpHeader;
                            headerSequence.Items.Add(headerElementSingle);
                        }
                        if (httpOperation.Response.OutputHttpHeaders.Count > 0)
                        {
                            operationSequence.Items.Add(headerElement);
                        }
                    }

                    if (httpOperation.Response.OutputSchemaSet.Count > 0 || !string.IsNullOrEmpty(httpOperation.Response.OutputSchema))
                    {
                        XmlSchemaElement docOutputElement = new XmlSchemaElement();
                        docOutputElement.Name = "OutputSchema";
                        XmlSchemaComplexType docOutputElementType = new XmlSchemaComplexType();
                        XmlSchemaSequence docOutputSequence = new XmlSchemaSequence();
                        docOutputElementType.Particle = docOutputSequence;
                        docOutputElement.SchemaType = docOutputElementType;
                        XmlSchemaSet set;
                        // The set takes precedence over the single schema string; output schemas
                        // keep their own namespaces because no retargeting is done here.
                        if (httpOperation.Response.OutputSchemaSet.Count > 0)
                        {
                            set = BuildSchemaSetFromSchemaData(httpOperation.Response.OutputSchemaSet);
                        }
                        else set = BuildSchemaSetFromSchemaData(httpOperation.Response.OutputSchema); 
                        // Only the first global element of the output set is referenced under
                        // OutputSchema.
                        docOutputSequence.Items.Add(GetOperationElement(set));

                        operationSequence.Items.Add(docOutputElement);

                        Tool.Helpers.SchemaLoader.IncorporateSchemas(outputSchemaSet, set);

                    }

                    // Wrapper schema added after the output schemas, as in the newer layout.
                    outputSchemaSet.Add(schema);

                    return outputSchemaSet;

                }
                return null;
            }

            private XmlSchemaElement GetOperationElement(XmlSchemaSet set)
            {
                AssureIsCompiled(set);

                foreach (DictionaryEntry item in set.GlobalElements)
                {
                    XmlSchemaObject schemaObject = item.Value as XmlSchemaObject;
                    if (schemaObject is XmlSchemaElement)
                    {
                        return BuildRelatedRefElement(schemaObject as XmlSchemaElement);
                    }
                }

                return null;
            }

            private XmlSchemaElement BuildRelatedRefElement(XmlSchemaElement element)
            {
                return new XmlSchemaElement()
                {
                    RefName = element.QualifiedName
                };
            }

            /// <summary>
            /// Compiles only when the set is not yet compiled.
            /// </summary>
            private void AssureIsCompiled(XmlSchemaSet set)
            {
                if (!set.IsCompiled)
                {
                    set.Compile();
                }
            }

            /// <summary>
            /// Document-mode HTTP responses only.
            /// </summary>
            private bool OutputsDocument(Operation operation)
            {
                bool outputsDocument = false;
                if (operation is HttpOperation)
                {
                    if ((operation as HttpOperation).Response.MakingDataAvailableMode == HttpOperation.ResponseSettings.ExposingDataMode.Document)
                    {
                        outputsDocument = true;
                    }
                }
                return outputsDocument;
            }

            /// <summary>
            /// Same collection rules as the newer layout: consecutive repeats of one service are
            /// read once.
            /// </summary>
            private List<XmlSchema> GetTypeSchemas(OperationDesign currentOperationDesign, MultipleOperationDesignRoot designRoot)
            {

                List<XmlSchema> schemas = new List<XmlSchema>();
                List<OperationDesign> preceedingOperations = GetPreceedingOperations(currentOperationDesign, designRoot);
                WebService lastWebService = null;
                foreach (OperationDesign preceedingOperationDesign in preceedingOperations)
                {
                    if (preceedingOperationDesign.Operation is WsdlOperation)
                    {
                        WsdlWebService webService = (preceedingOperationDesign.Operation as WsdlOperation).ParentWebService;
                        if (lastWebService == null || lastWebService != webService)
                        {
                            lastWebService = webService;

                            foreach (string embWsdl in webService.EmbeddedWsdls)
                            {
                                System.Web.Services.Description.ServiceDescription serviceDescription = System.Web.Services.Description.ServiceDescription.Read(new StringReader(embWsdl));
                                foreach (XmlSchema schema in serviceDescription.Types.Schemas)
                                {
                                    schemas.Add(schema);
                                }
                            }
                        }
                    }

                }
                return schemas;
            }
        }
    }
}
