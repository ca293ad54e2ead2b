/*
 * Copies a resource element's definition out of a compiled XmlSchemaSet into a new standalone
 * XmlSchema, rebuilding its element tree with fresh schema objects. Each public builder stores the
 * source set in _schemaSet and then calls TraverseParticle, which recurses through elements and
 * groups. TraverseParticle resolves global types and elements from _schemaSet and uses a list of
 * type and reference names seen on the current path to cut cycles. A repeated type becomes a stub
 * carrying only SDATA link attributes. ShallowTraverseParticle and BuiltElement copy a single
 * level, turning nested complex children into attribute-only types.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using System.Xml;
using System.Xml.Schema;

namespace Tool.Parsers
{
    /// <summary>
    /// This class builds a new schema for the given XmlSchemaSet, for the specified element
    /// Additionally, it ensures that the schema does not contain any circular references within the
    /// same schema itself.
    /// </summary>
    class SchemaBuilder
    {
        /// <summary>
        /// Source set for the current build; each builder overwrites it before traversing, so one
        /// instance serves one build at a time. TraverseParticle reads it to resolve global types
        /// and elements.
        /// </summary>
        XmlSchemaSet _schemaSet;

        /// <summary>
        /// The XSD namespace: simple types from it are referenced by name in the built schema,
        /// while other simple types are copied inline.
        /// </summary>
        const string DEFAULT_NAMESPACE = "http://www.w3.org/2001/XMLSchema";

        /// <summary>
        /// Builds a new XML schema for the given element (and includes all the related complex elements,
        /// in the new schema.
        /// </summary>
        /// <param name="element"></param>
        /// <param name="schemaSet"></param>
        /// <returns></returns>
        internal XmlSchema BuildSchemaForElement(XmlSchemaElement element, XmlSchemaSet schemaSet)
        {
            // Delegates with addAttributes false, so child-related complex elements get no SDATA
            // attributes (see TraverseParticle).
            return BuildSchemaForElement(element, schemaSet, false);
        }

        /// <summary>
        /// This method builds an 'empty' schema for the resource kind element. This means that the schema does not include
        /// all complex subelements, but just the simple elements. This method is used by the GET operation
        /// </summary>
        /// <param name="element"></param>
        /// <param name="schemaSet"></param>
        /// <returns></returns>
        internal String BuildShallowSchemaForElement(XmlSchemaElement element, XmlSchemaSet schemaSet)
        {
            // Must be set before TraverseParticle, which resolves global types and references
            // through it.
            _schemaSet = schemaSet;
            XmlSchemaElement builtElement = new XmlSchemaElement();
            builtElement.Name = element.Name;
            // Unhandled attributes such as plural name and path are carried onto the copy.
            builtElement.UnhandledAttributes = element.UnhandledAttributes;
            /* The children of this element are set inside the TraverseParticle method */
            TraverseParticle(element, builtElement, new List<XmlQualifiedName>(), false, 0);
            // Stays null when the element has a simple type, in which case no namespace annotation
            // is added.
            XmlSchemaComplexType elementComplexType = builtElement.SchemaType as XmlSchemaComplexType;

            if (elementComplexType != null)
            {
                XmlSchemaAnnotation annotation = new XmlSchemaAnnotation();
                XmlSchemaDocumentation documentation = new XmlSchemaDocumentation();
                // The new schema has no target namespace, so the source element's namespace URI is
                // kept as documentation text on its type.
                documentation.Markup = TextToNode(element.QualifiedName.Namespace);
                annotation.Items.Add(documentation);
                elementComplexType.Annotation = annotation;
            }

            XmlSchema schema = new XmlSchema();
            schema.AttributeFormDefault = XmlSchemaForm.Unqualified;
            schema.ElementFormDefault = XmlSchemaForm.Qualified;
            schema.Items.Add(builtElement);

            XmlSchemaSet xss = new XmlSchemaSet();
            xss.Add(schema);
            // Compiling validates the built schema before it is serialized; with no validation
            // handler registered, XmlSchemaSet reports errors by throwing XmlSchemaException.
            xss.Compile();

            StringBuilder stringBuilder = new StringBuilder();
            schema.Write(new StringWriter(stringBuilder));
            // Returns the schema as XML text rather than an XmlSchema object.
            return stringBuilder.ToString();
        }

        /// <summary>
        /// Builds a new XML schema for the given element (and includes all the related complex elements,
        /// in the new schema)
        /// </summary>
        /// <param name="element"></param>
        /// <param name="schemaSet"></param>
        /// <param name="addAttrbiutes"></param>
        /// <returns></returns>
        internal XmlSchema BuildSchemaForElement(XmlSchemaElement element, XmlSchemaSet schemaSet, bool addAttrbiutes)
        {
            // Same traversal as the shallow variant, but the schema is returned uncompiled and
            // unserialized, leaving serialization to the caller.
            _schemaSet = schemaSet;
            XmlSchemaElement builtElement = new XmlSchemaElement();
            builtElement.Name = element.Name;
            builtElement.UnhandledAttributes = element.UnhandledAttributes;
            XmlSchemaComplexType complexElement;
            /* The children of this element are set inside the TraverseParticle method */
            TraverseParticle(element, builtElement, new List<XmlQualifiedName>(), addAttrbiutes, 0);
            complexElement = builtElement.SchemaType as XmlSchemaComplexType;

            if (complexElement != null)
            {
                XmlSchemaAnnotation annotation = new XmlSchemaAnnotation();
                XmlSchemaDocumentation documentation = new XmlSchemaDocumentation();
                documentation.Markup = TextToNode(element.QualifiedName.Namespace);
                annotation.Items.Add(documentation);
                complexElement.Annotation = annotation;
            }

            XmlSchema schema = new XmlSchema
                                    {
                                        AttributeFormDefault = XmlSchemaForm.Unqualified,
                                        ElementFormDefault = XmlSchemaForm.Qualified,
                                        Items = {builtElement}
                                    };
            return schema;
        }

        /// <summary>
        /// Builds a new XML schema for the given element (and includes all the related complex elements,
        /// in the new schema)
        /// </summary>
        /// <param name="element"></param>
        /// <param name="schemaSet"></param>
        /// <param name="pluralName"></param>
        /// <returns></returns>
        internal XmlSchema BuildSchemaForElement(XmlSchemaElement element, XmlSchemaSet schemaSet, string pluralName)
        {
            // Variant that wraps the element in a collection element named after the plural name,
            // each argument being required.
            if (element == null)
            {
                throw new ArgumentNullException("element");
            }

            if (schemaSet == null)
            {
                throw new ArgumentNullException("schemaSet");
            }

            if (string.IsNullOrEmpty(pluralName))
            {
                // An empty plural name is rejected the same way as a null one.
                throw new ArgumentNullException("pluralName");
            }

            // Title-casing makes the wrapper name start with a capital: accounts becomes Accounts.
            // Words that are all upper case, such as ACCOUNTS, are left unchanged by ToTitleCase.
            pluralName = CultureInfo.InvariantCulture.TextInfo.ToTitleCase(pluralName);

            _schemaSet = schemaSet;

            XmlSchemaElement builtElement = new XmlSchemaElement();
            builtElement.Name = pluralName;

            XmlSchemaComplexType complexElement = new XmlSchemaComplexType();
            XmlSchemaSequence sequence = new XmlSchemaSequence();
            complexElement.Particle = sequence;
            builtElement.SchemaType = complexElement;
            
            // The resource element sits inside the wrapper's sequence; its children are filled in
            // by TraverseParticle just as for a top-level element.
            XmlSchemaElement newElement = new XmlSchemaElement();
            newElement.Name = element.Name;
            sequence.Items.Add(newElement);

            /* The children of this element are set inside the TraverseParticle method */
            TraverseParticle(element, newElement, new List<XmlQualifiedName>(), false, 0);
            
            XmlSchema schema = new XmlSchema();
            schema.AttributeFormDefault = XmlSchemaForm.Unqualified;
            schema.ElementFormDefault = XmlSchemaForm.Qualified;
            schema.Items.Add(builtElement);

            XmlSchemaSet xss = new XmlSchemaSet();
            xss.Add(schema);
            // Compiling here only validates the wrapped schema; this variant adds no namespace
            // annotation.
            xss.Compile();

            StringBuilder stringBuilder = new StringBuilder();
            schema.Write(new StringWriter(stringBuilder));

            return schema;
        }

        /// <summary>
        /// Returns the name of the first direct child element, in the top group of the compiled
        /// type, that has an isUnique attribute set to true. Both the attribute name and the value
        /// are compared without case. For example, children code and id with isUnique="True" on id
        /// give id. When the type is not complex, has no top-level group, or no child matches, the
        /// result is key.
        /// </summary>
        internal static string GetUniqueKeyName(XmlSchemaElement element)
        {
            string retVal = "key";
            // ElementSchemaType is filled only after the source set is compiled; if it is null,
            // the default key is returned.
            XmlSchemaComplexType complexElement = element.ElementSchemaType as XmlSchemaComplexType;

            if (complexElement != null)
            {
                XmlSchemaGroupBase particle = complexElement.Particle as XmlSchemaGroupBase;
                if (particle != null)
                {
                    foreach (XmlSchemaObject item in particle.Items)
                    {
                        if (item is XmlSchemaElement)
                        {
                            XmlSchemaElement uniqueElement = item as XmlSchemaElement;
                            // Children without extra attributes cannot carry isUnique and are
                            // skipped.
                            if (uniqueElement.UnhandledAttributes == null)
                            {
                                continue;
                            }

                            XmlAttribute uniqueAttribute =
                                uniqueElement.UnhandledAttributes.FirstOrDefault(
                                    a1 => a1.LocalName.ToLower() == "isunique");

                            if (uniqueAttribute != null)
                            {
                                if (uniqueAttribute.Value.ToLower() == "true")
                                {
                                    retVal = uniqueElement.Name;
                                    // The first match wins, so later children marked unique are
                                    // ignored.
                                    break;
                                }
                            }
                        }
                    }
                }
            }

            return retVal;
        }

        /// <summary>
        /// This method will loop through all complex subelements and add them to the given element.
        /// </summary>
        /// <param name="particle"></param>
        /// <param name="ParentElement"></param>
        /// <param name="parsedTypes"></param>
        /// <param name="addAttrbiutes"></param>
        /// <param name="currentLevel"></param>
        private void TraverseParticle(XmlSchemaParticle particle, XmlSchemaObject ParentElement, List<XmlQualifiedName> parsedTypes, bool addAttrbiutes, int currentLevel)
        {
            // The element branch copies one element and, for complex types, recurses. The group
            // branch rebuilds a sequence, choice or all and recurses into each item. Any other
            // particle kind, such as xs:any, produces nothing. ParentElement is the built element
            // at the top call, a built group for element particles below it, and a built complex
            // type for group particles.
            if (particle is XmlSchemaElement)
            {
                XmlSchemaElement currentElement = particle as XmlSchemaElement;
                // Name, occurrence bounds and nillability are copied; the type is set in the
                // branches below.
                XmlSchemaElement builtElement = new XmlSchemaElement()
                {
                    Name = currentElement.Name,
                    MinOccurs = currentElement.MinOccurs,
                    MaxOccurs = currentElement.MaxOccurs,
                    IsNillable = currentElement.IsNillable
                };

                // Anonymous complex types all share an empty SchemaTypeName, so they are never
                // treated as circular.
                if (!currentElement.SchemaTypeName.IsEmpty && parsedTypes.Contains(currentElement.SchemaTypeName))
                {
                    // A type already seen on the path from the root is not expanded again. The
                    // element becomes a stub with only link attributes, which keeps
                    // self-referencing types from recursing forever. At the top call parsedTypes
                    // is empty, so this branch only runs below a group parent.
                    HandleCircularReference(builtElement);
                    (ParentElement as XmlSchemaGroupBase).Items.Add(builtElement);
                    return;
                }
                else if (currentElement.SchemaType is XmlSchemaComplexType || currentElement.ElementSchemaType is XmlSchemaComplexType)
                {
                    // Recorded before recursing so any descendant of the same named type is
                    // stubbed. For an anonymous type this adds an empty name, which the check
                    // above ignores.
                    parsedTypes.Add(currentElement.SchemaTypeName);
                }

                // A local element declaration; references to global elements are handled in the
                // else branch at the end.
                if (currentElement.RefName.IsEmpty)
                {
                    // ElementSchemaType is the compiled type. It is null when the source set was
                    // not compiled, and then the final else branch resolves the type by name
                    // instead.
                    XmlSchemaType schemaType = currentElement.ElementSchemaType;

                    //Extract relationships
                    XmlSchemaComplexType complexElement = schemaType as XmlSchemaComplexType;
                    XmlSchemaSimpleType simpleElement = schemaType as XmlSchemaSimpleType;
                    XmlAttribute relationshipAtt = null;
                    XmlAttribute roleAtt = null;
                    if (currentElement.UnhandledAttributes != null)
                    {
                        // The relationship attribute name is matched without case, but role must
                        // be lower-case exactly.
                        relationshipAtt = currentElement.UnhandledAttributes.FirstOrDefault(a1 => a1.LocalName.ToLower() == "relationship");
                        roleAtt = currentElement.UnhandledAttributes.FirstOrDefault(a1 => a1.LocalName == "role");  
                    }

                    if (complexElement != null)
                    {
                        XmlSchemaComplexType elementComplexType = new XmlSchemaComplexType();

                        // Only names and default values of the source attributes are copied, not
                        // their types or use.
                        if (complexElement.AttributeUses.Count > 0)
                        {
                            foreach (XmlSchemaAttribute attribute in complexElement.AttributeUses.Values)
                            {
                                elementComplexType.Attributes.Add(new XmlSchemaAttribute()
                                                                      {
                                                                          Name = attribute.Name,
                                                                          DefaultValue = attribute.DefaultValue
                                                                      });
                            }
                        }

                        // Reduces to: SDATA attributes are added unless relationship is child and
                        // addAttrbiutes is false. For example, relationship="reference" gets them,
                        // relationship="Child" does not unless the flag is set.
                        if (addAttrbiutes || ((relationshipAtt != null && relationshipAtt.Value.ToLower() != "child") || 
                            relationshipAtt == null))
                        {
                             AddAttributes(elementComplexType);
                        }

                        // At the top call the parent is the element being built, so the new type
                        // becomes its own type; below that the parent is a group and a new
                        // wrapping element is added to it.
                        if (ParentElement is XmlSchemaElement)
                        {
                            (ParentElement as XmlSchemaElement).SchemaType = elementComplexType;
                        }
                        else if (ParentElement is XmlSchemaGroupBase)
                        {
                            XmlSchemaElement elementWithComplexType = new XmlSchemaElement()
                            {
                                Name = currentElement.Name,
                                MinOccurs = currentElement.MinOccurs,
                                MaxOccurs = currentElement.MaxOccurs
                            };

                            // Inline types in XSD must be anonymous, so the type carries no name.
                            elementComplexType.Name = null;
                            elementWithComplexType.SchemaType = elementComplexType;
                            (ParentElement as XmlSchemaGroupBase).Items.Add(elementWithComplexType);
                        }


                        // Children are expanded for resource-kind roles, child relationships and
                        // elements without a relationship. Any other relationship, such as
                        // reference, keeps just the element and its attributes, so related
                        // resources are not inlined.
                        if ((roleAtt != null && roleAtt.Value.ToLower() == "resourcekind") 
                            || (relationshipAtt != null && relationshipAtt.Value.ToLower() == "child") 
                            || relationshipAtt == null)
                        {
                            TraverseParticle(complexElement.ContentTypeParticle, elementComplexType, parsedTypes, addAttrbiutes, currentLevel ++);
                        }
                    }
                    else if (simpleElement != null)
                    {
                        // Built-in types such as xs:string are referenced by qualified name; other
                        // simple types lose their name and have their content copied into an
                        // anonymous type, so the output does not depend on the source schema's
                        // named types.
                        if (currentElement.SchemaTypeName.Namespace == DEFAULT_NAMESPACE)
                        {
                            builtElement.SchemaTypeName = currentElement.SchemaTypeName;
                        }
                        else
                        {
                            XmlSchemaSimpleType builtSimpleElement = new XmlSchemaSimpleType();
                            builtSimpleElement.Content = simpleElement.Content;
                            builtElement.SchemaType = builtSimpleElement;
                        }
                        (ParentElement as XmlSchemaGroupBase).Items.Add(builtElement);
                    }
                    else
                    {
                        if (currentElement.SchemaTypeName.ToString() != string.Empty)
                        {
                            // Used when compilation did not attach a type: the named type is
                            // looked up among the source set's global types.
                            XmlSchemaType referredElementType = _schemaSet.GlobalTypes[currentElement.SchemaTypeName] as XmlSchemaType;
                            if (referredElementType != null)
                            {
                                if (referredElementType is XmlSchemaComplexType)
                                {
                                    XmlSchemaComplexType elementComplexType = new XmlSchemaComplexType();

                                    // The built complex type is attached to ParentElement through
                                    // builtElement.
                                    parsedTypes.Add(currentElement.SchemaTypeName);
                                    // Here the declared Particle is traversed rather than the
                                    // compiled ContentTypeParticle used above.
                                    TraverseParticle((referredElementType as XmlSchemaComplexType).Particle, elementComplexType, parsedTypes, addAttrbiutes, currentLevel++);
                                    builtElement.SchemaType = elementComplexType;
                                    (ParentElement as XmlSchemaGroupBase).Items.Add(builtElement);
                                }
                                else if (referredElementType is XmlSchemaSimpleType)
                                {
                                    XmlSchemaSimpleType builtSimpleElement = new XmlSchemaSimpleType();
                                    // Unlike the compiled path, the copied simple type keeps its
                                    // source name.
                                    builtSimpleElement.Name = referredElementType.Name;
                                    builtSimpleElement.Content = (referredElementType as XmlSchemaSimpleType).Content;
                                    builtElement.SchemaType = builtSimpleElement;
                                    (ParentElement as XmlSchemaGroupBase).Items.Add(builtElement);
                                }
                            }
                        }
                    }
                }
                else
                {
                    // The reference is resolved through the global element that RefName names.
                    XmlSchemaElement referredElement = _schemaSet.GlobalElements[currentElement.RefName] as XmlSchemaElement;
                    // An unresolved reference leaves referredElementType null, and then nothing is
                    // added to the parent.
                    XmlSchemaType referredElementType = referredElement == null ? null : referredElement.ElementSchemaType;
                    // The copy takes the referenced element's local name.
                    builtElement.Name = currentElement.RefName.Name;
                    if (referredElementType != null)
                    {
                        if (referredElementType is XmlSchemaComplexType)
                        {
                            // Reference cycles are tracked by the referenced element's name, in
                            // the same list as type names.
                            if (parsedTypes.Contains(currentElement.RefName))
                            {
                                HandleCircularReference(builtElement);
                            }
                            else
                            {
                                parsedTypes.Add(currentElement.RefName);
                                XmlSchemaComplexType elementComplexType = new XmlSchemaComplexType();
                                // As above, the built type is attached to ParentElement through
                                // builtElement.
                                TraverseParticle((referredElementType as XmlSchemaComplexType).Particle, elementComplexType, parsedTypes, addAttrbiutes, currentLevel ++);
                                builtElement.SchemaType = elementComplexType;
                            }
                            (ParentElement as XmlSchemaGroupBase).Items.Add(builtElement);
                        }
                        else if (referredElementType is XmlSchemaSimpleType)
                        {
                            // Same built-in versus inline handling as for local simple-typed
                            // elements.
                            if (referredElementType.QualifiedName.Namespace == DEFAULT_NAMESPACE)
                            {
                                builtElement.SchemaTypeName = referredElementType.QualifiedName;
                            }
                            else
                            {
                                XmlSchemaSimpleType builtSimpleElement = new XmlSchemaSimpleType();
                                builtSimpleElement.Content = (referredElementType as XmlSchemaSimpleType).Content;
                                builtElement.SchemaType = builtSimpleElement;
                            }
                            (ParentElement as XmlSchemaGroupBase).Items.Add(builtElement);
                        }
                    }
                }
            }
            else if (particle is XmlSchemaGroupBase)
            {
                // The built group has the same kind as the source group, so choice and all
                // semantics carry over.
                XmlSchemaGroupBase group = particle as XmlSchemaGroupBase;
                XmlSchemaSequence sequence = particle as XmlSchemaSequence;
                XmlSchemaChoice choice = particle as XmlSchemaChoice;
                XmlSchemaAll all = particle as XmlSchemaAll;
                XmlSchemaGroupBase builtGroup = null;

                if (sequence != null)
                {
                    builtGroup = new XmlSchemaSequence();
                }

                if (choice != null)
                {
                    builtGroup = new XmlSchemaChoice();

                }

                if (all != null)
                {
                    builtGroup = new XmlSchemaAll();
                }

                foreach (XmlSchemaObject item in group.Items)
                {
                    XmlSchemaParticle builtParticle = (XmlSchemaParticle) item;
                    // Each child gets its own copy of the seen list, so only ancestors count as
                    // cycles. Two sibling Address elements are both expanded, but an Address
                    // nested inside Address is stubbed.
                    List<XmlQualifiedName> childlist = new List<XmlQualifiedName>(parsedTypes);
                    int newCurrentLevel = currentLevel + 1;
                    TraverseParticle(builtParticle, builtGroup, childlist, addAttrbiutes, newCurrentLevel);
                }
                (ParentElement as XmlSchemaComplexType).Particle = builtGroup;
            }
        }

        /// <summary>
        /// Adds the seven SDATA attributes as optional. A name already present, for example one
        /// copied from the source type's attribute uses, is not added twice.
        /// </summary>
        private void AddAttributes(XmlSchemaComplexType complexElement)
        {
            foreach (string attName in new string[] { "key", "uri", "lookup", "uuid", "descriptor", "isDeleted", "etag" })
            {
                XmlSchemaAttribute attribute = new XmlSchemaAttribute();
                attribute.Name = attName;
                attribute.Use = XmlSchemaUse.Optional;

                if (!ContainsAttribute(complexElement.Attributes, attribute))
                {
                    complexElement.Attributes.Add(attribute);    
                }
            }
        }

        /// <summary>
        /// Public one-level copy: parentElement must be an XmlSchemaElement, and it receives a new
        /// complex type whose group mirrors the particle's top group. Child elements are built by
        /// BuiltElement without descending further.
        /// </summary>
        public void ShallowTraverseParticle(XmlSchemaParticle particle, XmlSchemaObject parentElement, bool isCollection)
        {
            XmlSchemaElement currentElement = particle as XmlSchemaElement;
            XmlSchemaElement builtElement = parentElement as XmlSchemaElement;

            // The collection flag is applied before the particle is checked, so a rejected
            // particle still leaves the parent marked unbounded.
            if (isCollection)
            {
                builtElement.MaxOccursString = "unbounded";
            }

            if (currentElement == null)
            {
                throw new ArgumentException("particle is not a XmlSchemaElement");
            }

            // An inline type is preferred; the compiled ElementSchemaType covers elements that
            // name a global type.
            XmlSchemaComplexType complexElement = currentElement.SchemaType as XmlSchemaComplexType;
            if (complexElement == null)
            {
                complexElement = currentElement.ElementSchemaType as XmlSchemaComplexType;
            }

            if (complexElement == null)
            {
                throw new ArgumentException("particle does not have a complex type");
            }

            XmlSchemaGroupBase builtGroup = null;
            XmlSchemaGroupBase group = complexElement.Particle as XmlSchemaGroupBase;

            XmlSchemaSequence sequence = group as XmlSchemaSequence;
            XmlSchemaAll all = group as XmlSchemaAll;
            XmlSchemaChoice choice = group as XmlSchemaChoice;

            if (sequence != null)
            {
                builtGroup = new XmlSchemaSequence();
            }

            if (all != null)
            {
                builtGroup = new XmlSchemaAll();
            }

            if (choice != null)
            {
                builtGroup = new XmlSchemaChoice();
            }

            // Each item must be an element, since BuiltElement throws for any other particle.
            foreach (XmlSchemaObject item in group.Items)
            {
                XmlSchemaParticle childParticle = (XmlSchemaParticle)item;
                BuiltElement(childParticle, builtGroup);
            }

            XmlSchemaComplexType retVal = new XmlSchemaComplexType();
            retVal.Particle = builtGroup;

            builtElement.SchemaType = retVal;
        }

        /// <summary>
        /// Copies one child element. Simple types follow the built-in versus inline rule, and
        /// complex types become an empty type carrying only the seven SDATA attributes, so nothing
        /// below this level is copied.
        /// </summary>
        private void BuiltElement(XmlSchemaParticle particle, XmlSchemaGroupBase parent)
        {
            if (particle is XmlSchemaElement)
            {
                XmlSchemaElement currentElement = particle as XmlSchemaElement;
                XmlSchemaElement builtElement = new XmlSchemaElement()
                {
                    Name = currentElement.Name,
                    MinOccurs = currentElement.MinOccurs,
                    MaxOccurs = currentElement.MaxOccurs,
                };

                // The inline type wins over the compiled one, matching ShallowTraverseParticle.
                XmlSchemaType elementType = (currentElement.SchemaType == null) ? currentElement.ElementSchemaType : currentElement.SchemaType;

                if (elementType is XmlSchemaSimpleType)
                {
                    if (elementType.QualifiedName.Namespace == DEFAULT_NAMESPACE)
                    {
                        builtElement.SchemaTypeName = elementType.QualifiedName;
                    }
                    else
                    {
                        XmlSchemaSimpleType builtSimpleElement = new XmlSchemaSimpleType();
                        builtSimpleElement.Content = (elementType as XmlSchemaSimpleType).Content;
                        builtElement.SchemaType = builtSimpleElement;
                    }
                }
                else if (elementType is XmlSchemaComplexType)
                {
                    XmlSchemaComplexType builtComplexElement = new XmlSchemaComplexType();
                    AddAttributes(builtComplexElement);
                    builtElement.SchemaType = builtComplexElement;
                }

                parent.Items.Add(builtElement);
            }
            else
            {
                throw new ArgumentException("particle must be XmlSchemaElement");
            }
        }

        /// <summary>
        /// Gives the XmlSchemaElement a type that contains only the atturbiutes needed for SDATA to represent a complex type
        /// </summary>
        /// <param name="builtElement"></param>
        private void HandleCircularReference(XmlSchemaElement builtElement)
        {
            // Stubs get five link attributes, without the isDeleted and etag that AddAttributes
            // also adds.
            XmlSchemaComplexType builtElementType = new XmlSchemaComplexType();
            foreach (string attName in new string[] { "key", "uri", "lookup", "uuid", "descriptor" })
            {
                XmlSchemaAttribute attribute = new XmlSchemaAttribute();
                attribute.Name = attName;
                attribute.Use = XmlSchemaUse.Optional;
                if (!ContainsAttribute(builtElementType.Attributes, attribute))
                {
                    builtElementType.Attributes.Add(attribute);
                }
            }

            builtElement.SchemaType = builtElementType;
        }

        /// <summary>
        /// Linear search by attribute name; an empty collection yields false.
        /// </summary>
        private bool ContainsAttribute(XmlSchemaObjectCollection attributes, XmlSchemaAttribute attribute)
        {
            bool retVal = false;

            foreach (XmlSchemaObject attr in attributes)
            {
                retVal = ((XmlSchemaAttribute)attr).Name == attribute.Name;
                if (retVal)
                {
                    break;
                }
            }
            return retVal;
        }

        /// <summary>
        /// Documentation markup needs XML nodes, so the text is wrapped in a single text node; the
        /// document only serves to create it.
        /// </summary>
        private XmlNode[] TextToNode(string text)
        {
            XmlDocument document = new XmlDocument();
            return new XmlNode[] { document.CreateTextNode(text) };
        }
    }
}
