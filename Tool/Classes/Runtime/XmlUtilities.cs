/*
 * Locates schema elements for web service methods, parameters and array items, and chooses the
 * .NET type an XML node should be read into. GetParameterSchemas takes the method element that
 * GetMethodInputSchemaElement returns. MergeSchemaType takes a parameter's element with its
 * payload node and may replace both the type and the node. GetArrayElementSchemaElement resolves
 * the item element for an array node. All methods are static and keep no state.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using System.Xml;
using System.Xml.Schema;

namespace Tool.Classes.Runtime
{
	public class XmlUtilities
	{
		/// <summary>
		/// Renames the document root by building a new element and cloning the root's child nodes
		/// into it. Root attributes are not carried over, and the result is the element's outer XML
		/// without any XML declaration. An empty or identical name returns the original root
		/// unchanged.
		/// </summary>
		public static string ChangeNodeName(string inputXml, string alternativeNodeName)
		{
			XmlDocument doc = new XmlDocument();
			doc.LoadXml(inputXml);

			XmlNode docroot = doc.DocumentElement;
			if ((alternativeNodeName != "")
				&& (docroot.Name != alternativeNodeName))
			{
				XmlElement newRoot = doc.CreateElement(alternativeNodeName);
				foreach (XmlNode child in docroot.ChildNodes)
				{
					newRoot.AppendChild(child.Clone());
				}
				return newRoot.OuterXml;
			}
			else
			{
				return docroot.OuterXml;
			}
		}

		/// <summary>
		/// Checks run in order and the first that applies wins. No schema keeps reportedType.
		/// XmlNode keeps it but may clean prefixes, and XElement keeps it. A named schema type
		/// whose name differs, ignoring case, from reportedType's name is looked up first among
		/// exported types, then in XmlToNetTypeMapper. An anonymous annotated type names its class
		/// in its documentation, and an anonymous choice picks by the node's first child. Example:
		/// reportedType String against xs:int, with no exported type named int, returns Int32.
		/// </summary>
		public static Type MergeSchemaType(Assembly webServiceAssembly, Type reportedType, XmlSchemaElement schemaElement, XmlNode node, out XmlNode newNode)
		{
			newNode = node;
			if (schemaElement == null)
				return reportedType;
			if (reportedType.Name == "XmlNode")
			{
				if (node != null && !string.IsNullOrEmpty(node.Prefix) && node.NamespaceURI == "http://www.allador-software.com/WebSvcCon")
				{
					// The prefix is stripped on a deep clone so the caller's node is left
					// untouched; newNode carries the cleaned copy.
					newNode = node.CloneNode(true);
					stripPrefixRecursively(newNode);
				}
			}
			else if (reportedType.Name == "XElement")
			{
			}
			else
			if (!schemaElement.ElementSchemaType.QualifiedName.IsEmpty)
			{
				// A case-insensitive match means names such as String and string count as the same
				// type, and the reported type is kept.
				if (!string.Equals(reportedType.Name, schemaElement.ElementSchemaType.QualifiedName.Name, StringComparison.CurrentCultureIgnoreCase))
				{
					foreach (Type type in webServiceAssembly.GetExportedTypes())
					{
						if (type.Name == schemaElement.ElementSchemaType.QualifiedName.Name)
							return type;
					}

					XmlToNetTypeMapper mapper = new XmlToNetTypeMapper();
					if (mapper.Contains(schemaElement.ElementSchemaType.QualifiedName))
					{
						return mapper[schemaElement.ElementSchemaType.QualifiedName];
					}
				}
			}
			else if (schemaElement.ElementSchemaType.Annotation != null)
			{
				XmlSchemaAnnotation schemaTypeAnnotations = schemaElement.ElementSchemaType.Annotation;
				if (schemaTypeAnnotations != null && schemaTypeAnnotations.Items.Count > 0)
				{
					// The class name is the inner text of the first markup node in the first
					// annotation item, cast as documentation.
					string rootTypeName = (schemaTypeAnnotations.Items[0] as XmlSchemaDocumentation).Markup[0].InnerText;
					foreach (Type type in webServiceAssembly.GetExportedTypes())
					{
						if (type.Name == rootTypeName)
							return type;
					}
				}
			}
			else if (schemaElement.ElementSchemaType is XmlSchemaComplexType && !reportedType.IsArray)
			{
				XmlSchemaGroupBase schemaItemGroup = (schemaElement.ElementSchemaType as XmlSchemaComplexType).Particle as XmlSchemaGroupBase;
				if (schemaItemGroup != null && schemaItemGroup is XmlSchemaChoice)
				{
					foreach (object item in schemaItemGroup.Items)
					{
						if (item is XmlSchemaElement)
						{
							XmlSchemaElement schemaItemElement = item as XmlSchemaElement;
							// Each choice alternative is matched against the local name of the
							// payload node's first child.
							if (schemaItemElement.Name == node.FirstChild.LocalName)
							{
								if (schemaItemElement.SchemaType != null && schemaItemElement.SchemaType.Annotation != null)
								{
									XmlSchemaAnnotation schemaTypeAnnotations = schemaItemElement.SchemaType.Annotation;
									if (schemaTypeAnnotations != null && schemaTypeAnnotations.Items.Count > 0)
									{
										string rootTypeName = (schemaTypeAnnotations.Items[0] as XmlSchemaDocumentation).Markup[0].InnerText;
										foreach (Type type in webServiceAssembly.GetExportedTypes())
										{
											if (type.Name == rootTypeName)
											{
												// On a match the caller receives the chosen child
												// instead of the wrapper node, so reading starts one
												// level down.
												newNode = node.FirstChild;
												return type;
											}
										}
									}
								}
							}
						}
					}
				}
			}

			return reportedType;
		}

		/// <summary>
		/// Attributes are not in ChildNodes, so only the prefixes of nodes in the child tree are
		/// cleared; attribute prefixes remain.
		/// </summary>
		static void stripPrefixRecursively(XmlNode newNode)
		{
			if (!string.IsNullOrEmpty(newNode.Prefix) && newNode.NamespaceURI == "http://www.allador-software.com/WebSvcCon")
				newNode.Prefix = string.Empty;
			foreach (var child in newNode.ChildNodes)
			{
				stripPrefixRecursively((XmlNode)child);
			}
		}

		/// <summary>
		/// For a choice, the item is selected by the local name of arrayNode's first child; for
		/// other groups, the first element item is returned regardless of the node. Returns null
		/// when the root is null, its type is not a complex type with a group particle, or no item
		/// matches.
		/// </summary>
		public static XmlSchemaElement GetArrayElementSchemaElement(XmlSchemaElement arrayRootElement, XmlNode arrayNode)
		{
			if (arrayRootElement != null)
			{
				XmlSchemaType methodElement = arrayRootElement.ElementSchemaType;
				if (methodElement is XmlSchemaComplexType)
				{
					XmlSchemaComplexType xct = (XmlSchemaComplexType)methodElement;
					if (xct.Particle is XmlSchemaGroupBase)
					{
						XmlSchemaGroupBase sgb = (XmlSchemaGroupBase)xct.Particle;
						if (xct.Particle is XmlSchemaChoice)
						{
							string name = arrayNode.FirstChild.LocalName;
							foreach (object item in sgb.Items)
							{
								if (item is XmlSchemaElement && (item as XmlSchemaElement).Name == name)
									return item as XmlSchemaElement;
							}
						}
						else
						{
							foreach (object item in sgb.Items)
							{
								if (item is XmlSchemaElement)
									return item as XmlSchemaElement;
							}
						}
					}

				}
			}
			return null;
		}

		/// <summary>
		/// Searches the top-level elements of every schema in set order and returns the first one
		/// named methodName. Failing that, it looks one level down, inside each element's inline
		/// complex-type sequence, which finds a method wrapped by another element.
		/// </summary>
		public static XmlSchemaElement GetMethodInputSchemaElement(XmlSchemaSet methodInputSchema, string methodName)
		{
			foreach (object s in methodInputSchema.Schemas())
			{
				XmlSchema schema = (XmlSchema)s;
				foreach (object schemaElement in schema.Items)
				{
					Console.WriteLine(schemaElement.ToString());
					if (schemaElement is XmlSchemaElement)
					{
						XmlSchemaElement methodSchemaElement = (XmlSchemaElement)schemaElement;
						if (methodSchemaElement.Name == methodName)
							return methodSchemaElement;
						XmlSchemaType methodElement = methodSchemaElement.SchemaType;
						if (methodElement is XmlSchemaComplexType)
						{
							XmlSchemaComplexType xct = (XmlSchemaComplexType)methodElement;
							if (xct.Particle is XmlSchemaSequence)
							{
								foreach (object item in (xct.Particle as XmlSchemaSequence).Items)
								{
									if (item is XmlSchemaElement)
									{
										if ((item as XmlSchemaElement).Name == methodName)
											return item as XmlSchemaElement;
									}
								}
							}
						}
					}
				}
			}
			return null;
		}

		/// <summary>
		/// Only top-level elements are compared, unlike the input lookup, which also searches
		/// inside inline sequences.
		/// </summary>
		public static XmlSchemaElement GetMethodOutputSchemaElement(XmlSchemaSet methodOutputSchema, string methodName)
		{
			foreach (object s in methodOutputSchema.Schemas())
			{
				XmlSchema schema = (XmlSchema)s;
				foreach (object schemaElement in schema.Items)
				{
					Console.WriteLine(schemaElement.ToString());
					if (schemaElement is XmlSchemaElement)
					{
						XmlSchemaElement methodSchemaElement = (XmlSchemaElement)schemaElement;
						if (methodSchemaElement.Name == methodName)
							return methodSchemaElement;
					}
				}
			}
			return null;
		}

		public static XmlNamespaceManager CreateNamespaceManager(XmlDocument doc)
		{
			XmlNamespaceManager nsmgr = new XmlNamespaceManager(doc.NameTable);
			// Binds the orbWSC prefix to the connector namespace so XPath queries on doc can use
			// orbWSC: names.
			nsmgr.AddNamespace("orbWSC", "http://www.allador-software.com/WebSvcCon");
			return nsmgr;
		}

		/// <summary>
		/// Returns one entry per element in the method's inline sequence, keyed by element name. It
		/// reads SchemaType rather than ElementSchemaType, so a method element whose type is named
		/// gives an empty result, as do a null element or a particle that is not a sequence. A
		/// repeated name makes Dictionary.Add throw ArgumentException.
		/// </summary>
		public static Dictionary<string, XmlSchemaElement> GetParameterSchemas(XmlSchemaElement methodSchemaElement)
		{
			Dictionary<string, XmlSchemaElement> parameterSchemas = new Dictionary<string, XmlSchemaElement>();
			if (methodSchemaElement != null)
			{
				XmlSchemaType methodElement = methodSchemaElement.SchemaType;
				if (methodElement is XmlSchemaComplexType)
				{
					XmlSchemaComplexType xct = (XmlSchemaComplexType)methodElement;
					if (xct.Particle is XmlSchemaSequence)
					{
						foreach (object item in (xct.Particle as XmlSchemaSequence).Items)
						{
							if (item is XmlSchemaElement)
							{
								XmlSchemaElement schemaElement = (XmlSchemaElement)item;
								parameterSchemas.Add(schemaElement.Name, schemaElement);
							}
						}
					}
				}
			}

			return parameterSchemas;
		}
	}
}
