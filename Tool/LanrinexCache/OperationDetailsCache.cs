/*
 * Captures an operation's settings in serializable cache objects and reloads them on demand. The
 * OperationDetailsCache constructor calls one Get or Check method per property. Each of these
 * tests whether the operation is an HttpOperation, WsdlOperation or MultipleOperation, reads the
 * matching settings, and falls back to a default for other kinds. Most schema strings are stored
 * compressed through CompressionHelper and decompressed on every read. OpeartionHeaderCache
 * serializes only the GUID and name; its details are either built at once from an operation or,
 * after SetRoot supplies a store entry, looked up by GUID on first access.
 */
using Lanrinex;
using Lanrinex.Helpers;
using Tool.Helpers;
using Tool.Interfaces;
using TIAPI.StrongTypes;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Schema;

namespace Tool.LanrinexCache
{
	/// <summary>
	/// Serializable snapshot of one operation's settings, built once from a Lanrinex.Operation so later
	/// readers need not touch the live configuration objects. The schema strings are held
	/// compressed and decompressed on every read.
	/// </summary>
	[Serializable]
	public class OperationDetailsCache
	{

		#region Public Constructors
		/// <summary>
		/// Leaves every property at its default: list properties such as ParametersHeaders are null
		/// and Version is 0.
		/// </summary>
		public OperationDetailsCache()
		{		}

		public OperationDetailsCache(Lanrinex.Operation operation)
		{
			// The constructor fills InputSchemaSet and OutputSchemaSet but not InputSchema or
			// OutputSchema, so those two stay null unless they are assigned later.
			Name = GetName(operation);
			OperationID = GetOperationID(operation);
			OperationType = GetOperationType(operation);
			AllowsDocumentInput = GetAllowsDocumentInput(operation);
			
			InputSchemaSet = GetInputSchemaSet(operation);

			OutputSchemaSet = GetOutputSchemaSet(operation);

			StaticErrorSchema = GetStaticErrorSchema(operation);
      StaticErrorSchemaSet = GetStaticErrorSchemaSet(operation);
      FaultSchema = GetFaultSchema(operation);
      
      ParametersHeaders = GetParametersHeaders(operation);
			GlobalParametersHeaders = GetGlobalParametersHeaders(operation);

			ResponseHeadersAvailable = GetResponseHeadersAvailable(operation);
			ResponseHeaders = GetResponseHeaders(operation);
			ResponseContentType = GetResponseContentType(operation);
      UsesOldStyleWrappers = GetUsesOldStyleWrappers(operation);
      HttpOperationType = GetHttpOperationType(operation);
			AllowCookieMapping = GetAllowCookieMapping(operation);
			HasOutputXml = CheckIfHasOutputXml(operation);
			HasErrorXml = CheckIfHasErrorXml(operation);
			// Version 1 tells OpeartionHeaderCache.Details that HasOutputXml and HasErrorXml were
			// computed here and must not be recomputed.
			Version = 1;
		}

		/// <summary>
		/// HTTP requests of type GET, POST, PUT or DELETE have output when data is exposed or
		/// response headers are available, and other request types have none. WSDL operations
		/// always have output, multiple operations have it unless NoDataIsOutput is set, and other
		/// kinds have none.
		/// </summary>
		private bool CheckIfHasOutputXml(Lanrinex.Operation operation)
		{
			Lanrinex.HttpOperation httpOp = operation as Lanrinex.HttpOperation;
			if (httpOp != null)
			{
				switch (httpOp.Request.Type)
				{
					case Lanrinex.HttpOperation.HttpOperationType.GET:
					case Lanrinex.HttpOperation.HttpOperationType.POST:
					case Lanrinex.HttpOperation.HttpOperationType.PUT:
					case Lanrinex.HttpOperation.HttpOperationType.DELETE:
						return httpOp.Response.IsDataExposed || httpOp.Response.AreResponseHttpHeadersAvailable;
					default:
						return false;
				}
			}
			if (operation is Lanrinex.WsdlOperation)
			{
				return true;
			}
			Lanrinex.MultipleOperation mtOp = operation as Lanrinex.MultipleOperation;
			if (mtOp != null)
			{
				return !mtOp.OutputData.NoDataIsOutput;
			}
			return false;
		}

	  /// <summary>
	  /// Every record built here reports error XML, the same value the Details getter gives records
	  /// below version 1.
	  /// </summary>
	  private bool CheckIfHasErrorXml(Lanrinex.Operation operation)
	  {
	    return true;
	  }

		/// <summary>
		/// Only WSDL operations take this setting, from their parent web service; all others get
		/// false.
		/// </summary>
		private bool GetAllowCookieMapping(Lanrinex.Operation operation)
		{
			bool allowCookieMapping = false;
			if (operation is Lanrinex.WsdlOperation)
			{
				allowCookieMapping = (operation as Lanrinex.WsdlOperation).ParentWebService.AllowCookieMapping;
			}
			return allowCookieMapping;
    }

    /// <summary>
    /// Operations that are not HTTP get GET, so this value says nothing about them. Readers should
    /// check the operation kind first.
    /// </summary>
    private Lanrinex.HttpOperation.HttpOperationType GetHttpOperationType(Lanrinex.Operation operation)
    {
      if (operation is Lanrinex.HttpOperation)
      {
        return (operation as Lanrinex.HttpOperation).Request.Type;
      }
      return Lanrinex.HttpOperation.HttpOperationType.GET;
    }

    /// <summary>
    /// Read from the parent web service for WSDL operations and false for all others.
    /// </summary>
    private bool GetUsesOldStyleWrappers(Lanrinex.Operation operation)
    {
      if (operation is Lanrinex.WsdlOperation)
      {
        return (operation as Lanrinex.WsdlOperation).ParentWebService.UseOldStyleWrappers;
      }
      else
        return false;
    }
		#endregion

		#region Cached Public properties
		public Guid OperationID { get; set; }
		public string Name { get; set; }
    public bool AllowsDocumentInput { get; set; }
		public bool HasOutputXml { get; set; }
		public bool HasErrorXml { get; set; }

	  /// <summary>
	  /// Records whose Version is below 1, such as one left at the default 0, have their output and
	  /// error flags adjusted by OpeartionHeaderCache.Details.
	  /// </summary>
	  public short Version { get; set; }

		/// <summary>
		/// Compressed form of InputSchema. Null means no schema, and the getter returns null
		/// instead of decompressing.
		/// </summary>
		byte[] _inputSchemaCompressed = null;
		public string InputSchema
		{
			get
			{
				if (_inputSchemaCompressed == null)
				{
					return null;
				}
				return CompressionHelper.Decompress(_inputSchemaCompressed);
			}
			set
			{
				if (value == null)
				{
					_inputSchemaCompressed = null;
					return;
				}
				_inputSchemaCompressed = CompressionHelper.Compress(value);
			}
		}

	  /// <summary>
	  /// Two backing stores: the compressed list filled by the setter, and a plain list that is
	  /// read only when the compressed one is empty. Setting null makes the compressed list null,
	  /// after which the getter returns an empty list.
	  /// </summary>
	  List<byte[]> _binaryInputSchemaSet = new List<byte[]>();
	  List<string> _inputSchemaSet = new List<string>();
		public List<string> InputSchemaSet
	  {
	    get
	    {
        // A null compressed list, or both lists empty, gives a fresh empty list and never null.
        if (_binaryInputSchemaSet == null || (_binaryInputSchemaSet.Count == 0 && _inputSchemaSet.Count == 0))
        {
          return new List<string>();
        }
	      // Decompresses into a new list on every call, so changes to the result do not reach the
	      // cache.
	      if (_binaryInputSchemaSet.Count > 0)
	      {
	        var res = new List<string>();
	        foreach (var item in _binaryInputSchemaSet)
	        {
	          res.Add(CompressionHelper.Decompress(item));
	        }
	        return res;
	      }
	      if (_inputSchemaSet.Count > 0)
	      {
	        // Unlike the compressed path, this returns the stored list itself.
	        return _inputSchemaSet;
	      }
	      return new List<string>();
	    }
	    set
	    {
	      if (value == null)
	      {
	        _binaryInputSchemaSet = null;
	        return;
	      }
	      // Replaces the previous contents rather than appending, compressing each item separately
	      // and keeping their order.
	      _binaryInputSchemaSet = new List<byte[]>();
	      foreach (var item in value)
	      {
	        _binaryInputSchemaSet.Add(CompressionHelper.Compress(item));
	      }
			}
		}
		
		/// <summary>
		/// Same null-and-compress scheme as InputSchema.
		/// </summary>
		byte[] _outputSchemaCompressed = null;
		public string OutputSchema
		{
			get
			{
				if (_outputSchemaCompressed == null)
				{
					return null;
				}
				return CompressionHelper.Decompress(_outputSchemaCompressed);
			}
			set
			{
				if (value == null)
				{
					_outputSchemaCompressed = null;
					return;
				}
				_outputSchemaCompressed = CompressionHelper.Compress(value);
			}
		}

	  /// <summary>
	  /// Output counterpart of the input schema set, with the same two stores and the same read
	  /// order.
	  /// </summary>
	  List<byte[]> _binaryOutputSchemaSet = new List<byte[]>();
	  List<string> _outputSchemaSet = new List<string>();
		public List<string> OutputSchemaSet
	  {
	    get
	    {
        if (_binaryOutputSchemaSet == null || (_binaryOutputSchemaSet.Count == 0 && _outputSchemaSet.Count == 0))
        {
          return new List<string>();
        }
	      if (_binaryOutputSchemaSet.Count > 0)
	      {
	        var res = new List<string>();
	        foreach (var item in _binaryOutputSchemaSet)
	        {
	          res.Add(CompressionHelper.Decompress(item));
	        }
	        return res;
	      }
	      if (_outputSchemaSet.Count > 0)
	      {
	        return _outputSchemaSet;
	      }
	      return new List<string>();
	    }
	    set
	    {
	      if (value == null)
	      {
	        _binaryOutputSchemaSet = null;
	        return;
	      }
	      _binaryOutputSchemaSet = new List<byte[]>();
	      foreach (var item in value)
	      {
	        _binaryOutputSchemaSet.Add(CompressionHelper.Compress(item));
	      }
			}
		}
		
		/// <summary>
		/// Same null-and-compress scheme as InputSchema.
		/// </summary>
		byte[] _staticErrorSchemaCompressed = null;
		public string StaticErrorSchema
		{
			get
			{
				if (_staticErrorSchemaCompressed == null)
				{
					return null;
				}
				return CompressionHelper.Decompress(_staticErrorSchemaCompressed);
			}
			set
			{
				if (value == null)
				{
					_staticErrorSchemaCompressed = null;
					return;
				}
				_staticErrorSchemaCompressed = CompressionHelper.Compress(value);
			}
		}


	  /// <summary>
	  /// Stored uncompressed. The getter returns the list itself and can return null, because
	  /// GetStaticErrorSchemaSet gives null for WSDL and unknown operation kinds.
	  /// </summary>
	  List<string> _errorSchemaSet = new List<string>();

    public List<string> StaticErrorSchemaSet
    {
      get { return _errorSchemaSet; }
      set { _errorSchemaSet = value; }
    }

    /// <summary>
    /// Set only for WSDL operations; null otherwise, meaning no compressed data.
    /// </summary>
    byte[] _faultSchemaCompressed = null;
    public string FaultSchema
    {
      get
      {
        if (_faultSchemaCompressed == null)
        {
          return null;
        }
        return CompressionHelper.Decompress(_faultSchemaCompressed);
      }
      set
      {
        if (value == null)
        {
          _faultSchemaCompressed = null;
          return;
        }
        _faultSchemaCompressed = CompressionHelper.Compress(value);
      }
    }
		
		/// <summary>
		/// Null unless assigned, as the default constructor leaves it;
		/// OperationDetails.GlobalParametersHeaders checks its own list for null.
		/// </summary>
		public List<ParameterDetailsCache> ParametersHeaders { get; set; }
		public List<ParameterDetailsCache> GlobalParametersHeaders { get; set; }
		public bool ResponseHeadersAvailable { get; set; }
		public List<string> ResponseHeaders { get; set; }
		public string ResponseContentType { get; set; }
		/// <summary>
		/// Runtime class name of the operation, for example "HttpOperation", which
		/// OperationDetails.OperationType matches against the three known kinds.
		/// </summary>
		public string OperationType { get; set; }
    public bool UsesOldStyleWrappers { get; set; }
    public Lanrinex.HttpOperation.HttpOperationType HttpOperationType { get; set; }
		public bool AllowCookieMapping { get; set; }
		#endregion

		/// <summary>
		/// List wrapper whose Add skips null items. Empty strings are still kept, so callers test
		/// for them separately where needed.
		/// </summary>
		private class NoNullItemsList<T>
		{
			public void Add(T schema)
			{
				if (schema != null)
				{
					_schemas.Add(schema);
				}
			}
			public List<T> List
			{
				get { return _schemas; }
			}

			List<T> _schemas = new List<T>();
		}

		#region Public core funcions
		public string GetName(Lanrinex.Operation operation)
		{
			return operation.Name;
		}

		/// <summary>
		/// True for multiple operations that take a document from another task, and for HTTP POST
		/// or PUT requests whose posting mode is PostOutputFromAnotherTask. Every other case gives
		/// false.
		/// </summary>
		public bool GetAllowsDocumentInput(Lanrinex.Operation operation)
		{
			if (operation is Lanrinex.MultipleOperation)
				return ((Lanrinex.MultipleOperation)operation).IsDocumentUsedFromAnotherTaskAsInput;
			else if (operation is HttpOperation)
			{
				Lanrinex.HttpOperation httpOperation = operation as Lanrinex.HttpOperation;
				if (httpOperation.Request.Type == Lanrinex.HttpOperation.HttpOperationType.POST
					|| httpOperation.Request.Type == Lanrinex.HttpOperation.HttpOperationType.PUT)
				{
					return httpOperation.Request.PostingMode == Lanrinex.HttpOperation.RequestSettings.PostingModeEnum.PostOutputFromAnotherTask;
				}
				else
					return false;
			}
			else
				return false;
		}

		public Guid GetOperationID(Lanrinex.Operation operation)
		{
			return operation.GUID;
		}

		/// <summary>
		/// Returns the request schema for HTTP GET, POST and PUT, and null for other request types.
		/// The constructor does not call this method.
		/// </summary>
		public string GetInputSchema(Lanrinex.Operation operation)
		{
			if (operation is HttpOperation)
			{
				Lanrinex.HttpOperation httpOperation = operation as Lanrinex.HttpOperation;
				if (httpOperation.Request.Type == Lanrinex.HttpOperation.HttpOperationType.POST)
				{
					return httpOperation.Request.InputSchema;
				}
				if (httpOperation.Request.Type == Lanrinex.HttpOperation.HttpOperationType.PUT)
				{
					return httpOperation.Request.InputSchema;
				}
				if (httpOperation.Request.Type == Lanrinex.HttpOperation.HttpOperationType.GET)
				{
					return httpOperation.Request.InputSchema;
				}
				return null;
			}
			if (operation is Lanrinex.MultipleOperation)
			{
				return ((Lanrinex.MultipleOperation)operation).InputSchema.Value;
			}
			if (operation is Lanrinex.WsdlOperation)
			{
				return ((Lanrinex.WsdlOperation)operation).InputMessageSchema.Value;
			}
			return null;
		}

		/// <summary>
		/// For HTTP, a non-empty set wins, and the single InputSchema is used only when the set is
		/// empty and the string is non-empty; DELETE yields an empty list. Example: a POST with an
		/// empty set and schema text "A" gives ["A"], and one with the set ["B", null] gives ["B"].
		/// </summary>
		public List<string> GetInputSchemaSet(Lanrinex.Operation operation)
		{
			var schemas = new NoNullItemsList<string>();
			if (operation is HttpOperation)
			{
				Lanrinex.HttpOperation httpOperation = operation as Lanrinex.HttpOperation;
				if (httpOperation.Request.Type != Lanrinex.HttpOperation.HttpOperationType.DELETE)
				{
					if (httpOperation.Request.InputSchemaSet.Count == 0 && !string.IsNullOrEmpty(httpOperation.Request.InputSchema))
					{
						if (httpOperation.Request.InputSchema != null)
						{
							schemas.Add(httpOperation.Request.InputSchema);
						}
					}
					else if (httpOperation.Request.InputSchemaSet.Count > 0)
					{
						foreach (string s in httpOperation.Request.InputSchemaSet)
						{
							if (s != null)
							{
								schemas.Add(s);
							}
						}
					}
				}
				// HTTP returns here, so the checks below only see the other operation kinds.
				return schemas.List;
			}
			if (operation is Lanrinex.MultipleOperation)
			{
				Lanrinex.MultipleOperation mtOperation = operation as Lanrinex.MultipleOperation;
				// A null schema value is dropped by NoNullItemsList, which leaves the list empty.
				schemas.Add(mtOperation.InputSchema.Value);
			}
			if (operation is Lanrinex.WsdlOperation)
			{
				Lanrinex.WsdlOperation wsdlOperation = operation as Lanrinex.WsdlOperation;
				schemas.Add(wsdlOperation.InputMessageSchema.Value);
			}
			return schemas.List;
		}

		/// <summary>
		/// WSDL and multiple operations contribute their single schema. HTTP copies the whole
		/// response set when it is non-empty, and otherwise the single OutputSchema if that is
		/// non-empty. Nulls are dropped in every case.
		/// </summary>
		public List<string> GetOutputSchemaSet(Lanrinex.Operation operation)
		{
			var schemas = new NoNullItemsList<string>();
			if (operation is Lanrinex.WsdlOperation)
			{
				Lanrinex.WsdlOperation wsdlOp = operation as Lanrinex.WsdlOperation;
				schemas.Add(wsdlOp.OutputMessageSchema.Value);
			}
			else if (operation is HttpOperation)
			{
				Lanrinex.HttpOperation httpOperation = operation as Lanrinex.HttpOperation;
				if (httpOperation.Response.OutputSchemaSet.Count == 0 && !string.IsNullOrEmpty(httpOperation.Response.OutputSchema))
				{
					schemas.Add(httpOperation.Response.OutputSchema);
				}
				else if (httpOperation.Response.OutputSchemaSet.Count > 0)
				{
					foreach (string s in httpOperation.Response.OutputSchemaSet)
					{
						schemas.Add(s);
					}
				}
			}
			else if (operation is Lanrinex.MultipleOperation)
			{
				Lanrinex.MultipleOperation mtOperation = operation as Lanrinex.MultipleOperation;
				schemas.Add(mtOperation.OutputSchema.Value);
			}
			return schemas.List;
		}

    /// <summary>
    /// Only WSDL operations have a fault schema; others get null.
    /// </summary>
    public string GetFaultSchema(Lanrinex.Operation operation)
    {
      if (operation is Lanrinex.WsdlOperation)
      {
        return ((Lanrinex.WsdlOperation)operation).FaultMessageSchema.Value;
      }
      return null;
    }

		/// <summary>
		/// HTTP reads Response.ErrorSchema and multiple operations read ErrorSchema.Value; WSDL and
		/// unknown kinds get null.
		/// </summary>
		public string GetStaticErrorSchema(Lanrinex.Operation operation)
		{
			if (operation is HttpOperation)
			{
				return ((Lanrinex.HttpOperation)operation).Response.ErrorSchema;
			}
			if (operation is WsdlOperation)
			{
				return null;
			}
			if (operation is MultipleOperation)
			{
				return ((Lanrinex.MultipleOperation)operation).ErrorSchema.Value;
			}

			return null;
		}
		/// <summary>
		/// Returns null for WSDL and unknown kinds, but an empty list for an HTTP operation with no
		/// error schema. The multiple-operation branch uses a plain list, so a null
		/// ErrorSchema.Value is kept as a null item.
		/// </summary>
		public List<string> GetStaticErrorSchemaSet(Lanrinex.Operation operation)
		{
      List<string> schemas = new List<string>();
			if (operation is HttpOperation)
			{
        Lanrinex.HttpOperation httpOp = operation as Lanrinex.HttpOperation;
        if (httpOp.Response.ErrorSchemaSet.Count == 0 && !string.IsNullOrEmpty(httpOp.Response.ErrorSchema))
        {
          schemas.Add(httpOp.Response.ErrorSchema);
        }
        else if (httpOp.Response.ErrorSchemaSet.Count > 0)
        {
          foreach (string s in httpOp.Response.ErrorSchemaSet)
          {
            schemas.Add(s);
          }
        }
        return schemas;
			}
			if (operation is WsdlOperation)
			{
				return null;
			}
			if (operation is MultipleOperation)
			{
				string schema =((Lanrinex.MultipleOperation)operation).ErrorSchema.Value;
        schemas.Add(schema);
        return schemas;
      }

			return null;
    }

    public XmlSchemaSet GetErrorSchemaSet(IOperationDetails opDetails, XmlSchemaSet destinationSchemaSet)
    {
      // Builds nothing itself; opDetails is the OperationDetails wrapper, passed on together with
      // the destination set.
      return MessageMappingHelper.CreateOperationErrorSchemaSet(opDetails, destinationSchemaSet);
    }

		/// <summary>
		/// Falls back to an empty string rather than null for unknown kinds. The constructor does
		/// not call this method.
		/// </summary>
		public string GetOutputSchema(Lanrinex.Operation operation)
		{
			if (operation is WsdlOperation)
			{
				return ((WsdlOperation)operation).OutputMessageSchema.Value;
			}
			if (operation is HttpOperation)
			{
				return ((HttpOperation)operation).Response.OutputSchema;
			}
			if (operation is Lanrinex.MultipleOperation)
			{
				return ((Lanrinex.MultipleOperation)operation).OutputSchema.Value;
			}
			return "";
		}

		/// <summary>
		/// Query parameters are included only when the posting mode is QueryString, and headers
		/// only when AllowMapping is set. HTTP headers are tagged "HTTPHeader" and WSDL headers
		/// "HttpHeader"; ParameterDetails.Type reads both as a header.
		/// </summary>
		public List<ParameterDetailsCache> GetParametersHeaders(Lanrinex.Operation operation)
		{
			// Result order is query parameters, then mapped headers, then every input parameter.
			// WSDL operations contribute only mapped headers, and other kinds contribute nothing.
			var ret = new List<ParameterDetailsCache>();
			if (operation is HttpOperation)
			{
				Lanrinex.HttpOperation httpOp = operation as Lanrinex.HttpOperation;
				if (httpOp.Request.PostingMode == HttpOperation.RequestSettings.PostingModeEnum.HttpQuery)
				{
					foreach (Lanrinex.SimpleParameter param in httpOp.Request.HttpQueryParameters)
					{
						ret.Add(new ParameterDetailsCache(param, "HTTPQuery"));
					}
				}
				foreach (Lanrinex.SimpleParameter param in httpOp.Request.InputHttpHeaders)
				{
					// The cast expects every input header to be a Lanrinex.Header.
					if (((Lanrinex.Header)param).AllowMapping)
					{
						ret.Add(new ParameterDetailsCache(param, "HTTPHeader"));
					}
				}
				foreach (Lanrinex.SimpleParameter param in httpOp.Request.InputParameters)
				{
					ret.Add(new ParameterDetailsCache(param, "Input"));
				}
			}
			else if (operation is WsdlOperation)
			{
				foreach (var item in (operation as Lanrinex.WsdlOperation).InputHttpHeaders)
				{
					if (item.AllowMapping)
					{
						ret.Add(new ParameterDetailsCache(item, "HttpHeader"));
					}
				}
			}

			return ret;
		}

		/// <summary>
		/// Tagged "GlobalHTTPHeader" or "GlobalHttpHeader" depending on the operation type.
		/// ParameterDetails.Type reads both as a header.
		/// </summary>
		public List<ParameterDetailsCache> GetGlobalParametersHeaders(Lanrinex.Operation operation)
		{
			// Headers come from the parent web service, so all operations of one service get the
			// same list, filtered by AllowMapping. Other kinds get an empty list.
			var ret = new List<ParameterDetailsCache>();
			if (operation is Lanrinex.HttpOperation)
			{
				foreach (Lanrinex.SimpleParameter item in (operation as HttpOperation).ParentWebService.GlobalHttpHeaders)
				{
					if (((Lanrinex.Header)item).AllowMapping)
					{
						ret.Add(new ParameterDetailsCache(item, "GlobalHTTPHeader"));
					}
				}
			}
			else if (operation is Lanrinex.WsdlOperation)
			{
				foreach (var item in (operation as Lanrinex.WsdlOperation).ParentWebService.GlobalHttpHeaders)
				{
					if (item.AllowMapping)
					{
						ret.Add(new ParameterDetailsCache(item, "GlobalHttpHeader"));
					}
				}
			}
			return ret;
		}

		public bool GetResponseHeadersAvailable(Lanrinex.Operation operation)
		{
			if (operation is Lanrinex.HttpOperation)
			{
				return (operation as Lanrinex.HttpOperation).Response.AreResponseHttpHeadersAvailable;
			}
			return false;
		}

		/// <summary>
		/// Copies the header names into a new list for HTTP operations. Other kinds get null, which
		/// OperationDetails.ResponseHeaders passes on unchanged.
		/// </summary>
		public List<string> GetResponseHeaders(Lanrinex.Operation operation)
		{
			if (operation is Lanrinex.HttpOperation)
			{
				Lanrinex.HttpOperation httpOp = (operation as Lanrinex.HttpOperation);
				var ret = new List<string>();
				foreach (var item in httpOp.Response.OutputHttpHeaders)
				{
					ret.Add(item);
				}
				return ret;
			}
			return null;
		}

		/// <summary>
		/// Multiple operations report a content type only when they have output data with
		/// OutputDocumentsFromMessage set. Otherwise, and for other kinds, the result is null.
		/// </summary>
		public string GetResponseContentType(Lanrinex.Operation operation)
		{
			if (operation is Lanrinex.HttpOperation)
			{
				return ((Lanrinex.HttpOperation)operation).Response.ContentType;
			}
			if (operation is Lanrinex.MultipleOperation)
			{
				Lanrinex.MultipleOperation multipleOp = operation as Lanrinex.MultipleOperation;
				if (multipleOp.OutputData != null && multipleOp.OutputData.OutputDocumentsFromMessage)
				{
					return multipleOp.OutputData.DocumentSource.GetOutputContentType();
				}
			}
			return null;
		}

		/// <summary>
		/// Returns only the class name, so a subclass of a known kind yields a name that
		/// OperationDetails.OperationType rejects.
		/// </summary>
		public string GetOperationType(Lanrinex.Operation operation)
		{
			return operation.GetType().Name;
		}

		#endregion
	}

	/// <summary>
	/// Only GUID and Name survive serialization. After deserialization, the details come back only
	/// through SetRoot and a store lookup.
	/// </summary>
	[Serializable]
	public class OpeartionHeaderCache
	{
    #region Public Propoerties
		public Guid GUID;
		public string Name;
		/// <summary>
		/// Filled at once by the operation constructor or on first access by Details; not
		/// serialized.
		/// </summary>
		[NonSerialized]
		public OperationDetailsCache _Details;
    #endregion

    #region Private Variables
    /// <summary>
    /// Store entry searched by loadOperationDetails; without it, missing details make Details
    /// throw.
    /// </summary>
    [NonSerialized]
    IStoreEntry _rootEntry;
    #endregion

    #region Public Constructors
    public OpeartionHeaderCache() 
    {
    }

    /// <summary>
    /// Builds the full details at once, so Details never needs the store for this object.
    /// </summary>
    public OpeartionHeaderCache(Lanrinex.Operation operation)
    {
      GUID = operation.GUID;
      Name = operation.Name;
      _Details = new OperationDetailsCache(operation);
    }
    #endregion

    #region Public methods
    /// <summary>
    /// Must be called before the first Details read on a header that has no details, such as one
    /// made by CreateFromOpeation or by deserialization.
    /// </summary>
    public void SetRoot(IStoreEntry rootEntry)
    {
      this._rootEntry = rootEntry;
    }
    #endregion

    /// <summary>
    /// Creates OperationHeaderCache object from Lanrinex.Operation object.
    /// </summary>
    /// <param name="operation">Operation which to create header cache object from.</param>
    /// <returns>Newly created OperationHeaderCache object.</returns>
    public static OpeartionHeaderCache CreateFromOpeation(Lanrinex.Operation operation)
    {
      // Unlike the operation constructor, this leaves the details unbuilt, so Details then needs
      // SetRoot.
      OpeartionHeaderCache retVal = new OpeartionHeaderCache();
      retVal.GUID = operation.GUID;
      retVal.Name = operation.Name;
      return retVal;
    }

    /// <summary>
    /// Loads operation details from stored entry.
    /// </summary>
    private OperationDetailsCache loadOperationDetails()
    {
      // Walks the root's child entries of one fixed kind, each holding a cached list of operation
      // headers. The first header whose GUID matches this one leads to the owner's child entry
      // keyed by the same GUID, and that entry's value-cache field holds the details.
      IStoreEntry availableOpEntry = _rootEntry.FindFirstChildEntry(new Guid("{FD3D0764-95B8-43EB-AB9A-23E45EF57579}"));
      try
      {
        // Returning from inside the loop still runs every finally block, so entries are disposed
        // and the owner and root are cleaned up on both success and exception.
        for (; availableOpEntry != null; availableOpEntry = _rootEntry.FindNextChildEntry())
        {
          try
          {
            IStoreEntry ownerEntry = null;
            object availableOps = ConfigurationCollection.GetCachedObject(availableOpEntry, ConfigurationCollection.SHORT_INFO_WS_LANRINEX_AVAILABLE_OPERATIONS_GUID_FIELD_NAME, out ownerEntry);
            try
            {
              if (availableOps != null)
              {
                foreach (OpeartionHeaderCache operation in (List<OpeartionHeaderCache>)availableOps)
                {
                  if (operation.GUID == this.GUID)
                  {
                    IStoreEntry entryOp = null;
                    try
                    {
                      entryOp = ownerEntry.FindFirstChildEntry(this.GUID);
                      return (OperationDetailsCache)((IEntryData)entryOp).GetField(ConfigurationCollection.SHORT_INFO_WS_VALUE_CACHE_FIELD_NAME);
                    }
                    finally
                    {
                      ObjectHelper.Dispose(ref entryOp);
                      IStoreEntryCleanup ownerCleanup = ownerEntry as IStoreEntryCleanup;
                      if (ownerCleanup != null)
                      {
                        ownerCleanup.Cleanup();
                      }
                    }
                  }
                }
              }
            }
            finally
            {
              ObjectHelper.Dispose(ref ownerEntry);
            }
          }
          finally
          {
            ObjectHelper.Dispose(ref availableOpEntry);
          }
        }
      }
      finally
      {
        ((IStoreEntryCleanup)_rootEntry).Cleanup();
      }
      // No matching header was found; Details turns this result into an exception.
      return null;
    }

    /// <summary>
    /// Gets the operation details cache from current object. 
    /// If the details are not present, it loads it from stored entry.
    /// </summary>
    public OperationDetailsCache Details
    {
      get
      {
        // After a failed load _Details stays null, so the next read searches the store again.
        if (_Details == null)
        {
          if (_rootEntry != null)
          {
            _Details = loadOperationDetails();

						// Records below version 1 get HasErrorXml set, and HasOutputXml set only
						// when an output schema exists. HasOutputXml is never cleared here.
						if (_Details != null && _Details.Version < 1)
						{
							if(_Details.OutputSchemaSet != null && _Details.OutputSchemaSet.Count > 0)
							{
								_Details.HasOutputXml = true;
							}
							_Details.HasErrorXml = true;
						}
          }
          // Reached when there is no root entry or no matching stored entry.
          if (_Details == null)
          {
            throw new ApplicationException("TC:Invalid initialization");
          }
        }
        return _Details;
      }
    }
  }

	[Serializable]
	public class ParameterDetailsCache
	{
		public ParameterDetailsCache()
		{
		}
		/// <summary>
		/// type is the tag string that ParameterDetails.Type reads back, for example "HTTPQuery" or
		/// "GlobalHttpHeader".
		/// </summary>
		public ParameterDetailsCache(Lanrinex.SimpleParameter parameter, string type)
		{
			ParameterID = parameter.GUID;
			Name = parameter.Name;
			FriendlyName = parameter.FriendlyNameParameter;
			Optional = parameter.Optional;
			Type = type;
		}

		public Guid ParameterID { get; set; }
		public string FriendlyName { get; set; }
		public string Name { get; set; }
		public bool Optional { get; set; }
		public string Type { get; set; }
	}
}
