/*
 * Converts XML to JSON and JSON back to XML with Newtonsoft's XmlNodeConverter. ToJson loads the
 * XML and validates it only when a schema set is given. It then serializes either the whole
 * document without its root, or each child of the root as one element of a JSON array. ToXml wraps
 * a top-level array under "root", escapes property names through JsonCharacterEscaper using the
 * configured replacer, and builds a document rooted at "root". On failure ToXml returns the raw
 * text inside a "root" element and sets error flags instead of throwing. Both directions pass
 * property names through the nested reader classes.
 */
namespace Tool.Parsers
{
	using solvelio;
	using solvelio.Interfaces.Parsers;
	using Newtonsoft.Json;
	using Newtonsoft.Json.Converters;
	using Newtonsoft.Json.Linq;
	using System;
	using System.Collections.Generic;
	using System.IO;
	using System.Text;
	using System.Xml;
	using System.Xml.Schema;
	using Tool.Parsers.JSON;

	public class JsonParser : IJsonParser
	{
		/// <summary>
		/// Supplies IllegalCharacterReplacer, which every escaping or unescaping reader is built
		/// with.
		/// </summary>
		private JsonParserSettings _settings;

		public JsonParser(JsonParserSettings settings)
		{
			this._settings = settings;
		}

		public JsonParser()
		{
			this._settings = new JsonParserSettings();
		}

		/// <summary>
		/// Throws when Xml is null or empty. On the non-array path ParseToJsonString also writes
		/// the JSON into the input object's Json field.
		/// </summary>
		public JsonParserData ToJson(JsonParserData data)
		{
			
			if (string.IsNullOrEmpty(data.Xml))
			{
				throw new NullReferenceException();
			}
			else
			{
				return new JsonParserData { Xml = data.Xml, Json = ParseToJsonString(data) };
			}
		}

		public JsonParserData ToXml(JsonParserData data)
		{
			if (string.IsNullOrEmpty(data.Json))
			{
				throw new NullReferenceException();
			}
			else
			{
				var isArray = false;
				var hadError = false;
				string errorMessage = null;

				// The object is created as JsonParserDataExtended, so a caller must cast it to
				// read IsPlainArray and the error flags. Parse failures are reported in these
				// flags and are not thrown.
				return new JsonParserDataExtended
				{
					Json = data.Json, 
					Xml = ParseToXmlString(data.Json, out isArray, out hadError, out errorMessage), 
					IsPlainArray = isArray, 
					ErrorWhileParsing = hadError, 
					ErrorMessage = errorMessage
				};
			}
		}

		private string ParseToJsonString(JsonParserData data)
		{
			var document = new XmlDocument();
			document.Schemas = data.XmlSchemaSet;			

			document.LoadXml(data.Xml);

			// We will just validate if we have a schema!
			if (data.XmlSchemaSet != null) {
				// Because a handler is passed, validation problems go to it instead of being
				// thrown. The handler ignores both severities, so an invalid document is still
				// converted.
				document.Validate(this.ValidationEventHandler);
			}

			if (data.IsPlainArray)
			{
				// Each child of the root element becomes one array item, so the root element's own
				// name is dropped.
				return this.ParseArrayToJsonString(document);
			}

			var jsSerializer = new JsonSerializer();			
			data.Json = JsonConvert.SerializeObject(document, new XmlNodeConverter() { OmitRootObject = true });

			// Restores the original characters in property names that were escaped on the way into
			// XML.
			return this.HandleInvalidCharactersConversionToJson(data.Json);
		}

		private void ValidationEventHandler(object sender, ValidationEventArgs e)
		{
			switch (e.Severity)
			{
				case XmlSeverityType.Error:
					break;
				case XmlSeverityType.Warning:
					break;
			}
		}

		private string ParseArrayToJsonString(XmlDocument doc)
		{
			var sb = new StringBuilder();
			sb.Append("[");
			var mainNode = doc.DocumentElement;
			var jsSerializer = new JsonSerializer();

			foreach (XmlNode child in mainNode.ChildNodes)
			{
				var serializedObject = JsonConvert.SerializeObject(child, new XmlNodeConverter() { OmitRootObject = true, WriteArrayAttribute = true });
				sb.Append(this.HandleInvalidCharactersConversionToJson(serializedObject));
				sb.Append(",");
			}

			// Length above 1 means at least one item and its trailing comma were appended; a root
			// with no children yields "[]".
			if (sb.Length > 1)
			{
				// With two children the buffer reads "[x,y,", and removing the last character
				// gives "[x,y" before the closing bracket.
				sb = sb.Remove(sb.Length - 1, 1);
			}
			sb.Append("]");
			return sb.ToString();
		}

		private string ParseToXmlString(string data, out bool isArray, out bool errorWhileParsing, out string errorMessage)
		{
			isArray = false;
			errorWhileParsing = false;
			errorMessage = string.Empty;
			XmlDocument doc = null;
			// There is a problem when an array comes as root, parse gives an error because it expects to have only one root element,
			// that's why I am adding this auxiliar root called "root"
			try
			{
				// Only the very first character is checked, so "[1,2]" becomes {"root":[1,2]}, but
				// an array preceded by whitespace is not treated as an array.
				data = this.HandleArray(data, ref isArray);

				// The next other line handles invalid characters like "<" user provided, .NET serialization tool does
				// not handle this characters that's why we have to take care of this separately.
				data = this.HandleInvalidCharactersConversionToXml(data);

				var jsSerializer = new JsonSerializer();
				// Because WriteArrayAttribute is set, elements that come from JSON arrays carry
				// Newtonsoft's json:Array attribute.
				doc = JsonConvert.DeserializeObject<XmlDocument>(data, new XmlNodeConverter() { DeserializeRootElementName = "root", WriteArrayAttribute = true });
			}
			catch (Exception ex)
			{
				errorWhileParsing = true;
				errorMessage = ex.Message;
				// Setting InnerText escapes any markup, so the text that failed, as far as it was
				// rewritten before the error, always forms valid XML. The doc argument is not
				// used.
				doc = BuildErrorXml(data, doc);
			}
			// doc is non-null here on both the success and the error path.
			return doc.OuterXml;
		}

		private static XmlDocument BuildErrorXml(string data, XmlDocument doc)
		{
			doc = new XmlDocument();
			var auxRoot = doc.CreateElement("root");
			auxRoot.InnerText = data;
			doc.AppendChild(auxRoot);
			return doc;
		}

		private string HandleArray(string data, ref bool isArray)
		{
			if (data.StartsWith("["))
			{
				isArray = true;
				return string.Concat("{\"root\":", data, "}");
			}

			return data;
		}

		private string HandleInvalidCharactersConversionToXml(string data)
		{
			// If the top level is not a JSON object, the cast leaves null and the ToString call
			// throws. ParseToXmlString catches this and reports it as a parse error.
			data = (new JsonSerializer().Deserialize(new JsonToXmlReader(new StringReader(data), this._settings.IllegalCharacterReplacer)) as JObject).ToString(Newtonsoft.Json.Formatting.None);
			return data;
		}

		private string HandleInvalidCharactersConversionToJson(string data)
		{
			var parsedJObject = new JsonSerializer().Deserialize(new XmlToJsonReader(new StringReader(data), this._settings.IllegalCharacterReplacer)) as JObject;

			// Output that is not a JSON object, for example a single value, comes back unchanged.
			if (parsedJObject != null)
			{
				data = parsedJObject.ToString(Newtonsoft.Json.Formatting.None);
			}
			return data;
		}

		internal class JsonToXmlReader : JsonTextReader
		{
			JsonCharacterEscaper _escaper;
			public JsonToXmlReader(TextReader r, string illegalCharacterReplacer)
				: base(r)
			{
				this._escaper = new JsonCharacterEscaper(illegalCharacterReplacer);
			}

			public override bool Read()
			{
				var val = base.Read();
				// After a property name is read, its token is replaced by the escaped name. Values
				// are left unchanged.
				if (this.CurrentState == State.Property)
				{
					base.SetToken(JsonToken.PropertyName, _escaper.Escape((string)this.Value));
				}
				return val;
			}
		}

		internal class XmlToJsonReader : JsonTextReader
		{
			JsonCharacterEscaper _escaper;
			public XmlToJsonReader(TextReader r, string illegalCharacterReplacer)
				: base(r)
			{
				this._escaper = new JsonCharacterEscaper(illegalCharacterReplacer);
			}

			public override bool Read()
			{
				var val = base.Read();
				if (this.CurrentState == State.Property)
				{
					// This is the inverse of JsonToXmlReader: property names are unescaped, and
					// values are left unchanged.
					base.SetToken(JsonToken.PropertyName, _escaper.Unescape((string)this.Value));
				}
				return val;
			}
		}

	}
}
