/*
 * Merges XML schemas into an XmlSchemaSet so that the set ends up holding only the schemas it had
 * before plus the ones explicitly added. Each merge first records the original members and the
 * added schemas. It then adds the new schemas and removes any schema that appears in Schemas()
 * without being on that record. The duplicate-aware variant skips a schema when any of its
 * top-level element, attribute or type names is already global in the target. RestoreSchemaSet
 * uses the same pruning when it rebuilds a set from schema texts.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Schema;
using System.Xml;
using System.IO;

namespace Tool.Helpers
{
    public class SchemaLoader
    {
        public static void IncorporateSchema(XmlSchemaSet targetSet, XmlSchema schema)
        {
            List<XmlSchema> schemasToIncorporate = new List<XmlSchema>();
            // Wrapping the single schema in a list sends it through the same add-and-prune path as
            // a collection.
            schemasToIncorporate.Add(schema);
            IncorporateSchemas(targetSet, schemasToIncorporate);
        }

        public static void IncorporateSchemas(XmlSchemaSet target, XmlSchemaSet source)
        {
            IncorporateSchemas(target, source.Schemas());
        }

        /// <summary>
        /// The method checks that schemas in the set to incorporate do not have their definitions in the target set.
        /// </summary>
        public static void IncorporateSchemasOmitDuplicates(XmlSchemaSet targetSet, XmlSchemaSet schemaSetToIncorporate)
        {
            List<XmlSchema> originalSchemaSet = new List<XmlSchema>();
            List<XmlSchema> schemasToRemove = new List<XmlSchema>();

            // Snapshot of the target's current members; after the adds, any schema missing from
            // this list is treated as one the set brought in itself, and it is removed.
            foreach (XmlSchema schema in targetSet.Schemas())
            {
                originalSchemaSet.Add(schema);
            }

            foreach (XmlSchema schema in schemaSetToIncorporate.Schemas())
            {
                // One clash is enough to skip the whole schema. For example, a schema defining
                // elements A and B is left out if the target already has a global element A with
                // the same qualified name.
                bool hasElement = IsElementFromSchemaInSchemaSet(targetSet, schema);

                if (!hasElement)
                {
                    originalSchemaSet.Add(schema);
                    targetSet.Add(schema);
                }
            }

            // Schemas to drop are collected here and removed in a separate loop, so the set is not
            // changed while Schemas() is being enumerated.
            foreach (XmlSchema schema in targetSet.Schemas())
            {
                if (!originalSchemaSet.Contains(schema))
                {
                    schemasToRemove.Add(schema);
                }
            }

            foreach (XmlSchema schema in schemasToRemove)
            {
                targetSet.Remove(schema);
            }
        }

        public static void IncorporateSchemas(XmlSchemaSet targetSet, System.Collections.ICollection schemasToIncorporate)
        {
            List<XmlSchema> originalSchemaSet = new List<XmlSchema>();
            List<XmlSchema> schemasToRemove = new List<XmlSchema>();

            foreach (XmlSchema schema in targetSet.Schemas())
            {
                originalSchemaSet.Add(schema);
            }

            // The caller's schemas are added in their order and recorded, so the pruning pass
            // below keeps them.
            foreach (XmlSchema schema in schemasToIncorporate)
            {
                originalSchemaSet.Add(schema);
                targetSet.Add(schema);
            }

            foreach (XmlSchema schema in targetSet.Schemas())
            {
                if (!originalSchemaSet.Contains(schema))
                {
                    schemasToRemove.Add(schema);
                }
            }

            foreach (XmlSchema schema in schemasToRemove)
            {
                targetSet.Remove(schema);
            }
        }

        /// <summary>
        /// Parses each string into a schema and adds it; an empty sequence gives an empty set. The
        /// final pass keeps only the parsed schemas.
        /// </summary>
        public static XmlSchemaSet RestoreSchemaSet(IEnumerable<string> schemaStrings)
        {
            XmlSchemaSet schemaSetRestored = new XmlSchemaSet();
            List<XmlSchema> originalSchemaSet = new List<XmlSchema>();
            List<XmlSchema> schemasToRemove;

            foreach (string schemaString in schemaStrings)
            {
                XmlSchema schema = getSchemaFromString(schemaString);
                
                schemaSetRestored.Add(schema);
                originalSchemaSet.Add(schema);
            }

            schemasToRemove = new List<XmlSchema>();
            foreach (XmlSchema schema in schemaSetRestored.Schemas())
            {
                if (!originalSchemaSet.Contains(schema))
                {
                    schemasToRemove.Add(schema);
                }
            }

            foreach (XmlSchema schema in schemasToRemove)
            {
                schemaSetRestored.Remove(schema);
            }

            return schemaSetRestored;
        }

        private static XmlSchema getSchemaFromString(string schemaString)
        {
            using (StringReader stringReader = new StringReader(schemaString))
            {
                // With a null validation handler, XmlSchema.Read throws on malformed schema text,
                // so one bad string ends RestoreSchemaSet with that exception.
                return XmlSchema.Read(stringReader, null);
            }
        }

        /// <summary>
        /// Looks only at the schema's top-level items. It returns true on the first element,
        /// attribute or type whose qualified name is already in the target's global tables, which
        /// XmlSchemaSet fills when the set is compiled.
        /// </summary>
        private static bool IsElementFromSchemaInSchemaSet(XmlSchemaSet schemaSet, XmlSchema schema)
        {
            foreach (XmlSchemaObject schemaObject in schema.Items)
            {
                if (schemaObject is XmlSchemaElement)
                {
                    XmlSchemaElement element = schemaObject as XmlSchemaElement;

                    if (schemaSet.GlobalElements.Contains(element.QualifiedName))
                    {
                        return true;
                    }
                }
                else if (schemaObject is XmlSchemaAttribute)
                {
                    XmlSchemaAttribute attribute = schemaObject as XmlSchemaAttribute;

                    if (schemaSet.GlobalAttributes.Contains(attribute.QualifiedName))
                    {
                        return true;
                    }
                }
                else if (schemaObject is XmlSchemaType)
                {
                    XmlSchemaType type = schemaObject as XmlSchemaType;

                    if (schemaSet.GlobalTypes.Contains(type.QualifiedName))
                    {
                        return true;
                    }
                }
            }
            return false;
        }

        /// <summary>
        /// Checks one qualified name against the set's global elements, then attributes, then
        /// types, and returns true if any of them holds it.
        /// </summary>
        private static bool IsSchemaObjectInSchemaSet(XmlSchemaSet schemaSet, XmlQualifiedName xmlQualifiedName)
        {
            if (schemaSet.GlobalElements.Contains(xmlQualifiedName))
            {
                return true;
            }
            if (schemaSet.GlobalAttributes.Contains(xmlQualifiedName))
            {
                return true;
            }
            if (schemaSet.GlobalTypes.Contains(xmlQualifiedName))
            {
                return true;
            }

            return false;
        }
    }
}
