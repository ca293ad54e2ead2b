/*
 * Reads and writes simple name/value entries stored as appinfo markup under the top-level
 * annotations of one schema, grouped by the appinfo Source. Both the getter and the setter locate
 * the first appinfo with the given source across those annotations. The setter edits the schema
 * passed to the constructor in place.
 */
using System.Collections.Generic;
using System.Xml;
using System.Xml.Schema;

namespace solvelio
{
	public class AppInfoHelper
	{
		private XmlSchema _schema;

		public AppInfoHelper(XmlSchema schema)
		{
			_schema = schema;
		}

		/// <summary>
		/// Returns null when no appinfo has that source or it holds no element with that local
		/// name; otherwise returns the element's text.
		/// </summary>
		public string GetAppInfoValue(string source, string name)
		{
			XmlSchemaAppInfo appInfo = findExistingAppInfo(_schema, source);
			if (appInfo == null)
				return null;

			XmlElement el = findElement(appInfo.Markup, name);
			if (el == null)
				return null;

			return el.InnerText;
		}

		/// <summary>
		/// When no appinfo exists for source, adds a new annotation holding one. Updates the first
		/// element with a matching local name or appends a new one, then replaces the Markup array.
		/// Calling twice with the same source and name edits one element rather than adding a
		/// second.
		/// </summary>
		public void SetAppInfoValue(string source, string name, string value)
		{
			XmlSchemaAppInfo appInfo = findExistingAppInfo(_schema, source);

			List<XmlNode> appInfoMarkup = new List<XmlNode>();
			XmlElement el = null;

			if (appInfo == null)
			{
				XmlSchemaAnnotation annotation = new XmlSchemaAnnotation();
				_schema.Items.Add(annotation);

				appInfo = new XmlSchemaAppInfo();
				appInfo.Source = source;

				annotation.Items.Add(appInfo);
			}
			else
			{
				foreach (XmlNode node in appInfo.Markup)
				{
					XmlElement xel = node as XmlElement;
					if (xel != null && xel.LocalName == name)
					{
						el = xel;
						break;
					}
				}

				appInfoMarkup.AddRange(appInfo.Markup);
			}

			if (el == null)
			{
				// A fresh document owns the new element, which is referenced only from the Markup
				// array and is not inserted into any document tree.
				XmlDocument doc = new XmlDocument();
				el = doc.CreateElement(name);
				appInfoMarkup.Add(el);
			}

			el.InnerText = value;

			appInfo.Markup = appInfoMarkup.ToArray();
		}

		private XmlSchemaAppInfo findExistingAppInfo(XmlSchema schema, string source)
		{
			foreach (XmlSchemaAppInfo appInfo in getAppInfos())
			{
				if (appInfo != null && appInfo.Source == source)
					return appInfo;
			}

			return null;
		}

		private IEnumerable<XmlSchemaAppInfo> getAppInfos()
		{
			foreach (XmlSchemaAnnotation annotation in getAnnotations())
			{
				foreach (XmlSchemaObject obj in annotation.Items)
				{
					XmlSchemaAppInfo appInfo = obj as XmlSchemaAppInfo;
					if (appInfo != null)
					{
						yield return appInfo;
					}
				}
			}
		}

		private IEnumerable<XmlSchemaAnnotation> getAnnotations()
		{
			foreach (XmlSchemaObject obj in _schema.Items)
			{
				XmlSchemaAnnotation annotation = obj as XmlSchemaAnnotation;
				if (annotation != null)
				{
					yield return annotation;
				}
			}
		}

		private XmlElement findElement(XmlNode[] nodes, string name)
		{
			if (nodes == null)
				return null;

			foreach (XmlNode node in nodes)
			{
				XmlElement el = node as XmlElement;
				if (el != null && el.LocalName == name)
					return el;
			}

			return null;
		}
	}
}
