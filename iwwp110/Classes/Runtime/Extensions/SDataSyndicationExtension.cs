/*
 * Reads the SData payload out of an Atom entry, keeps it as namespace-free XML in XmlOutput, and
 * writes it back out later with namespaces restored. Load(IXPathNavigable) takes the etag and the
 * first payload element, flattens them with the ToLocalName pair, and then raises Loaded. WriteTo
 * emits http:httpMethod, sdata:payload and http:ifMatch from the properties the caller set. Inside
 * the payload, feeds get XmlOutput raw, and other entries are rebuilt by WriteSdata and
 * WriteXmlNode. For that rebuild, each element's namespace comes from its QualifiedNamespace
 * attribute, or from Uri when the attribute is absent. XmlOutput must be filled, by Load or by
 * direct assignment, before WriteTo can emit a payload.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Argotic.Extensions;
using System.Xml;
using System.Xml.XPath;
using Tool.Classes;
using Tool.Classes.Runtime;
using Tool.Interfaces.Runtime;

namespace Tool.Classes.Runtime.Extensions
{
	internal class SDataSyndicationExtension : ISyndicationExtension, IXmlOutput
	{
		/// <summary>
		/// These SData attribute names are copied from a source node onto the written element, in
		/// the sdata namespace, whenever the node has them.
		/// </summary>
		private string[] _sdataAttributes =
			new string[] { "key", "uri", "lookup", "uuid", "descriptor", "isDeleted", "etag" };

		private string _xmlOutput;
		private const string SCHEMA_INSTANCE = "http://www.w3.org/2001/XMLSchema-instance";
		private const string HTTP_SCHEMA_NS = "http://schemas.sage.com/sdata/http/2008/1";
		private const string HTTP_NS_PREFIX = "http";
		private const string PAYLOAD_XPATH = "sdata:payload/*";
		private const string ETAG_XPATH = "http:etag";

		/// <summary>
		/// This attribute's value gives an element's namespace URI on write; GetUri falls back to
		/// Uri when the attribute is absent.
		/// </summary>
		private const string ELEMENT_NAMESPACE_ATTRIBUTE = "QualifiedNamespace";

		public List<QualifiedName> Namespaces { get; set; }

		public string PluralResourceName { get; set; }

		/// <summary>
		/// Binds the document's default namespace, if any, to "atom", because XPath 1.0 cannot
		/// select default-namespace elements without a prefix. It also binds "sdata" and "http", so
		/// that ETAG_XPATH and PAYLOAD_XPATH resolve.
		/// </summary>
		public XmlNamespaceManager CreateNamespaceManager(XPathNavigator navigator)
		{
			XmlNamespaceManager nsmgr = null;

			if (navigator == null)
			{
				throw new ArgumentNullException("navigator");
			}

			nsmgr = new XmlNamespaceManager(navigator.NameTable);
			//
			// Allow for XPath queries against default namespace
			// 
			Dictionary<string, string> scopedNamespaces = navigator.GetNamespacesInScope(XmlNamespaceScope.ExcludeXml) as Dictionary<string, string>;

			if (scopedNamespaces.ContainsKey(string.Empty))
			{
				string defaultNamespaceUri = scopedNamespaces[string.Empty];
				nsmgr.AddNamespace("atom", defaultNamespaceUri);
			}

			nsmgr.AddNamespace(this.XmlPrefix, this.XmlNamespace);
			nsmgr.AddNamespace(HTTP_NS_PREFIX, HTTP_SCHEMA_NS);
			return nsmgr;
		}


		#region ISyndicationExtension Members

		public string Description { get { return "SDATA Extension"; } }

		public Uri Documentation { get { return null; } }

		/// <summary>
		/// Returns true when the SData URI is in scope under any prefix, or when the "sdata" prefix
		/// is bound to any URI.
		/// </summary>
		public bool ExistsInSource(XPathNavigator source)
		{
			bool containsSdataNamespace = false;

			if (source == null)
			{
				throw new ArgumentNullException("source");
			}


			// Determine if the source defines this extension's namespace URI
			Dictionary<string, string> scopedNamespaces = source.GetNamespacesInScope(XmlNamespaceScope.ExcludeXml) as Dictionary<string, string>;
			if (scopedNamespaces.ContainsValue(this.XmlNamespace))
			{
				containsSdataNamespace = true;
			}
			else
			{
				if (scopedNamespaces.ContainsKey(this.XmlPrefix))
				{
					containsSdataNamespace = true;
				}

			}

			return containsSdataNamespace;
		}

		/// <summary>
		/// we dont have control over the xml outside so we do not know whether we need 
		/// to load this extension or not.
		/// </summary>
		/// <param name="reader">the xmlreader instance</param>
		public bool Load(XmlReader reader)
		{
			// Returns true without reading from the reader.
			return true;
		}

		/// <summary>
		/// by having an extension provided for this syncer we know this extension is being used
		/// in the document.
		/// </summary>
		/// <param name="source">the xmldocument containing the whole transformation document</param>
		public bool Load(IXPathNavigable source)
		{
			bool actionResult = false;
			XPathNavigator mainNav = source.CreateNavigator();

			// The payload is parsed before Loaded is raised, so handlers already see XmlOutput and
			// PluralResourceName.
			actionResult = Load(mainNav);

			this.OnExtensionLoaded(new SyndicationExtensionLoadedEventArgs(source, this));

			return actionResult;
		}

		/// <summary>
		/// Acts only when the root's local name is "entry", compared case-insensitively; any other
		/// root returns true with nothing changed. Every path returns true, while XML parse errors
		/// propagate as exceptions.
		/// </summary>
		private bool Load(XPathNavigator navigator)
		{
			string etag = string.Empty;
			string strOuterXml = string.Empty;

			XmlDocument doc = new XmlDocument();
			doc.LoadXml(navigator.OuterXml);

			if (doc.DocumentElement.LocalName.ToLower() != "entry") //if not being used with sdata entry.
			{
				return true;
			}

			if (navigator.HasChildren)
			{
				XmlNamespaceManager nsmgr = this.CreateNamespaceManager(navigator);
				// If there is no etag element, etag stays empty and no etag attribute is added
				// below.
				XPathNavigator nav = navigator.SelectSingleNode(ETAG_XPATH, nsmgr);
				if (nav != null)
				{
					etag = nav.Value;
				}

				XPathNavigator sdataNav = navigator.SelectSingleNode(PAYLOAD_XPATH, nsmgr);
				if (sdataNav != null)
				{
					SDataPayload payload = new SDataPayload();
					payload.Load(sdataNav, nsmgr);
					this.PluralResourceName = this.GetPluralResourceName(payload);
					// Flattening comes before AddAttribute, so the etag attribute lands unprefixed
					// on the rebuilt root element.
					strOuterXml = this.ToLocalName(payload.XmlOutput);
					if (!string.IsNullOrEmpty(etag))
						this.XmlOutput = this.AddAttribute(strOuterXml, "etag", etag);
					else
						this.XmlOutput = strOuterXml;
				}

			}

			return true;
		}


		/// <summary>
		/// Uses the payload's plural name when it has one; otherwise it appends "s", so a
		/// ResourceName of "account" gives "accounts".
		/// </summary>
		private string GetPluralResourceName(SDataPayload payload)
		{
			string pluralResourceName = payload.PluralResourceName;

			if (string.IsNullOrEmpty(pluralResourceName))
			{
				pluralResourceName = string.Format("{0}s", payload.ResourceName);
			}

			return pluralResourceName;
		}

		/// <summary>
		/// Reparses the XML and appends an attribute with no namespace to the root element, then
		/// returns the new serialization.
		/// </summary>
		private string AddAttribute(string xml, string name, string value)
		{
			XmlDocument xmlDoc = new XmlDocument();
			xmlDoc.LoadXml(xml);

			XmlAttribute newAttrib = xmlDoc.CreateAttribute(name);
			newAttrib.Value = value;

			xmlDoc.DocumentElement.Attributes.Append(newAttrib);

			return xmlDoc.OuterXml;

		}

		/// <summary>
		/// Rebuilds the root and all of its descendants in a new document, using local names only,
		/// so element prefixes and namespaces are dropped. Attributes are handled by
		/// RemoveNamespaceFromAttributesUnlessWeNeedIt.
		/// </summary>
		private string ToLocalName(string xml)
		{
			XmlDocument doc = new XmlDocument();
			doc.LoadXml(xml);

			XmlDocument output = new XmlDocument();
			XmlNode newXmlNode = output.CreateElement(doc.DocumentElement.LocalName);
			this.RemoveNamespaceFromAttributesUnlessWeNeedIt((XmlElement)newXmlNode, doc.DocumentElement, output);

			foreach (XmlNode child in doc.DocumentElement.ChildNodes)
			{
				this.ToLocalName(child, newXmlNode);
			}

			output.AppendChild(newXmlNode);
			return output.OuterXml;
		}

		/// <summary>
		/// Sorts the attributes three ways. Those in the xsi namespace are collected. xmlns
		/// declarations are dropped, but the prefix bound to the xsi URI is remembered. All others
		/// are copied by local name with no namespace. For example, &lt;a xmlns:i=xsi i:nil="true"
		/// s:key="5"&gt; becomes &lt;a key="5" xmlns:i=xsi i:nil="true"&gt;, which keeps nil
		/// readable.
		/// </summary>
		private void RemoveNamespaceFromAttributesUnlessWeNeedIt(XmlElement newElement, XmlNode node, XmlDocument doc)
		{
			string nilNSAttributeName = string.Empty;
			List<XmlAttribute> xsi = new List<XmlAttribute>();

			foreach (XmlAttribute attribute in node.Attributes)
			{
				if (attribute.NamespaceURI.ToLower() == SCHEMA_INSTANCE.ToLower())
				{
					xsi.Add(attribute);
				}
				else if (attribute.Name.StartsWith("xmlns"))
				{
					if (attribute.Value.ToLower() == SCHEMA_INSTANCE.ToLower())
						nilNSAttributeName = attribute.LocalName;
				}
				else
				{
					XmlAttribute itr = doc.CreateAttribute(attribute.LocalName);
					itr.Value = attribute.Value;
					newElement.Attributes.Append(itr);
				}
			}

			// When the xsi declaration sits on an ancestor rather than on this node, the prefix of
			// the first xsi attribute is used instead. This is needed because each rebuilt element
			// carries no inherited declarations.
			if (nilNSAttributeName == string.Empty && xsi.Count > 0)
				nilNSAttributeName = xsi[0].Prefix;

			if (nilNSAttributeName != string.Empty) //restore xsi namespace
			{
				XmlAttribute namespaceAttribute = doc.CreateAttribute(string.Format("xmlns:{0}", nilNSAttributeName));
				namespaceAttribute.Value = SCHEMA_INSTANCE;

				newElement.Attributes.Append(namespaceAttribute);

				foreach (var attribute in xsi)
				{
					XmlAttribute itr = doc.CreateAttribute(nilNSAttributeName, attribute.LocalName, SCHEMA_INSTANCE);
					itr.Value = attribute.Value;
					newElement.Attributes.Append(itr);
				}
			}
		}


		/// <summary>
		/// Recursive step: creates the element in the parent's owner document, copies its text when
		/// the node is text-only, and otherwise recurses into its child nodes.
		/// </summary>
		private void ToLocalName(XmlNode child, XmlNode mainElement)
		{
			XmlElement childElement = mainElement.OwnerDocument.CreateElement(child.LocalName);
			this.RemoveNamespaceFromAttributesUnlessWeNeedIt(childElement, child, mainElement.OwnerDocument);

			if (ExtensionHelper.ContainsOnlyText(child) == false)
			{
				foreach (XmlElement itMainNode in child.ChildNodes)
				{
					this.ToLocalName(itMainNode, childElement);
				}
			}
			else if (child.InnerText != string.Empty)
			{
				childElement.InnerText = child.InnerText;
			}

			mainElement.AppendChild(childElement);
		}

		#endregion

		#region IExtensible Members

		/// <summary>
		/// Raises the Loaded event.
		/// </summary>
		/// <param name="e"></param>
		protected virtual void OnExtensionLoaded(SyndicationExtensionLoadedEventArgs e)
		{
			if (this.Loaded != null)
			{
				this.Loaded(this, e);
			}
		}

		public event EventHandler<SyndicationExtensionLoadedEventArgs> Loaded;
		public string Name
		{
			get { return "SData Syndication Extension"; }
		}

		public Version Version
		{
			get { return new Version(1, 0, 0); }
		}

		#endregion

		#region IXmlSerializable Members

		/// <summary>
		/// Writes in a fixed order: httpMethod (feeds only), then payload (when XmlOutput is
		/// non-null), then ifMatch (when IfMatchValue is non-null).
		/// </summary>
		public void WriteTo(System.Xml.XmlWriter writer)
		{
			if (writer == null)
			{
				throw new ArgumentNullException("writer");
			}

			if (this.IsFeed)
			{
				writer.WriteStartElement("httpMethod", HTTP_SCHEMA_NS);
				writer.WriteString(this.OperationType);
				writer.WriteEndElement();
			}

			if (this.XmlOutput != null)
			{
				writer.WriteStartElement("payload", this.XmlNamespace);
				if (IsFeed)
					writer.WriteRaw(this.XmlOutput);
				else
					this.WriteSdata(writer);
				writer.WriteEndElement();
			}

			if (this.IfMatchValue != null)
			{
				writer.WriteStartElement("ifMatch", HTTP_SCHEMA_NS);
				writer.WriteString(this.IfMatchValue);
				writer.WriteEndElement();
			}

		}

		private void WriteSdata(System.Xml.XmlWriter writer)
		{
			// An empty string passes WriteTo's null check and is rejected here.
			if (string.IsNullOrEmpty(XmlOutput))
			{
				throw new ArgumentNullException("XmlOutput");
			}
			XmlDocument xmlDoc = new XmlDocument();
			xmlDoc.LoadXml(XmlOutput);

			// The root is written in its resolved namespace, declared as the default, and gets a
			// fresh sdata:uuid on every call.
			string documentNs = GetUri(xmlDoc.DocumentElement);

			writer.WriteStartElement(null, xmlDoc.DocumentElement.Name, documentNs);
			writer.WriteAttributeString("xmlns", null, null, documentNs);
			writer.WriteAttributeString("uuid", XmlNamespace, Guid.NewGuid().ToString());

			foreach (XmlNode child in xmlDoc.DocumentElement.ChildNodes)
			{
				WriteXmlNode(writer, child);
			}

			writer.WriteEndElement();
		}

		/// <summary>
		/// Looks the attribute up by qualified name, which matches the unprefixed attributes that
		/// ToLocalName produced.
		/// </summary>
		bool HasAttribute(string localName, XmlNode node)
		{
			if (node.Attributes != null)
			{
				return node.Attributes[localName] != null;
			}
			return false;
		}

		/// <summary>
		/// Matches on namespace URI and local name, so xsi:nil is found whatever prefix it uses.
		/// </summary>
		XmlAttribute FindAttribute(string attributeLocalName, string namespaceUri, XmlNode node)
		{
			if (node.Attributes != null)
			{
				foreach (XmlAttribute a in node.Attributes)
				{
					if (a.NamespaceURI == namespaceUri && a.LocalName == attributeLocalName)
						return a;
				}
			}
			return null;
		}

		/// <summary>
		/// Handles three cases. A true nil is written as an empty element carrying only
		/// xsi:nil="true", so its other attributes and content are dropped. A text-only node gets
		/// its SData attributes and its text, with no uuid. Any other node declares its namespace
		/// as the default, gets a new uuid and its SData attributes, and then recurses into its
		/// children.
		/// </summary>
		private void WriteXmlNode(System.Xml.XmlWriter writer, XmlNode node)
		{
			XmlAttribute nil = FindAttribute(
				"nil", SCHEMA_INSTANCE, node);

			// The nil value may be "true", "false", "1" or "0", in any case.
			if (nil != null && XmlConvert.ToBoolean(nil.Value.ToLower()))
			{
				writer.WriteStartElement(null, node.Name, GetUri(node));
				writer.WriteAttributeString("xmlns", "xsi", null, SCHEMA_INSTANCE);
				writer.WriteAttributeString("xsi", "nil", SCHEMA_INSTANCE, "true");
				writer.WriteEndElement();
				return;
			}
			if (ExtensionHelper.ContainsOnlyText(node))
			{
				string xmlns = GetUri(node);
				writer.WriteStartElement(null, node.Name, xmlns);

				/*text nodes can contain sdata attributes, so we have to make sure they are processed*/
				foreach (string attr in _sdataAttributes)
				{
					if (HasAttribute(attr, node))
					{
						writer.WriteAttributeString(attr,
							XmlNamespace, node.Attributes[attr].Value);
					}
				}
				if (node.InnerText != null && node.InnerText != string.Empty)
					writer.WriteString(node.InnerText);
				writer.WriteEndElement();
			}
			else
			{
				string xmlns = GetUri(node);
				writer.WriteStartElement(null, node.Name, xmlns);
				// Declaring the URI as the default namespace lets the element be written
				// unprefixed.
				writer.WriteAttributeString("xmlns", null, null, xmlns);
				writer.WriteAttributeString("uuid", XmlNamespace, Guid.NewGuid().ToString());
				foreach (string attr in _sdataAttributes)
				{
					if (HasAttribute(attr, node))
					{
						writer.WriteAttributeString(attr,
							XmlNamespace, node.Attributes[attr].Value);
					}
				}

				foreach (XmlNode child in node.ChildNodes)
				{
					WriteXmlNode(writer, child);
				}
				writer.WriteEndElement();
			}
		}

		Dictionary<string, string> _nsToPrefix =
			new Dictionary<string, string>();

		private int _lastUsedPrefix = 0;
		/// <summary>
		/// The counter goes up on every call, even when the URI already has a prefix, so the
		/// numbers can skip. For example, calls for A, A, B return p1, p1, p3.
		/// </summary>
		private string GetPrefix(XmlNode node)
		{
			string ns = GetUri(node);
			_lastUsedPrefix++;
			string prefix = string.Format("p{0}", _lastUsedPrefix);
			if (_nsToPrefix.ContainsKey(ns) == false)
			{
				_nsToPrefix.Add(ns, prefix);
			}
			return _nsToPrefix[ns];
		}

		/// <summary>
		/// Returns the QualifiedNamespace attribute's value when it is present, or else Uri; either
		/// one may be null.
		/// </summary>
		private string GetUri(XmlNode node)
		{
			XmlAttribute uriAttr = node.Attributes[ELEMENT_NAMESPACE_ATTRIBUTE];
			if (uriAttr != null)
				return uriAttr.Value;

			return Uri;
		}
		/// <summary>
		/// Declares the sdata and xsi prefixes on the writer's current element, matching the
		/// namespaces that the payload writers use.
		/// </summary>
		public void WriteXmlNamespaceDeclaration(System.Xml.XmlWriter writer)
		{
			writer.WriteAttributeString("xmlns", XmlPrefix, null, XmlNamespace);
			writer.WriteAttributeString("xmlns", "xsi", null, SCHEMA_INSTANCE);
		}

		public string XmlNamespace
		{
			get { return "http://schemas.sage.com/sdata/2008/1"; }
		}

		public string XmlPrefix
		{
			get { return "sdata"; }
		}

		#endregion
		/// <summary>
		/// The fallback namespace for payload elements that have no QualifiedNamespace attribute.
		/// </summary>
		public string Uri { get; set; }
		/// <summary>
		/// Written as http:ifMatch when it is non-null.
		/// </summary>
		public string IfMatchValue { get; set; }
		/// <summary>
		/// The text of http:httpMethod, which is written only when IsFeed is true.
		/// </summary>
		public string OperationType { get; set; }
		/// <summary>
		/// Chooses between writing the raw payload with an httpMethod element (true) and the
		/// rebuilt, namespaced payload (false).
		/// </summary>
		public bool IsFeed { get; set; }
		/// <summary>
		/// Filled by Load from the entry's payload; while it is null, WriteTo writes no payload
		/// element.
		/// </summary>
		public string XmlOutput { get { return _xmlOutput; } set { _xmlOutput = value; } }
	}
}
