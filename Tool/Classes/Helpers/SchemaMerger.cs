/*
 * Flattens a compiled XmlSchemaSet into its main schema, so that type, group, attribute-group and
 * element references that point into other schemas are replaced by definitions held in the main
 * schema. MergeSchemaSet compiles the set, then passes each top-level item of the main schema to
 * updateSchemaObjectReferences, which hands it to a recursive family of process methods over
 * elements, compositors, content models and attributes. Named types are cloned through
 * getProcessedType and then either placed inline in elements or added to the main schema under
 * generated unique names; referenced groups are pulled in and renamed. The walk shares the
 * _processed, _types, _groups and _attrGroups fields, which exist only while one MergeSchemaSet
 * call runs. The main schema is changed in place and returned.
 */
using System;
using System.Collections.Generic;
using System.Xml;
using Dtl.Shared.Logging;
using ScriptIsol.Tool.Shared.Services.Logging;
using System.Xml.Schema;

namespace Tool.Classes.Helpers
{
    public class SchemaMerger
    {
        private XmlSchemaSet _set;
        private XmlSchema _mainSchema;
        /// <summary>
        /// Schema objects already walked. processed() marks each object the first time it is seen,
        /// so an object reached by several paths, or through a recursive structure, is handled only
        /// once.
        /// </summary>
        private HashSet<XmlSchemaObject> _processed;

        /// <summary>
        /// Maps a source named type to its clone. It is used only when getProcessedType runs with
        /// forceNew false, so every element naming the same type gets the same inline clone.
        /// </summary>
        private Dictionary<XmlSchemaType, XmlSchemaType> _types;
        /// <summary>
        /// Keyed by the qualified name as written in the reference, not by the group's possibly
        /// renamed name, so later references with the same original name resolve to the same group.
        /// </summary>
        private Dictionary<XmlQualifiedName, XmlSchemaGroup> _groups;
        /// <summary>
        /// Works like _groups, but for attribute groups.
        /// </summary>
        private Dictionary<XmlQualifiedName, XmlSchemaAttributeGroup> _attrGroups;

        /// <summary>
        /// Predicate that getUniqueName uses to test a candidate name against the main schema.
        /// </summary>
        private delegate bool IsNameUniqueFun(string name);

        public SchemaMerger(XmlSchemaSet set, XmlSchema mainSchema)
        {
            _set = set;
            _mainSchema = mainSchema;
        }

        /// <summary>
        /// Returns null if compiling the set throws. Otherwise it returns the same main schema
        /// object passed to the constructor, changed in place.
        /// </summary>
        public XmlSchema MergeSchemaSet()
        {
            try
            {
                // Compilation is needed because findType and findElement read the set's
                // GlobalTypes and GlobalElements tables, which compiling fills.
                if (!_set.IsCompiled)
                {
                    _set.Compile();
                }
            }
            catch (Exception)
            {
                return null;
            }

            // Working state is created for each call and dropped at the end, so the private
            // helpers only work while this method runs.
            _processed = new HashSet<XmlSchemaObject>();
            _types = new Dictionary<XmlSchemaType, XmlSchemaType>();
            _groups = new Dictionary<XmlQualifiedName, XmlSchemaGroup>();
            _attrGroups = new Dictionary<XmlQualifiedName, XmlSchemaAttributeGroup>();

            // Items are copied first, so that groups and types appended to the main schema during
            // the walk are not visited by this loop and do not change the collection being
            // enumerated.
            List<XmlSchemaObject> schemaObjects= new List<XmlSchemaObject>();

            foreach (XmlSchemaObject item in _mainSchema.Items)
            {
                schemaObjects.Add(item);
            }
            // One recursion-guard set of type names is shared by all top-level items. Elements
            // copy it before they descend, while groups and attribute groups add to it directly.
            HashSet<XmlQualifiedName> processedTypes = new HashSet<XmlQualifiedName>();

            foreach (XmlSchemaObject item in schemaObjects)
            {
                updateSchemaObjectReferences(item, processedTypes);
            }

            _processed = null;
            _types = null;
            _groups = null;
            _attrGroups = null;

            return _mainSchema;
        }

        #region Get unique name 

        /// <summary>
        /// Appends a counter starting at 0 until the predicate accepts the result, so the base name
        /// itself is never returned. For base wst with wst0 and wst1 taken, the third try gives
        /// wst2.
        /// </summary>
        private string getUniqueName(string baseName, IsNameUniqueFun isUniqueFun)
        {
            int i = 0;
            string result;

            do
            {
                result = string.Format("{0}{1}", baseName, i++);
            } while (!isUniqueFun(result));
            return result;
        }

        private string getUniqueTypeName(string baseName)
        {
            return getUniqueName(baseName, isTypeNameUnique);
        }

        private string getUniqueGroupName(string baseName)
        {
            return getUniqueName(baseName, isGroupNameUnique);
        }

        private string getUniqueAttrGroupName(string baseName)
        {
            return getUniqueName(baseName, isAttrGroupNameUnique);
        }

        private string getAttrGroupName(string baseName)
        {
            return getUniqueName(baseName, isAttrGroupNameUnique);
        }
        #endregion


        #region Name is unique

        /// <summary>
        /// Compares only the Name of top-level attribute groups in the main schema. Namespaces are
        /// not considered.
        /// </summary>
        private bool isAttrGroupNameUnique(string newName)
        {
            foreach (XmlSchemaObject item in _mainSchema.Items)
            {
                XmlSchemaAttributeGroup attrGroup = item as XmlSchemaAttributeGroup;
                if (attrGroup != null && attrGroup.Name == newName)
                {
                    return false;
                }
            }
            return true;
        }

        /// <summary>
        /// Compares only the Name of top-level groups in the main schema.
        /// </summary>
        private bool isGroupNameUnique(string newName)
        {
            foreach (XmlSchemaObject item in _mainSchema.Items)
            {
                XmlSchemaGroup group = item as XmlSchemaGroup;
                if (group != null && group.Name == newName)
                {
                    return false;
                }
            }
            return true;
        }

        /// <summary>
        /// Any top-level simple or complex type counts, since in XSD both kinds share one symbol
        /// space for names.
        /// </summary>
        private bool isTypeNameUnique(string newName)
        {
            foreach (XmlSchemaObject item in _mainSchema.Items)
            {
                XmlSchemaType type = item as XmlSchemaType;
                if (type != null && type.Name == newName)
                {
                    return false;
                }
            }
            return true;
        }
        #endregion


        #region Update schema objekt reference 
        /// <summary>
        /// Hands the object to the handler for its kind. Elements, groups, compositors and
        /// attribute groups are walked, and anything else is ignored.
        /// </summary>
        private void updateSchemaObjectReferences(XmlSchemaObject o, HashSet<XmlQualifiedName> processedTypes)
        {
            XmlSchemaElement element = o as XmlSchemaElement;
            if (element != null)
            {
                // Each element gets its own copy of the path set, so types recorded under one
                // element do not block the same type under a sibling element.
                HashSet<XmlQualifiedName> processedTypes2 = new HashSet<XmlQualifiedName>(processedTypes);
                updateSchemaReferences(element, processedTypes2);
            }
            else
            {
                XmlSchemaGroup group = o as XmlSchemaGroup;
                if (group != null)
                {
                    if (group.Particle != null)
                    {
                        // A named group is walked through its particle, and a group without a
                        // particle is left as is.
                        processGroupBase(group.Particle, processedTypes);
                    }
                }
                else
                {
                    XmlSchemaGroupBase groupBase = o as XmlSchemaGroupBase;
                    if (groupBase != null)
                    {
                        processGroupBase(groupBase, processedTypes);
                    }
                    else
                    {
                        XmlSchemaAttributeGroup attGroup = o as XmlSchemaAttributeGroup;
                        if (attGroup != null)
                        {
                            processAttrGroup(attGroup, processedTypes);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Each element is visited once. A reference to a named type outside the XSD namespace that
        /// is not already on the current path is replaced by an anonymous inline clone. Otherwise
        /// an inline type is walked in place.
        /// </summary>
        private void updateSchemaReferences(XmlSchemaElement elem, HashSet<XmlQualifiedName> processedTypes)
        {
            if (processed(elem))
            {
                return;
            }
            if (!elem.SchemaTypeName.IsEmpty)
            {
                XmlSchemaType type = dereferenceTypeByName(elem.SchemaTypeName);
                // A type already in processedTypes is on the current descent path, so the element
                // keeps its name reference. This stops recursion for a type that contains elements
                // of its own type.
                if (type != null && !processedTypes.Contains(type.QualifiedName))
                {
                    //Add processed type name to set
                    processedTypes.Add(type.QualifiedName);
                    XmlSchemaType updatedType = getProcessedType(type, processedTypes, false);
                    elem.SchemaType = updatedType;
                    // Clearing the name leaves only the inline type, because an element may not
                    // carry both a type name and an inline type.
                    elem.SchemaTypeName = null;
                }
            }
            else
            {
                XmlSchemaComplexType inlineType = elem.SchemaType as XmlSchemaComplexType;
                // The content model of an inline complex type is handled here because processType
                // does not visit ContentModel. The _processed check skips types that were already
                // walked.
                if (inlineType != null && inlineType.ContentModel != null && !_processed.Contains(inlineType))
                {
                    processContentModel(inlineType.ContentModel, processedTypes);
                }
                processType(elem.SchemaType, processedTypes);
            }
        }

        /// <summary>
        /// Dereference type by name
        /// </summary>
        /// <param name="typeName">type name</param>
        /// <returns>The found type</returns>
        private XmlSchemaType dereferenceTypeByName(XmlQualifiedName typeName)
        {
            // Returns null for a missing or empty name, and also for a built-in XSD type or a name
            // not found among the set's global types.
            if ((typeName == null) || (typeName.IsEmpty))
            {
                return null;
            }
            // Built-in XSD types have no definition to copy, so references to them stay as names.
            if (typeName.Namespace == XmlSchema.Namespace)
            {
                return null;
            }
            return findType(typeName);
        }

        /// <summary>
        /// Has object been previously processed?
        /// </summary>
        /// <param name="o">Schema object</param>
        /// <returns>True, if processed</returns>
        private bool processed(XmlSchemaObject o)
        {
            // Tests and marks in one call: the first call for an object returns false and records
            // it, and every later call returns true.
            bool found = _processed.Contains(o);
            if (!found)
            {
                _processed.Add(o);
            }
            return found;
        }

        /// <summary>
        /// With forceNew false, the clone is cached per source type and reused. With forceNew true,
        /// a new clone is built every time and is not cached; callers use this when the clone will
        /// be named and added to the main schema. Clones are created without a name.
        /// </summary>
        private XmlSchemaType getProcessedType(XmlSchemaType type, HashSet<XmlQualifiedName> processedTypes, bool forceNew)
        {
            XmlSchemaType result = null;
            if (!forceNew && _types.ContainsKey(type))
            {
                result = _types[type];
            }
            else
            {
                if (type is XmlSchemaComplexType)
                {
                    //We need to make a sklon of complex type, process it and add it to func variable types
                    XmlSchemaComplexType newType = new XmlSchemaComplexType();
                    // The clone receives the source's attributes, mixed flag, any-attribute,
                    // particle and content model. Its attributes are walked at once, and its
                    // content model is walked here because processType skips it.
                    copyAttributes(newType, type as XmlSchemaComplexType);
                    newType.IsMixed = (type as XmlSchemaComplexType).IsMixed;
                    newType.AnyAttribute = (type as XmlSchemaComplexType).AnyAttribute;
                    processAttributes(newType.Attributes, processedTypes);
                    newType.Particle = (type as XmlSchemaComplexType).Particle;
                    newType.ContentModel = (type as XmlSchemaComplexType).ContentModel;
                    if (newType.ContentModel != null)
                    {
                        processContentModel(newType.ContentModel, processedTypes);
                    }
                    result = newType;
                }
                else
                {
                    //simple type only need to copy reference
                    result = new XmlSchemaSimpleType()
                    {
                        Content = (type as XmlSchemaSimpleType).Content
                    };
                }

                // The clone is cached before processType runs, so any later lookup of the same
                // source type during the walk below finds this clone.
                if (!forceNew)
                {
                    _types[type] = result;
                }

                //Process copied type
                processType(result, processedTypes);
            }
            return result;
        }

        /// <summary>
        /// Adds each attribute object of the source to the target's collection. A null type or a
        /// null source collection leaves the target unchanged.
        /// </summary>
        private void copyAttributes(XmlSchemaComplexType to, XmlSchemaComplexType from)
        {
            if (to == null || from == null || from.Attributes == null)
            {
                return;
            }
            foreach (XmlSchemaObject o in from.Attributes)
            {
                to.Attributes.Add(o);
            }
        }

        /// <summary>
        /// Picks a handler from the four derivation kinds. Any other content, or null content, is
        /// left as is.
        /// </summary>
        private void processContentModel(XmlSchemaContentModel model, HashSet<XmlQualifiedName> processedTypes)
        {
            XmlSchemaSimpleContentRestriction resriction = model.Content as XmlSchemaSimpleContentRestriction;
            if (resriction != null)
            {
                processSimpleContentRestriction(resriction, processedTypes);
            }
            else
            {
                XmlSchemaSimpleContentExtension simpleContent = model.Content as XmlSchemaSimpleContentExtension;
                if (simpleContent != null)
                {
                    processSimpleContentExtension(simpleContent, processedTypes);
                }
                else
                {
                    XmlSchemaComplexContentRestriction complesRestriction = model.Content as XmlSchemaComplexContentRestriction;
                    if (complesRestriction != null)
                    {
                        processComplexContentRestriction(complesRestriction, processedTypes);
                    }
                    else
                    {
                        XmlSchemaComplexContentExtension complexExtension = model.Content as XmlSchemaComplexContentExtension;
                        if (complexExtension != null)
                        {
                            processComplexContentExtension(complexExtension, processedTypes);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// The base type is cloned fresh, named wst plus a counter, appended to the main schema,
        /// and the restriction's base name is pointed at it in the main target namespace. For
        /// example, base ns:Address becomes tns:wst0 if no main-schema type is named wst0. A base
        /// in the XSD namespace, or one that is not found, is left as written.
        /// </summary>
        private void processComplexContentRestriction(XmlSchemaComplexContentRestriction complexRestriction, HashSet<XmlQualifiedName> processedTypes)
        {
            XmlSchemaType baseType = resolveType(complexRestriction.BaseTypeName, processedTypes, true);
            if (baseType != null)
            {
                // A fresh clone from getProcessedType has no name, so this branch runs for every
                // resolved base.
                if (string.IsNullOrEmpty(baseType.Name))
                {
                    baseType.Name = getUniqueTypeName("wst");
                    _mainSchema.Items.Add(baseType);
                }

                //Update base type name to (new) merge schema target
                complexRestriction.BaseTypeName = new XmlQualifiedName(baseType.Name, _mainSchema.TargetNamespace);
            }
            if (complexRestriction.Particle != null)
            {
                processParticle(complexRestriction.Particle, processedTypes);
            }

            processAttributes(complexRestriction.Attributes, processedTypes);
        }

        /// <summary>
        /// Follows the same steps as processComplexContentRestriction, applied to an extension.
        /// </summary>
        private void processComplexContentExtension(XmlSchemaComplexContentExtension complexExtension, HashSet<XmlQualifiedName> processedTypes)
        {
            //Process extension BaseTYpeName
            XmlSchemaType baseType = resolveType(complexExtension.BaseTypeName, processedTypes, true);
            if (baseType != null)
            {
                //In some cases base type is anonymous
                if (string.IsNullOrEmpty(baseType.Name))
                {
                    baseType.Name = getUniqueTypeName("wst");
                    _mainSchema.Items.Add(baseType);
                }

                //Update base type name to (new) merge schema target
                complexExtension.BaseTypeName = new XmlQualifiedName(baseType.Name, _mainSchema.TargetNamespace);
            }
            if (complexExtension.Particle != null)
            {
                processParticle(complexExtension.Particle, processedTypes);
            }

            processAttributes(complexExtension.Attributes, processedTypes);
        }

        /// <summary>
        /// Gives back null for an empty name, a built-in XSD type or an unknown name; otherwise it
        /// gives back a processed clone.
        /// </summary>
        private XmlSchemaType resolveType(XmlQualifiedName typeName, HashSet<XmlQualifiedName> processedTypes, bool forceNew)
        {
            if ((typeName == null) || (typeName.IsEmpty))
            {
                return null;
            }

            XmlSchemaType type = dereferenceTypeByName(typeName);
            if (type == null)
            {
                return null;
            }
            return getProcessedType(type, processedTypes, forceNew);
        }

        /// <summary>
        /// Prefers the type found by name. It falls back to the given type object when the name is
        /// empty or does not resolve.
        /// </summary>
        private XmlSchemaType resolveType(XmlSchemaType type, XmlQualifiedName typeName, HashSet<XmlQualifiedName> processedTypes, bool forceNew)
        {
            XmlSchemaType lType = null;

            if ((typeName != null) && (!typeName.IsEmpty))
            {
                lType = dereferenceTypeByName(typeName);
            }
            if (lType == null)
            {
                lType = type;
            }
            if (lType == null)
            {
                return null;
            }
            return getProcessedType(lType, processedTypes, forceNew);
        }

        /// <summary>
        /// Only the base is re-pointed here, because a simple-content extension has no particle to
        /// walk.
        /// </summary>
        private void processSimpleContentExtension(XmlSchemaSimpleContentExtension extension, HashSet<XmlQualifiedName> processedTypes)
        {
            XmlSchemaType baseType = dereferenceTypeByName(extension.BaseTypeName);
            if (baseType != null)
            {
                XmlSchemaType updatedType = getProcessedType(baseType, processedTypes, true);
                if (updatedType != null)
                {
                    if (string.IsNullOrEmpty(updatedType.Name))
                    {
                        updatedType.Name = getUniqueTypeName("wst");
                        _mainSchema.Items.Add(updatedType);
                    }
                    extension.BaseTypeName = new XmlQualifiedName(updatedType.Name, _mainSchema.TargetNamespace);
                }
            }
            processAttributes(extension.Attributes, processedTypes);
        }

        /// <summary>
        /// Only attributes typed by name are changed: each gets a fresh named clone of its type in
        /// the main schema. Attributes with an inline type or a built-in XSD type are not walked
        /// here. Attribute group references are resolved and walked.
        /// </summary>
        private void processAttributes(XmlSchemaObjectCollection xmlSchemaObjectCollection, HashSet<XmlQualifiedName> processedTypes)
        {
            if (xmlSchemaObjectCollection == null)
                return;
            foreach (XmlSchemaObject item in xmlSchemaObjectCollection)
            {
                XmlSchemaAttribute attribute = item as XmlSchemaAttribute;
                if (attribute != null)
                {
                    if ((attribute.SchemaTypeName != null) && (!attribute.SchemaTypeName.IsEmpty))
                    {
                        XmlSchemaType baseType = dereferenceTypeByName(attribute.SchemaTypeName);
                        if (baseType != null)
                        {
                            XmlSchemaType attrType = getProcessedType(baseType, processedTypes, true);
                            if (string.IsNullOrEmpty(attrType.Name))
                            {
                                attrType.Name = getUniqueTypeName("wst");
                                _mainSchema.Items.Add(attrType);
                            }
                            // The inline type is cleared so the attribute carries only the name
                            // reference to the new main-schema type.
                            attribute.SchemaType = null;
                            attribute.SchemaTypeName = new XmlQualifiedName(attrType.Name, _mainSchema.TargetNamespace);
                        }
                    }
                }
                else
                {
                    XmlSchemaAttributeGroupRef attrGroupRef = item as XmlSchemaAttributeGroupRef;
                    if (attrGroupRef != null)
                    {
                        processAttrGroupRef(attrGroupRef, processedTypes);
                    }
                }
            }
        }

        /// <summary>
        /// Follows the same steps as processSimpleContentExtension, applied to a simple-content
        /// restriction.
        /// </summary>
        private void processSimpleContentRestriction(XmlSchemaSimpleContentRestriction restriction, HashSet<XmlQualifiedName> processedTypes)
        {
            //Get base type
            XmlSchemaType baseType = dereferenceTypeByName(restriction.BaseTypeName);
            if (baseType != null)
            {
                XmlSchemaType updateType = getProcessedType(baseType, processedTypes, true);
                if (updateType != null)
                {
                    if (string.IsNullOrEmpty(updateType.Name))
                    {
                        updateType.Name = getUniqueTypeName("wst");
                        _mainSchema.Items.Add(updateType);
                    }
                    restriction.BaseTypeName = new XmlQualifiedName(updateType.Name, _mainSchema.TargetNamespace);
                }
            }
            processAttributes(restriction.Attributes, processedTypes);
        }

        /// <summary>
        /// Only the particle and attributes of a complex type are walked here; ContentModel is
        /// handled in getProcessedType and updateSchemaReferences.
        /// </summary>
        private void processType(XmlSchemaType type, HashSet<XmlQualifiedName> processedTypes)
        {
            // A type object is walked once, whichever path reaches it.
            if (processed(type))
            {
                return;
            }
            XmlSchemaSimpleType simpleType = type as XmlSchemaSimpleType;
            if (simpleType != null)
            {
                if (simpleType.Content != null)
                {
                    processContent(simpleType.Content, processedTypes);
                }
            }
            else
            {
                XmlSchemaComplexType complexType = type as XmlSchemaComplexType;
                if (complexType == null)
                {
                    // Other type kinds have nothing to walk.
                    return;
                }
                XmlSchemaParticle particle = complexType.Particle;
                if (particle != null)
                {
                    processParticle(particle, processedTypes);
                }
                processAttributes(complexType.Attributes, processedTypes);
            }
        }

        /// <summary>
        /// Only a restriction whose base is a simple type outside the XSD namespace is changed. Its
        /// base is cloned fresh, named, appended to the main schema and referenced by name.
        /// </summary>
        private void processContent(XmlSchemaSimpleTypeContent simpleContent, HashSet<XmlQualifiedName> processedTypes)
        {
            XmlSchemaSimpleTypeRestriction restriction = simpleContent as XmlSchemaSimpleTypeRestriction;

            if (restriction != null)
            {
                XmlSchemaSimpleType simpleType = dereferenceTypeByName(restriction.BaseTypeName) as XmlSchemaSimpleType;
                if (simpleType != null)
                {
                    XmlSchemaSimpleType updatedType = getProcessedType(simpleType, processedTypes, true) as XmlSchemaSimpleType;
                    if (string.IsNullOrEmpty(updatedType.Name))
                    {
                        updatedType.Name = getUniqueTypeName("wst");
                        _mainSchema.Items.Add(updatedType);
                    }
                    restriction.BaseTypeName = new XmlQualifiedName(updatedType.Name, _mainSchema.TargetNamespace);
                }
            }
            else
            {
                //Extension or union are not processed
            }
        }

        /// <summary>
        /// Handles only compositors and group references. A particle that is an element or a
        /// wildcard is left untouched.
        /// </summary>
        private void processParticle(XmlSchemaParticle particle, HashSet<XmlQualifiedName> processedTypes)
        {
            XmlSchemaGroupBase groupBase = particle as XmlSchemaGroupBase;
            if (groupBase != null)
            {
                processGroupBase(groupBase, processedTypes);
            }

            XmlSchemaGroupRef groupRef = particle as XmlSchemaGroupRef;
            if (groupRef != null)
            {
                processGroupRef(groupRef, processedTypes);
            }
        }

        /// <summary>
        /// Each attribute group is walked once, through its attributes.
        /// </summary>
        private void processAttrGroup(XmlSchemaAttributeGroup attrGroup, HashSet<XmlQualifiedName> processedTypes)
        {
            if (processed(attrGroup))
            {
                return;
            }
            processAttributes(attrGroup.Attributes, processedTypes);
        }

        /// <summary>
		/// Recursively descends into a complex-type particle, replacing element references with the global element definition.
		/// </summary>
		/// <param name="groupBase">The group-base object.</param>
		/// <param name="processedTypes">A set of previously seen types, to avoid recursion.</param>
		private void processGroupBase(XmlSchemaGroupBase groupBase, HashSet<XmlQualifiedName> processedTypes)
        {
            // Each compositor is rebuilt once, so a second path to the same sequence, choice or
            // all returns here.
            if (processed(groupBase))
            {
                return;
            }

            // Replacement items are collected and written back after the loop, so the collection
            // being enumerated is not changed during the walk.
            List<XmlSchemaObject> newItems = new List<XmlSchemaObject>();

            foreach (XmlSchemaObject o in groupBase.Items)
            {
                bool skip = false;

                XmlSchemaElement element = o as XmlSchemaElement;
                // Only element references are replaced. Local element declarations fall through
                // and are walked by updateSchemaObjectReferences further down.
                if (element != null && (element.RefName != null) && (!element.RefName.IsEmpty))
                {
                    // References to XSD-namespace elements stay as references.
                    if (element.RefName.Namespace != XmlSchema.Namespace)
                    {
                        XmlSchemaElement refElement = findElement(element.RefName);
                        // Example: a reference with minOccurs 0 and maxOccurs unbounded is
                        // replaced by a sequence with those bounds that holds the global element.
                        // A reference with bounds 1 and 1 is replaced by the element directly.
                        bool defaultOccurs = element.MinOccurs == 1 && element.MaxOccurs == 1;
                        if (refElement != null)
                        {
                            // xs:all may not contain a sequence, so inside it the global element
                            // is inserted directly and the reference's bounds are not carried
                            // over.
                            if (defaultOccurs || groupBase is XmlSchemaAll)
                            {
                                newItems.Add(refElement);
                            }
                            else
                            {
                                XmlSchemaSequence occursWrapper = new XmlSchemaSequence();
                                occursWrapper.MinOccursString = element.MinOccursString;
                                occursWrapper.MaxOccursString = element.MaxOccursString;
                                occursWrapper.Items.Add(refElement);
                                newItems.Add(occursWrapper);
                            }
                            // The inserted global element is walked with a copy of the path set.
                            // processed() makes a second insertion of the same global element skip
                            // this walk.
                            updateSchemaReferences(refElement, new HashSet<XmlQualifiedName>(processedTypes));
                            // skip keeps the original reference out of the rebuilt list.
                            // Unresolved references stay as they were.
                            skip = true;
                        }
                    }
                }

                // Group references are re-pointed to their copy in the main schema and then kept
                // in place by the code below.
                XmlSchemaGroupRef groupRef = o as XmlSchemaGroupRef;
                if (groupRef != null)
                {
                    processGroupRef(groupRef, processedTypes);
                }

                XmlSchemaAttributeGroupRef attrGroupRef = o as XmlSchemaAttributeGroupRef;
                if (attrGroupRef != null)
                {
                    processAttrGroupRef(attrGroupRef, processedTypes);
                }

                // Items that were not replaced are kept and walked, which recurses into nested
                // compositors and local elements.
                if (!skip)
                {
                    newItems.Add(o);
                    updateSchemaObjectReferences(o, processedTypes);
                }
            }
            // The collection is cleared and refilled, so the new items keep the original order.
            groupBase.Items.Clear();
            foreach (XmlSchemaObject o2 in newItems)
            {
                groupBase.Items.Add(o2);
            }
        }

        /// <summary>
        /// Points the reference at the group's name in the main target namespace, then walks the
        /// group's attributes. Each reference is handled once.
        /// </summary>
        private void processAttrGroupRef(XmlSchemaAttributeGroupRef attrGroupRef, HashSet<XmlQualifiedName> processedTypes)
        {
            if (processed(attrGroupRef))
            {
                return;
            }
            XmlSchemaAttributeGroup group = getAttrGroupByRef(attrGroupRef.RefName);
            attrGroupRef.RefName = new XmlQualifiedName(group.Name, _mainSchema.TargetNamespace);
            updateSchemaObjectReferences(group, processedTypes);
        }

        /// <summary>
        /// Points the reference at the group's name in the main target namespace, then walks the
        /// group's particle. Each reference is handled once.
        /// </summary>
        private void processGroupRef(XmlSchemaGroupRef groupRef, HashSet<XmlQualifiedName> processedTypes)
        {
            if (processed(groupRef))
            {
                return;
            }
            XmlSchemaGroup group = getGroupByRef(groupRef.RefName);
            groupRef.RefName = new XmlQualifiedName(group.Name, _mainSchema.TargetNamespace);
            updateSchemaObjectReferences(group, processedTypes);
        }

        /// <summary>
        /// Resolves in three steps. First the cache. Then a group in the main schema with that
        /// qualified name, which is reused without renaming. Then a group from another schema in
        /// the set, which is renamed, appended to the main schema and cached under the original
        /// name. For example, ext:Addr found elsewhere becomes Addr0, and later references to
        /// ext:Addr get the same group. Returns null when nothing matches.
        /// </summary>
        private XmlSchemaGroup getGroupByRef(XmlQualifiedName groupName)
        {
            if (_groups.ContainsKey(groupName))
            {
                return _groups[groupName];
            }
            XmlSchemaGroup existingGroup = findGroupInMainSchema(groupName);
            if (existingGroup != null)
            {
                _groups[groupName] = existingGroup;
                return existingGroup;
            }

            //Find outside existing group
            XmlSchemaGroup foundGroup = findGroup(groupName);
            if (foundGroup == null)
            {
                return null;
            }
            // The group object from the other schema is renamed and added itself, so the new name
            // is set on that same object.
            foundGroup.Name = getUniqueGroupName(foundGroup.Name);
            _mainSchema.Items.Add(foundGroup);
            _groups[groupName] = foundGroup;
            return foundGroup;
        }

        /// <summary>
        /// Does the same three-step lookup as getGroupByRef, for attribute groups.
        /// </summary>
        private XmlSchemaAttributeGroup getAttrGroupByRef(XmlQualifiedName groupName)
        {
            if (_attrGroups.ContainsKey(groupName))
            {
                return _attrGroups[groupName];
            }
            XmlSchemaAttributeGroup existingAttrGroup = findAttrGroupInMainSchema(groupName);
            if (existingAttrGroup != null)
            {
                _attrGroups.Add(groupName, existingAttrGroup);
                return existingAttrGroup;
            }

            XmlSchemaAttributeGroup foundAttrSchemaGroup = findAttrGroup(groupName);
            if (foundAttrSchemaGroup == null)
            {
                return null;
            }
            foundAttrSchemaGroup.Name = getUniqueAttrGroupName(foundAttrSchemaGroup.Name);
            _mainSchema.Items.Add(foundAttrSchemaGroup);
            _attrGroups[groupName] = foundAttrSchemaGroup;
            return foundAttrSchemaGroup;
        }

        /// <summary>
        /// Searches only the top-level items of the main schema and matches on the full qualified
        /// name.
        /// </summary>
        private XmlSchemaGroup findGroupInMainSchema(XmlQualifiedName groupName)
        {
            foreach (XmlSchemaObject item in _mainSchema.Items)
            {
                XmlSchemaGroup group = item as XmlSchemaGroup;
                if (group != null && group.QualifiedName == groupName)
                {
                    return group;
                }
            }
            return null;
        }

        private XmlSchemaAttributeGroup findAttrGroupInMainSchema(XmlQualifiedName groupName)
        {
            foreach (XmlSchemaObject item in _mainSchema.Items)
            {
                XmlSchemaAttributeGroup attrGroup = item as XmlSchemaAttributeGroup;
                if (attrGroup != null && attrGroup.QualifiedName == groupName)
                {
                    return attrGroup;
                }
            }
            return null;
        }

        /// <summary>
        /// Returns the first match in any schema other than the main one, compared by reference.
        /// Schema order comes from getSchemasWithIncludes.
        /// </summary>
        private XmlSchemaGroup findGroup(XmlQualifiedName groupName)
        {
            foreach (XmlSchema schema in getSchemasWithIncludes())
            {
                if (schema != this._mainSchema)
                {
                    foreach (XmlSchemaObject item in schema.Items)
                    {
                        XmlSchemaGroup group = item as XmlSchemaGroup;
                        if (group != null && group.QualifiedName == groupName)
                        {
                            return group;
                        }
                    }
                }
            }

            return null;
        }

        private List<XmlSchema> getSchemasWithIncludes()
        {
            // Delegates to the static method of the same name in Tool.Helpers.SchemaMerger,
            // passing the set.
            return Tool.Helpers.SchemaMerger.getSchemasWithIncludes(_set);
        }

        private XmlSchemaAttributeGroup findAttrGroup(XmlQualifiedName groupName)
        {
            foreach (XmlSchema schema in getSchemasWithIncludes())
            {
                if (schema != this._mainSchema)
                {
                    foreach (XmlSchemaObject item in schema.Items)
                    {
                        XmlSchemaAttributeGroup attrGroup = item as XmlSchemaAttributeGroup;
                        if (attrGroup != null && attrGroup.QualifiedName == groupName)
                        {
                            return attrGroup;
                        }
                    }
                }
            }
            return null;
        }

        /// <summary>
        /// Scans the compiled set's global types one by one, so it depends on Compile having run in
        /// MergeSchemaSet.
        /// </summary>
        private XmlSchemaType findType(XmlQualifiedName qName)
        {
            foreach (object value in _set.GlobalTypes.Values)
            {
                XmlSchemaType type = value as XmlSchemaType;
                if (type != null && type.QualifiedName == qName)
                {
                    return type;
                }
            }
            return null;
        }

        /// <summary>
        /// Scans the set's global elements in the same way. processGroupBase uses it to replace
        /// element references with their global declarations.
        /// </summary>
        private XmlSchemaElement findElement(XmlQualifiedName qName)
        {
            foreach (object value in _set.GlobalElements.Values)
            {
                XmlSchemaElement elem = value as XmlSchemaElement;
                if (elem != null && elem.QualifiedName == qName)
                {
                    return elem;
                }
            }

            return null;
        }
        #endregion
    }
}
