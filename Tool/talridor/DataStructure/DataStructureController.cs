/*
 * Keeps a tree editor of Node and Element items in step with an XSD schema string, and checks item
 * names and properties as the user edits. On import, the schema is read and SchemaUtils builds a
 * sample XML document from it, which is then turned into tree items. When that conversion fails,
 * the schema is compiled and kept verbatim in _customSchema instead. On export, the tree is
 * written as sample XML and a schema is inferred from it. The NodeAttr marker attributes then
 * become documentation annotations, and occurrence, type, length and pattern details are patched
 * in from the tree before the result is compiled. While _customSchema is non-empty, export returns
 * it unchanged.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Text;
using System.Windows.Forms;
using System.Xml;
using System.Xml.Schema;
using talridor.SchemaEditor;

namespace talridor.DataStructure
{
  internal class DataStructureController : ControllerBase
  {
    /// <summary>
    /// Holds an imported schema that could not be turned into tree items; while it is non-empty,
    /// GenerateXmlSchema returns it verbatim. It is set by the fallback in CreateTreeFromSchema and
    /// cleared by a successful import and by OnClearClicked.
    /// </summary>
    private string _customSchema;

    /// <summary>
    /// Wrapped around a Format attribute value in CreateElement; on export, GetFormatRestriction
    /// strips one leading and one trailing character again.
    /// </summary>
    private const string REGEX_BEGIN_CHAR = "^";
    private const string REGEX_END_CHAR = "$";

    private DataStructure Control { get; set; }

    /// <summary>
    /// Captions for the property grid, filled by UpdateUserInterfaceTexts during OnLoad and empty
    /// until then.
    /// </summary>
    private string _elementLabel = string.Empty;
    private string _nodeLabel = string.Empty;
    public DataStructureController(DataStructure control)
    {
      Control = control;
    }

    /// <summary>
    /// Resets only the caption, the custom-schema view flag and _customSchema; the tree items
    /// themselves stay as they are.
    /// </summary>
    internal void OnClearClicked()
    {
      Control.structureDesc.Text = LanguageProvider.GetStringDefault(
        LanguageConstants.IDS_WSCT,
        LanguageConstants.IDS_WSCT_DS_STRUCTURE,
        "<Structure:>");
      Control.schemaTreeView.CustomSchemaView = false;
      _customSchema = string.Empty;
    }
    /// <summary>
    /// Validates whatever the grid shows, with messages on; an object that is neither an Element
    /// nor a Node, such as the plain root TreeNode, is not checked.
    /// </summary>
    internal void OnPropertyGridValidating()
    {
      if (Control.dynamicPropertyGrid.SelectedObject is Element)
      {
        ValidateElement((Element)Control.dynamicPropertyGrid.SelectedObject, false);
      }
      else if (Control.dynamicPropertyGrid.SelectedObject is Node)
      {
        ValidateNode((Node)Control.dynamicPropertyGrid.SelectedObject, false);
      }
    }
    internal void OnAfterAddNode(TreeViewEventArgs e)
    {

      // Focuses the grid and selects the first entry in the group of the selected grid entry, so
      // editing of a freshly added item starts at its first property.
      Control.dynamicPropertyGrid.Select();
      if (Control.dynamicPropertyGrid.SelectedGridItem != null &&
        Control.dynamicPropertyGrid.SelectedGridItem.Parent.GridItems[0] != null)
      {
        Control.dynamicPropertyGrid.SelectedGridItem.Parent.GridItems[0].Select();
      }

      // A new item can turn a sibling's name into a duplicate, so the whole tree is rechecked and
      // every check mark refreshed.
      RevalidateNodes(Control.schemaTreeView.Nodes);
    }
    internal void OnAfterDeleteNode(TreeViewEventArgs e)
    {
      // Removing an item can end a duplicate-name clash among its former siblings, so all check
      // marks are recomputed.
      RevalidateNodes(Control.schemaTreeView.Nodes);
    }

    internal void OnAfterSelectNode(TreeViewEventArgs e)
    {
      // A null node empties both the grid and its caption.
      if (e.Node == null)
      {
        Control.dynamicPropertyGrid.SelectedObject = null;
        Control.elementPropertiesDesc.Text = string.Empty;
        return;
      }
      Control.dynamicPropertyGrid.SelectedObject = e.Node;
      // Anything that is not a Node, including the plain root TreeNode, gets the element caption.
      if (e.Node is Node)
      {
        Control.elementPropertiesDesc.Text = _nodeLabel;
      }
      else
      {
        Control.elementPropertiesDesc.Text = _elementLabel;
      }
    }
    internal void OnLoad()
    {
      // Loads the captions that OnAfterSelectNode uses before the tree is built.
      UpdateUserInterfaceTexts();

      Control.schemaTreeView.Nodes.Clear();

      // Without a schema, the tree view builds its own default tree; otherwise the schema is
      // imported. Unlike SetSchema, this method does not catch exceptions from
      // CreateTreeFromSchema, so they reach the caller.
      if (string.IsNullOrEmpty(Control.XmlSchema))
      {
        Control.schemaTreeView.RebuildTree();
      }
      else
      {
        CreateTreeFromSchema(Control.XmlSchema);
      }

      Control.schemaTreeView.ExpandAll();
      Control.schemaTreeView.Select();
    }

    internal void OnEditNode(TreeViewEventArgs e)
    {
      Control.dynamicPropertyGrid.Select();
    }

    internal string GetSchema()
    {
      // Any failure in generation or compilation ends in error message 92 and an empty string.
      string schema = string.Empty;
      try
      {
        // An empty tree yields an empty string rather than a schema, unless a custom schema is kept.
        if (Control.schemaTreeView.Nodes.Count > 0 || !string.IsNullOrEmpty(_customSchema))
        {
          schema = GenerateXmlSchema();
        }
      }
      catch (Exception)
      {
        ShowErrorMessage(92, "<The created schema is invalid>");
      }
      return schema;
    }

    internal void SetSchema(string value)
    {
      try
      {
        // A null or empty value leaves the tree and _customSchema untouched.
        if (!string.IsNullOrEmpty(value))
        {
          try
          {
            CreateTreeFromSchema(value);
            // CreateTreeFromSchema sets _customSchema only when its fallback kept the raw schema.
            // Its state therefore chooses between the normal structure caption and the
            // custom-schema caption and view.
            if (string.IsNullOrEmpty(_customSchema))
            {
              Control.structureDesc.Text = LanguageProvider.GetStringDefault(
                LanguageConstants.IDS_WSCT,
                LanguageConstants.IDS_WSCT_DS_STRUCTURE,
                "<Structure:>");
              Control.schemaTreeView.CustomSchemaView = false;
            }
            else
            {
              string message = LanguageProvider.GetStringDefault(
                LanguageConstants.IDS_WSCT,
                LanguageConstants.IDS_WSCT_DS_CUSTOM_SCHEMA_IMPORTED,
                "<Custom XML schema imported>");
              Control.structureDesc.Text = message;
              Control.schemaTreeView.CustomSchemaView = true;
            }
          }
          catch (ExampleXMLCreationException e)
          {
            // This branch means sample XML could not be generated, and the caught exception's
            // message is shown under an import-failed caption. Any other failure, such as a schema
            // that does not parse or does not compile, gives message 91.
            string message = LanguageProvider.GetStringDefault(
              LanguageConstants.IDS_WSCT,
              LanguageConstants.IDS_WSCT_DS_CUSTOM_SCHEMA_IMPORT_FAILED,
              "<Custom XML Schema import failed>");
            MessageBox.Show(e.Message, message);

          }
          catch (Exception)
          {
            ShowErrorMessage(91, "<The provided schema is invalid>");
          }
        }

      }
      catch (Exception)
      {
        // Reached by exceptions raised inside the inner handlers themselves.
        ShowErrorMessage(91, "<The provided schema is invalid>");
      }
    }

    internal void CreateTreeFromSchema(string value)
    {
      if (!string.IsNullOrEmpty(value))
      {
        // Parse errors throw here, outside the wrapping below, so they reach the caller as
        // ordinary exceptions rather than as ExampleXMLCreationException.
        XmlSchema infer = XmlSchema.Read(new StringReader(value), null);

        string xml;
        try
        {
          XmlSchemaSet c = new XmlSchemaSet();
          c.Add(infer);
          xml = new SchemaUtils().CreateExampleXML(c);

        }
        catch (Exception e)
        {
          // The wrapping lets SetSchema tell a failed sample generation apart from a schema that
          // cannot be parsed or compiled.
          throw new ExampleXMLCreationException(e);
        }
        try
        {
          // CreateElement and CreateNode need Type and Required attributes that parse. A sample
          // without them throws, and the schema is then compiled and kept verbatim instead.
          // CreateTreeFromXml adds the root only after building all children, so a failure while
          // building leaves the tree empty.
          CreateTreeFromXml(xml);
          _customSchema = string.Empty;
        }
        catch (Exception)
        {
          XmlSchema valid = XmlSchema.Read(new StringReader(value), null);
          XmlSchemaSet validSet = new XmlSchemaSet();
          validSet.Add(valid);
          // Compile throws for an invalid schema, so only a schema that compiles is assigned to
          // _customSchema. If it throws, the earlier _customSchema stays and the exception reaches
          // the caller.
          validSet.Compile();
          _customSchema = value;
          // No tree item stands for a custom schema, so the grid and its caption are emptied.
          Control.dynamicPropertyGrid.SelectedObject = null;
          Control.elementPropertiesDesc.Text = string.Empty;
        }
        // After the fallback above the tree may hold no node.
        if (Control.schemaTreeView.Nodes.Count > 0)
        {
          Control.schemaTreeView.SelectedNode = Control.schemaTreeView.Nodes[0];
        }
        // Refreshes the check marks of the newly built items.
        RevalidateNodes(Control.schemaTreeView.Nodes);
        Control.schemaTreeView.ExpandAll();

      }
    }
    /// <summary>
    /// The caption comes from the parent form's text; resourceId picks the localized message and
    /// defaultMessage is its fallback.
    /// </summary>
    internal void ShowErrorMessage(uint resourceId, string defaultMessage)
    {
      MessageBox.Show(
        LanguageProvider.GetStringDefault(
          LanguageConstants.IDS_WSCT, resourceId,
          defaultMessage),
        Control.Parent.Text,
        MessageBoxButtons.OK,
        MessageBoxIcon.Error);
    }

    /// <summary>
    /// Checks a Node in three stages, stopping at the first failure: the name is non-empty, the
    /// name is unique among its siblings, and the name is a legal XML name. suppressMessage turns
    /// off the message boxes, as RevalidateNodes does for its silent pass.
    /// </summary>
    private bool ValidateNode(Node node, bool suppressMessage)
    {
      if (node.Name == "")
      {
        if (!suppressMessage)
        {

          MessageBox.Show(
            LanguageProvider.GetStringDefault(LanguageConstants.IDS_WSCT, LanguageConstants.IDS_WSCT_DS_MSGEMPTYNODENAME, "<Node name cannot be empty>"),
            Control.Parent.Text,
            MessageBoxButtons.OK,
            MessageBoxIcon.Asterisk);
        }
        return false;
      }

      TreeNode parent = node.Parent;
      // The item itself is among its parent's children, so the first match is allowed and a second
      // match means a duplicate. With siblings A, B, A, checking either A finds two matches and
      // fails.
      int count = 0;

      foreach (TreeNode sibling in parent.Nodes)
      {
        if (sibling.Name == node.Name)
        {
          if (count == 0)
          {
            count++;
          }
          else
          {
            if (!suppressMessage)
            {

              MessageBox.Show(
                LanguageProvider.GetStringDefault(LanguageConstants.IDS_WSCT, LanguageConstants.IDS_WSCT_DS_MSGREPEATEDNODENAME, "<The name of this item must be unique>"),
                Control.Parent.Text,
                MessageBoxButtons.OK,
                MessageBoxIcon.Asterisk);
            }
            return false;
          }
        }
      }

      if (!ValidXmlNodeName(node.Name))
      {
        if (!suppressMessage)
        {
          MessageBox.Show(
            LanguageProvider.GetStringDefault(
              LanguageConstants.IDS_WSCT,
              LanguageConstants.IDS_WSCT_DS_MSGINVALIDNODENAME,
              "<Node name must follow XML naming rules>"),
           Control.Parent.Text,
           MessageBoxButtons.OK,
           MessageBoxIcon.Asterisk);
        }
        return false;
      }
      return true;
    }

    /// <summary>
    /// Runs the same three checks as ValidateNode, then a Length check and a Format check whose
    /// rule depends on whether Type is a time type.
    /// </summary>
    private bool ValidateElement(Element element, bool suppressMessage)
    {
      if (element.Name == "")
      {
        if (!suppressMessage)
        {
          MessageBox.Show(
            LanguageProvider.GetStringDefault(LanguageConstants.IDS_WSCT, LanguageConstants.IDS_WSCT_DS_MSGEMPTYELEMENT,"<Element name cannot be empty>"),
            Control.Parent.Text,
            MessageBoxButtons.OK,
            MessageBoxIcon.Asterisk);
        }
        return false;
      }

      TreeNode parent = element.Parent;
      int count = 0;

      foreach (TreeNode sibling in parent.Nodes)
      {
        if (sibling.Name == element.Name )
        {
          if (count == 0)
          {
            count++;
          }
          else
          {
            if (!suppressMessage)
            {

              MessageBox.Show(
                LanguageProvider.GetStringDefault(
                  LanguageConstants.IDS_WSCT, LanguageConstants.IDS_WSCT_DS_MSGREPEATEDNODENAME,
                  "<The name of this item must be unique>"),
                Control.Parent.Text,
                MessageBoxButtons.OK,
                MessageBoxIcon.Asterisk);
            }
            return false;
          }
        }
      }

      if (!ValidXmlNodeName(element.Name))
      {
        if (!suppressMessage)
        {
          MessageBox.Show(
            LanguageProvider.GetStringDefault(
              LanguageConstants.IDS_WSCT,
              LanguageConstants.IDS_WSCT_DS_MSGINVALIDELEMENTNAME,
              "<Element name doesn't follow XML naming rules>"),
            Control.Parent.Text,
            MessageBoxButtons.OK,
            MessageBoxIcon.Asterisk);
        }
        return false;
      }
      if (!ValidateLength(element.Length, suppressMessage))
      {
        return false;
      }

      if (!ValidateFormat(element.Format, FormatUtils.IsTimeType(element.Type), suppressMessage))
      {
        return false;
      }
      return true;
    }

    /// <summary>
    /// Fails on a null or empty Format. For time types it also fails while Format still holds the
    /// please-select placeholder, which Element's Type setter assigns when the type switches to a
    /// time type.
    /// </summary>
    private bool ValidateFormat(string format, bool isDateType, bool suppressMessage)
    {
      if (format == null ||
          format.Length == 0 ||
          (isDateType && (format == FormatUtils.defaultPleaseSelect || format == FormatUtils.PleaseSelectValue())))
      {
        if (!suppressMessage)
        {
          MessageBox.Show(
            LanguageProvider.GetStringDefault(LanguageConstants.IDS_WSCT, LanguageConstants.IDS_WSCT_DS_MSGEMPTYFORMAT, "<The Format property cannot be empty>"),
            Control.Parent.Text,
            MessageBoxButtons.OK,
            MessageBoxIcon.Asterisk);
        }
        return false;
      }
      return true;
    }

    private bool ValidateLength(int? len, bool suppressMessage)
    {
      // No Length means no maxLength restriction and counts as valid; a set Length must be
      // positive, so 0 and -5 both fail.
      if (!len.HasValue)
      {
        return true;
      }

      if (len <= 0)
      {
        if (!suppressMessage)
        {

          MessageBox.Show(
            LanguageProvider.GetStringDefault(
              LanguageConstants.IDS_WSCT,
              LanguageConstants.IDS_WSCT_DS_MSGINVALIDLENGTH,
              "<The Length property must be greater than zero>"),
            Control.Parent.Text,
            MessageBoxButtons.OK,
            MessageBoxIcon.Asterisk);
        }
        return false;
      }
      return true;
    }

    /// <summary>
    /// VerifyName throws on names that break XML naming rules, such as 1abc, and the catch turns
    /// that into false. Names containing a colon are refused too, as is any name starting with xml
    /// in any letter case, so XmlData fails.
    /// </summary>
    private bool ValidXmlNodeName(string name)
    {
      try
      {

        XmlConvert.VerifyName(name);

        if (name.Contains(":"))
        {
          return false;
        }
        if (name.ToLower().StartsWith("xml"))
        {
          return false;
        }
        return true;
      }
      catch (Exception)
      {
        return false;
      }
    }

    /// <summary>
    /// Reads the localized captions; OnLoad calls this before building the tree.
    /// </summary>
    private void UpdateUserInterfaceTexts()
    {
      _nodeLabel = LanguageProvider.GetStringDefault(
        LanguageConstants.IDS_WSCT,
        LanguageConstants.IDS_WSCT_DS_ELEMENTS_LABELNODE,
        "<Node Properties:>");

      _elementLabel = LanguageProvider.GetStringDefault(
        LanguageConstants.IDS_WSCT,
        LanguageConstants.IDS_WSCT_DS_ELEMENTS_LABELELEMENT,
        "<Element Properties:>");

      Control.structureDesc.Text = LanguageProvider.GetStringDefault(
          LanguageConstants.IDS_WSCT,
          LanguageConstants.IDS_WSCT_DS_STRUCTURE,
          "<Structure:>");

    }

    /// <summary>
    /// Walks the tree depth first and stores each Node's and Element's validity in its Checked
    /// flag, showing no messages. It visits the children of Nodes and of plain TreeNodes such as
    /// the root, but not the children of Elements. Returns false if any checked item in the subtree
    /// failed; the callers here ignore the result.
    /// </summary>
    private bool RevalidateNodes(TreeNodeCollection nodes)
    {
      bool valid = true;

      foreach (TreeNode node in nodes)
      {
        if (node is Node)
        {
          if (ValidateNode(node as Node, true))
          {
            (node as Node).Checked = true;
          }
          else
          {
            (node as Node).Checked = false;
            valid = false;
          }

          if (!RevalidateNodes((node as TreeNode).Nodes))
          {
            valid = false;
          }
        }
        else if (node is Element)
        {
          if (ValidateElement(node as Element, true))
          {
            (node as Element).Checked = true;
          }
          else
          {
            (node as Element).Checked = false;
            valid = false;
          }

        }
        else
        {
          if (!RevalidateNodes((node as TreeNode).Nodes))
          {
            valid = false;
          }
        }
      }

      return valid;
    }
    /// <summary>
    /// Each step works on the previous step's output. RepairSchema and CreateXmlFromTreeStructure
    /// read Nodes[0], which GetSchema ensures exists by checking the node count before calling.
    /// </summary>
    public string GenerateXmlSchema()
    {
      if (!string.IsNullOrEmpty(_customSchema))
      {
        return _customSchema;
      }
      string createdXml = CreateXmlFromTreeStructure();
      XmlDocument generatedSchemaDoc = InferSchema(createdXml);
      generatedSchemaDoc = ChangeAttributeToDocumentationEntry(generatedSchemaDoc, ElementProperties.NODE);
      string repaired = RepairSchema(generatedSchemaDoc);

      ValidateIfSchemaValid(repaired);

      return repaired;
    }

    private XmlDocument ChangeAttributeToDocumentationEntry(XmlDocument schemaXml, string attributeName)
    {
      // A schema's Elements table is filled only by compilation. A compile failure is therefore
      // swallowed and the walk skipped, and the schema is written back as inferred.
      XmlSchema xmlSchema = XmlSchema.Read(new StringReader(schemaXml.InnerXml), null);
      XmlSchemaSet xmlSchemaSet = new XmlSchemaSet();
      try
      {
        xmlSchemaSet.Add(xmlSchema);
        xmlSchemaSet.Compile();
      }
      catch (XmlSchemaException)
      {
      }

      if (xmlSchemaSet.IsCompiled)
      {
        foreach (DictionaryEntry element in xmlSchema.Elements)
        {
          XmlSchemaElement schemaElement = element.Value as XmlSchemaElement;

          ChangeAttributeToDocumentationEntryOnElement(schemaElement, attributeName);

        }
      }

      // Writing the edited object model back out puts the removed attributes and the added
      // annotations into the text loaded into the returned document.
      StringBuilder resultSchema = new StringBuilder();
      try
      {
        xmlSchema.Write(new StringWriter(resultSchema));
      }
      catch (XmlSchemaException)
      {
      }
      XmlDocument xmlReturn = new XmlDocument();
      xmlReturn.LoadXml(resultSchema.ToString());

      return xmlReturn;
    }

    /// <summary>
    /// Where ContainsAttribute finds and removes the NodeAttr declaration, the element gets a
    /// documentation annotation whose text is NODE. The method then descends into the direct
    /// elements and choice members of a sequence; a complex type with any other particle ends the
    /// descent.
    /// </summary>
    private void ChangeAttributeToDocumentationEntryOnElement(XmlSchemaElement element, string attributeName)
    {
      if (ContainsAttribute(element, ElementProperties.NODE))
      {
        XmlSchemaAnnotation annotation = new XmlSchemaAnnotation();
        XmlSchemaDocumentation documentation = new XmlSchemaDocumentation();
        documentation.Markup = TextToNode("NODE");
        annotation.Items.Add(documentation);
        element.Annotation = annotation;
      }

      if (element.SchemaType is XmlSchemaComplexType)
      {
        XmlSchemaSequence sequence = (element.SchemaType as XmlSchemaComplexType).Particle as XmlSchemaSequence;
        if (sequence == null)
        {
          return;
        }
        foreach (XmlSchemaObject item in sequence.Items)
        {
          if (item is XmlSchemaElement)
          {
            ChangeAttributeToDocumentationEntryOnElement(item as XmlSchemaElement, attributeName);
          }
          else if (item is XmlSchemaChoice)
          {
            foreach (XmlSchemaObject obj in (item as XmlSchemaChoice).Items)
            {
              ChangeAttributeToDocumentationEntryOnElement(obj as XmlSchemaElement, attributeName);
            }
          }
        }
      }
    }
    /// <summary>
    /// Looks for the attribute first in a simple-content extension, where an element with both text
    /// and attributes keeps them, and then among the complex type's own attributes. Besides
    /// returning a flag, it removes the attribute it finds from that collection.
    /// </summary>
    private bool ContainsAttribute(XmlSchemaElement element, string attributeName)
    {
      bool containsAttribute = false;

      XmlSchemaObjectCollection attributesCollection = null;
      XmlSchemaAttribute foundAttribute = null;

      if (element.SchemaType is XmlSchemaComplexType)
      {
        XmlSchemaComplexType complexType = element.SchemaType as XmlSchemaComplexType;
        XmlSchemaContentModel contentModel = complexType.ContentModel;

        if (contentModel is XmlSchemaSimpleContent)
        {
          attributesCollection = (((contentModel as XmlSchemaSimpleContent).Content as XmlSchemaSimpleContentExtension).Attributes);
          foreach (XmlSchemaAttribute item in attributesCollection)
          {
            if (item.Name == attributeName)
            {

              containsAttribute = true;
              foundAttribute = item;
              break;
            }

          }
        }

        if (containsAttribute == false)
        {
          attributesCollection = complexType.Attributes;
          foreach (XmlSchemaAttribute item in attributesCollection)
          {
            if (item.Name == attributeName)
            {

              containsAttribute = true;
              foundAttribute = item;
              break;
            }

          }
        }

      }

      if (containsAttribute)
      {
        attributesCollection.Remove(foundAttribute);
      }

      return containsAttribute;

    }
    /// <summary>
    /// Documentation Markup takes an array of XmlNode, so the text is wrapped as a single text node
    /// of a throwaway document.
    /// </summary>
    private XmlNode[] TextToNode(string text)
    {

      XmlDocument doc = new XmlDocument();
      XmlNode node = doc.CreateTextNode(text);
      return new XmlNode[] { node };
    }

    /// <summary>
    /// Compile throws on an invalid schema; the rethrow keeps only the message, which GetSchema
    /// turns into message 92.
    /// </summary>
    private void ValidateIfSchemaValid(string schemaString)
    {

      XmlSchema schemaToCompile = XmlSchema.Read(new StringReader(schemaString), null);
      XmlSchemaSet xmlSchemaSet = new XmlSchemaSet();

      try
      {
        xmlSchemaSet.Add(schemaToCompile);
        xmlSchemaSet.Compile();
      }
      catch (Exception e)
      {
        throw new Exception(e.Message);
      }
    }

    private string RepairSchema(XmlDocument schema)
    {
      List<string> xpath = new List<string>();

      xpath.Add("//*[@name='" + Control.schemaTreeView.Nodes[0].Text + "']");

      if (this.Control.schemaTreeView.Nodes[0].Nodes.Count > 0)
      {
        TreeNode node = Control.schemaTreeView.Nodes[0].FirstNode;

        // The root is the only item without a parent, so climbing back to it ends the walk.
        while (node.Parent != null)
        {
          xpath.Add("//*[@name='" + node.Name + "']");

          // For an item with children, its sequence gets minOccurs 1 and its own minOccurs follows
          // Required; the walk then descends to its first child.
          if (node.Nodes.Count > 0)
          {
            StringBuilder sb = new StringBuilder();

            foreach (string urlPart in xpath)
            {
              sb.Append(urlPart);
            }

            XmlNode xmlNode = schema.SelectSingleNode(sb.ToString());

            SetSequenceRestrictions(xmlNode);

            if (xmlNode.Attributes["minOccurs"] != null)
            {
              xmlNode.Attributes["minOccurs"].Value = (node as Node).Required ? "1" : "0";
            }
            else
            {
              xmlNode.Attributes.Append(xmlNode.OwnerDocument.CreateAttribute("minOccurs"));
              xmlNode.Attributes["minOccurs"].Value = (node as Node).Required ? "1" : "0";
            }
            node = node.FirstNode;
          }
          else
          {
            if (node is Element)
            {
              StringBuilder sb = new StringBuilder();

              foreach (string urlPart in xpath)
              {
                sb.Append(urlPart);
              }

              XmlNode xmlNode = schema.SelectSingleNode(sb.ToString());

              // A non-empty Format replaces the declaration's content with an inline simpleType,
              // and the type attribute is removed because a declaration cannot carry both. Without
              // a Format, only an existing type attribute is set to xs: plus the name
              // XmlDataTypeUtils gives for the item's Type.
              if ((node as Element).Format != string.Empty)
              {
                AddFormatRestrictionToElement(schema, xmlNode, node as Element);
                if (xmlNode.Attributes["type"] != null)
                {
                  xmlNode.Attributes.Remove(xmlNode.Attributes["type"]);
                }
              }
              else
              {
                if (xmlNode.Attributes["type"] != null)
                {
                  xmlNode.Attributes["type"].Value = "xs:" + XmlDataTypeUtils.XmlDataTypeToString((node as Element).Type);
                }
              }

              if (xmlNode.Attributes["minOccurs"] != null)
              {
                xmlNode.Attributes["minOccurs"].Value = (node as Element).Required ? "1" : "0";
              }
              else
              {
                xmlNode.Attributes.Append(xmlNode.OwnerDocument.CreateAttribute("minOccurs"));
                xmlNode.Attributes["minOccurs"].Value = (node as Element).Required ? "1" : "0";
              }

            }
            else
            {

              // For a leaf that is not an Element, such as a Node without children, only its
              // sequence and an existing minOccurs are updated.
              StringBuilder sb = new StringBuilder();

              foreach (string urlPart in xpath)
              {
                sb.Append(urlPart);
              }

              XmlNode xmlNode = schema.SelectSingleNode(sb.ToString());

              SetSequenceRestrictions(xmlNode);

              if (xmlNode.Attributes["minOccurs"] != null)
              {
                xmlNode.Attributes["minOccurs"].Value = (node as Node).Required ? "1" : "0";
              }
            }
            // Backtracking drops the leaf's step, then climbs until it reaches an item with a next
            // sibling, dropping one step per level climbed; the sibling's own step is added at the
            // top of the outer loop. Trace: after leaf A1 under A, xpath goes from R, A, A1 to R,
            // A, then to R when climbing to A, and becomes R, B once B is entered.
            xpath.RemoveAt(xpath.Count - 1);

            while (node.Parent != null)
            {
              if (node.NextNode != null)
              {
                node = node.NextNode;
                break;
              }
              else
              {
                node = node.Parent;
                xpath.RemoveAt(xpath.Count - 1);
                continue;
              }
            }
          }
        }
      }
      return schema.OuterXml;
    }

    /// <summary>
    /// Sets minOccurs to 1 on the first xs:sequence found anywhere inside the declaration's complex
    /// type. The namespace manager maps the xs prefix used in the XPath to the XML Schema
    /// namespace, because XPath does not resolve prefixes from the document itself.
    /// </summary>
    private void SetSequenceRestrictions(XmlNode elemToChange)
    {
      XmlNamespaceManager manager = new XmlNamespaceManager(elemToChange.OwnerDocument.NameTable);
      manager.AddNamespace("xs", "http://www.w3.org/2001/XMLSchema");
      XmlNode sequence = elemToChange.SelectSingleNode("xs:complexType//xs:sequence", manager);
      if (sequence != null)
      {
        if (sequence.Attributes["minOccurs"] != null)
        {
          sequence.Attributes["minOccurs"].Value = "1";
        }
        else
        {
          sequence.Attributes.Append(sequence.OwnerDocument.CreateAttribute("minOccurs"));
          sequence.Attributes["minOccurs"].Value = "1";
        }
      }
    }

    /// <summary>
    /// Replaces all children of the declaration with one simpleType whose restriction uses the
    /// item's type as its base. The restriction holds a maxLength when Length is set, followed by a
    /// pattern when Format is not unformatted. For Length 10 this gives a maxLength of 10 before
    /// any pattern. InnerXml parses the fragment in the node's namespace context, so the xs prefix
    /// must be declared in the schema document.
    /// </summary>
    private void AddFormatRestrictionToElement(XmlDocument schema, XmlNode elemToChange, Element element)
    {

      string restrictions = "<xs:simpleType><xs:restriction base=\"{0}\">{1}{2}</xs:restriction></xs:simpleType>";

      string formatRestriction = GetFormatRestriction(element);
      string maxLengthRestriction = GetLengthRestriction(element);
      restrictions = string.Format(restrictions,
        "xs:" + XmlDataTypeUtils.XmlDataTypeToString(element.Type),
        maxLengthRestriction,
        formatRestriction);

      elemToChange.InnerXml = restrictions;
    }

    /// <summary>
    /// The ampersand is replaced first; done later, it would turn the &amp;lt; produced for a
    /// less-than sign into &amp;amp;lt;.
    /// </summary>
    private string EscapeXml(string input)
    {
      return input.Replace("&", "&amp;").Replace("'", "&apos;").Replace("\"", "&quot;").Replace(">", "&gt;").Replace("<", "&lt;");
    }

    private string GetLengthRestriction(Element element)
    {
      // Without a Length, no maxLength facet is emitted.
      string result = "<xs:maxLength value=\"{0}\"/>";
      if (element.Length.HasValue)
      {
        return string.Format(result, element.Length);
      }
      return string.Empty;
    }

    /// <summary>
    /// Emits no pattern for an empty Format or for one containing the localized Unformatted text,
    /// compared case-insensitively. Otherwise the regex from FormatUtils loses its first and last
    /// characters, so ^\d{3}$ becomes \d{3}, because XSD patterns always match the whole value and
    /// do not treat ^ and $ as anchors. The result is escaped because it goes inside an attribute
    /// value of raw markup.
    /// </summary>
    private string GetFormatRestriction(Element element)
    {
      string result = "<xs:pattern value=\"{0}\"/>";
      string unformatted = LanguageProvider.GetStringDefault(
        LanguageConstants.IDS_WSCT,
        LanguageConstants.IDS_WSCT_DS_FORMAT_UNFORMATTED,
        "<Unformatted>");

      if (element.Format != string.Empty && !element.Format.ToLower().Contains(unformatted.ToLower()))
      {
        var regex = FormatUtils.GetRegex(element.Format);

        var regexString = regex.ToString();

        regexString = regexString.Substring(1, regexString.Length - 2);

        return string.Format(result, EscapeXml(regexString));
      }
      return string.Empty;
    }

    /// <summary>
    /// Writes out only the first schema of the inferred set; if the set had none, the empty
    /// XmlSchema created first is written. Inferred leaf types come from the sample's placeholder
    /// text, and RepairSchema then adjusts them from the tree.
    /// </summary>
    private XmlDocument InferSchema(string xml)
    {

      XmlSchema schema = new XmlSchema();
      StringReader reader = new StringReader(xml);
      XmlTextReader xmlReader = new XmlTextReader(reader);

      XmlSchemaInference infer = new XmlSchemaInference();
      infer.Occurrence = XmlSchemaInference.InferenceOption.Restricted;
      infer.TypeInference = XmlSchemaInference.InferenceOption.Restricted;

      XmlSchemaSet schemas = infer.InferSchema(xmlReader);
      xmlReader.Close();
      reader.Close();
      IEnumerator enumerator = schemas.Schemas().GetEnumerator();
      if (enumerator.MoveNext())
      {
        schema = (XmlSchema)enumerator.Current;
      }
      StringWriter schemaString = new StringWriter();
      schema.Write(schemaString);

      string xmlSchema = schemaString.ToString();

      XmlDocument xmlReturn = new XmlDocument();
      xmlReturn.LoadXml(xmlSchema);

      return xmlReturn;
    }

    /// <summary>
    /// Writes the tree as sample XML, depth first without recursion. Each item becomes an element
    /// named by its Text, Nodes get an empty NodeAttr attribute, and Elements without children get
    /// the text a. When a sibling list ends, one more element named like the first sibling, with
    /// text a, is written before the parent is closed. Trace: root R holding Element A and Node B,
    /// where B holds Element C, gives R containing A, then B with C twice, then A again.
    /// </summary>
    private string CreateXmlFromTreeStructure()
    {
      StringBuilder outXml = new StringBuilder();

      XmlWriterSettings settings = new XmlWriterSettings();

      settings.Indent = true;

      XmlWriter writer = XmlWriter.Create(outXml, settings);

      TreeNode root = Control.schemaTreeView.Nodes[0];

      writer.WriteStartDocument();
      writer.WriteStartElement(root.Text);

      // With no children, only the root element is written; this if governs the whole for loop
      // below.
      if (root.Nodes.Count > 0)

        for (TreeNode node = root.Nodes[0]; node.Parent != null; )
        {
          writer.WriteStartElement(node.Text);
          if (node is Node)
          {
            writer.WriteAttributeString(ElementProperties.NODE, "");
          }


          if (node.Nodes.Count > 0)
          {
            node = node.FirstNode;
            continue;
          }
          else
          {
            if (node is Element)
            {
              writer.WriteString("a");
            }
            writer.WriteEndElement();

            if (node.NextNode != null)
            {
              node = node.NextNode;
              continue;
            }

            if (node.Parent.Nodes.Count > 0)
            {
              writer.WriteElementString(node.Parent.FirstNode.Text, "a");
            }

            // Closes parents up the chain while each has no next sibling. For each closed level
            // other than the root, it writes an extra element named like the first child of the
            // level above; reaching the root ends the climb.
            while (node.Parent.NextNode == null)
            {
              writer.WriteEndElement();
              node = node.Parent;

              if (node.Parent == null)
              {
                break;
              }

              writer.WriteElementString(node.Parent.FirstNode.Text, "a");
            }
            // The parent has a next sibling, so it is closed and the walk continues with that
            // sibling.
            if (node.Parent != null)
            {
              writer.WriteEndElement();
              node = node.Parent.NextNode;
            }
          }
        }
      writer.WriteEndDocument();

      writer.Close();
      return outXml.ToString();
    }

    /// <summary>
    /// Clears the tree, then builds a plain TreeNode root from the document element with all items
    /// beneath it, and adds the root to the view only at the end. The counts of Nodes and Elements
    /// created, each plus one, go to setCounters.
    /// </summary>
    private void CreateTreeFromXml(string xml)
    {

      SchemaTreeView tree = Control.schemaTreeView;

      tree.Nodes.Clear();

      int nodesTotal = 0;

      int elementsTotal = 0;


      XmlDocument xmlDoc = new XmlDocument();
      xmlDoc.LoadXml(xml);
      XmlNode rootElement = xmlDoc.DocumentElement;
      TreeNode root = new TreeNode();
      root.Text = rootElement.Name;
      root.Checked = true;

      root.Nodes.AddRange(CreateChildTreeViewNodes(rootElement, ref nodesTotal, ref elementsTotal));

      tree.Nodes.Add(root);

      tree.setCounters(nodesTotal + 1, elementsTotal + 1);

    }

    /// <summary>
    /// Turns each child element into a Node when it carries the NodeAttr marker and into an Element
    /// otherwise, recursing into it and counting each kind through the ref parameters. Attributes
    /// of rootXmlNode other than the five property names become plain TreeNodes after the child
    /// items.
    /// </summary>
    private TreeNode[] CreateChildTreeViewNodes(XmlNode rootXmlNode, ref int nodestotal, ref int elementstotal)
    {
      List<TreeNode> treeNodes = new List<TreeNode>();

      foreach (XmlNode node in rootXmlNode.ChildNodes)
      {
        TreeNode treeNode = null;

        if (IsNode(node))
        {
          // The marker is removed before recursing, because the recursive call lists this node's
          // attributes and would otherwise add NodeAttr as a plain child item.
          node.Attributes.Remove(node.Attributes[ElementProperties.NODE]);
          treeNode = CreateNode(node);
          nodestotal++;
        }
        else
        {
          treeNode = CreateElement(node);
          elementstotal++;
        }
        treeNode.Nodes.AddRange(CreateChildTreeViewNodes(node, ref nodestotal, ref elementstotal));

        treeNodes.Add(treeNode);
      }
      foreach (XmlAttribute attr in rootXmlNode.Attributes)
      {
        if (ContainsRestriction(attr) == false)
        {
          TreeNode attrNode = new TreeNode();
          attrNode.Text = attr.Name;
          treeNodes.Add(attrNode);
        }
      }
      return treeNodes.ToArray();
    }

    private bool IsNode(XmlNode xmlNode)
    {
      return xmlNode.Attributes[ElementProperties.NODE] != null;
    }

    /// <summary>
    /// Type and Required must be present. A missing attribute throws when .Value is read, and
    /// bool.Parse throws on anything other than true or false in any case; such exceptions trigger
    /// the custom-schema fallback in CreateTreeFromSchema. Format is wrapped in ^ and $ before
    /// conversion, and Length must parse as an int.
    /// </summary>
    private Element CreateElement(XmlNode xmlNode)
    {
      Element e = new Element();

      e.Name = xmlNode.Name;
      e.Type = XmlDataTypeUtils.StringToXmlDataType(xmlNode.Attributes[ElementProperties.TYPE].Value);
      e.Required = bool.Parse(xmlNode.Attributes[ElementProperties.REQUIRED].Value);

      if (xmlNode.Attributes[ElementProperties.FORMAT] != null)
      {
        e.Format = FormatUtils.GetFormattedRegex(REGEX_BEGIN_CHAR + xmlNode.Attributes[ElementProperties.FORMAT].Value + REGEX_END_CHAR);
      }

      if (xmlNode.Attributes[ElementProperties.LENGTH] != null)
      {
        e.Length = int.Parse(xmlNode.Attributes[ElementProperties.LENGTH].Value);
      }

      return e;
    }

    /// <summary>
    /// Reads only Name and Required, and Required must be present and parse as a bool.
    /// </summary>
    private Node CreateNode(XmlNode xmlNode)
    {
      Node n = new Node();

      n.Name = xmlNode.Name;
      n.Required = bool.Parse(xmlNode.Attributes[ElementProperties.REQUIRED].Value);

      return n;

    }


    /// <summary>
    /// The five property attributes are consumed as item properties, so they never become tree
    /// items.
    /// </summary>
    private bool ContainsRestriction(XmlAttribute xmlAttribute)
    {

      if (xmlAttribute.Name == ElementProperties.FORMAT
        || xmlAttribute.Name == ElementProperties.LENGTH
        || xmlAttribute.Name == ElementProperties.REQUIRED
        || xmlAttribute.Name == ElementProperties.TYPE
        || xmlAttribute.Name == ElementProperties.NAME)
      {
        return true;
      }

      return false;
    }
  }
}
