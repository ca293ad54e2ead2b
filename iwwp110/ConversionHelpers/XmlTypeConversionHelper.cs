/*
 * Maps the name of a built-in XML Schema type to the CLR type that holds its values. A name
 * outside the XML Schema namespace gives null, and an unlisted name inside that namespace falls
 * back to String.
 */
namespace Tool.ConversionHelpers
{
	using System;
	using System.Xml;

	class XmlTypeConversionHelper
	{
		/// <summary>
		/// The argument must not be null because its Namespace is read at once. The namespace is
		/// compared as an exact, case-sensitive string.
		/// </summary>
		public static Type GetSimpleBuiltinType(XmlQualifiedName qualifiedName)
		{
			if (qualifiedName.Namespace == "http://www.w3.org/2001/XMLSchema")
			{
				// The switch matches names case-sensitively, so "byte" and "Byte" are separate
				// cases, and both give SByte.
				switch (qualifiedName.Name)
				{
					case "anyType":
						return Type.GetType("System.Object");
					case "anyURI":
						return Type.GetType("System.String");
					case "boolean":
						return Type.GetType("System.Boolean");
					case "byte":
						// The XML Schema byte is a signed 8-bit value, so it maps to SByte, while
						// unsignedByte below maps to Byte.
						return Type.GetType("System.SByte");
					case "date":
						return Type.GetType("System.DateTime");
					case "dateTime":
						return Type.GetType("System.DateTime");
					case "decimal":
						return Type.GetType("System.Decimal");
					case "double":
						return Type.GetType("System.Double");
					case "duration":
						return Type.GetType("System.TimeSpan");
					case "float":
						return Type.GetType("System.Single");
					case "int":
						return Type.GetType("System.Int32");
					case "integer":
						// Unlike the bounded integer names, "integer" gives String, while the
						// sign-restricted forms below give Int64.
						return Type.GetType("System.String");
					case "long":
						return Type.GetType("System.Int64");
					case "negativeInteger":
						return Type.GetType("System.Int64");
					case "nonNegativeInteger":
						return Type.GetType("System.Int64");
					case "nonPositiveInteger":
						return Type.GetType("System.Int64");
					case "positiveInteger":
						return Type.GetType("System.Int64");
					case "short":
						return Type.GetType("System.Int16");
					case "unsignedLong":
						return Type.GetType("System.UInt64");
					case "unsignedInt":
						return Type.GetType("System.UInt32");
					case "unsignedShort":
						return Type.GetType("System.UInt16");
					case "unsignedByte":
						return Type.GetType("System.Byte");
					case "string":
						return Type.GetType("System.String");
					case "Byte":
						return Type.GetType("System.SByte");
					case "base64Binary":
						return Type.GetType("System.Byte[]");
					case "QName":
						// typeof is used here because Type.GetType with a name that is not
						// assembly-qualified only searches the calling assembly and the core
						// library, and XmlQualifiedName lives in System.Xml.
						return typeof(XmlQualifiedName);
					default:
						return Type.GetType("System.String");
				}
			}
			else
			{
				// Callers must handle this null case.
				return null;
			}
		}
	}
}
