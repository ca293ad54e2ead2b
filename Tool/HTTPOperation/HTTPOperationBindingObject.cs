/*
 * Wraps an HttpOperation so that form controls can bind to it. Most properties read and write
 * straight through to the operation's Request, Response or parent service. Name is held locally
 * and copied onto the operation only once Validate passes the name check. Groups of boolean flags
 * each map one enum onto check-box or radio-style values. The schema-set properties rebuild a
 * compiled XmlSchemaSet from the stored schema strings on read, and write each schema back as a
 * string on write. Validate runs the base checks, then the operation name, then the query
 * parameters, then the input parameters, and returns at the first failure.
 */
using System;
using System.Text;
using System.ComponentModel;
using System.Windows.Forms;
using Tool.Controls;
using Tool.Helpers;
using Lanrinex;
using Iwsr;
using System.Xml.Schema;
using System.IO;

namespace Tool.HTTPOperation
{
    #region BindingObject
    public class HTTPOperationBindingObject : BindingObject, INameDescription
    {
        /// <summary>
        /// Operation being edited. The constructor accepts null, but every member except Name and
        /// Operation dereferences it, so those members need a non-null operation.
        /// </summary>
        private HttpOperation _operation = null;

        public HTTPOperationBindingObject(HttpOperation operation)
        {
            _operation = operation;
            if (_operation != null)
            {
                // Name is seeded from the operation only when one is given; with null, Name stays
                // null until it is bound or set.
                this.Name = _operation.Name;
            }
        }

        #region IBindingObject Members

        /// <summary>
        /// The clone wraps the same operation instance, so all operation-backed state is shared.
        /// Its Name is re-read from the operation, so an unvalidated Name edit on this object is
        /// not carried over.
        /// </summary>
        public override object Clone()
        {
            return new HTTPOperationBindingObject(_operation);
        }

        public override ValidationResult Validate()
        {
            // Base validation runs first; if it fails, nothing below touches the operation.
            ValidationResult result = base.Validate();
            if (!result.IsValid)
            {
                return result; //Return here because the object state is invalid
            }

            //Check operation name
            result = ValidationHelper.ValidateOperationOrParameterName(Name,
                Language.Text(LanguageConstants.ErrorMessageInvalidOperationName, Name));

            if (!result.IsValid)
            {
                return result;
            }

            // The name is pushed to the operation before the parameter checks. A later parameter
            // failure therefore still leaves the new name on the operation. Any exception from the
            // operation's Name setter becomes a failed result carrying the exception's message.
            try
            {
                _operation.Name = Name;
            }
            catch (Exception ex)
            {
                return new ValidationResult(ex.Message);
            }

            //Validate QueryString parameters
            if (IsHttpQuery && _operation.Request.HttpQueryParameters != null && _operation.Request.HttpQueryParameters.Count > 0)
            {
                // Query parameters are checked only in HttpQuery posting mode. All names are
                // checked in a first pass and all friendly names in a second, so a bad name is
                // reported before any bad friendly name.
                foreach (SimpleParameter p in _operation.Request.HttpQueryParameters)
                {
                    result = ValidationHelper.ValidateOperationOrParameterName(p.Name,
                        Language.Text(LanguageConstants.ErrorMessageInvalidHttpQueryParameterName));
                    if (!result.IsValid)
                    {
                        return result;
                    }
                }

                foreach (SimpleParameter p in _operation.Request.HttpQueryParameters)
                {
                    // A null or empty friendly name is allowed and skipped.
                    if (!string.IsNullOrEmpty(p.FriendlyNameParameter))
                    {
                        result = ValidationHelper.ValidateOperationOrParameterName(p.FriendlyNameParameter,
                            Language.Text(LanguageConstants.ErrorMessageInvalidHttpQueryFriendlyName));

                        if (!result.IsValid)
                        {
                            return result;
                        }
                    }
                }
            }

            //Validate input parameters
            foreach (Parameter p in _operation.Request.InputParameters)
            {
                // Input parameter names are checked in every posting mode, not only HttpQuery.
                result = ValidationHelper.ValidateOperationOrParameterName(p.Name,
                    Language.Text(LanguageConstants.ErrorMessageInvalidOperationParameterName, p.Name));
                if (!result.IsValid)
                {
                    return result;
                }
            }

            // Reached only when every check passed; a fresh ValidationResult is returned.
            return new ValidationResult();
        }
        #endregion IBindingObject members

        #region INameDescription members
        public HttpOperation Operation
        {
            get
            {
                return _operation;
            }
        }

        /// <summary>
        /// Edits to Name stay on this object and reach the operation only through Validate.
        /// </summary>
        public string Name { get; set; }

        /// <summary>
        /// Unlike Name, the description is written to the operation immediately.
        /// </summary>
        public string Description
        {
        get
            {
                return _operation.Description;
            }
            set
            {
                _operation.Description = value;
            }
        }
        #endregion INameDescription members

        //Shared
        public bool UseConnectionUrl
        {
            get
            {
                return _operation.Request.UseWebServiceUrl;
            }
            set
            {
                _operation.Request.UseWebServiceUrl = value; 
            }
        }

        /// <summary>
        /// Inverse of UseConnectionUrl, for binding a second option control. Setting it false sets
        /// UseConnectionUrl true.
        /// </summary>
        public bool NotUseConnectionUrl
        {
            get
            {
                return !UseConnectionUrl;
            }
            set
            {
                UseConnectionUrl = !value;
            }
        }

        public bool EncodeParametersInUrl
        {
            get { return _operation.Request.EncodeParametersInUrl; }
            set { _operation.Request.EncodeParametersInUrl = value; }
        }

        public string RootUrl
        {
            // Reads and writes the Value inside the request's RootUrl object, not the object
            // itself.
            get { return _operation.Request.RootUrl.Value; }
            set { _operation.Request.RootUrl.Value = value; }
        }

        public string ResourcePath
        {
            get { return _operation.Request.ResourcePath; }
            set { _operation.Request.ResourcePath = value; }
        }

        public bool OverrideErrorSchema
        {
            get { return _operation.Response.IsOverriddenBuiltInErrorSchema; }
            set { _operation.Response.IsOverriddenBuiltInErrorSchema = value; }
        }

        public bool OutputRequired
        {
            get { return _operation.Response.IsDataExposed; }
            set { _operation.Response.IsDataExposed = value; }
        }


        /// <summary>
        /// IsXmlDocument, IsHttpQuery and IsAnotherTask all share PostingMode. True selects that
        /// mode, and false sets Unknown even when another mode is active. So if IsHttpQuery is set
        /// true and IsXmlDocument is then set false, the mode ends as Unknown; the order in which
        /// bound controls write their values decides the result.
        /// </summary>
        public bool IsXmlDocument
        {
            get { return _operation.Request.PostingMode == HttpOperation.RequestSettings.PostingModeEnum.XMLDocument; }
            set { 
                if(value)
                {
                    _operation.Request.PostingMode = HttpOperation.RequestSettings.PostingModeEnum.XMLDocument;
                }
                else
                {
                    _operation.Request.PostingMode = HttpOperation.RequestSettings.PostingModeEnum.Unknown;
                }
            }
        }

        public bool IsHttpQuery
        {
            get { return _operation.Request.PostingMode == HttpOperation.RequestSettings.PostingModeEnum.HttpQuery; }
            set { 
                if(value)
                {
                    _operation.Request.PostingMode = HttpOperation.RequestSettings.PostingModeEnum.HttpQuery;
                }
                else
                {
                    _operation.Request.PostingMode = HttpOperation.RequestSettings.PostingModeEnum.Unknown;
                }
            }
        }

        public bool IsAnotherTask
        {
            get { return _operation.Request.PostingMode == HttpOperation.RequestSettings.PostingModeEnum.PostOutputFromAnotherTask; }
            set {
                if(value)
                {
                    _operation.Request.PostingMode = HttpOperation.RequestSettings.PostingModeEnum.PostOutputFromAnotherTask;
                }
                else
                {
                    _operation.Request.PostingMode = HttpOperation.RequestSettings.PostingModeEnum.Unknown;
                }
            }
        }
        
        public string ContentType
        {
            get { return _operation.Response.ContentType; }
            set { _operation.Response.ContentType = value; }
        }
        /// <summary>
        /// OutputDocument and OutputXmlOrJson are complements: false on one selects the other's
        /// mode. Unlike the posting flags, they have no neutral state.
        /// </summary>
        public bool OutputDocument
        {
            get { return _operation.Response.MakingDataAvailableMode == HttpOperation.ResponseSettings.ExposingDataMode.Document; }
            set
            {
                if(value)
                {
                    _operation.Response.MakingDataAvailableMode = HttpOperation.ResponseSettings.ExposingDataMode.Document;
                }
                else
                {
                    _operation.Response.MakingDataAvailableMode = HttpOperation.ResponseSettings.ExposingDataMode.XML;
                }
            }
        }

        public bool OutputXmlOrJson
        {
            get { return _operation.Response.MakingDataAvailableMode == HttpOperation.ResponseSettings.ExposingDataMode.XML; }
            set
            {
                if (value)
                {
                    _operation.Response.MakingDataAvailableMode = HttpOperation.ResponseSettings.ExposingDataMode.XML;
                }
                else
                {
                    _operation.Response.MakingDataAvailableMode = HttpOperation.ResponseSettings.ExposingDataMode.Document;
                }
            }
        }

        /// <summary>
        /// The single-schema string. The OutputSchemaSet getter falls back to it only while the
        /// stored schema set is empty.
        /// </summary>
        public string OutputSchemaXml
        {
            get { return _operation.Response.OutputSchema; }
            set { _operation.Response.OutputSchema = value; }
        }

        public string ErrorSchemaXml
        {
            get { return _operation.Response.ErrorSchema; }
            set { _operation.Response.ErrorSchema = value; }
        }

        //Export Multipart
        public bool IsMultipart
        {
            get { return _operation.Request.SendCustomHttpMessageType; }
            set { _operation.Request.SendCustomHttpMessageType = value; }
        }

        /// <summary>
        /// Read-only, and taken from the operation's parent web service rather than from the
        /// operation itself.
        /// </summary>
        public Lanrinex.Collection<ExportParameter> Constants
        {
            get { return _operation.ParentWebService.Constants; }
        }

        public string FormElementName
        {
            get { return _operation.Request.MultiPartFormDataElementName; }
            set { _operation.Request.MultiPartFormDataElementName = value; }
        }

        //Publish Generic
        public string InputSchema
        {
            get { return _operation.Request.InputSchema; }
            set { _operation.Request.InputSchema = value; }
        }

        public System.Xml.Schema.XmlSchemaSet InputSchemaSet
        {
            get
            {
                XmlSchemaSet schemaSet = new XmlSchemaSet();
                try
                {
                    // The single InputSchema string is parsed only when no stored set exists. A
                    // non-empty stored set takes precedence and is restored through SchemaLoader.
                    // If both are empty, an empty set is compiled and returned.
                    if (_operation.Request.InputSchemaSet.Count == 0 && !string.IsNullOrEmpty(_operation.Request.InputSchema))
                    {
                        XmlSchema schema = XmlSchema.Read(new StringReader(_operation.Request.InputSchema), null);
                        schemaSet.Add(schema);
                    }
                    else if (_operation.Request.InputSchemaSet.Count > 0)
                    {
                        schemaSet = SchemaLoader.RestoreSchemaSet(_operation.Request.InputSchemaSet);
                    }
                    // Any exception from reading, restoring or compiling is swallowed. The caller
                    // then gets the set as far as it got: possibly empty, or holding a schema that
                    // is not compiled.
                    schemaSet.Compile();
                }
                catch (Exception)
                {
                }

                return schemaSet;
            }
            set
            {
                // An uncompiled set is compiled here, and compile errors are not caught, so they
                // reach the caller.
                if (!value.IsCompiled)
                {
                    value.Compile();
                }

                // The stored set is rebuilt from scratch. The InputSchema string is left as is, so
                // assigning an empty set makes the getter fall back to that string again.
                _operation.Request.InputSchemaSet.Clear();
                foreach (XmlSchema schema in value.Schemas())
                {
                    StringBuilder sb = new StringBuilder();
                    using (StringWriter w = new StringWriter(sb))
                    {
                        // Serialization writes into sb, which is read after the using block.
                        schema.Write(new StringWriter(sb));
                    }
                    _operation.Request.InputSchemaSet.Add(sb.ToString());
                }
            }
        }

        /// <summary>
        /// Reads follow the same precedence as InputSchemaSet: the stored set first, otherwise the
        /// single OutputSchema string, with all exceptions swallowed.
        /// </summary>
        public XmlSchemaSet OutputSchemaSet
        {
            get
            {
                XmlSchemaSet schemaSet = new XmlSchemaSet();
                try
                {
                    if (_operation.Response.OutputSchemaSet.Count == 0 && !string.IsNullOrEmpty(_operation.Response.OutputSchema))
                    {
                        XmlSchema schema = XmlSchema.Read(new StringReader(_operation.Response.OutputSchema), null);
                        schemaSet.Add(schema);
                    }
                    else if (_operation.Response.OutputSchemaSet.Count > 0)
                    {
                        schemaSet = SchemaLoader.RestoreSchemaSet(_operation.Response.OutputSchemaSet);
                    }
                    schemaSet.Compile();
                }
                catch (Exception)
                { 
                    
                }

                return schemaSet;
            }
            set
            {
                if (!value.IsCompiled)
                {
                    value.Compile();
                }

                _operation.Response.OutputSchemaSet.Clear();
                // OutputSchema is also cleared, so after an empty set is assigned, the getter
                // returns an empty set instead of falling back to the old string.
                _operation.Response.OutputSchema = string.Empty;

                foreach (XmlSchema schema in value.Schemas())
                {
                    StringBuilder sb = new StringBuilder();
                    using (StringWriter w = new StringWriter(sb))
                    {
                        // The schema text is collected in sb and stored as one entry per schema.
                        schema.Write(new StringWriter(sb));
                    }
                    _operation.Response.OutputSchemaSet.Add(sb.ToString());
                }
            }
        }

        /// <summary>
        /// Read-only; comes from the response, while InputSchemaInfo comes from the request.
        /// </summary>
        public OperationSchemaInfo OutputSchemaInfo
        {
            get { return _operation.Response.OperationSchemaInfo; }
        }

        public OperationSchemaInfo InputSchemaInfo
        {
            get { return _operation.Request.OperationSchemaInfo; }
        }

        /// <summary>
        /// Same read precedence as the other schema sets, with the ErrorSchema string as the
        /// fallback.
        /// </summary>
        public System.Xml.Schema.XmlSchemaSet ErrorSchemaSet
        {
            get
            {
                XmlSchemaSet schemaSet = new XmlSchemaSet();
                try
                {
                    if (_operation.Response.ErrorSchemaSet.Count == 0 && !string.IsNullOrEmpty(_operation.Response.ErrorSchema))
                    {
                        XmlSchema schema = XmlSchema.Read(new StringReader(_operation.Response.ErrorSchema), null);
                        schemaSet.Add(schema);
                    }
                    else if (_operation.Response.ErrorSchemaSet.Count > 0)
                    {
                        schemaSet = SchemaLoader.RestoreSchemaSet(_operation.Response.ErrorSchemaSet);
                    }
                    schemaSet.Compile();
                }
                catch (Exception)
                {
                }

                return schemaSet;
            }
            set
            {
                if (!value.IsCompiled)
                {
                    value.Compile();
                }

                // The ErrorSchema string is not cleared, so assigning an empty set makes the
                // getter parse that string again.
                _operation.Response.ErrorSchemaSet.Clear();
                foreach (XmlSchema schema in value.Schemas())
                {
                    StringBuilder sb = new StringBuilder();
                    using (StringWriter w = new StringWriter(sb))
                    {
                        schema.Write(new StringWriter(sb));
                    }
                    _operation.Response.ErrorSchemaSet.Add(sb.ToString());
                }
            }
        }

        
    }
    #endregion HTTPOperationBindingObject
}
