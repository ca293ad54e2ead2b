/*
 * TestParameter wraps a SimpleParameter as one row of the test grid. It forwards Name and Value to
 * that parameter and adds a required flag. The binding object flattens every web service's
 * operations, followed by the multiple operations, into one list that is rebuilt on each read. The
 * controller picks from that list by the selected index, so the order of the list matters. Results
 * holds the most recent invoke result.
 */
using System.Collections.Generic;
using Lanrinex;
using System.Xml.Serialization;


using Tool.Helpers;
using Lanrinex.Web;
using Dtl.Shared.Xml;
using System.Xml.Schema;
using solvelio;
using System.Windows.Forms;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;
using Newtonsoft.Json.Serialization;
using Newtonsoft.Json.Schema;
namespace Tool.TestWebServiceConfiguration
{
	/// <summary>
	/// Name and Value read as null and ignore writes when no parameter is wrapped, as with the
	/// parameterless constructor.
	/// </summary>
	public class TestParameter
	{
		private SimpleParameter _parameter;
		private bool _required;
		
		public TestParameter() : this(null, false)
		{
		}
		
		public TestParameter(SimpleParameter parameter): this(parameter, false)
		{
		}
		
		/// <summary>
		/// The controller's OnTest refuses to send anything while a required row has an empty
		/// Value.
		/// </summary>
		public TestParameter(SimpleParameter parameter, bool required)
		{
			_required = required;
			_parameter = parameter;
		}
		
		public string Name
		{
			get
			{
				if (_parameter == null)
				{
					return null;
				}
				return _parameter.Name; 
			}
			set
			{
				if (_parameter != null)
				{
					_parameter.Name = value;
				}
			}
		}
		
		public string Value
		{
			get 
			{
				if (_parameter == null)
				{
					return null;
				}
				return _parameter.Value; 
			}
			set
			{
				if (_parameter != null)
				{
					_parameter.Value = value;
				}
			}
		}
		
		
		
		public SimpleParameter Parameter
		{
			get
			{
				return _parameter;
			}
		}
		
		public bool IsRequired
		{
			get
			{
				return _required;
			}
		}
		
	}
	
	public class TestWebServiceConfigurationBindingObject : LanrinexBindingObject
	{
		public TestWebServiceConfigurationBindingObject(Lanrinex.Lanrinex lanrinex) : base(lanrinex) 
		{
			this.Results = new RuntimeInvokeResult();
		}
		
		public override object Clone()
		{
			// The clone starts with a fresh RuntimeInvokeResult and no DefaultOperation, keeping
			// only a copy of the Lanrinex.
			return new TestWebServiceConfigurationBindingObject(BindingObject.CloneLanrinex(this.Lanrinex));
		}
		
		public Operation DefaultOperation { get; set; }
		/// <summary>
		/// A new list is built on every get, so the same index must be read against the same web
		/// service order. For example, two HTTP services with 2 and 3 operations plus one multiple
		/// operation give indices 0-1, 2-4 and 5. Any service that is not an HttpWebService is read
		/// as a WsdlWebService.
		/// </summary>
		public List<Operation> Operations
		{
			get
			{
				var operations = new List<Operation>();
				foreach (var aWebService in this.Lanrinex.WebServices)
				{
					var httpService = aWebService as HttpWebService;			
					if (httpService != null)
					{
						foreach (var operation in httpService.Operations)
						{
							operations.Add(operation);
						}
						// Skips the WSDL cast for a service already handled as HTTP.
						continue;
					}
					var wsdlService = aWebService as WsdlWebService;
					foreach (var operation in wsdlService.Operations)
					{
						operations.Add(operation);
					}
				}
				
				foreach (var operation in this.Lanrinex.MultipleOperations)
				{
					operations.Add(operation);
				}
				return operations;
			}
		}
		public string Name
		{
			get { return this.Lanrinex.Name; }
			set { this.Lanrinex.Name = value; }
		}		
		
		/// <summary>
		/// Replaced by the controller with the result of each test call.
		/// </summary>
		public RuntimeInvokeResult Results { get; set; }
	}
}
