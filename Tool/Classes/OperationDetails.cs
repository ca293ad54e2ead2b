/*
 * Exposes a cached operation record through the IOperationDetails and IParameterDetails
 * interfaces. OperationDetails holds an OpeartionHeaderCache and reads nearly every value from its
 * Details, so the first read may load details from the store, and that read throws if none can be
 * found. Schema text is turned into XmlSchemaSet objects on each access, and the parameter
 * properties build new wrapper lists each time. ParameterDetails maps the string type tags written
 * by the cache into the ParameterType enum.
 */
using System;
using System.Xml.Schema;
using System.IO;
using System.Collections.Generic;
using Tool.Helpers;
using TIAPI;
using TIAPI.StrongTypes;

namespace Tool.Classes
{
	public class OperationDetails : Tool.Interfaces.IOperationDetails
	{
		/// <summary>
		/// Source of every value here. Properties that read Details need a header that was built
		/// from an operation or given a root entry through SetRoot.
		/// </summary>
		private Tool.LanrinexCache.OpeartionHeaderCache _operation;
		
		/// <summary>
		/// Keep reference to the web service the operation belongs to.
		/// </summary>
		private Lanrinex.WebService _webService;

		/// <summary>
		/// Without a web service, NameWithProject returns the bare operation name.
		/// </summary>
		public OperationDetails(Tool.LanrinexCache.OpeartionHeaderCache operation)
		{
			_operation = operation;
		}

		public OperationDetails(Tool.LanrinexCache.OpeartionHeaderCache operation, Lanrinex.WebService webService)
		{
			_operation = operation;
			_webService = webService;
		}

		public bool HasOutputXml
		{
			get
			{
				return _operation.Details.HasOutputXml;
			}
		}

		public bool HasErrorXml
		{
			get
			{
				return _operation.Details.HasErrorXml;
			}
		}

		public bool AllowsDocumentInput
		{
			get
			{
				return _operation.Details.AllowsDocumentInput;
			}
		}

		public string Name
		{
			get
			{
				return _operation.Name;
			}
		}

		/// <summary>
		/// Prefixes the web service name unless it is already there: service "Shop" with operation
		/// "GetItems" gives "Shop_GetItems", and an operation already named "Shop_GetItems" is
		/// returned unchanged.
		/// </summary>
		public string NameWithProject
		{
			get
			{
				string retVal = string.Empty;
				if (_webService != null)
				{
					if(!_operation.Name.StartsWith(_webService.Name + "_"))
					{
						retVal = _webService.Name + "_" + _operation.Name;
					}
					else
					{
						retVal = _operation.Name;
					}
				}
				else
				{
					retVal = _operation.Name;
				}
				return retVal;
			}
		}

		public Guid OperationID
		{
			get
			{
				return _operation.GUID;
			}
		}

		public string InputSchema
		{
			get
			{
				return _operation.Details.InputSchema;
			}
		}

		public System.Xml.Schema.XmlSchemaSet InputSchemaSet
		{
			get
			{
				XmlSchemaSet inputSchemaSet = new XmlSchemaSet();
				// Prefers the stored list of schemas and parses the single InputSchema string only
				// when that list is empty. Any exception, including a null InputSchema reaching
				// StringReader, makes the property return null, so callers must check for null.
				try
				{
					if (_operation.Details.InputSchemaSet.Count > 0)
					{
						inputSchemaSet = SchemaLoader.RestoreSchemaSet(_operation.Details.InputSchemaSet);
					}
					else
					{
						var schema = XmlSchema.Read(new StringReader(this.InputSchema), null);
						inputSchemaSet.Add(schema);
					}
				}
				catch
				{
					return null;
				}
				return inputSchemaSet;
			}
		}

		public IList<Interfaces.IParameterDetails> ParametersHeaders
		{
			get
			{
				// Wraps each cached parameter in a new ParameterDetails and keeps the cache's
				// order: query parameters, mapped headers, then inputs.
				var ret = new List<Interfaces.IParameterDetails>();
				foreach (var item in _operation.Details.ParametersHeaders)
				{
					ParameterDetails param = new ParameterDetails(item);
          ret.Add(param);
				}
				return ret;
			}
		}

		public IList<Interfaces.IParameterDetails> GlobalParametersHeaders
		{
			get
			{
				var ret = new List<Interfaces.IParameterDetails>();
				// A null cached list, which a default-constructed cache holds, gives an empty
				// result.
				if (_operation.Details.GlobalParametersHeaders != null)
				{
					foreach (var item in _operation.Details.GlobalParametersHeaders)
					{
						ParameterDetails param = new ParameterDetails(item);
            ret.Add(param);
					}
				}
				return ret;
			}
		}

		public bool ResponseHeadersAvailable
		{
			get
			{
				return _operation.Details.ResponseHeadersAvailable;
			}
		}

		public IList<string> ResponseHeaders
		{
			get
			{
				// Returns the cached list itself, so a caller's changes reach the cache. For
				// operations that are not HTTP it is null.
				return _operation.Details.ResponseHeaders;
			}
		}

		/// <summary>
		/// The setter writes through to the cache, where the text is stored compressed.
		/// </summary>
		public string OutputSchema
		{
			set
			{
				_operation.Details.OutputSchema = value;
			}
			get
			{
				return _operation.Details.OutputSchema;
			}
		}

		public System.Xml.Schema.XmlSchemaSet OutputSchemaSet
		{
			get
			{
				XmlSchemaSet outputSchemaSet = new XmlSchemaSet();
				// Same rule as InputSchemaSet: the stored set first, then the single OutputSchema
				// string, and null on any failure.
				try
				{
					if (_operation.Details.OutputSchemaSet.Count > 0)
					{
						outputSchemaSet = SchemaLoader.RestoreSchemaSet(_operation.Details.OutputSchemaSet);
					}
					else
					{
						var schema = XmlSchema.Read(new StringReader(this.OutputSchema), null);
						outputSchemaSet.Add(schema);
					}
				}
				catch
				{
					return null;
				}
				return outputSchemaSet;
			}
		}

    public XmlSchemaSet GetErrorSchemaSet(XmlSchemaSet destinationSchemaSet)
    {
      // Passes this wrapper to the cache, which hands it to MessageMappingHelper together with the
      // destination set.
      return _operation.Details.GetErrorSchemaSet(this,destinationSchemaSet);
    }

		public string ResponseContentType
		{
			get
			{
				return _operation.Details.ResponseContentType;
			}
		}

		public Tool.Enums.OperationType OperationType
		{
			get
			{
				// Matches the runtime class name stored by the cache. Any other name, such as that
				// of a subclass, throws NotSupportedException.
				if (_operation.Details.OperationType == "HttpOperation")
				{
					return Enums.OperationType.HTTP;
				}
				if (_operation.Details.OperationType == "WsdlOperation")
				{
					return Enums.OperationType.WSDL;
				}
				if (_operation.Details.OperationType == "MultipleOperation")
				{
					return Enums.OperationType.MULTIOP;
				}
				throw new NotSupportedException();
			}
		}

    public bool UsesOldStyleWrappers
    {
      get
      {
        return _operation.Details.UsesOldStyleWrappers;
      }
    }

		public string StaticErrorSchema
		{
			get
			{
				return _operation.Details.StaticErrorSchema;
			}
		}

		public System.Xml.Schema.XmlSchemaSet StaticErrorSchemaSet
		{
			get
			{
				XmlSchemaSet staticErrorSchemaSet = new XmlSchemaSet();
				// Unlike the input and output sets, there is no fallback to the single
				// StaticErrorSchema string. Any restore failure returns null.
				try
				{
					staticErrorSchemaSet = SchemaLoader.RestoreSchemaSet(_operation.Details.StaticErrorSchemaSet);
				}
				catch
				{
					return null;
				}

				return staticErrorSchemaSet;
			}
		}

    public string FaultSchema
    {
      get
      {
        return _operation.Details.FaultSchema;
      }
    }

    /// <summary>
    /// Operations that are not HTTP have GET stored here, so the value only means something when
    /// OperationType is HTTP.
    /// </summary>
    public Lanrinex.HttpOperation.HttpOperationType HttpOperationType
    {
      get { return _operation.Details.HttpOperationType; }
    }

		public bool AllowCookieMapping
		{
			get { return _operation.Details.AllowCookieMapping; }
		}
	}


	/// <summary>
	/// Read-only view over one ParameterDetailsCache.
	/// </summary>
	internal class ParameterDetails : Interfaces.IParameterDetails
	{
		private Tool.LanrinexCache.ParameterDetailsCache _parameter;

		public ParameterDetails(Tool.LanrinexCache.ParameterDetailsCache param)
		{
			_parameter = param;
		}


		public Guid ParameterID
		{
			get
			{
				return _parameter.ParameterID;
			}
		}

		public string FriendlyName
		{
			get
			{
				return _parameter.FriendlyName;
			}
		}

		public string Name
		{
			get
			{
				return _parameter.Name;
			}
		}

		public bool Optional
		{
			get
			{
				return _parameter.Optional;
			}
		}

		/// <summary>
		/// Every header tag (HTTP or WSDL, operation or global) is an HTTP header.
		/// </summary>
		public Tool.Enums.ParameterType Type
		{
			get
			{
				// Tags come from GetParametersHeaders, GetGlobalParametersHeaders and their HTTP
				// and WSDL branches. An unrecognised tag throws ApplicationException with the tag
				// in the message.
				switch (_parameter.Type)
				{
					case "HTTPQuery":
						return Tool.Enums.ParameterType.HTTPQuery;
					case "HTTPHeader":
					case "HttpHeader":
					case "GlobalHTTPHeader":
					case "GlobalHttpHeader":
						return Tool.Enums.ParameterType.HTTPHeader;
					case "Input":
						return Tool.Enums.ParameterType.Input;
					default:
						throw new ApplicationException("Invlid parameter type: " + _parameter.Type);

				}
			}
		}
	}
}
