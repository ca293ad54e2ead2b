/*
 * Rewrites one schema of an XmlSchemaSet in place so that the definitions it reaches in the set's
 * other schemas become part of it. MergeSchemaSet compiles the set, then walks each top-level item
 * of the main schema. Element references inside sequences and choices are replaced by the global
 * element objects, and element type names are swapped for inline anonymous copies of the types.
 * Base types, attribute types and simple restriction bases are copied into the main schema under
 * generated names such as wst0. Group and attribute group references are resolved through the set,
 * added to the main schema under a unique name unless it already defines them, and repointed at
 * its target namespace. The caches _processed, _types, _groups and _attrGroups exist only while
 * one MergeSchemaSet call runs and are nulled at its end.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Schema;
using System.Xml;

namespace Tool.Helpers
{
    public class SchemaMerger
    {
        /// <summary>
        /// The set whose global types, elements, groups and attribute groups supply the definitions
        /// pulled into the main schema; lookups depend on it having been compiled.
        /// </summary>
        XmlSchemaSet _set;
        /// <summary>
        /// The schema that receives the merged definitions; MergeSchemaSet edits and returns this
        /// same object.
        /// </summary>
        XmlSchema _mainSchema;
        /// <summary>
        /// Elements, types, group bases, attribute groups and references already walked in the
        /// current merge, so the methods that check it through processed visit each object at most
        /// once.
        /// </summary>
        HashSet<XmlSchemaObject> _processed;
        /// <summary>
        /// Maps a source type to the anonymous copy made for element type references, so all
        /// elements naming the same type get the same copy; forced copies are never stored here.
        /// </summary>
        Dictionary<XmlSchemaType, XmlSchemaType> _types;
        /// <summary>
        /// Keyed by the qualified name used in the reference, before any renaming, so repeated
        /// references resolve to the same group in the main schema.
        /// </summary>
        Dictionary<XmlQualifiedName, XmlSchemaGroup> _groups;
        Dictionary<XmlQualifiedName, XmlSchemaAttributeGroup> _attrGroups;

        /// <summary>
        /// Predicate that getUniqueName calls with each candidate name until it returns true.
        /// </summary>
        delegate bool IsNameUniqueFun(string name);

        public SchemaMerger(XmlSchemaSet set, XmlSchema mainSchema)
        {
            _set = set;
            _mainSchema = mainSchema;
        }


        /// <summary>
        /// Compilation fills GlobalTypes, GlobalElements and the QualifiedName values that the
        /// lookups compare against, so it must come first; any compile error makes the method
        /// return null without touching the schema.
        /// </summary>
        public XmlSchema MergeSchemaSet()
        {
            try
            {
                if (!_set.IsCompiled)
                {
                    _set.Compile();
                }
            }
            catch (Exception ex)
            {
                return null;
            }

            // Caches are created per call, so a second merge starts from empty state.
            _processed = new HashSet<XmlSchemaObject>();
            _types = new Dictionary<XmlSchemaType, XmlSchemaType>();
            _groups = new Dictionary<XmlQualifiedName, XmlSchemaGroup>();
            _attrGroups = new Dictionary<XmlQualifiedName, XmlSchemaAttributeGroup>();
            // The walk appends generated types and groups to _mainSchema.Items, so the roots are
            // taken from a copy; appended items are walked only through the references that
            // created them, not as roots.
            List<XmlSchemaObject> schemaObjects = new List<XmlSchemaObject>();
            foreach (XmlSchemaObject item in _mainSchema.Items)
            {
                schemaObjects.Add(item);
            }
            // This root set never gains entries, because every element walk receives its own copy;
            // a copy holds the type names on the current path so a type that refers to itself
            // keeps its name instead of being inlined endlessly.
            var processedTypes = new HashSet<XmlQualifiedName>();

            foreach (var o in schemaObjects)
            {
                updateSchemaObjectReferences(o, processedTypes);
            }

            // The returned schema is the instance passed to the constructor, now holding the
            // merged definitions.
            _processed = null;
            _types = null;
            _groups = null;
            _attrGroups = null;

            return _mainSchema;
        }

        /// <summary>
        /// Appends a counter starting at 0 to baseName, even when baseName alone would be free, and
        /// returns the first candidate the predicate accepts; with wst0 and wst1 already in the
        /// main schema, "wst" yields "wst2".
        /// </summary>
        string getUniqueName(string baseName, IsNameUniqueFun isUniqueFun)
        {
            int suffix = 0;
            string newName;
            do
            {
                newName = string.Format("{0}{1}", baseName, suffix++);
            } while (!isUniqueFun(newName));

            return newName;
        }

        string getUniqueTypeName(string baseName)
        {
            return getUniqueName(baseName, isTypeNameUnique);
        }
        string getUniqueGroupName(string baseName)
        {
            return getUniqueName(baseName, isGroupNameUnique);
        }
        string getUniqueAttrGroupName(string baseName)
        {
            return getUniqueName(baseName, isAttrGroupNameUnique);
        }
        string getAttrGroupName(string baseName)
        {
            return getUniqueName(baseName, isAttrGroupNameUnique);
        }

        /// <summary>
        /// Compares only the local Name of attribute groups listed directly in the main schema's
        /// Items, ignoring namespace; the group and type checks below do the same for their own
        /// kinds.
        /// </summary>
        bool isAttrGroupNameUnique(string newName)
        {
            foreach (XmlSchemaObject item in _mainSchema.Items)
            {
                XmlSchemaAttributeGroup schemaAttributeGroup = item as XmlSchemaAttributeGroup;
                if (schemaAttributeGroup != null && schemaAttributeGroup.Name == newName)
                {
                    return false;
                }
            }
            return true;
        }

        bool isGroupNameUnique(string newName)
        {
            foreach (var item in _mainSchema.Items)
            {
                XmlSchemaGroup schemaGroup = item as XmlSchemaGroup;
                if (schemaGroup != null && schemaGroup.Name == newName)
                {
                    return false;
                }
            }
            return true;
        }

        bool isTypeNameUnique(string newName)
        {
            foreach (var item in _mainSchema.Items)
            {
                XmlSchemaType schemaType = item as XmlSchemaType;
                if (schemaType != null && schemaType.Name == newName)
                {
                    return false;
                }
            }
            return true;
        }
        /// <summary>
        /// Dispatches a top-level item or a group member by kind; elements get a copy of
        /// processedTypes so sibling elements do not block each other, and any other kind, such as
        /// a global type or a group reference, passes through unchanged.
        /// </summary>
        void updateSchemaObjectReferences(XmlSchemaObject o, HashSet<XmlQualifiedName> processedTypes)
        {
            var el = o as XmlSchemaElement;
            if (el != null)
            {
                var newProcessedTypes = new HashSet<XmlQualifiedName>(processedTypes);
                updateSchemaReferences(el, newProcessedTypes);
                return;
            }

            var group = o as XmlSchemaGroup;
            if (group != null)
            {
                // A named group's particle is a sequence, choice or all, walked like any other
                // group base.
                if (group.Particle != null)
                {
                    processGroupBase(group.Particle, processedTypes);
                }
                return;
            }

            var groupBase = o as XmlSchemaGroupBase;
            if (groupBase != null)
            {
                processGroupBase(groupBase, processedTypes);
                return;
            }

            var attrGroup = o as XmlSchemaAttributeGroup;
            if (attrGroup != null)
            {
                processAttrGroup(attrGroup, processedTypes);

                return;
            }
        }
        /// <summary>
        /// An element naming a type found in the set gets an anonymous copy of that type inlined
        /// and its name cleared; built-in and unknown types keep their names, as does a type
        /// already on the current path. Elements with an inline type have that type walked instead.
        /// </summary>
        void updateSchemaReferences(XmlSchemaElement elem, HashSet<XmlQualifiedName> processedTypes)
        {
            if (processed(elem))
            {
                return;
            }

            if (!elem.SchemaTypeName.IsEmpty)
            {
                var type = dereferenceTypeByName(elem.SchemaTypeName);
                if (type != null && !processedTypes.Contains(type.QualifiedName))
                {
                    processedTypes.Add(type.QualifiedName);
                    // forceNew is false here, so every element naming this type shares the one
                    // copy held in _types.
                    var processedType = getProcessedType(type, processedTypes, false);
                    elem.SchemaType = processedType;
                    // XSD lets an element carry either a type name or an inline type, not both, so
                    // the name goes once the copy is inlined.
                    elem.SchemaTypeName = null;
                }
            }
            else
            {
                processType(elem.SchemaType, processedTypes);
            }
        }

        /// <summary>
        /// Returns null for null or empty names and for names in the XML Schema namespace; other
        /// names are looked up in the set's global types, giving null when absent.
        /// </summary>
        XmlSchemaType dereferenceTypeByName(XmlQualifiedName typeName)
        {
            if (typeName == null || typeName.IsEmpty)
            {
                return null;
            }

            // These schemas are not usually loaded in the schema set, so no point in searching for them
            if (typeName.Namespace == "http://www.w3.org/2001/XMLSchema")
            {
                return null;
            }

            return findType(typeName);
        }

        /// <summary>
        /// Marks o as seen and reports whether it had been seen before: the first call for an
        /// object returns false, every later call true.
        /// </summary>
        bool processed(XmlSchemaObject o)
        {
            bool previouslyProcessed = _processed.Contains(o);
            if (!previouslyProcessed)
            {
                _processed.Add(o);
            }
            return previouslyProcessed;
        }

        /// <summary>
        /// Builds an anonymous copy of a complex or simple type and then walks it for references.
        /// Without forceNew a cached copy is returned when one exists; with forceNew a new copy is
        /// made every time and left out of the cache, which is how each base or attribute type
        /// reference gets its own named global copy.
        /// </summary>
        XmlSchemaType getProcessedType(XmlSchemaType type, HashSet<XmlQualifiedName> processedTypes, bool forceNew)
        {
            XmlSchemaType newType = null;
            if (!forceNew
                && _types.ContainsKey(type))
            {
                newType = _types[type];
            }
            else
            {
                var complexType = type as XmlSchemaComplexType;
                if (complexType != null)
                {
                    var newComplexType = new XmlSchemaComplexType();
                    copyAttributes(newComplexType, type as XmlSchemaComplexType);
                    newComplexType.IsMixed = (type as XmlSchemaComplexType).IsMixed;
                    newComplexType.AnyAttribute = (type as XmlSchemaComplexType).AnyAttribute;
                    processAttributes(newComplexType.Attributes, processedTypes);

                    // Particle and content model are shared with the source type, so names
                    // rewritten inside them also change the source objects.
                    newComplexType.Particle = (type as XmlSchemaComplexType).Particle;
                    newComplexType.ContentModel = (type as XmlSchemaComplexType).ContentModel;

                    if (newComplexType.ContentModel != null)
                    {
                        processContentModel(newComplexType.ContentModel, processedTypes);
                    }

                    newType = newComplexType;
                }
                else
                {
                    // A type that is not complex is copied as a simple type sharing the source's
                    // content; like the complex copy it has no name.
                    newType = new XmlSchemaSimpleType { Content = (type as XmlSchemaSimpleType).Content };
                }

                // Only copies for element type references go into _types, so inlined copies stay
                // anonymous while forced copies are named by their callers.
                if (!forceNew)
                {
                    _types[type] = newType;
                }

                processType(newType, processedTypes);
            }
            return newType;
        }

        /// <summary>
        /// Adds the source's attribute entries to the target's collection one by one; a null
        /// argument or a null source collection leaves the target unchanged.
        /// </summary>
        void copyAttributes(XmlSchemaComplexType to, XmlSchemaComplexType from)
        {
            if (to == null || from == null || from.Attributes == null)
            {
                return;
            }
            foreach (var item in from.Attributes)
            {
                to.Attributes.Add(item);
            }
        }

        /// <summary>
        /// Dispatches on the four derivation kinds; any other content leaves the model unchanged.
        /// </summary>
        void processContentModel(XmlSchemaContentModel model, HashSet<XmlQualifiedName> processedTypes)
        {
            var simpleRestriction = model.Content as XmlSchemaSimpleContentRestriction;
            if (simpleRestriction != null)
            {
                processSimpleContentRestriction(simpleRestriction, processedTypes);
                return;
            }

            var simpleExtension = model.Content as XmlSchemaSimpleContentExtension;
            if (simpleExtension != null)
            {
                processSimpleContentExtension(simpleExtension, processedTypes);
                return;
            }

            var complexRestriction = model.Content as XmlSchemaComplexContentRestriction;
            if (complexRestriction != null)
            {
                processComplexContentRestriction(complexRestriction, processedTypes);
                return;
            }

            var complexExtension = model.Content as XmlSchemaComplexContentExtension;
            if (complexExtension != null)
            {
                processComplexContentExtension(complexExtension, processedTypes);
                return;
            }
        }

        /// <summary>
        /// Replaces the base type with a fresh copy added to the main schema under a generated name
        /// such as wst0 and repoints BaseTypeName at it in the main schema's target namespace;
        /// built-in or unknown bases keep their name. The particle and local attributes are walked
        /// afterwards.
        /// </summary>
        void processComplexContentRestriction(XmlSchemaComplexContentRestriction complexRestriction, HashSet<XmlQualifiedName> processedTypes)
        {
            var baseType = resolveType(complexRestriction.BaseTypeName, processedTypes, true);
            if (baseType != null)
            {
                if (string.IsNullOrEmpty(baseType.Name))
                {
                    baseType.Name = getUniqueTypeName("wst");
                    _mainSchema.Items.Add(baseType);
                }
                complexRestriction.BaseTypeName = new XmlQualifiedName(baseType.Name, _mainSchema.TargetNamespace);
            }

            if (complexRestriction.Particle != null)
            {
                processParticle(complexRestriction.Particle, processedTypes);
            }

            processAttributes(complexRestriction.Attributes, processedTypes);
        }

        /// <summary>
        /// Same steps as the complex restriction above, for an extension's base, particle and
        /// attributes.
        /// </summary>
        void processComplexContentExtension(XmlSchemaComplexContentExtension complexExtension, HashSet<XmlQualifiedName> processedTypes)
        {
            var baseType = resolveType(complexExtension.BaseTypeName, processedTypes, true);
            if (baseType != null)
            {
                if (string.IsNullOrEmpty(baseType.Name))
                {
                    baseType.Name = getUniqueTypeName("wst");
                    _mainSchema.Items.Add(baseType);
                }
                complexExtension.BaseTypeName = new XmlQualifiedName(baseType.Name, _mainSchema.TargetNamespace);
            }

            if (complexExtension.Particle != null)
            {
                processParticle(complexExtension.Particle, processedTypes);
            }

            processAttributes(complexExtension.Attributes, processedTypes);
        }
        /// <summary>
        /// Resolves a type name to a processed copy, or null when the name is empty, built in or
        /// not found in the set.
        /// </summary>
        XmlSchemaType resolveType(XmlQualifiedName typeName, HashSet<XmlQualifiedName> processedTypes, bool forceNew)
        {
            if (typeName == null || typeName.IsEmpty)
            {
                return null;
            }

            var type = dereferenceTypeByName(typeName);
            if (type == null)
            {
                return null;
            }

            return getProcessedType(type, processedTypes, forceNew);
        }

        /// <summary>
        /// Like the name overload, but falls back to the given type when the name is empty or does
        /// not resolve; returns null only when both give nothing.
        /// </summary>
        XmlSchemaType resolveType(XmlSchemaType type, XmlQualifiedName typeName, HashSet<XmlQualifiedName> processedTypes, bool forceNew)
        {
            XmlSchemaType baseType = null;
            if (typeName != null && !typeName.IsEmpty)
            {
                baseType = dereferenceTypeByName(typeName);
            }
            if (baseType == null)
            {
                baseType = type;
            }

            if (baseType == null)
            {
                return null;
            }

            return getProcessedType(baseType, processedTypes, forceNew);
        }

        /// <summary>
        /// The base type copy is named and added like a complex base; there is no particle here, so
        /// only the attributes are walked next.
        /// </summary>
        void processSimpleContentExtension(XmlSchemaSimpleContentExtension extension, HashSet<XmlQualifiedName> processedTypes)
        {

            var xmlSchemaType = dereferenceTypeByName(extension.BaseTypeName);
            if (xmlSchemaType != null)
            {
                var baseType = getProcessedType(xmlSchemaType, processedTypes, true);
                if (baseType != null)
                {
                    if (string.IsNullOrEmpty(baseType.Name))
                    {
                        baseType.Name = getUniqueTypeName("wst");
                        _mainSchema.Items.Add(baseType);
                    }
                    extension.BaseTypeName = new XmlQualifiedName(baseType.Name, _mainSchema.TargetNamespace);
                }
            }

            processAttributes(extension.Attributes, processedTypes);
        }

        /// <summary>
        /// Each attribute whose named type resolves in the set is pointed at a fresh copy added to
        /// the main schema under a generated name, and its inline type is cleared since an
        /// attribute carries only one of the two. Example: two attributes typed with a simple type
        /// tns:Color whose base is built in become wst0 and wst1 in a main schema with no generated
        /// types yet.
        /// </summary>
        void processAttributes(XmlSchemaObjectCollection xmlSchemaObjectCollection, HashSet<XmlQualifiedName> processedTypes)
        {
            if (xmlSchemaObjectCollection == null)
            {
                return;
            }

            foreach (var attribute in xmlSchemaObjectCollection)
            {
                var attr = attribute as XmlSchemaAttribute;
                if (attr != null
                    && attr.SchemaTypeName != null
                    && !attr.SchemaTypeName.IsEmpty)
                {
                    var xmlSchemaType = dereferenceTypeByName(attr.SchemaTypeName);
                    if (xmlSchemaType != null)
                    {
                        var type = getProcessedType(xmlSchemaType, processedTypes, true);
                        if (string.IsNullOrEmpty(type.Name))
                        {
                            type.Name = getUniqueTypeName("wst");
                            _mainSchema.Items.Add(type);
                        }

                        attr.SchemaType = null;
                        attr.SchemaTypeName = new XmlQualifiedName(type.Name, _mainSchema.TargetNamespace);
                    }
                }

                // Attribute group references sharing the collection are resolved and repointed at
                // the main schema.
                var attrGroupRef = attribute as XmlSchemaAttributeGroupRef;
                if (attrGroupRef != null)
                {
                    processAttrGroupRef(attrGroupRef, processedTypes);
                }
            }
        }

        /// <summary>
        /// Same steps as the simple content extension, for a restriction's base and attributes.
        /// </summary>
        void processSimpleContentRestriction(XmlSchemaSimpleContentRestriction restriction, HashSet<XmlQualifiedName> processedTypes)
        {
            var xmlSchemaType = dereferenceTypeByName(restriction.BaseTypeName);
            if (xmlSchemaType != null)
            {
                var type = getProcessedType(xmlSchemaType, processedTypes, true);
                if (type != null)
                {
                    if (string.IsNullOrEmpty(type.Name))
                    {
                        type.Name = getUniqueTypeName("wst");
                        _mainSchema.Items.Add(type);
                    }
                    restriction.BaseTypeName = new XmlQualifiedName(type.Name, _mainSchema.TargetNamespace);
                }
            }

            processAttributes(restriction.Attributes, processedTypes);
        }

        // Process type for references to global types/elements
        void processType(XmlSchemaType type, HashSet<XmlQualifiedName> processedTypes)
        {
            // Each type object is walked once; simple types then rewrite a named restriction base,
            // and complex types walk particle, content model and attributes in that order.
            if (processed(type))
            {
                return;
            }

            var simpleType = type as XmlSchemaSimpleType;
            if (simpleType != null)
            {
                if (simpleType.Content != null)
                {
                    processContent(simpleType.Content, processedTypes);
                }
                return;
            }

            var complexType = type as XmlSchemaComplexType;
            if (complexType == null)
            {
                return;
            }

            var complexParticle = complexType.Particle;
            if (complexParticle != null)
            {
                processParticle(complexParticle, processedTypes);
            }

            if (complexType.ContentModel != null)
            {
                processContentModel(complexType.ContentModel, processedTypes);
            }

            processAttributes(complexType.Attributes, processedTypes);
        }

        /// <summary>
        /// Only a restriction whose named base resolves to a simple type in the set is rewritten,
        /// to a fresh copy named like wst0 in the main schema; list and union content and built-in
        /// bases are left as they are.
        /// </summary>
        void processContent(XmlSchemaSimpleTypeContent simpleContent, HashSet<XmlQualifiedName> processedTypes)
        {
            var r = simpleContent as XmlSchemaSimpleTypeRestriction;
            if (r != null && r.BaseTypeName != null && r.BaseTypeName.IsEmpty == false)
            {
                var st = dereferenceTypeByName(r.BaseTypeName) as XmlSchemaSimpleType;
                if (st != null)
                {
                    var st2 = getProcessedType(st, processedTypes, true) as XmlSchemaSimpleType;
                    if (string.IsNullOrEmpty(st2.Name))
                    {
                        st2.Name = getUniqueTypeName("wst");
                        _mainSchema.Items.Add(st2);
                    }
                    r.BaseTypeName = new XmlQualifiedName(st2.Name, _mainSchema.TargetNamespace);
                }
                return;
            }
        }

        /// <summary>
        /// Only sequences, choices, alls and group references are walked; other particle kinds are
        /// ignored here.
        /// </summary>
        void processParticle(XmlSchemaParticle particle, HashSet<XmlQualifiedName> processedTypes)
        {
            var xmlSchemaGroupBase = particle as XmlSchemaGroupBase;
            if (xmlSchemaGroupBase != null)
            {
                processGroupBase(xmlSchemaGroupBase, processedTypes);
            }

            var groupRef = particle as XmlSchemaGroupRef;
            if (groupRef != null)
            {
                processGroupRef(groupRef, processedTypes);
            }
        }

        void processAttrGroup(XmlSchemaAttributeGroup attrGroup, HashSet<XmlQualifiedName> processedTypes)
        {
            if (processed(attrGroup))
            {
                return;
            }

            processAttributes(attrGroup.Attributes, processedTypes);
        }

        /// <summary>
        /// Rebuilds the members of a sequence, choice or all: each reference to a global element
        /// found in the set is replaced by that element object, and every other member is kept and
        /// walked. The new list is gathered first and swapped in after the loop because the
        /// collection cannot change while it is being enumerated.
        /// </summary>
        void processGroupBase(XmlSchemaGroupBase groupBase, HashSet<XmlQualifiedName> processedTypes)
        {
            if (processed(groupBase))
            {
                return;
            }

            List<XmlSchemaObject> newItems = new List<XmlSchemaObject>();

            foreach (var particle in groupBase.Items)
            {
                bool processedElement = false;

                var elem = particle as XmlSchemaElement;
                if (elem != null
                    && elem.RefName != null
                    && !elem.RefName.IsEmpty
                    && elem.RefName.Namespace != "http://www.w3.org/2001/XMLSchema")
                {
                    var e = findElement(elem.RefName);
                    if (e != null)
                    {
                        // Substituting the global element would lose the reference's minOccurs and
                        // maxOccurs, so they move onto a one-item sequence wrapper; an all group
                        // may hold only elements in XSD, so there the wrapper is skipped and the
                        // bounds are lost. Example: a reference with maxOccurs="unbounded" becomes
                        // a sequence with maxOccurs="unbounded" holding the global element.
                        if ((elem.MinOccursString != null || elem.MaxOccursString != null) && !(groupBase is XmlSchemaAll))
                        {
                            var occurs = new XmlSchemaSequence { MinOccursString = elem.MinOccursString, MaxOccursString = elem.MaxOccursString };
                            occurs.Items.Add(e);
                            newItems.Add(occurs);
                        }
                        else
                        {
                            newItems.Add(e);
                        }
                        // The same global element object can be substituted in many places;
                        // processed keeps its type from being rewritten more than once.
                        updateSchemaReferences(e, new HashSet<XmlQualifiedName>(processedTypes));
                        processedElement = true;
                    }
                }

                // Group and attribute group references are resolved here and still kept as members
                // through the branch below.
                var groupRef = particle as XmlSchemaGroupRef;
                if (groupRef != null)
                {
                    processGroupRef(groupRef, processedTypes);
                }

                var attrGroupRef = particle as XmlSchemaAttributeGroupRef;
                if (attrGroupRef != null)
                {
                    processAttrGroupRef(attrGroupRef, processedTypes);
                }

                // if element has been added then there is no need to add it again
                if (!processedElement)
                {
                    newItems.Add(particle);
                    updateSchemaObjectReferences(particle, processedTypes);
                }
            }

            groupBase.Items.Clear();

            foreach (var item in newItems)
            {
                groupBase.Items.Add(item);
            }
        }

        /// <summary>
        /// Repoints the reference at the group now held by the main schema, then walks that group's
        /// attributes.
        /// </summary>
        void processAttrGroupRef(XmlSchemaAttributeGroupRef attrGroupRef, HashSet<XmlQualifiedName> processedTypes)
        {
            if (processed(attrGroupRef))
            {
                return;
            }

            var attrGroup = getAttrGroupByRef(attrGroupRef.RefName);
            attrGroupRef.RefName = new XmlQualifiedName(attrGroup.Name, _mainSchema.TargetNamespace);

            updateSchemaObjectReferences(attrGroup, processedTypes);
        }

        /// <summary>
        /// Repoints the reference at the group now held by the main schema, then walks that group's
        /// particle.
        /// </summary>
        void processGroupRef(XmlSchemaGroupRef groupRef, HashSet<XmlQualifiedName> processedTypes)
        {
            if (processed(groupRef))
            {
                return;
            }

            var group = getGroupByRef(groupRef.RefName);
            groupRef.RefName = new XmlQualifiedName(group.Name, _mainSchema.TargetNamespace);

            updateSchemaObjectReferences(group, processedTypes);
        }

        /// <summary>
        /// Looks in three places in order: the per-merge cache, a group already defined in the main
        /// schema with that qualified name, then the other schemas and their includes. A group
        /// found elsewhere is renamed in place with a numeric suffix, for example Common to
        /// Common0, added to the main schema and cached under the original reference name; null
        /// means it was found nowhere.
        /// </summary>
        XmlSchemaGroup getGroupByRef(XmlQualifiedName groupName)
        {
            if (_groups.ContainsKey(groupName))
            {
                return _groups[groupName];
            }

            var preExistingGroup = findGroupInMainSchema(groupName);
            if (preExistingGroup != null)
            {
                _groups[groupName] = preExistingGroup;
                return preExistingGroup;
            }

            var group = findGroup(groupName);
            if (group == null)
            {
                return null;
            }

            group.Name = getUniqueGroupName(group.Name);
            _mainSchema.Items.Add(group);
            _groups[groupName] = group;

            return group;
        }

        /// <summary>
        /// Same lookup order and renaming as getGroupByRef, applied to attribute groups.
        /// </summary>
        XmlSchemaAttributeGroup getAttrGroupByRef(XmlQualifiedName groupName)
        {
            if (_attrGroups.ContainsKey(groupName))
            {
                return _attrGroups[groupName];
            }

            var preExistingGroup = findAttrGroupInMainSchema(groupName);
            if (preExistingGroup != null)
            {
                _attrGroups[groupName] = preExistingGroup;
                return preExistingGroup;
            }

            var group = findAttrGroup(groupName);
            if (group == null)
            {
                return null;
            }

            group.Name = getUniqueAttrGroupName(group.Name);
            _mainSchema.Items.Add(group);
            _attrGroups[groupName] = group;

            return group;
        }

        XmlSchemaGroup findGroupInMainSchema(XmlQualifiedName groupName)
        {
            foreach (var item in _mainSchema.Items)
            {
                XmlSchemaGroup schemaGroup = item as XmlSchemaGroup;

                if (schemaGroup != null && schemaGroup.QualifiedName == groupName)
                {
                    return schemaGroup;
                }
            }
            return null;
        }
        XmlSchemaAttributeGroup findAttrGroupInMainSchema(XmlQualifiedName groupName)
        {
            foreach (var item in _mainSchema.Items)
            {
                XmlSchemaAttributeGroup schemaAttributeGroup = item as XmlSchemaAttributeGroup;
                if (schemaAttributeGroup != null && schemaAttributeGroup.QualifiedName == groupName)
                {
                    return schemaAttributeGroup;
                }
            }
            return null;
        }

        /// <summary>
        /// Searches every schema of the set and its includes except the main schema, returning the
        /// first group whose qualified name matches.
        /// </summary>
        XmlSchemaGroup findGroup(XmlQualifiedName groupName)
        {
            //search the rest of the schemas
            foreach (XmlSchema schema in getSchemasWithIncludes())
            {
                if (schema == _mainSchema)
                {
                    continue;
                }

                foreach (var item in schema.Items)
                {
                    XmlSchemaGroup schemaGroup = item as XmlSchemaGroup;
                    if (schemaGroup != null && schemaGroup.QualifiedName == groupName)
                    {
                        return schemaGroup;
                    }
                }
            }
            return null;
        }

        List<XmlSchema> getSchemasWithIncludes()
        {
            return getSchemasWithIncludes(_set);
        }

        /// <summary>
        /// The set's schemas with the schemas they include, each once. The step editor's merger
        /// (Tool.Classes.Helpers.SchemaMerger) uses it too.
        /// </summary>
        internal static List<XmlSchema> getSchemasWithIncludes(XmlSchemaSet set)
        {
            // Order follows the set, each schema followed depth-first by the schemas it includes;
            // only xs:include is followed, not imports or redefines, and null included schemas are
            // skipped.
            var schemas = new List<XmlSchema>();
            foreach (XmlSchema schema in set.Schemas())
            {
                addWithIncludes(schema, schemas);
            }
            return schemas;
        }

        static void addWithIncludes(XmlSchema schema, List<XmlSchema> schemas)
        {
            // The Contains check drops duplicates and also ends cycles where schemas include each
            // other.
            if (schema == null || schemas.Contains(schema))
            {
                return;
            }
            schemas.Add(schema);
            foreach (XmlSchemaObject external in schema.Includes)
            {
                var include = external as XmlSchemaInclude;
                if (include != null)
                {
                    addWithIncludes(include.Schema, schemas);
                }
            }
        }

        /// <summary>
        /// Searches every schema of the set and its includes except the main schema, returning the
        /// first attribute group whose qualified name matches.
        /// </summary>
        XmlSchemaAttributeGroup findAttrGroup(XmlQualifiedName groupName)
        {
            //search the rest of the schemas
            foreach (XmlSchema schema in getSchemasWithIncludes())
            {
                if (schema == _mainSchema)
                {
                    continue;
                }

                foreach (var item in schema.Items)
                {
                    XmlSchemaAttributeGroup schemaAttributeGroup = item as XmlSchemaAttributeGroup;
                    if (schemaAttributeGroup != null && schemaAttributeGroup.QualifiedName == groupName)
                    {
                        return schemaAttributeGroup;
                    }
                }
            }
            return null;
        }

        /// <summary>
        /// Linear search over the set's compiled global types by qualified name; null when none
        /// matches.
        /// </summary>
        XmlSchemaType findType(XmlQualifiedName qName)
        {
            foreach (var item in _set.GlobalTypes.Values)
            {
                var schemaType = item as XmlSchemaType;
                if (schemaType != null && schemaType.QualifiedName == qName)
                {
                    return schemaType;
                }
            }
            return null;
        }

        /// <summary>
        /// Linear search over the set's compiled global elements by qualified name; null when none
        /// matches.
        /// </summary>
        XmlSchemaElement findElement(XmlQualifiedName qName)
        {
            foreach (var obj in _set.GlobalElements.Values)
            {
                if (obj is XmlSchemaElement)
                {
                    var element = obj as XmlSchemaElement;

                    if (element != null && element.QualifiedName == qName)
                    {
                        return element;
                    }
                }

            }
            return null;
        }

    }
}
