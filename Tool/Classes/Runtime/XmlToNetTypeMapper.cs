/*
 * Maps built-in XML Schema type names to the .NET types used to hold their values. A static
 * constructor fills one shared dictionary keyed by XmlQualifiedName in the XML Schema namespace.
 * Every instance reads that same table through Contains and the indexer, so creating instances is
 * cheap and the table is never changed after initialisation. Call Contains first, because the
 * indexer throws KeyNotFoundException for names it lacks.
 */
using System;
using System.Collections.Generic;
using System.Xml;

namespace Tool.Classes.Runtime
{

	public class XmlToNetTypeMapper
	{
		/// <summary>
		/// Namespace used for every key. A qualified name matches only when both its local name and
		/// this namespace match, so a type with the same local name in another namespace is not
		/// found.
		/// </summary>
		private static string _defaultNamespace;
		/// <summary>
		/// Filled once by the static constructor and only read afterwards; keys compare local name
		/// and namespace together.
		/// </summary>
		private static Dictionary<XmlQualifiedName, Type> _xmlToNetTypeMapper;


		/// <summary>
		/// Throws KeyNotFoundException for an unmapped name rather than returning null.
		/// </summary>
		public Type this[XmlQualifiedName name]
		{
			get { return _xmlToNetTypeMapper[name]; }
		}

		public bool Contains(XmlQualifiedName name)
		{
			return _xmlToNetTypeMapper.ContainsKey(name);
		}

		/// <summary>
		/// A duplicate key here would make Add throw and the type initializer fail, leaving the
		/// class unusable, so each local name may appear only once.
		/// </summary>
		static XmlToNetTypeMapper()
		{
			_defaultNamespace = "http://www.w3.org/2001/XMLSchema";

			_xmlToNetTypeMapper = new Dictionary<XmlQualifiedName, Type>();

			_xmlToNetTypeMapper.Add(new XmlQualifiedName("anyURI", _defaultNamespace), typeof(Uri));
			// Both binary encodings, base64Binary and hexBinary, map to a byte array.
			_xmlToNetTypeMapper.Add(new XmlQualifiedName("base64Binary", _defaultNamespace), typeof(Byte[]));
			_xmlToNetTypeMapper.Add(new XmlQualifiedName("boolean", _defaultNamespace), typeof(Boolean));
			// The schema byte type is signed, so it maps to SByte; unsignedByte further down maps
			// to Byte.
			_xmlToNetTypeMapper.Add(new XmlQualifiedName("byte", _defaultNamespace), typeof(SByte));
			// Date, time and the partial g-forms all map to DateTime, so a lone year, month or day
			// value is held in a full DateTime.
			_xmlToNetTypeMapper.Add(new XmlQualifiedName("date", _defaultNamespace), typeof(DateTime));
			_xmlToNetTypeMapper.Add(new XmlQualifiedName("dateTime", _defaultNamespace), typeof(DateTime));
			_xmlToNetTypeMapper.Add(new XmlQualifiedName("decimal", _defaultNamespace), typeof(Decimal));
			_xmlToNetTypeMapper.Add(new XmlQualifiedName("double", _defaultNamespace), typeof(Double));
			_xmlToNetTypeMapper.Add(new XmlQualifiedName("duration", _defaultNamespace), typeof(TimeSpan));
			// The list types ENTITIES, IDREFS and NMTOKENS map to string arrays, while their
			// single forms map to String.
			_xmlToNetTypeMapper.Add(new XmlQualifiedName("ENTITIES", _defaultNamespace), typeof(String[]));
			_xmlToNetTypeMapper.Add(new XmlQualifiedName("ENTITY", _defaultNamespace), typeof(String));
			_xmlToNetTypeMapper.Add(new XmlQualifiedName("float", _defaultNamespace), typeof(Single));
			_xmlToNetTypeMapper.Add(new XmlQualifiedName("gDay", _defaultNamespace), typeof(DateTime));
			_xmlToNetTypeMapper.Add(new XmlQualifiedName("gMonthDay", _defaultNamespace), typeof(DateTime));
			_xmlToNetTypeMapper.Add(new XmlQualifiedName("gYear", _defaultNamespace), typeof(DateTime));
			_xmlToNetTypeMapper.Add(new XmlQualifiedName("gYearMonth", _defaultNamespace), typeof(DateTime));
			_xmlToNetTypeMapper.Add(new XmlQualifiedName("hexBinary", _defaultNamespace), typeof(Byte[]));
			_xmlToNetTypeMapper.Add(new XmlQualifiedName("ID", _defaultNamespace), typeof(String));
			_xmlToNetTypeMapper.Add(new XmlQualifiedName("IDREF", _defaultNamespace), typeof(String));
			_xmlToNetTypeMapper.Add(new XmlQualifiedName("IDREFS", _defaultNamespace), typeof(String[]));
			_xmlToNetTypeMapper.Add(new XmlQualifiedName("int", _defaultNamespace), typeof(Int32));
			// integer and its sign-restricted forms map to Decimal rather than a fixed-width
			// integer, because those schema types have no size limit. int, long and short map to
			// fixed-width types.
			_xmlToNetTypeMapper.Add(new XmlQualifiedName("integer", _defaultNamespace), typeof(Decimal));
			_xmlToNetTypeMapper.Add(new XmlQualifiedName("language", _defaultNamespace), typeof(String));
			_xmlToNetTypeMapper.Add(new XmlQualifiedName("long", _defaultNamespace), typeof(Int64));
			_xmlToNetTypeMapper.Add(new XmlQualifiedName("month", _defaultNamespace), typeof(DateTime));
			_xmlToNetTypeMapper.Add(new XmlQualifiedName("Name", _defaultNamespace), typeof(String));
			_xmlToNetTypeMapper.Add(new XmlQualifiedName("NCName", _defaultNamespace), typeof(String));
			_xmlToNetTypeMapper.Add(new XmlQualifiedName("negativeInteger", _defaultNamespace), typeof(Decimal));
			_xmlToNetTypeMapper.Add(new XmlQualifiedName("NMTOKEN", _defaultNamespace), typeof(String));
			_xmlToNetTypeMapper.Add(new XmlQualifiedName("NMTOKENS", _defaultNamespace), typeof(String[]));
			_xmlToNetTypeMapper.Add(new XmlQualifiedName("nonNegativeInteger", _defaultNamespace), typeof(Decimal));
			_xmlToNetTypeMapper.Add(new XmlQualifiedName("nonPositiveInteger", _defaultNamespace), typeof(Decimal));
			_xmlToNetTypeMapper.Add(new XmlQualifiedName("normalizedString", _defaultNamespace), typeof(String));
			_xmlToNetTypeMapper.Add(new XmlQualifiedName("NOTATION", _defaultNamespace), typeof(String));
			_xmlToNetTypeMapper.Add(new XmlQualifiedName("positiveInteger", _defaultNamespace), typeof(Decimal));
			// QName values stay as XmlQualifiedName, keeping namespace and local name together.
			_xmlToNetTypeMapper.Add(new XmlQualifiedName("QName", _defaultNamespace), typeof(XmlQualifiedName));
			_xmlToNetTypeMapper.Add(new XmlQualifiedName("short", _defaultNamespace), typeof(Int16));
			_xmlToNetTypeMapper.Add(new XmlQualifiedName("string", _defaultNamespace), typeof(String));
			_xmlToNetTypeMapper.Add(new XmlQualifiedName("time", _defaultNamespace), typeof(DateTime));
			_xmlToNetTypeMapper.Add(new XmlQualifiedName("timePeriod", _defaultNamespace), typeof(DateTime));
			_xmlToNetTypeMapper.Add(new XmlQualifiedName("token", _defaultNamespace), typeof(String));
			// The unsigned schema integers map to the matching unsigned .NET types.
			_xmlToNetTypeMapper.Add(new XmlQualifiedName("unsignedByte", _defaultNamespace), typeof(Byte));
			_xmlToNetTypeMapper.Add(new XmlQualifiedName("unsignedInt", _defaultNamespace), typeof(UInt32));
			_xmlToNetTypeMapper.Add(new XmlQualifiedName("unsignedLong", _defaultNamespace), typeof(UInt64));
			_xmlToNetTypeMapper.Add(new XmlQualifiedName("unsignedShort", _defaultNamespace), typeof(UInt16));
		}
	}

}
