using System;
using System.Collections;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.Serialization.Json;
using System.Text;
using System.Windows.Forms;
using System.Xml;
using System.Xml.Schema;

using Lanrinex;

using iwdtl;

using solvelio;
using solvelio.Interfaces.Parsers;

namespace talridor.SchemaEditor
{
	/// <summary>
	/// Used to control the schema editor.
	/// </summary>
	internal class SchemaEditorController : ControllerBase
	{
		#region Constants

		public const int SCHEMA_INDEX = 0;
		public const int OUTPUT_XML_INDEX = 1;

		private const string DEFAULT_NAMESPACE = solvelio.CodeConstants.NSORBISWSTCFG;

		#endregion

		#region Class Variables

		VersionedCore _versionedCore;

		/// <summary>
		/// True if the schema has been validated already (includes first time loading.)
		/// </summary>
		bool _isSchemaValidated;

		bool _isSchemaValid = true;

		ImageList _exampleXmlImages;

		#endregion

		#region Class Properties

		/// <summary>
		/// Gets or sets the schema editor.
		/// </summary>
		/// <value>The schema editor.</value>
		public SchemaEditor SchemaEditor
		{
			get;
			set;
		}

		/// <summary>
		/// Gets or sets the additional schemas.
		/// </summary>
		/// <value>The additional schemas.</value>
		public List<string> AdditionalSchemas { get; set; }

		/// <summary>
		/// Gets or sets the example XML images.
		/// </summary>
		/// <value>The example XML images.</value>
		private ImageList ExampleXmlImages
		{
			get
			{
				if (_exampleXmlImages == null)
				{
					_exampleXmlImages = new ImageList();

					string[] iconResources =
					{
						"talridor.images.Icons.SchemaEditorParent.ico",
						"talridor.images.Icons.SchemaEditorElement.ico",
						"talridor.images.Icons.SchemaEditorAttribute.ico"
					};
					foreach (string resource in iconResources)
					{
						Stream imageStream = GetType().Assembly.GetManifestResourceStream(resource);
						if (imageStream != null)
						{
							Image img = Image.FromStream(imageStream);
							_exampleXmlImages.Images.Add(img);
						}
					}
				}

				return _exampleXmlImages;
			}

		}

		private VersionedCore VersionedCore
		{
			get
			{
				if (_versionedCore == null)
				{
					_versionedCore = new VersionedCore(Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location), SchemaEditor.CoreVersion);
				}
				return _versionedCore;
			}
		}

		public HttpOperation HttpOperation { get; set; }

		#endregion

		#region Class Methods

		/// <summary>
		/// Initializes a new instance of the <see cref="SchemaEditorController" /> class.
		/// </summary>
		/// <param name="schemaEditor">The schema editor.</param>
		public SchemaEditorController(SchemaEditor schemaEditor)
		{
			SchemaEditor = schemaEditor;
			AdditionalSchemas = new List<string>();

			// schema provided, so has been validated already
			if (!string.IsNullOrEmpty(schemaEditor.XmlSchema.Trim()))
			{
				_isSchemaValidated = true;
			}
		}

		/// <summary>
		/// Called when [browse schema file click].
		/// </summary>
		internal void OnBrowseSchemaFileClick()
		{
			OpenFileDialog browseDialog = SchemaEditor.openFileDialog;

			bool performRead = false;
			if (DialogResult.OK == browseDialog.ShowDialog())
			{
				// If there are additional schemas we should confirm that they want to lose them.
				if (AdditionalSchemas.Count > 0)
				{
					DialogResult result = MessageBox.Show(LanguageProvider.GetStringDefault(LanguageConstants.IDS_WSCT, LanguageConstants.IDS_WCST_SE_CLEAR_SCHEMAS_WARN, "<Performing this operation will clear any additional schemas that have been incorporated. Are you sure?>"),
						"Question", 
						MessageBoxButtons.OKCancel, 
						MessageBoxIcon.Question);
					if (DialogResult.OK == result)
					{
						performRead = true;
					}
				}
				else
				{
					performRead = true;
				}
				if (performRead)
				{
					try
					{
						// Import as string, as this will be imported into the editor control and also isused for infering when necessary.
						string fileContent = File.ReadAllText(browseDialog.FileName);

						// A file that does not parse as a schema gives null here and its text goes
						// into the editor as is, so XML or JSON can later be used for inference.
						XmlSchema schema = CreateSchema(fileContent);

						SchemaEditor.incorporateSchema.Enabled = true;
						// Clearing the additional schemas and the validated flag after the user
						// agreed keeps the list consistent with the newly loaded schema.
						ResetEditor();

						if (schema != null)
						{
							SchemaEditor.XmlSchemaSet.Add(schema);
							SchemaEditor.ShownSchema = schema;
						} else
						{
							SchemaEditor.XmlSchema = fileContent;
						}
					}
					catch (Exception)
					{
						string formatString = LanguageProvider.GetStringDefault(LanguageConstants.IDS_WSCT, LanguageConstants.IDS_WCST_SE_CANNOT_OPEN_FILE, "<The file {0} cannot be opened>");
						string captionString = LanguageProvider.GetStringDefault(LanguageConstants.IDS_WSCT, LanguageConstants.IDS_WCST_ERROR, "<Error>");

						MessageBox.Show(
							string.Format(formatString, browseDialog.FileName),
							captionString,
							MessageBoxButtons.OK,
							MessageBoxIcon.Hand);
					}
				}
			}
		}

		/// <summary>
		/// Returns null instead of throwing so the caller can treat unparsable content as sample
		/// data.
		/// </summary>
		private XmlSchema CreateSchema(string fileContent)
		{
			try
			{
				using (StringReader r = new StringReader(fileContent))
				{
					return XmlSchema.Read(r, null);
				}
			}
			catch (Exception)
			{
				return null;
			}
		}

		/// <summary>
		/// Called when [schema text key press].
		/// </summary>
		/// <param name="e">The <see cref="System.Windows.Forms.KeyPressEventArgs"/> instance containing the event data.</param>
		internal void OnKeyPress(KeyPressEventArgs e)
		{
			// If the User hits Ctrl + A it should do a select all for the text in the schema editor - not a select all for the whole form.
			if (Control.ModifierKeys == Keys.Control && e.KeyChar == 'A')
			{
				SchemaEditor.SelectAllXmlSchemaText();
				return;
			}


			// Don't try to validate if there isn't anything in the text box.
			if (string.IsNullOrEmpty(SchemaEditor.XmlSchema))
			{
				return;
			}

			// Any typed change invalidates the earlier validation, so the preview tab is blocked
			// until validated again.
			_isSchemaValidated = false;

			// just check for the zero count condition, since the next step will reset the schema set
			if (AdditionalSchemas.Count > 0)
			{
				string message = LanguageProvider.GetStringDefault(LanguageConstants.IDS_WSCT, LanguageConstants.IDS_WCST_SE_CLEAR_SCHEMAS_WARN, "<Performing this operation will clear any additional schemas that have been incorporated. Are you sure?>");
				string caption = LanguageProvider.GetStringDefault(LanguageConstants.IDS_WSCT, LanguageConstants.IDS_WCST_QUESTION, "<Question>");
				DialogResult result = MessageBox.Show(message, caption, MessageBoxButtons.OKCancel, MessageBoxIcon.Question);

				// Cancelling swallows the key press, so the text and the incorporated schemas
				// remain as they were.
				if (DialogResult.OK != result)
				{
					e.Handled = true;
					return;
				}
				else
				{
					ResetEditor();
				}
			}



		}

		/// <summary>
		/// Called when [validate schema click].
		/// </summary>
		/// <param name="quiet">if set to <c>true</c> [quiet].</param>
		/// <returns>True is schema is valid.</returns>
		internal bool OnValidateSchemaClick(bool quiet)
		{
			_isSchemaValidated = false;
			SchemaVlidationResult result = ValidateSchema(SchemaEditor.XmlSchemaSet);
			// Unknown is treated as valid so the preview tab can still be opened; only Invalid
			// blocks it.
			if (result == SchemaVlidationResult.Valid || result == SchemaVlidationResult.Unknown)
			{
				_isSchemaValidated = true;
				_isSchemaValid = true;
			}
			else
			{
				_isSchemaValidated = false;
				_isSchemaValid = false;
			}

			switch (result)
			{
				case SchemaVlidationResult.Invalid:
					{
						_isSchemaValid = false;
						// message givinig the User a general list of things that might have gone wrong.
						string message = LanguageProvider.GetStringDefault(LanguageConstants.IDS_WSCT, LanguageConstants.IDS_WCST_SE_SCHEMA_NOT_VALID, "<Provided schema is not valid>");
						string caption = LanguageProvider.GetStringDefault(LanguageConstants.IDS_WSCT, LanguageConstants.IDS_WCST_ERROR, "<Error>");
						MessageBox.Show(message, caption, MessageBoxButtons.OK, MessageBoxIcon.Hand);
					}
					break;
				case SchemaVlidationResult.Valid:
					{
						// message that schema is valid
						string message = LanguageProvider.GetStringDefault(LanguageConstants.IDS_WSCT, LanguageConstants.IDS_WCST_SE_SCHEMA_VALID, "<Schema is valid>");
						string caption = LanguageProvider.GetStringDefault(LanguageConstants.IDS_WSCT, LanguageConstants.IDS_WCST_INFORMATION, "<Information>");

						if (!quiet)
						{
							MessageBox.Show(message, caption, MessageBoxButtons.OK, MessageBoxIcon.Asterisk);
						}
					}
					break;
				case SchemaVlidationResult.Unknown:
					{
						string message = LanguageProvider.GetStringDefault(LanguageConstants.IDS_WSCT, LanguageConstants.IDS_WCST_SE_SCHEMA_REFERENCE_DETECTED, "<The schema makes references to other schemas which have not been validated. This may or may not cause problems with the data XML.>");
						string caption = LanguageProvider.GetStringDefault(LanguageConstants.IDS_WSCT, LanguageConstants.IDS_WCST_ERROR, "<Error>");

						if (!quiet)
						{
							MessageBox.Show(message, caption, MessageBoxButtons.OK, MessageBoxIcon.Exclamation);
						}
					}
					break;
			}

			// Quiet mode suppresses only the Valid and Unknown messages; the Invalid error is
			// always shown.
			return result != SchemaVlidationResult.Invalid;
		}

		/// <summary>
		/// Incorporates the schema.
		/// </summary>
		internal void OnIncorporateSchemaClick()
		{
			OpenFileDialog browseDialog = SchemaEditor.openFileDialog;
			string defaultFileFilterText = browseDialog.Filter;
			browseDialog.Filter = LanguageProvider.GetStringDefault(LanguageConstants.IDS_WSCT, 26, "XML schema files (*.xsd)|*.xsd");

			if (DialogResult.OK == browseDialog.ShowDialog())
			{
				_isSchemaValidated = false;
				try
				{
					// Import as string, as this will be imported into the editor control and also isused for infering when necessary.
					string fileContent = File.ReadAllText(browseDialog.FileName);

					// The text is recorded as an additional schema before parsing, so it stays in the
					// list even if parsing or compiling fails.
					AdditionalSchemas.Add(fileContent);

					using (StringReader r = new StringReader(fileContent))
					{
						// XmlSchema is the contents of the import file.
						XmlSchema xmlSchema = XmlSchema.Read(new StringReader(fileContent), null);
						// A schema whose target namespace already appears in the set is not added,
						// keeping one schema per namespace; it is still compiled and written out
						// with the rest.
						if (!ContainsTargetNamespace(xmlSchema))
						{
							SchemaEditor.XmlSchemaSet.Add(xmlSchema);
						}
					}
					SchemaEditor.XmlSchemaSet.Compile();
					WriteSchemaSet();
				}
				catch (Exception)
				{
					// message giving the User a general list of things that might have gone wrong.
					string message = LanguageProvider.GetStringDefault(LanguageConstants.IDS_WSCT, LanguageConstants.IDS_WCST_SE_SCHEMA_NOT_VALID, "<Provided schema is not valid>");
					string caption = LanguageProvider.GetStringDefault(LanguageConstants.IDS_WSCT, LanguageConstants.IDS_WCST_INFORMATION, "<Information>");
					MessageBox.Show(message, caption, MessageBoxButtons.OK, MessageBoxIcon.Hand);
				}
			}
			// The normal filter is restored whether or not a file was chosen or imported.
			browseDialog.Filter = defaultFileFilterText;
		}

		/// <summary>
		/// Namespaces are compared as strings, so two schemas without target namespace (both null)
		/// count as a match.
		/// </summary>
		private bool ContainsTargetNamespace(XmlSchema schema)
		{
			foreach (XmlSchema item in SchemaEditor.XmlSchemaSet.Schemas())
			{
				if (item.TargetNamespace == schema.TargetNamespace)
				{
					return true;
				}
			}
			return false;
		}

		/// <summary>
		/// Infers the schema.
		/// </summary>
		internal void OnInferSchemaClick()
		{
			string xmlContent = SchemaEditor.XmlSchema;

			// The xml could be XML or JSON.  
			bool xmlCreatedString = false;
			// Content that does not load as XML is tried as JSON; only when both fail is the error
			// shown.
			if (!ValidateXml(xmlContent))
			{
				xmlContent = TryCreateXmlFromJson(xmlContent, out xmlCreatedString);
				if (!xmlCreatedString)
				{
					string message = LanguageProvider.GetStringDefault(LanguageConstants.IDS_WSCT, LanguageConstants.IDS_WCST_SE_CANNOT_INFER_SCHEMA, "<Schema cannot be inferred from this XML/JSON.  Please either provide a file that can be used to infer a schema or provide a valid schema file.>");
					string caption = LanguageProvider.GetStringDefault(LanguageConstants.IDS_WSCT, LanguageConstants.IDS_WCST_ERROR, "<Error>");

					MessageBox.Show(message, caption, MessageBoxButtons.OK, MessageBoxIcon.Hand);
					return;
				}
			}
			else
			{
				// An XML sample marks the document as XML, as a JSON one marks it as JSON.
				SchemaEditor.SchemaInfo = new OperationSchemaInfo();
			}

			// A failed inference stores null in the editor's schema set, since InferSchemaFromXml
			// returns null after showing its error.
			SchemaEditor.XmlSchemaSet = InferSchemaFromXml(xmlContent);
		}
		/// <summary>
		/// Called when [tab index changed].
		/// </summary>
		internal void OnTabIndexChanged()
		{
			//At 0 - the schema has already been validated when schema was provided (browsed on or inferred) so there is nothing special to do.
			//At 1 -the user needs to be sure the schema has been validated..
			// the index will be 1 if the user clicks on the xml tab, BUT only if the schema tab was validated prior to that.
			if (SchemaEditor.schemaEditorTab.SelectedIndex == OUTPUT_XML_INDEX)
			{
				// The preview is built only from a validated schema; otherwise the tab switches
				// back to the schema page.
				if (!_isSchemaValidated)
				{
					SchemaEditor.schemaEditorTab.SelectedIndex = SCHEMA_INDEX;
					// infomrational message to the user, to tell them to first validate the schema.
					string message = LanguageProvider.GetStringDefault(LanguageConstants.IDS_WSCT, LanguageConstants.IDS_WCST_SE_VALIDATE_SCHEMA_FIRST, "<Please validate schema first>");
					string caption = LanguageProvider.GetStringDefault(LanguageConstants.IDS_WSCT, LanguageConstants.IDS_WCST_INFORMATION, "<Information>");
					MessageBox.Show(message, caption, MessageBoxButtons.OK, MessageBoxIcon.Asterisk);
					return;
				}

				// The preview tree is rebuilt on every switch to the preview tab, so it reflects
				// the current schema set.
				CreateSchemaPreview();
				ExpandTree();
			}
		}

		/// <summary>
		/// Called when [schema text key down].
		/// </summary>
		/// <param name="e">The <see cref="System.Windows.Forms.KeyEventArgs"/> instance containing the event data.</param>
		internal void OnKeyDown(KeyEventArgs e)
		{
			// If the User hits Ctrl + A it should do a select all for the text in the schema editor - not a select all for the whole form.
			if (e.Control && e.KeyCode == Keys.A)
			{
				SchemaEditor.SelectAllXmlSchemaText();				
			}
		}

		private void ExpandTree()
		{
			SchemaEditor.resultSchema.ExpandAll();
		}

		/// <summary>
		/// Called when [text changed].
		/// </summary>
		internal void OnTextChanged()
		{
			// Trim treats whitespace-only text as empty, keeping inference disabled.
			if (string.IsNullOrEmpty(SchemaEditor.XmlSchema.Trim()))
			{
				SchemaEditor.inferSchema.Enabled = false;
			}
			else
			{
				SchemaEditor.inferSchema.Enabled = true;
			}
		}

		/// <summary>
		/// Called when [load].
		/// </summary>
		internal void OnLoad()
		{
			SetDefaultFileOpenFilter();
			UpdateCaptions();
		}

		/// <summary>
		/// The editor's XmlSchemaSet is not touched here.
		/// </summary>
		private void ResetEditor()
		{
			_isSchemaValidated = false;
			AdditionalSchemas.Clear();
		}

		private bool ValidateXml(string xml)
		{
			bool success = true;

			XmlDocument doc = new XmlDocument();
			// Clearing the resolver stops the sample document from fetching external DTDs or
			// entities.
			doc.XmlResolver = null;
			try
			{
				doc.LoadXml(xml);
			}
			catch (XmlException)
			{
				success = false;
			}

			return success;
		}

		/// <summary>
		/// Returns Invalid when the shown schema failed to parse, when no non-abstract global
		/// element exists, or when compiling throws; otherwise Valid.
		/// </summary>
		private SchemaVlidationResult ValidateSchema(XmlSchemaSet schemaSet)
		{
			// no need to validate a schema that has issues
			if (!SchemaEditor.ShownSchemaReadSuccessfully)
			{
				_isSchemaValidated = false;
				return SchemaVlidationResult.Invalid;
			}

			bool contentFull = false;
			try
			{
				// Compiles the set if needed and throws when every global element is abstract or
				// none exist, since such a schema gives no root for the preview.
				verifyRootElementExists(schemaSet);
				contentFull = true;
			}
			catch (Exception)
			{
			}

			// no need to validate a schema that has issues
			if (!contentFull)
			{
				return SchemaVlidationResult.Invalid;
			}

			try
			{
				schemaSet.Compile();
			}
			catch (Exception)
			{
				return SchemaVlidationResult.Invalid;
			}
			return SchemaVlidationResult.Valid;
		}

		/// <summary>
		/// Compiles a standalone schema in a throwaway set first so its Elements table is filled
		/// before the root check.
		/// </summary>
		private static void verifyRootElementExists(XmlSchema xmlSchema)
		{
			// Root element not found, can't be handled, e.g. empty in or missing output component
			bool rootElementFound = false;
			ensureSchemaCompiled(xmlSchema);
			foreach (XmlSchemaElement element in xmlSchema.Elements.Values)
			{
				if (!element.IsAbstract)
				{
					rootElementFound = true;
					break;
				}
			}
                if (!rootElementFound)
                {
                        throw new Exception("Root element not found. Schema cannot be used.");
                }
        }

        private static void verifyRootElementExists(XmlSchemaSet set)
        {
                bool rootElementFound = false;
                if (!set.IsCompiled)
                {
                        set.Compile();
                }
                foreach (XmlSchemaElement element in set.GlobalElements.Values)
                {
                        if (!element.IsAbstract)
                        {
                                rootElementFound = true;
                                break;
                        }
                }
                if (!rootElementFound)
                {
                        throw new Exception("Root element not found. Schema cannot be used.");
                }
        }

        private static void ensureSchemaCompiled(XmlSchema xmlSchema)
		{
			if (!xmlSchema.IsCompiled)
			{
				XmlSchemaSet schemaSet = new XmlSchemaSet();
				schemaSet.Add(xmlSchema);
				schemaSet.Compile();
			}
		}

		/// <summary>
		/// Errors reported through this handler mark the schema as neither valid nor validated;
		/// warnings are ignored.
		/// </summary>
		private void schemaSet_ValidationEventHandler(object sender, ValidationEventArgs e)
		{
			if (e.Severity == XmlSeverityType.Error)
			{
				_isSchemaValid = false;
				_isSchemaValidated = false;
			}
		}

		/// <summary>
		/// Each pass appends to the same builder, so after the loop the editor text holds every
		/// schema of the set concatenated, and ShownSchema is the last one enumerated. An empty set
		/// leaves the editor unchanged.
		/// </summary>
		private void WriteSchemaSet()
		{
			StringBuilder encompassingSchema = new StringBuilder();
			// This walks a copy of SchemaEditor.XmlSchemaSet, the set the incorporate step compiles,
			// since the editor puts the text it is given back into that set.
			foreach (XmlSchema schema in SchemaEditor.XmlSchemaSet.Schemas().Cast<XmlSchema>().ToList())
			{
				schema.Write(new StringWriter(encompassingSchema));
				SchemaEditor.XmlSchema = encompassingSchema.ToString();
				SchemaEditor.ShownSchema = schema;
			}
		}

		private XmlSchemaSet InferSchemaFromXml(string xml)
		{
			XmlSchemaInference schemaInference = new XmlSchemaInference();
			XmlSchema schema = null;

			// The XML text is read as it stands. XmlResolver is null so no external DTD or entity
			// is fetched while reading.
			XmlTextReader xmlTextReader = new XmlTextReader(new StringReader(xml));
			xmlTextReader.XmlResolver = null;
			XmlSchemaSet schemaSet = null;
			try
			{
				schemaSet = schemaInference.InferSchema(xmlTextReader);
                // Need to verify which schema is the one based on the root of our xml;
                if (schemaSet.Count > 1)
                {
                        foreach (XmlSchema xmlSchema in schemaSet.Schemas())
                        {
                                try
                                {
                                        verifyRootElementExists(xmlSchema);
                                        return schemaSet;
                                }
                                catch (Exception)
                                {
                                }
                        }
                        // An empty message shows the plain inference error without appended
                        // details.
                        ShowInferringError("");
                        return null;
                }

                // Only a single inferred schema gets the default target namespace, and only for
                // output editors whose schema has no target namespace.
                IEnumerator enumerator = schemaSet.Schemas().GetEnumerator();
				if (enumerator.MoveNext())
				{
					schema = enumerator.Current as XmlSchema;
					AddWSCTNamespaceIfNeeded(schema);
				}
				
			}
			catch (Exception exception)
			{
				ShowInferringError(exception.Message);
				return null;
			}

			return schemaSet;
		}

        private void AddWSCTNamespaceIfNeeded(XmlSchema schema)
		{
			if (SchemaEditor.ControlSchemaType == SchemaEditor.SchemaType.Output)
			{
				if (string.IsNullOrEmpty(schema.TargetNamespace))
				{
					AddDefaultNamespace(schema);
				}
			}
		}

		private static void AddDefaultNamespace(XmlSchema schema)
		{
			// A schema that already declares a "tns" prefix is left without a target namespace
			// rather than given a second "tns" binding.
			XmlQualifiedName tns = schema.Namespaces.ToArray().FirstOrDefault(ns => ns.Name == "xmlns:tns");
			if (tns == null)
			{
				schema.TargetNamespace = DEFAULT_NAMESPACE;
				schema.Namespaces.Add("tns", DEFAULT_NAMESPACE);
			}
		}

		private static void ShowInferringError(string error)
		{
			string message = LanguageProvider.GetStringDefault(LanguageConstants.IDS_WSCT, LanguageConstants.IDS_WCST_SE_CANNOT_INFER_SCHEMA, "<Schema cannot be inferred from this XML/JSON.  Please either provide a file that can be used to infer a schema or provide a valid schema file.>");
			string caption = LanguageProvider.GetStringDefault(LanguageConstants.IDS_WSCT, LanguageConstants.IDS_WCST_ERROR, "<Error>");

			if (string.IsNullOrEmpty(error))
			{
				MessageBox.Show(message, caption, MessageBoxButtons.OK, MessageBoxIcon.Hand);
			}
			else
			{
				MessageBox.Show(string.Format("{0}{1}{2}: {3}", message, Environment.NewLine, caption, error), caption, MessageBoxButtons.OK,
					MessageBoxIcon.Hand);
			}
		}

		/// <summary>
		/// The flag starts true and is cleared on parser error or exception; when the newer parser
		/// succeeds the editor is also marked as JSON, with its plain-array setting taken from the
		/// parser.
		/// </summary>
		private string TryCreateXmlFromJson(string json, out bool xmlCreated)
		{
			xmlCreated = true;
			var xmlContent = String.Empty;

			try
			{
				// Try create the parser
				var jsonParser = VersionedCore.CreateJSONParser();

				// If the parser is not created, and error occured therefore use default parser.
				if (jsonParser == null)
				{
					// A null parser falls back to the data-contract JSON reader, which does not
					// set SchemaInfo.
					return CreateOldStyleJson(json, out xmlCreated);
				}

				// Convert jsonstring to xml using the parser
				var parserResult = jsonParser.ToXml(new JsonParserData() { Json = json });

				// Check if an error occured
				if (parserResult.ErrorWhileParsing)
				{
					xmlCreated = false;
					return string.Empty;
				}

				// Save the xml
				xmlContent = parserResult.Xml;

				SchemaEditor.SchemaInfo = new OperationSchemaInfo() { IsJson = true, IsPlainArray = parserResult.IsPlainArray };
			}
			catch (Exception)
			{
				xmlCreated = false;
			}

			return xmlContent;
		}

		private string CreateOldStyleJson(string json, out bool xmlCreated)
		{
			// This method references WCF, as it should be used whenever the newer parser isn't being used.

			var xmlContent = string.Empty;

			// JSON is encoded as UTF-8, which the reader takes. Maximum quotas lift the reader's
			// size and depth limits for large replies.
			XmlDictionaryReader reader = JsonReaderWriterFactory.CreateJsonReader(Encoding.UTF8.GetBytes(json), XmlDictionaryReaderQuotas.Max);

			try
			{
				// The first Read moves onto the root element so ReadOuterXml returns the whole
				// converted document; empty output counts as failure.
				reader.Read();
				xmlContent = reader.ReadOuterXml();
				xmlCreated = !string.IsNullOrEmpty(xmlContent);
			}
			catch (XmlException)
			{
				xmlCreated = false;
			}

			return xmlContent;
		}

		private void CreateSchemaPreview()
		{
			SchemaUtils schemaUtils = new SchemaUtils();
			string xml = schemaUtils.CreateExampleXML(SchemaEditor.XmlSchemaSet);
			BuildSchemaTreePreview(xml);
		}

		private void BuildSchemaTreePreview(string exampleXml)
		{
			TreeView schemaTreeView = SchemaEditor.resultSchema;
			schemaTreeView.Nodes.Clear();
			// Image indexes rely on the icon order: 0 parent, 1 element, 2 attribute. A missing
			// resource shifts later icons down.
			schemaTreeView.ImageList = ExampleXmlImages;

			XmlDocument doc = new XmlDocument();
			doc.LoadXml(exampleXml);

			XmlNode nodeRoot = doc.DocumentElement;

			TreeNode root = new TreeNode
			{
				Text = nodeRoot.Name,
				ImageIndex = 0,
				SelectedImageIndex = 0,
			};

			root.Nodes.AddRange(CreateChildTreeViewNodes(nodeRoot));

			schemaTreeView.Nodes.Add(root);
		}

		/// <summary>
		/// Child elements come first, then attributes, each attribute as a leaf. Text nodes also
		/// appear as children, named "#text".
		/// </summary>
		private TreeNode[] CreateChildTreeViewNodes(XmlNode rootXmlNode)
		{
			List<TreeNode> treeNodes = new List<TreeNode>();
			foreach (XmlNode childNode in rootXmlNode.ChildNodes)
			{
				TreeNode node = new TreeNode
				{
					Text = childNode.Name
				};

				// A node with any child, including a text node, gets the parent icon.
				if (childNode.ChildNodes.Count > 0)
				{
					node.ImageIndex = 0;
					node.SelectedImageIndex = 0;
				}
				else
				{
					node.ImageIndex = 1;
					node.SelectedImageIndex = 1;
				}

				node.Nodes.AddRange(CreateChildTreeViewNodes(childNode));

				treeNodes.Add(node);
			}

			foreach (XmlAttribute xmlChildNode in rootXmlNode.Attributes)
			{
				TreeNode node = new TreeNode
				{
					Text = xmlChildNode.Name,
					ImageIndex = 2,
					SelectedImageIndex = 2,
				};
				treeNodes.Add(node);
			}

			return treeNodes.ToArray();
		}

		private void SetDefaultFileOpenFilter()
		{
			try
			{
				SchemaEditor.openFileDialog.Filter = LanguageProvider.GetStringDefault(LanguageConstants.IDS_WSCT, LanguageConstants.IDS_WCST_SE_XML_XSD_FILTER, "XML files (*.xml, *.xsd) |*.xml;*.xsd");
			}
			catch (ArgumentException)
			{
				SchemaEditor.openFileDialog.Filter = "XML / Schema Files(*.xsd, *.xml) | *.xsd; *.xml | " +
													 "XML Schema files (*.xsd) | *.xsd | " +
													 "XML files(*.xml) | *.xml | " +
													 "JSON Files(*.json) | *.json | " +
													 "All files(*.*) | *.* ";
			}
		}

		private void UpdateCaptions()
		{
			SchemaEditor.browseFile.Text = LanguageProvider.GetStringDefault(LanguageConstants.IDS_WSCT, LanguageConstants.IDS_WSCT_SE_BROWSE_BTN, "<Browse to XSD, XML or JSON file>");
			SchemaEditor.sendTestMessage.Text = LanguageProvider.GetStringDefault(LanguageConstants.IDS_WSCT, LanguageConstants.IDS_WSCT_SE_SEND_TEST_BTN, "<Send test message>");
			SchemaEditor.inferSchema.Text = LanguageProvider.GetStringDefault(LanguageConstants.IDS_WSCT, LanguageConstants.IDS_WSCT_SE_INFERENCE_BTN, "<Infer schema from XML or JSON>");
			SchemaEditor.incorporateSchema.Text = LanguageProvider.GetStringDefault(LanguageConstants.IDS_WSCT, LanguageConstants.IDS_WSCT_SE_INCORPORATE_BTN, "<Incorporate another schema>");
			SchemaEditor.validateSchema.Text = LanguageProvider.GetStringDefault(LanguageConstants.IDS_WSCT, LanguageConstants.IDS_WSCT_SE_VALIDATE_BTN, "<Validate Schema>");

			// A caller-provided tip text overrides the default localized tip.
			if (string.IsNullOrEmpty(SchemaEditor.TipText))
			{
				SchemaEditor.mainTip.TipText = LanguageProvider.GetStringDefault(LanguageConstants.IDS_WSCT, LanguageConstants.IDS_WSCT_SE_MAIN_TIP, "<To make the retrieved XML or JSON data available to subsequent steps the schema needs to be known. This schema can be imported by browsing to an XSD file. Alternatively, an XML or JSON response may be imported by sending a test message to the server, browsing to an XML or JSON file, or by pasting into the box below. An XSD schema can then be inferred.>");
			}
			else
			{
				SchemaEditor.mainTip.TipText = SchemaEditor.TipText;
			}

			SchemaEditor.inferTip.TipText = LanguageProvider.GetStringDefault(LanguageConstants.IDS_WSCT, LanguageConstants.IDS_WSCT_SE_INFERENCE_TIP, "<The schema can be inferred from XML or JSON and can be manually edited.>");
			SchemaEditor.incorporateTip.TipText = LanguageProvider.GetStringDefault(LanguageConstants.IDS_WSCT, LanguageConstants.IDS_WSCT_SE_INCORPORATE_TIP, "<If the schema above references schemas in diffrent xsd files they can be incorporated.>");
			SchemaEditor.outputXmlDescription.Text = LanguageProvider.GetStringDefault(LanguageConstants.IDS_WSCT, LanguageConstants.IDS_WSCT_SE_OUTPUT_XML_DESCR, "<Based on the schema defined the following XML structure will be output from a step using this operation>");
			SchemaEditor.schemaTab.Text = LanguageProvider.GetStringDefault(LanguageConstants.IDS_WSCT,LanguageConstants.IDS_WCST_SE_SCHEMA_TAB, "<Schema>");
			SchemaEditor.outputxmlTab.Text= LanguageProvider.GetStringDefault(LanguageConstants.IDS_WSCT, LanguageConstants.IDS_WCST_SE_OUTPUTXML_TAB, "<XML Preview>");

			SchemaEditor.contentTypeGroupBox.Text = LanguageProvider.GetStringDefault(40, LanguageConstants.IDS_CONTENT_TYPE, "<Content Type:>");
		}

		#endregion
	}
}
