/*
 * Collects diagnostic output for a web service connector through one shared tracer instance.
 * Level-gated messages go to an Allador.Utils.Trace that is set up from the logging registry key.
 * The SaveTraceData and SaveWCFTraceData overloads append raw text, dictionaries or HTTP headers
 * to one log file and pass the same text to Logger. ExtendedLoggingEnabled opens every gate: it
 * makes CanTrace and both WCF trace checks return true, and every save path except
 * SaveWCFTraceData checks it before writing. The log directory is read from the registry on each
 * save, while the file name is fixed on first use.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Text;
using System.ServiceModel.Web;
using Microsoft.Win32;
using Allador.Utils;
using TIAPI.StrongTypes;

namespace Tool.Classes.Runtime
{
	public class WebServiceRuntimeTracer
	{
		private const string WST_TASKCENTRE_LOGGING_LOCATION_KEY_ROOT = @"SOFTWARE\Allador Software\TaskCentre\Logging";
		private const string WST_TASKCENTRE_LOG_DIR = @"LogDir";

        //The path of WebServiceConnector provider parameters
        private const string WST_PARAMETERS_LOCATION_KEY_ROOT = @"SOFTWARE\Allador Software\TaskCentre\Providers\{F6836170-E8D0-4839-816A-85837B617352}\Parameters";
		private const string WST_WCF_PROXY_TRACE_REQUESTS = @"WcfClientProxyTraceRequests";
		private const string WST_WCF_PROXY_TRACE_RESPONSES = @"WcfClientProxyTraceResponses";

		private static WebServiceRuntimeTracer _theInstance = null;
		Allador.Utils.Trace _trace = null;

		string _logFileName = null;

		/// <summary>
		/// Trace setup failures are swallowed so that getting the shared tracer never throws;
		/// _trace is assigned either way.
		/// </summary>
		private WebServiceRuntimeTracer()
		{
			_trace = new Trace();
			try
			{
				_trace.Init(WST_TASKCENTRE_LOGGING_LOCATION_KEY_ROOT, "WebServiceConnector");
			}
			catch (Exception)
			{
			}
		}

		/// <summary>
		/// Extended logging forces true. Otherwise the registry value must read as the integer 1: a
		/// DWORD of 1 becomes "1" and gives true, while 0, any other number or a missing value
		/// gives false. A value that is not numeric makes int.Parse throw FormatException to the
		/// caller.
		/// </summary>
		public bool IsWCFRequestsTraceEnabled()
		{
			if (ExtendedLoggingEnabled)
				return true;
			object objVal = ReadRegistryKey(WST_PARAMETERS_LOCATION_KEY_ROOT, WST_WCF_PROXY_TRACE_REQUESTS);
			return objVal != null && 1 == int.Parse(objVal.ToString());
		}

		/// <summary>
		/// Same rule as IsWCFRequestsTraceEnabled, applied to the responses value under the same
		/// provider parameters key.
		/// </summary>
		public bool IsWCFResponsesTraceEnabled()
		{
			if (ExtendedLoggingEnabled)
				return true;
			object objVal = ReadRegistryKey(WST_PARAMETERS_LOCATION_KEY_ROOT, WST_WCF_PROXY_TRACE_RESPONSES);
			return objVal != null && 1 == int.Parse(objVal.ToString());
		}

		#region Singleton INSTANCE

		/// <summary>
		/// Created on first access and then reused, so every caller shares one trace, one flag and
		/// one log file name.
		/// </summary>
		public static WebServiceRuntimeTracer Tracer
		{
			get
			{
				if (_theInstance == null)
				{
					_theInstance = new WebServiceRuntimeTracer();
				}
				return _theInstance;
			}
		}

		#endregion

		/// <summary>
		/// Turns on every trace level and all file and Logger output in the Save methods; it does
		/// not change what Trace itself is configured to log.
		/// </summary>
		public bool ExtendedLoggingEnabled { get; set; }

        public ILogger Logger { get; set; }

        /// <summary>
        /// Title and message are written as two separate Debug entries.
        /// </summary>
        public void DebugTrace(string title, string message)
		{
			if (CanTrace(LogLevel.Debug))
			{
				_trace.WriteLog(LogLevel.Debug, title);
				_trace.WriteLog(LogLevel.Debug, message);
			}
		}

		public void InfoTrace(string message)
		{
			if (CanTrace(LogLevel.Info))
				_trace.WriteLog(LogLevel.Info, message);
		}

		/// <summary>
		/// Writes the title once, then the message of the exception and of each inner exception in
		/// turn, outermost first.
		/// </summary>
		public void TraceException(string title, Exception e)
		{
			if (CanTrace(LogLevel.Debug))
			{
				_trace.WriteLog(LogLevel.Debug, string.Format("Exception caught: {0}", title));
				for (Exception theEx = e; theEx != null; theEx = theEx.InnerException)
					_trace.WriteLog(LogLevel.Debug, theEx.Message);
			}
		}

		bool CanTrace(LogLevel level)
		{
			return _trace.CanTrace(level) || ExtendedLoggingEnabled;
		}

		/// <summary>
		/// Only when extended logging is on, appends data unchanged to the shared log file and
		/// sends it to Logger. Any exception is passed to TraceException instead of being thrown.
		/// </summary>
		public void SaveTraceData(string data)
		{
			try
			{
				if (ExtendedLoggingEnabled)
				{
					string saveLocation = string.Format(@"{0}\{1}.log", GetLoggingDir(), GetLogFileName());
					Write(saveLocation, data);

                    Logger.LogEvent(LogEventType.Info, data, 0);

					WebOperationContext ctx = WebOperationContext.Current;

					IncomingWebRequestContext requestProperties = ctx.IncomingRequest;
				}
			}
			catch (Exception e)
			{
				Tracer.TraceException("Tool.Classes.Runtime.SaveWCFTraceData", e);
			}
		}

		/// <summary>
		/// Writes whenever called, with no ExtendedLoggingEnabled check. The Logger copy is
		/// prefixed with "SOAP message: ".
		/// </summary>
		public void SaveWCFTraceData(string data)
		{
			try
			{
				string saveLocation = string.Format(@"{0}\{1}.log", GetLoggingDir(), GetLogFileName());
				Write(saveLocation, data);

                Logger.LogEvent(LogEventType.Info, string.Format("SOAP message: {0}", data), 0);
			}
			catch (Exception e)
			{
				Tracer.TraceException("Tool.Classes.Runtime.SaveWCFTraceData", e);
			}
		}

		/// <summary>
		/// Builds the title line, then one key:value line per entry in dictionary order, each ended
		/// with Environment.NewLine. For example, title "Req" with the single entry a=1 gives
		/// "Req", newline, "a:1", newline.
		/// </summary>
		public void SaveTraceData(string title, Dictionary<string, string> data)
		{
			try
			{
				if (ExtendedLoggingEnabled)
				{
					StringBuilder log = new StringBuilder();
					string saveLocation = string.Format(@"{0}\{1}.log", GetLoggingDir(), GetLogFileName());
					log.Append(title);
					log.Append(Environment.NewLine);
					foreach (KeyValuePair<string, string> entry in data)
					{
						log.Append(string.Format("{0}:{1}", entry.Key, entry.Value));
						log.Append(Environment.NewLine);
					}
					Write(saveLocation, log.ToString());

					Logger.LogEvent(LogEventType.Info, log.ToString(), 0);
				}
			}
			catch (Exception e)
			{
				Tracer.TraceException("Tool.Classes.Runtime.SaveWCFTraceData", e);
			}
		}

		/// <summary>
		/// A null context writes nothing. Exceptions raised while reading the headers are dropped
		/// silently.
		/// </summary>
		public void SaveTraceData(string title, IncomingWebResponseContext context)
		{
			if (context != null)
			{
				try
				{
					SaveTraceWCFHeaders(title, context.Headers);
				}
				catch (Exception)
				{
				}
			}
		}

		public void SaveTraceData(string title, OutgoingWebRequestContext context)
		{
			if (context != null)
			{
				SaveTraceWCFHeaders(title, context.Headers);
			}
		}

		public void SaveTraceWCFHeaders(string title, WebHeaderCollection headers)
		{
			try
			{
				if (ExtendedLoggingEnabled)
				{
					StringBuilder log = new StringBuilder();
					string saveLocation = string.Format(@"{0}\{1}.log", GetLoggingDir(), GetLogFileName());
					log.Append(title);
					log.Append(Environment.NewLine);
					// GetKey gives the header name at each index, and the name indexer returns all
					// of that header's values joined by commas, so a repeated header produces a
					// single line.
					for (int i = 0; i < headers.Count; ++i)
					{
						string header = headers.GetKey(i);
						string value = headers[header];
						log.Append(string.Format("{0}:{1}", header, value));
						log.Append(Environment.NewLine);
					}
					Write(saveLocation, log.ToString());
                    Logger.LogEvent(LogEventType.Info, log.ToString(), 0);
				}
			}
			catch (Exception e)
			{
				Tracer.TraceException("Tool.Classes.Runtime.SaveWCFTraceData", e);
			}
		}

		/// <summary>
		/// Opens the HKLM subkey read-only and returns the raw value object, or null when either
		/// the key or the value is missing. The key handle is disposed on return.
		/// </summary>
		static object ReadRegistryKey(string root, string parameterName)
		{
			using (RegistryKey theKey = Registry.LocalMachine.OpenSubKey(root))
			{
				if (theKey != null)
				{
					object objVal = theKey.GetValue(parameterName);
					if (objVal != null)
						return objVal;
				}
			}
			return null;
		}

		void Write(string path, string data)
		{
			// Opens in append mode and creates the file if it does not exist. No separator is
			// added, so callers supply their own line breaks.
			using (StreamWriter sw = new StreamWriter(path, true))
			{
				sw.Write(data);
			}
		}

		/// <summary>
		/// Generated once and cached, so every save from the shared tracer goes to the same file.
		/// The name is a 17-digit yyyyMMddHHmmssfff local timestamp, an underscore, and the
		/// 8-character stem of a random file name.
		/// </summary>
		string GetLogFileName()
		{
			if (string.IsNullOrEmpty(_logFileName))
			{
				_logFileName = DateTime.Now.ToString("yyyyMMddHHmmssfff") + string.Format("_{0}", Path.GetFileNameWithoutExtension(Path.GetRandomFileName()));
			}
			return _logFileName;
		}

		/// <summary>
		/// Read fresh on each save, so a registry change takes effect on the next write while the
		/// file name stays the same.
		/// </summary>
		string GetLoggingDir()
		{
			return (string)ReadRegistryKey(WST_TASKCENTRE_LOGGING_LOCATION_KEY_ROOT, WST_TASKCENTRE_LOG_DIR);
		}
	}
}
