/*
 * Static helpers that walk an XmlSchemaSet to find base types and any-types, using type properties
 * that schema compilation fills in. A base type here is a global type that some other global type
 * derives from. Findings are recorded by adding an xs:documentation item whose text is a marker,
 * such as BASE_TYPE, ANY_TYPE or ABSTRACT, to the object's annotation. Mark is the single writer
 * and skips a marker already present, so each marking method can run again on the same set.
 * GetBaseTypes produces the name list that FindAndMarkAllBaseTypes and GetBaseTypesUsedBySchema
 * take. GetDerivedTypesFor returns a base together with its direct subtypes.
 */
using System;
using System.Xml;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Schema;

namespace Tool.Parsers
{
    public class XmlSchemaHelper
    {
        /// <summary>
        /// Types in the XML Schema namespace itself, such as xs:string, are never reported by
        /// GetBaseTypes, even when schema types derive from them.
        /// </summary>
        static string DEFAULT_NS = "http://www.w3.org/2001/XMLSchema";
        /// <summary>
        /// Recursively counts and marks with BASE_TYPE each element under obj whose type's local
        /// name is in baseTypeNames. It returns that count and lists the matched types in
        /// foundBaseTypes. The mark goes on the element, not on its type. The same parsedTypes list
        /// must be passed for the whole walk, because it is both read and grown here.
        /// </summary>
        public static int FindAndMarkAllBaseTypes(XmlSchemaObject obj, XmlSchemaSet schemaSet, List<XmlQualifiedName> baseTypeNames, List<XmlQualifiedName> parsedTypes, out List<XmlSchemaType> foundBaseTypes)
        {
            foundBaseTypes = new List<XmlSchemaType>();
            if (obj is XmlSchemaType)
                return 0; // will be added by the global element that uses that type.

            int count = 0;
            XmlQualifiedName name = null;
            XmlSchemaElement element = obj as XmlSchemaElement;
            XmlSchemaType type = obj as XmlSchemaType;
            XmlSchemaGroupBase groupBase = obj as XmlSchemaGroupBase;
            if (element != null)
            {
                name = element.SchemaTypeName;
            }
            else if (type != null)
            {
                name = type.QualifiedName;
            }

            // A sequence, choice or all contributes the sum of its children. The out list ends up
            // holding the union of what the children reported.
            if (groupBase != null)
            {
                foreach (XmlSchemaObject schemaObject in groupBase.Items)
                {
                    List<XmlSchemaType> childFound;
                    count += FindAndMarkAllBaseTypes(schemaObject, schemaSet, baseTypeNames, parsedTypes, out childFound);
                    foundBaseTypes.AddRange(childFound);
                }
                return count;
            }
            else if (name == null)
            {
                // element does not have a name, can't be the one we are looking for
                return count;
            }

            // An element with an inline type has an empty SchemaTypeName, so this global lookup
            // misses and the inline type is used instead.
            XmlSchemaType schemaType = schemaSet.GlobalTypes[name] as XmlSchemaType;
            if (schemaType == null)
            {
                if (element != null)
                {
                    schemaType = element.SchemaType;
                }
                if (schemaType == null)
                {
                    // ElementSchemaType is the type that compilation resolved for the element; it
                    // is the last fallback.
                    schemaType = element.ElementSchemaType;
                }
                else if (type != null)
                {
                    schemaType = type;
                }
            }
            if (schemaType != null)
            {
                XmlSchemaSimpleType simpleType = schemaType as XmlSchemaSimpleType;
                XmlSchemaComplexType complexType = schemaType as XmlSchemaComplexType;
                if (simpleType != null)
                {
                    // Example: with baseTypeNames holding Money and an element price of simple
                    // type Money, price gets the BASE_TYPE annotation, count becomes 1 and Money
                    // is added to foundBaseTypes.
                    if (IsBaseType(simpleType, baseTypeNames))
                    {
                        Mark(obj as XmlSchemaAnnotated, "BASE_TYPE");
                        count++;
                        foundBaseTypes.Add(simpleType);
                    }
                }
                else if (complexType != null)
                {
                    // Guards against recursive content models: a complex type is descended into at
                    // most once per shared parsedTypes list. An anonymous type has no name of its
                    // own, so it goes by its element's.
                    XmlQualifiedName parsedName = complexType.QualifiedName.IsEmpty ? element.QualifiedName : complexType.QualifiedName;
                    // Worked case: elements a and b both use complex type T, which has a content
                    // group. Walking a adds T to parsedTypes, so walking b returns 0 here, before
                    // marking, and b gets no mark even when T is a base type.
                    if (parsedTypes.Contains(parsedName))
                    {
                        return count;
                    }

                    if (IsBaseType(complexType, baseTypeNames))
                    {
                        Mark(obj as XmlSchemaAnnotated, "BASE_TYPE");
                        count++;
                        foundBaseTypes.Add(complexType);
                    }
                    // The declared particle is tried first. ContentTypeParticle holds the
                    // effective content worked out by compilation, and it covers types whose
                    // content is declared through a content model, where Particle is null.
                    XmlSchemaGroupBase g = complexType.Particle as XmlSchemaGroupBase;
                    if (g == null)
                    {
                        g = complexType.ContentTypeParticle as XmlSchemaGroupBase;
                    }

                    if (g != null)
                    {
                        // The name is recorded only when there is a group to descend into, so a
                        // complex type with no group can be examined again for later elements.
                        parsedTypes.Add(parsedName);
                        foreach (XmlSchemaObject item in g.Items)
                        {
                            if (obj is XmlSchemaElement)
                            {
                                List<XmlSchemaType> childFound;
                                // Child counts add to this one and their found types are appended,
                                // so the top call's totals cover the whole subtree.
                                count += FindAndMarkAllBaseTypes(item, schemaSet, baseTypeNames, parsedTypes, out childFound);
                                foundBaseTypes.AddRange(childFound);
                            }
                        }
                    }
                }
            }
            return count;
        }

        /// <summary>
        /// For each requested name, searches every list in types and takes the first type there
        /// with the same local name; namespaces are ignored. A type present in several lists is
        /// added once per list, and a name found in no list adds nothing. Results follow typesToAdd
        /// order, then the dictionary's order.
        /// </summary>
        public static List<XmlSchemaType> GetBaseTypesToAdd(List<XmlQualifiedName> typesToAdd, Dictionary<XmlQualifiedName, List<XmlSchemaType>> types)
        {
            var results = new List<XmlSchemaType>();
            foreach (var type in typesToAdd)
            {
                foreach (var pair in types)
                {
                    var subClass = pair.Value.FirstOrDefault(c1 => c1.Name == type.Name);
                    if (subClass != null)
                    {
                        results.Add(subClass);
                    }
                }
            }
            return results;
        }

        /// <summary>
        /// Uses the given name itself as the marker text, under the same duplicate check as the
        /// fixed markers.
        /// </summary>
        public static void SetTypeName(XmlSchemaAnnotated obj, String name)
        {
            Mark(obj, name);
        }

        public static void MarkBaseType(XmlSchemaAnnotated obj)
        {
            Mark(obj, "BASE_TYPE");
        }

        public static void MarkAnyType(XmlSchemaAnnotated obj)
        {
            Mark(obj, "ANY_TYPE");
        }

        /// <summary>
        /// Marks any-types in three places: global types named anyType or anySimpleType, global
        /// elements named any, and elements nested in the inline complex types of global elements,
        /// reached through CheckAndMark. Only inline types (SchemaType) are inspected, not types
        /// that elements reference by name.
        /// </summary>
        public static void FindAndMarkAllAnyTypes(XmlSchemaSet schemaSet)
        {
            foreach (object obj in schemaSet.GlobalTypes.Values)
            {
                XmlSchemaType type = obj as XmlSchemaType;
                if (type != null)
                {
                    if (type.Name == "anyType" || type.Name == "anySimpleType")
                    {
                        Mark(type, "ANY_TYPE");
                    }
                }
            }

            foreach (object obj in schemaSet.GlobalElements.Values)
            {
                XmlSchemaElement element = obj as XmlSchemaElement;
                if (element != null)
                {
                    if (element.Name == "any")
                    {
                        Mark(element, "ANY_TYPE");
                        // An element named any is marked itself, and its content is not inspected.
                        continue;
                    }

                    XmlSchemaType schemaType = element.SchemaType;
                    XmlSchemaComplexType complexType = schemaType as XmlSchemaComplexType;
                    XmlSchemaSimpleType simpleType = schemaType as XmlSchemaSimpleType;
                    if (complexType != null)
                    {
                        XmlSchemaGroupBase g = complexType.Particle as XmlSchemaGroupBase;
                        if (g == null)
                        {
                            g = complexType.ContentTypeParticle as XmlSchemaGroupBase;
                        }
                        if (g != null)
                        {
                            foreach (XmlSchemaObject item in g.Items)
                            {
                                CheckAndMark(item);
                            }
                        }
                    }
                    else if (simpleType != null)
                    {
                        if (simpleType.Name == "anySimpleType" || simpleType.Name == "anyType")
                        {
                            Mark(simpleType, "ANY_TYPE");
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Recurses through inline complex types only, following element nesting. A matching simple
        /// type ends that branch, and non-element items such as nested sequences are passed over.
        /// </summary>
        private static void CheckAndMark(XmlSchemaObject obj)
        {
            XmlSchemaElement element = obj as XmlSchemaElement;
            if (element != null)
            {
                if (element.SchemaType is XmlSchemaSimpleType)
                {
                    XmlSchemaSimpleType type = element.SchemaType as XmlSchemaSimpleType;

                    if (type.Name == "anyType" || type.Name == "anySimpleType")
                    {
                        Mark(type, "ANY_TYPE");
                        return;
                    }
                }
                else if (element.SchemaType is XmlSchemaComplexType)
                {
                    XmlSchemaComplexType type = element.SchemaType as XmlSchemaComplexType;
                    XmlSchemaGroupBase g = type.Particle as XmlSchemaGroupBase;
                    if (g == null)
                    {
                        g = type.ContentTypeParticle as XmlSchemaGroupBase;
                    }
                    if (g != null)
                    {
                        foreach (XmlSchemaObject item in g.Items)
                        {
                            CheckAndMark(item);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// The marker is a documentation item holding a single text node. When the object has no
        /// annotation, a new one is created and attached; otherwise the item is appended to the
        /// existing annotation, unless that annotation already holds the same text. This keeps
        /// repeated calls from stacking duplicates.
        /// </summary>
        private static void Mark(XmlSchemaAnnotated element, String textToMark)
        {
            XmlSchemaAnnotation annotation = new XmlSchemaAnnotation();
            XmlSchemaDocumentation documentation = new XmlSchemaDocumentation();
            documentation.Markup = TextToNode(textToMark);
            if (!ContainsAnnotationItem(textToMark, element.Annotation))
            {
                if (element.Annotation != null)
                {
                    element.Annotation.Items.Add(documentation);
                }
                else
                {
                    annotation.Items.Add(documentation);
                    element.Annotation = annotation;
                }
            }
        }
        private static bool ContainsAnnotationItem(string textToMark, XmlSchemaAnnotation annotation)
        {
            if (annotation != null)
            {
                foreach (XmlSchemaObject item in annotation.Items)
                {
                    // Compares the first markup node's text only, and skips documentation items
                    // with no markup nodes.
                    if (item is XmlSchemaDocumentation && (item as XmlSchemaDocumentation).Markup != null && (item as XmlSchemaDocumentation).Markup.Length > 0 && ((item as XmlSchemaDocumentation).Markup[0].InnerText == textToMark))
                    {
                        return true;
                    }
                }
            }
            return false;
        }

        private static bool IsBaseType(XmlSchemaType type, List<XmlQualifiedName> baseTypeNames)
        {
            // Matches on local name only, so tns:Item and other:Item count as the same type.
            return baseTypeNames.FirstOrDefault(t1 => t1.Name == type.Name) != null;
        }

        private static bool IsBaseType(XmlQualifiedName typeName, List<XmlQualifiedName> baseTypeNames)
        {
            // This overload compares the full qualified name, namespace included.
            return baseTypeNames.FirstOrDefault(t1 => t1 == typeName) != null;
        }

        private static XmlNode[] TextToNode(String text)
        {
            // A text node needs an owner document, so a throwaway document is created for each
            // mark.
            XmlDocument doc = new XmlDocument();
            return new XmlNode[] { doc.CreateTextNode(text) };
        }

        /// <summary>
        /// Lists each global type that is the direct base of at least one other global type, once
        /// each, in GlobalTypes order. Example: if Car and Bike both derive from Vehicle, Vehicle
        /// is listed once; a type that nothing derives from is not listed. Every pair of types is
        /// compared, so the cost grows with the square of the type count.
        /// </summary>
        public static List<XmlQualifiedName> GetBaseTypes(XmlSchemaSet schemaSet)
        {
            List<XmlQualifiedName> results = new List<XmlQualifiedName>();
            foreach (System.Collections.DictionaryEntry pair in schemaSet.GlobalTypes)
            {
                XmlSchemaType type = pair.Value as XmlSchemaType;
                foreach (System.Collections.DictionaryEntry pair1 in schemaSet.GlobalTypes)
                {
                    XmlSchemaType type1 = pair1.Value as XmlSchemaType;
                    if (type1.BaseXmlSchemaType != null && type1.BaseXmlSchemaType == type)
                    {
                        if (type.QualifiedName.Namespace != DEFAULT_NS)
                        {
                            if (!results.Contains(type.QualifiedName))
                            {
                                results.Add(type.QualifiedName);
                            }
                        }
                    }
                }
            }

            return results;
        }

        /// <summary>
        /// Keeps each name in currentBaseTypes that this schema uses. A name stays if the base or
        /// any direct subtype is a simple type. It also stays if a complex type at the top level of
        /// schema shares its local name with the base or one of its subtypes. Example: if schema
        /// declares complex type Circle and the set has Circle deriving from Shape, Shape is kept.
        /// Passing names are added once each, in input order.
        /// </summary>
        public static List<XmlQualifiedName> GetBaseTypesUsedBySchema(XmlSchemaSet schemaSet, XmlSchema schema, List<XmlQualifiedName> currentBaseTypes)
        {
            List<XmlQualifiedName> results = new List<XmlQualifiedName>();
            bool found = false;

            foreach (XmlQualifiedName name in currentBaseTypes)
            {
                found = false;
                List<XmlSchemaType> derivedFromCurrent = GetDerivedTypesFor(name, schemaSet);
                foreach (XmlSchemaType derivedType in derivedFromCurrent)
                {
                    // GetDerivedTypesFor includes the base itself, so a simple base type passes
                    // here too.
                    if (derivedType is XmlSchemaSimpleType)
                    {
                        results.Add(name);
                        found = true;
                        break;
                    }
                }
                if (found)
                {
                    continue;
                }

                foreach (XmlSchemaObject obj in schema.Items)
                {
                    if (obj is XmlSchemaComplexType)
                    {
                        XmlSchemaComplexType complexType = obj as XmlSchemaComplexType;
                        if (complexType.QualifiedName.Name == name.Name)
                        {
                            results.Add(name);
                            // A match on the base's own name ends the scan of schema items for
                            // this name.
                            break;
                        }

                        foreach (XmlSchemaType type in derivedFromCurrent)
                        {
                            if (complexType.QualifiedName.Name == type.QualifiedName.Name)
                            {
                                results.Add(name);
                                found = true;
                                break;
                            }
                        }

                        if (found)
                        {
                            break;
                        }
                    }
                }
            }
            return results;
        }

        /// <summary>
        /// Returns the global types whose immediate base is the named type, followed by the named
        /// type itself; grandchildren are not included. Example: with Car deriving from Vehicle and
        /// SportsCar from Car, GetDerivedTypesFor(Vehicle) gives [Car, Vehicle].
        /// </summary>
        public static List<XmlSchemaType> GetDerivedTypesFor(XmlQualifiedName baseTypeName, XmlSchemaSet schemaSet)
        {
            List<XmlSchemaType> results = new List<XmlSchemaType>();
            XmlSchemaType baseType = schemaSet.GlobalTypes[baseTypeName] as XmlSchemaType;
            foreach (System.Collections.DictionaryEntry pair in schemaSet.GlobalTypes)
            {
                XmlSchemaType type = pair.Value as XmlSchemaType;
                if (type.BaseXmlSchemaType == baseType && !results.Contains(type))
                {
                    results.Add(type);
                }
            }

            results.Add(baseType);
            return results;
        }

        internal static void MarkAsAbstract(XmlSchemaAnnotated element)
        {
            // Uses the same duplicate check as every other marker, so marking twice leaves one
            // ABSTRACT item.
            Mark(element, "ABSTRACT");
        }

        /// <summary>
        /// From each list, picks the type whose local name equals the key's local name, taking the
        /// first if several match; an entry without such a type adds nothing. For a list shaped
        /// like GetDerivedTypesFor's output and keyed by its base name, this picks the base type.
        /// </summary>
        internal static List<XmlSchemaType> GetMainBaseTypes(Dictionary<XmlQualifiedName, List<XmlSchemaType>> allDerivedTypes)
        {
            var results = new List<XmlSchemaType>();
            foreach (var typePair in allDerivedTypes)
            {
                var schemaObject = typePair.Value.FirstOrDefault(c1 => c1.Name == typePair.Key.Name);
                if (schemaObject != null)
                {
                    results.Add(schemaObject);
                }
            }

            return results;
        }
    }
}
