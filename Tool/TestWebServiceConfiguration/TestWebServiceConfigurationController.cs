/*
 * Drives the web service test dialog. Process or ProcessRaw creates the form and fixes the mode,
 * and OnLoad preselects the default operation. OnSelectOperation builds the grid rows for the
 * chosen operation and fills the header and schema lists that the invoker receives. OnTest checks
 * the required values, hands the rows' parameter objects and those lists to a RuntimeInvoker,
 * shows the response and stores it in the binding object. OnSelectOperation must therefore run
 * before OnTest for those lists to belong to the operation being tested.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using System.Xml;
using System.Xml.Schema;
using Lanrinex;
using Lanrinex.Web;
using Dtl.Shared.Xml;
using Tool.Helpers;
using solvelio;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Newtonsoft.Json.Converters;
using Newtonsoft.Json.Serialization;
using Newtonsoft.Json.Schema;

namespace Tool.TestWebServiceConfiguration
{
	public class TestWebServiceConfigurationController : Controller
	{
		private TestWebServiceConfigurationBindingObject _bo;
		private TestWebServiceConfigurationForm _form;
		/// <summary>
		/// Normal mode keeps Content here. Raw mode keeps RawContent, falling back to Content when
		/// RawContent is empty.
		/// </summary>
		private string _responseString;
		public string ResponseString
		{
			get { return _responseString; }
		}
		
		/// <summary>
		/// Set by Process or ProcessRaw. In OnTest it chooses between TestCall and TestCallRaw.
		/// </summary>
		private bool _raw;
		
		/// <summary>
		/// These four fields are filled by OnSelectOperation and handed to the invoker unchanged on
		/// every OnTest.
		/// </summary>
		private List<SimpleParameter> _httpInputSchemaParameters = new List<SimpleParameter>();
        private List<Header> _httpInputHeaders = new List<Header>();
        private List<Header> _httpGlobalHeaders = new List<Header>();
        private SchemaNodeElementInfo _httpInputSchemaElementInfo;
	
		public TestWebServiceConfigurationController(TestWebServiceConfigurationBindingObject bo) : base(bo)
		{
			_bo = bo;
		}
		
		public override void OnHelp()
		{
			LaunchHelp(Resources.HelpMapping.TestWebServiceConfiguration);
		}
		
		public override bool Process()
		{
			_form = new TestWebServiceConfigurationForm(this, _bo);
			_raw = false;
			return Process(_form, _bo);
		}
		public bool ProcessRaw()
		{
			_form = new TestWebServiceConfigurationForm(this, _bo);
			_raw = true;
			return Process(_form, _bo);
		}
		
		/// <summary>
		/// Runs OnTest inside TlsHelper, using the UseTLS12 flag of the first web service only.
		/// </summary>
		public void OnTestTlsAware()
        {
            TlsHelper.WithTLS12Security(OnTest, _bo.Lanrinex.WebServices[0].UseTLS12);
        }
      
		public void OnTest()
		{
			// A negative index means no operation is selected, and nothing is sent.
			if (0 <= _form.SelectedOperationIndex && _form.SelectedOperationIndex <= _bo.Operations.Count)
			{
				// The grid's data source is the row list that OnSelectOperation last assigned.
				var parameters = (List<TestParameter>)_form.parameterBindingSource.DataSource;
				var formParams = new List<SimpleParameter>();
				foreach (var param in parameters)
				{					
					// The first required row with an empty value aborts the whole test with a
					// message.
					if (param.IsRequired && string.IsNullOrEmpty(param.Value))
					{						
						MessageBox.Show(Language.Text(LanguageConstants.TestWebServiceConfigurationForm_PleaseEnterRequiredParameter, param.Name), _form.Text, MessageBoxButtons.OK, MessageBoxIcon.Exclamation);
						return;
					}
					// The wrapped parameter object itself is passed, so values typed into the grid
					// reach the invoker through TestParameter's Value setter.
					formParams.Add(param.Parameter);
				}
				
				var operation = _bo.Operations[_form.SelectedOperationIndex];
				var invoker = new RuntimeInvoker();	
				invoker.HttpInputSchemaParameters = _httpInputSchemaParameters;
				invoker.HttpInputSchemaElementInfo = _httpInputSchemaElementInfo;
				invoker.HttpInputHeaders = _httpInputHeaders;
				invoker.HttpGlobalHeaders = _httpGlobalHeaders;
				
				if(!_raw)
				{
					var runtimeresult = invoker.TestCall(_form, operation, formParams);
					var resultString = "";
					var bodyString = "";
	
					// The response body is shown when Content is non-empty; otherwise the raw
					// content is shown under a different caption. _responseString still takes
					// Content even when it is empty.
					if (!string.IsNullOrEmpty(runtimeresult.Content))
					{
						resultString = Language.Text(LanguageConstants.RESPONSE_BODY);
						bodyString = runtimeresult.Content;
					}
					else
					{
						resultString = Language.Text(LanguageConstants.RESPONSE_CONTENT);
						bodyString = runtimeresult.RawContent;
					}	
					_form.resultsBox.Text = string.Format("{0}{1}{2}", resultString, System.Environment.NewLine, bodyString);
	
					_responseString = runtimeresult.Content;
					_bo.Results = runtimeresult;
				}
				else
				{
					var runtimeresult = invoker.TestCallRaw(_form, operation, formParams);
					
					// Raw mode prefers the raw text and falls back to Content.
					if(string.IsNullOrEmpty(runtimeresult.RawContent))
						_responseString = runtimeresult.Content;
					else 
						_responseString = runtimeresult.RawContent;
						
					_form.resultsBox.Text = _responseString;
					_bo.Results = runtimeresult;
				}												
			}
		}

		public void OnSelectOperation()
		{
			if (_form.SelectedOperationIndex < 0)
			{
				return;
			}
			// HTTP rows come in this order: mapped input headers, mapped global headers, input
			// parameters, then query or schema rows.
			Operation operation = _bo.Operations[_form.SelectedOperationIndex];
			
			HttpOperation httpOperation = operation as HttpOperation;
			WsdlOperation wsdlOperation = operation as WsdlOperation;
			MultipleOperation multipleOperation = operation as MultipleOperation;

			var parameters = new List<TestParameter>();
			// The schema values of the operation selected before are not sent with this one.
			_httpInputSchemaParameters.Clear();
			_httpInputSchemaElementInfo = null;
			if (httpOperation != null)
			{
				_httpInputHeaders.Clear();
				foreach (var parameter in httpOperation.Request.InputHttpHeaders)
				{
					// Only headers that allow mapping get a grid row, but every header is passed
					// to the invoker's header list.
					if(parameter.AllowMapping)
					{
						parameters.Add(new TestParameter(parameter));
					}
					_httpInputHeaders.Add(parameter);
				}
				
				_httpGlobalHeaders.Clear();
				foreach (var parameter in httpOperation.ParentWebService.GlobalHttpHeaders)
				{
					if(parameter.AllowMapping)
					{
						parameters.Add(new TestParameter(parameter));
					}
					_httpGlobalHeaders.Add(parameter);
				}

				foreach (var parameter in httpOperation.Request.InputParameters)
				{
					// Input parameters are required unless marked Optional.
					parameters.Add(new TestParameter(parameter, !parameter.Optional));
				}
				
				switch (httpOperation.Request.PostingMode)
				{
					case HttpOperation.RequestSettings.PostingModeEnum.HttpQuery:
						foreach (var parameter in httpOperation.Request.HttpQueryParameters)
						{
							parameters.Add(new TestParameter(parameter));
						}
						break;
					case HttpOperation.RequestSettings.PostingModeEnum.XMLDocument:
						// A non-empty schema set takes precedence over the single InputSchema
						// string.
						if (httpOperation.Request.InputSchemaSet.Count > 0)
						{
							prepareHttpInputParameters(httpOperation as Lanrinex.Operation, httpOperation.Request.InputSchemaSet, parameters);
						}
						else if (string.IsNullOrEmpty(httpOperation.Request.InputSchema) == false)
						{
							prepareHttpInputParameters(httpOperation as Lanrinex.Operation, httpOperation.Request.InputSchema, parameters);
						}
						break;
						
				}
			}
			else if (wsdlOperation != null)
			{
				// For WSDL, the input message schema is parsed and one row, never required, is
				// made for each child element of the element named after the operation.
				XmlSchema opInputSchema = new XmlSchema();
				System.Xml.Schema.ValidationEventHandler validationEventHandler = new System.Xml.Schema.ValidationEventHandler(XSDValidationEventHandler);
				opInputSchema = XmlSchema.Read(new System.IO.StringReader(wsdlOperation.InputMessageSchema.Value), validationEventHandler);
				var parameterNames = GetParameterSchemas(opInputSchema, operation.Name);
				foreach (var name in parameterNames)
				{
					var param = operation.Project.CreateSimpleParameter(Guid.Empty);
					param.Name = name;
					parameters.Add(new TestParameter(param));
				}
			}
			else if(multipleOperation != null && !multipleOperation.InputSchema.Empty)
			{
				// A multiple operation with a non-empty input schema gets a single row named after
				// the operation.
				var param = operation.Project.CreateSimpleParameter(Guid.Empty);
				param.Name = operation.Name;
				parameters.Add(new TestParameter(param));
			}

			// Back to the first row before the list is replaced: a current row beyond the new
			// list's end makes Mono's grid throw.
			_form.parameterBindingSource.Position = 0;
			_form.parameterBindingSource.DataSource = parameters;
		}
		
		/// <summary>
		/// The flag is static and so shared by every controller. IsValidSchemaSet resets it, and
		/// XSDValidationEventHandler clears it on Error-severity events only.
		/// </summary>
		private static bool _isSchemaSetValid = true;
		
		public void OnLoad()
		{
			_form.RefreshUI();
			if (_bo.DefaultOperation != null)
			{
				var index = _bo.Operations.IndexOf(_bo.DefaultOperation);
				_form.SelectedOperationIndex = index;
			}
		}
		
		/// <summary>
		/// Unparsable, invalid or empty schema input silently yields no schema rows.
		/// </summary>
		private void prepareHttpInputParameters(Lanrinex.Operation httpOperation, string schemaData, List<TestParameter> parameters) 
		{
            XmlSchemaSet schemaSet = BuildSchemaSet(schemaData);
			if(!IsValidSchemaSet(schemaSet))
			{
				return;
			}

			if (schemaSet.Schemas().Count == 0)
			{
				return;
			}

			prepareHttpInputParameters(httpOperation, schemaSet, parameters);
		}
		
		/// <summary>
		/// SchemaHelper reduces the set to an element info tree. Flattening starts with an empty
		/// prefix, so root rows carry no leading slash. The tree is kept for the invoker next to
		/// the row parameters.
		/// </summary>
		private void prepareHttpInputParameters(Lanrinex.Operation httpOperation, XmlSchemaSet inputSchemaSet, List<TestParameter> parameters)
		{
			var elementInfoSchemaHelper = new SchemaHelper();
			var elementInfo = elementInfoSchemaHelper.ProcessSchemaSet(inputSchemaSet);
			var newParameters = elementInfoToSimpleParameters(httpOperation.Project, elementInfo, "");

			// The invoker receives the same objects shown in the grid; OnSelectOperation has
			// emptied the list.
			foreach (var anInputParameter in newParameters)
			{
				_httpInputSchemaParameters.Add(anInputParameter.Parameter);
			}

			parameters.AddRange(newParameters);
			
			_httpInputSchemaElementInfo = elementInfo;
		}
		
		private void prepareHttpInputParameters(Lanrinex.Operation httpOperation, Collection<string> schemaSetData, List<TestParameter> parameters)
		{
			XmlSchemaSet schemaSet = BuildSchemaSet(schemaSetData);
			if (!IsValidSchemaSet(schemaSet))
			{
				return;
			}

			if (schemaSet.Schemas().Count == 0)
			{
				return;
			}

			prepareHttpInputParameters(httpOperation, schemaSet, parameters);
		}
		
		/// <summary>
		/// Any exception while reading, adding or compiling is swallowed. The set comes back as far
		/// as it was built, possibly empty or uncompiled, and the callers filter it through
		/// IsValidSchemaSet and the schema count.
		/// </summary>
		private XmlSchemaSet BuildSchemaSet(string schemaString)
		{
			XmlSchemaSet schemaSet = new XmlSchemaSet();
            try
            {
                XmlSchema schema = XmlSchema.Read(new System.IO.StringReader(schemaString), null);
                schemaSet.Add(schema);

                schemaSet.Compile();
            }
            catch (Exception)
            {
                //Ignore
            }
			
			return schemaSet;
		}
		
		/// <summary>
		/// A string that fails stops the loop, but schemas added before it stay in the set.
		/// </summary>
		private XmlSchemaSet BuildSchemaSet(Collection<string> schemaSetData)
		{
			XmlSchemaSet schemaSet = new XmlSchemaSet();
            try
            {
				foreach (var schemaString in schemaSetData)
				{
	                XmlSchema schema = XmlSchema.Read(new System.IO.StringReader(schemaString), null);
	                schemaSet.Add(schema);	
				}

                schemaSet.Compile();
            }
            catch (Exception)
            {
                //Ignore
            }
			
			return schemaSet;		
		}
		
		/// <summary>
		/// The flag is reset first, then the set is recompiled with the handler attached, so errors
		/// reported as events rather than thrown make the result false. A thrown exception also
		/// gives false.
		/// </summary>
		private bool IsValidSchemaSet(XmlSchemaSet inputSchemaSet)
		{
			_isSchemaSetValid = true;

			if (inputSchemaSet == null)
			{
				return false;
			}
			
			try
			{
				inputSchemaSet.ValidationEventHandler += new System.Xml.Schema.ValidationEventHandler(XSDValidationEventHandler);
				inputSchemaSet.Compile();

				return _isSchemaSetValid;
			}
			catch (Exception)
			{
				return false;
			}
		}
		
		/// <summary>
		/// Builds rows depth-first: the element's own row, then its attributes, then its children.
		/// For example, root Order with attribute id and a leaf child Item gives "Order@id" and
		/// "Order/Item". Order gets no row of its own because it has a child and no text.
		/// </summary>
		private List<TestParameter> elementInfoToSimpleParameters(Lanrinex.Lanrinex lanrinex, SchemaNodeElementInfo info, string prefix)
		{
			var simpleParams = new List<TestParameter>();
			string prefix_ = prefix + "/" + info.Name;
			if (string.IsNullOrEmpty(prefix))
			{
				prefix_ = info.Name;
			}
			else
			{
				prefix_ = prefix + "/" + info.Name;
			}
			
			// Only leaves or elements that carry text get a value row. Its required flag comes
			// from the element info.
			if (info.Nodes.Count == 0 || info.HasText)
			{
				var param = lanrinex.CreateSimpleParameter(Guid.Empty);
				simpleParams.Add(new TestParameter(param, info.IsRequired));
				param.Name = prefix_;

			}

			foreach (var attributeInfo in info.Attributes)
			{
				var param = lanrinex.CreateSimpleParameter(Guid.Empty);
				simpleParams.Add(new TestParameter(param, attributeInfo.IsRequired));
				param.Name = prefix_ + "@" + attributeInfo.Name;
			}

			foreach (var childInfo in info.Nodes)
			{
				var parms = elementInfoToSimpleParameters(lanrinex, childInfo, prefix_);
	
				simpleParams.AddRange(parms);
			}
			
			return simpleParams;
		}
		
		/// <summary>
		/// Warnings leave the flag unchanged.
		/// </summary>
		private static void XSDValidationEventHandler(object sender, System.Xml.Schema.ValidationEventArgs e)
		{
			if (e.Severity == XmlSeverityType.Error)
			{
				_isSchemaSetValid = false;
			}
		}
		
		/// <summary>
		/// Looks only at top-level elements whose name equals the operation name and whose type is
		/// inline and complex. Names come from a direct sequence or choice, or from complex
		/// content. An extension lists its base type's names first, then its own. A restriction
		/// lists only its own particle.
		/// </summary>
		private List<string> GetParameterSchemas(XmlSchema inputSchema, string methodName)
		{
			List<string> names = new List<string>();
			foreach (var item in inputSchema.Items)
			{
				Console.WriteLine(item.ToString());
				if (item is System.Xml.Schema.XmlSchemaElement)
				{
					XmlSchemaElement element = (XmlSchemaElement)item;
					if (element.Name == methodName)
					{
						XmlSchemaType elementType = element.SchemaType;
						if (elementType is XmlSchemaComplexType)
						{
							XmlSchemaComplexType complexType = (XmlSchemaComplexType)elementType;
							if (complexType.Particle is XmlSchemaGroupBase)
							{
								FillListFromParticle(complexType.Particle, names);
							}
							else if (complexType.ContentModel is XmlSchemaComplexContent)
							{
								XmlSchemaComplexContentExtension content = complexType.ContentModel.Content as XmlSchemaComplexContentExtension;
								XmlSchemaComplexContentRestriction contentRestriction = complexType.ContentModel.Content as XmlSchemaComplexContentRestriction;
								if (content != null)
								{
									XmlSchemaType contentType = GetTypeByName(inputSchema, content.BaseTypeName);
									if (contentType != null && contentType is XmlSchemaComplexType)
									{
										complexType = (XmlSchemaComplexType)contentType;
										if (complexType.Particle is XmlSchemaGroupBase)
										{
											FillListFromParticle(complexType.Particle, names);
										}
									}
									FillListFromParticle(content.Particle, names);
								}
								else if (contentRestriction != null)
								{
									FillListFromParticle(contentRestriction.Particle, names);
								}
							}
						}
					}
				}
			}
			
			return names;
		}
		
		/// <summary>
		/// Matches on the local name only, ignoring the namespace. Returns null when no top-level
		/// type matches.
		/// </summary>
		private XmlSchemaType GetTypeByName(XmlSchema schema , XmlQualifiedName name)
		{
			foreach (var item in schema.Items)
			{
				if (item is XmlSchemaType && (item as XmlSchemaType).Name == name.Name )
				{
					return item as XmlSchemaType;	
				}
			}
			
			return null;
			
		}
		
		/// <summary>
		/// Reads two levels: elements placed directly in the group, and elements inside groups
		/// nested one level deeper. A particle that is not a group, including null, adds nothing.
		/// </summary>
		private void FillListFromParticle(XmlSchemaParticle particle, List<string> list)
		{
			if (particle is XmlSchemaGroupBase)
			{
				foreach (object obj in ((XmlSchemaGroupBase)particle).Items)
				{
					if (obj is XmlSchemaElement)
					{
						XmlSchemaElement childElement = (XmlSchemaElement)obj;
						list.Add(childElement.Name);
					}
					else if (obj is XmlSchemaGroupBase)
					{
						foreach (object subObj in ((XmlSchemaGroupBase)obj).Items)
						{
							if (subObj is XmlSchemaElement)
							{
								XmlSchemaElement childElement = (XmlSchemaElement)subObj;
								list.Add(childElement.Name);
							}
						}
					}
				}
			}
		}

		
	}
}
