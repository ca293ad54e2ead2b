using System;
using System.Collections.Generic;
using Microsoft.Win32;
using Lanrinex.Attributes;
using System.Collections;
using System.Reflection;

namespace Lanrinex
{
    public class HttpOperation : Operation
    {
        /// <summary>
        /// The declaring type is captured per class, so each level of the hierarchy serializes and
        /// assigns only the properties found by reflection on its own type.
        /// </summary>
        Type _selfType = System.Reflection.MethodBase.GetCurrentMethod().DeclaringType;        

        private HttpWebService _parentWebService;
        
        private ResponseSettings _response;
        
        private RequestSettings _request;       

        /// <summary>
        /// Hide the default Ctor
        /// </summary>
        internal HttpOperation(HttpWebService parentWebService)
		{
           _parentWebService = parentWebService;
		}        	

         /// <summary>
        /// The Http web service that contains this operation.
        /// </summary>
         [LanrinexObjectReference("ParentWebServiceRef")]
        public HttpWebService ParentWebService
        {
            get { return _parentWebService; }
        }

        /// <summary>
        /// The response settings of this operation.
        /// </summary>       
        public ResponseSettings Response
        {
            get { return _response; }
        }

        /// <summary>
        /// The request settings of this operation.
        /// </summary> 
        public RequestSettings Request
        {
            get { return _request; }
        }        

        /// <summary>
        /// This reads the response settings created in Initialize. If called before Initialize,
        /// Response is null and this throws.
        /// </summary>
        public override string GetOutputContentType()
        {
            return Response.ContentType;
        }

        /// <summary>
        /// The base initialization runs first so GUID and Project are ready. The response and
        /// request settings are created under this operation's GUID.
        /// </summary>
        internal override void Initialize()
        {
            base.Initialize();
            _response = Project.CreateResponseSettings(GUID);
            _request = Project.CreateRequestSettings(GUID);
        }
              
        internal override IEnumerable<LanrinexObjectProperty> WriteXmlElementSax()
        {
            foreach (var property in base.WriteXmlElementSax())
            {
                yield return property;
            }

            // The parent web service is written as a GUID reference attribute instead of as a
            // nested object. It is excluded from the public-property pass below so it is not
            // written twice. ParentWebService must be set here, or reading its GUID throws.
            foreach (var property in writeXml("ParentWebServiceRef", ParentWebService.GUID))
                yield return property;
            {
                var exclude = new List<string>();
                exclude.Add("ParentWebService");

                foreach (var property in writePublicPropertiesSax(_selfType, exclude))
                    yield return property;
            }
        }        

        protected override void OnElementSax(string name)
        {
            // Reflection-based assignment is tried first against this type's public properties.
            // Only names it does not handle go to the base class, and this order repeats up the
            // hierarchy.
            if (!AssignPropertyFromReaderSax(_selfType, name))
            {
                base.OnElementSax(name);
                
            }
        }

       
        protected override void OnAttributeSax(string name, string value)
        {
            // The reference is resolved at once, so the parent web service must already be
            // registered with the project when this attribute is read. A value that is not a GUID
            // makes the Guid constructor throw.
            if (name == "ParentWebServiceRef")
            {
                string objectRef = value;
                _parentWebService = (HttpWebService)Project.GetRefObject(new Guid(objectRef));
            }
            else if (!AssignPropertyFromAttributeSax(_selfType, name, value))
            {
                base.OnAttributeSax(name, value);
               
            }
        }       
        
        /// <summary>
        /// Creates a copy of this operation in-memory.
        /// </summary>
        /// <returns></returns>
        public HttpOperation Copy()
        {
            // The new operation is created under the same parent web service. Its name is set by
            // SetName before anything else is copied, so the name check runs against the parent's
            // existing operations.
            HttpOperation newOp = Project.CreateHttpOperation(this.ParentWebService, this.ParentWebService.GUID);
            newOp.Name = SetName();
            newOp.Description = this.Description;
            newOp.Available = this.Available;
            newOp.BatchUrl = this.BatchUrl;
            newOp.SupportsBatchProcessing = this.SupportsBatchProcessing;
            newOp.Response.AreResponseHttpHeadersAvailable = this.Response.AreResponseHttpHeadersAvailable;
            newOp.Response.ContentType = this.Response.ContentType;
            newOp.Response.ErrorSchema = this.Response.ErrorSchema;
            newOp.Response.IsDataExposed = this.Response.IsDataExposed;
            newOp.Response.MakingDataAvailableMode = this.Response.MakingDataAvailableMode;
            newOp.Response.IsOverriddenBuiltInErrorSchema = this.Response.IsOverriddenBuiltInErrorSchema;
            foreach (var header in this.Response.OutputHttpHeaders)
            {
                // Response header entries are strings, so adding the same values gives the copy
                // its own list without sharing the source collection.
                newOp.Response.OutputHttpHeaders.Add(header);
            }
            newOp.Response.OutputSchema = this.Response.OutputSchema;
            newOp.Response.OperationSchemaInfo.IsJson = this.Response.OperationSchemaInfo.IsJson;
            newOp.Response.OperationSchemaInfo.IsPlainArray = this.Response.OperationSchemaInfo.IsPlainArray;
            newOp.Request.BatchUrl = this.Request.BatchUrl;
            newOp.Request.Body = this.Request.Body;
            newOp.Request.CustomMessageType = this.Request.CustomMessageType;
            newOp.Request.EncodeParametersInUrl = this.Request.EncodeParametersInUrl;
            foreach (var httpQueryParam in this.Request.HttpQueryParameters)
            {
                // Each query parameter is rebuilt field by field through the project factory, so
                // the copy never holds the source's parameter objects. The new parameter is
                // created with the GUID of the copy's request settings.
                SimpleParameter newHttpQueryParam = Project.CreateSimpleParameter(newOp.Request.GUID);
                newHttpQueryParam.Name = httpQueryParam.Name;
                newHttpQueryParam.Value = httpQueryParam.Value;
                newHttpQueryParam.FriendlyNameParameter = httpQueryParam.FriendlyNameParameter;
                newHttpQueryParam.Optional = httpQueryParam.Optional;
                newHttpQueryParam.Description = httpQueryParam.Description;
                newOp.Request.HttpQueryParameters.Add(newHttpQueryParam);
            }
            foreach (var inputHttpHeader in this.Request.InputHttpHeaders)
            {
                // Input headers are rebuilt the same way as query parameters, copying Name, Value
                // and AllowMapping, with the copy's request settings GUID passed to the factory.
                Header newInputHttpHeader = Project.CreateHeader(newOp.Request.GUID);
                newInputHttpHeader.Name = inputHttpHeader.Name;
                newInputHttpHeader.Value = inputHttpHeader.Value;
                newInputHttpHeader.AllowMapping = inputHttpHeader.AllowMapping;
                newOp.Request.InputHttpHeaders.Add(newInputHttpHeader);
            }
            foreach (var inputParam in this.Request.InputParameters)
            {
                // Input parameters are rebuilt with Name, Value, FriendlyNameParameter,
                // Description and Optional. No other Parameter fields are carried over.
                Parameter newInputParam = Project.CreateParameter(newOp.Request.GUID);
                newInputParam.Name = inputParam.Name;
                newInputParam.Value = inputParam.Value;
                newInputParam.FriendlyNameParameter = inputParam.FriendlyNameParameter;
                newInputParam.Description = inputParam.Description;
                newInputParam.Optional = inputParam.Optional;
                newOp.Request.InputParameters.Add(newInputParam);
            }
            newOp.Request.InputSchema = this.Request.InputSchema;
            newOp.Request.OperationSchemaInfo.IsJson = this.Request.OperationSchemaInfo.IsJson;
            newOp.Request.OperationSchemaInfo.IsPlainArray = this.Request.OperationSchemaInfo.IsPlainArray;
            newOp.Request.IsUrlMadeAvailableAtConfigTime = this.Request.IsUrlMadeAvailableAtConfigTime;
            newOp.Request.MultiPartFormDataElementName = this.Request.MultiPartFormDataElementName;
            newOp.Request.PostingMode = this.Request.PostingMode;
            newOp.Request.ResourcePath = this.Request.ResourcePath;
            // RootUrl is read-only, so the copy keeps the ExportParameter created in its own
            // Initialize and only its fields are overwritten. This includes Name, which replaces
            // the name that updateNames gave it.
            newOp.Request.RootUrl.DefaultValue = this.Request.RootUrl.DefaultValue;
            newOp.Request.RootUrl.Description = this.Request.RootUrl.Description;
            newOp.Request.RootUrl.FriendlyName = this.Request.RootUrl.FriendlyName;
            newOp.Request.RootUrl.MustBeEntered = this.Request.RootUrl.MustBeEntered;
            newOp.Request.RootUrl.Name = this.Request.RootUrl.Name;
            newOp.Request.RootUrl.Optional = this.Request.RootUrl.Optional;
            newOp.Request.RootUrl.TipText = this.Request.RootUrl.TipText;
            newOp.Request.RootUrl.Value = this.Request.RootUrl.Value;
            newOp.Request.SendCustomHttpMessageType = this.Request.SendCustomHttpMessageType;
            newOp.Request.SendDocumentAsMultiPartFormData = this.Request.SendDocumentAsMultiPartFormData;
            newOp.Request.Type = this.Request.Type;
            newOp.Request.UseWebServiceUrl = this.Request.UseWebServiceUrl;
            newOp.Request.WriteCustomMessageBody = this.Request.WriteCustomMessageBody;
            
            // Copy the new collections
            newOp.Request.InputSchemaSet.Clear();
            // The target set is cleared first, so the copy holds only the source's entries. Null
            // entries are skipped, so a set that contains nulls comes out shorter in the copy.
            foreach (var value in Request.InputSchemaSet)
            {
                if (!Object.ReferenceEquals(value, null))
                {
                    newOp.Request.InputSchemaSet.Add((string)value.Clone());
                }
            }
            // Same rule as the input schema set: clear, then copy the non-null strings.
            newOp.Response.OutputSchemaSet.Clear();
            foreach (var value in Response.OutputSchemaSet)
            {
                if (!Object.ReferenceEquals(value, null))
                {
                    newOp.Response.OutputSchemaSet.Add((string)value.Clone());
                }
            }
            // Same rule for the error schema set.
            newOp.Response.ErrorSchemaSet.Clear();
            foreach (var value in Response.ErrorSchemaSet)
            {
                if (!Object.ReferenceEquals(value, null))
                {
                    newOp.Response.ErrorSchemaSet.Add((string)value.Clone());
                }
            }

            return newOp;
        }

        /// <summary>
        /// Builds a name for a copy of this operation that is unique within the parent web service.
        /// </summary>
        private string SetName()
        {
            string newName = Name;

            // The flag means "name taken, try again". It starts true only so the loop body runs at
            // least once, so a copy never keeps the source name.
            bool done = true;
            while (done)
            {
                done = false;
                // Prefix the candidate, not the original name: each pass adds one more prefix, so
                // if a copy already has the prefix, the next try has it twice. The loop ends on
                // the first name that no operation in the parent web service has. With no clash,
                // one pass adds exactly one prefix.
                newName = LangaugeConstants.GetStringDefault(17, "<Copy_of_>") + newName;
                // Names are compared with ==, which is ordinal and case-sensitive, so a name that
                // differs only in case counts as free.
                foreach (var proc in ParentWebService.Operations)
                {
                    if (proc.Name == newName)
                    {
                        done = true;
                        break;
                    }
                }
            }

            return newName;

        }

        #region ResponseSettings
        /// <summary>
        ///  Contains the Http-read operation settings.
        /// </summary>
        public class ResponseSettings : LanrinexObject
        {
            Type _selfType = System.Reflection.MethodBase.GetCurrentMethod().DeclaringType;

            OperationSchemaInfo _operationSchemaInfo;

            Collection<string> _outputSchemas;

            Collection<string> _OutputHttpHeaders;

            Collection<string> _errorSchemas;
            
            internal ResponseSettings()
			{            
			}

            internal override IEnumerable<LanrinexObjectProperty> WriteXmlElementSax()
            {
                foreach (var property in base.WriteXmlElementSax())
                {
                    yield return property;
                }

                foreach (var property in writePublicPropertiesSax(_selfType))
                    yield return property;
            }


            protected override void OnElementSax(string name)
            {
                if (!AssignPropertyFromReaderSax(_selfType, name))
                {
                    base.OnElementSax(name);

                }
            }


            protected override void OnAttributeSax(string name, string value)
            {
                if (!AssignPropertyFromAttributeSax(_selfType, name, value))
                {
                    base.OnAttributeSax(name, value);

                }

            }    
       

            internal override void Initialize()
            {
                // Each collection is registered with the project under this object's GUID. The
                // constructor delegate supplies an empty string as the new-item value when an
                // entry has to be created.
                Project.CreateCollection<string>(
                out _OutputHttpHeaders,
                new Type[] { typeof(string) },
                new ObjectConstructor[] { delegate(Lanrinex lanrinex)
                {
                    return "";
                } },
                GUID);

                Project.CreateCollection<string>(
                out _outputSchemas,
                new Type[] { typeof(string) },
                new ObjectConstructor[] { delegate(Lanrinex lanrinex)
                {
                    return "";
                } },
                GUID);

                Project.CreateCollection<string>(
                out _errorSchemas,
                new Type[] { typeof(string) },
                new ObjectConstructor[] { delegate(Lanrinex lanrinex)
                {
                    return "";
                } },
                GUID);

           
                // OperationSchemaInfo is created once here and exposed read-only, so Copy sets its
                // flags instead of replacing it.
                _operationSchemaInfo = Project.CreateOperationSchemaInfo(GUID);
            }

            /// <summary>
            /// Has the information about the schema format (json, plain array, ...
            /// </summary>
            public OperationSchemaInfo OperationSchemaInfo
            {
                get { return _operationSchemaInfo; }
            }

            /// <summary>
            /// The custom content type of data passed through this web service.
            /// </summary>
            public string ContentType { get; set; }

            /// <summary>
            /// The profile that represents the format of the output messages from this request. This is a profile used for the generation of output documents.
            /// </summary>
            public string OutputSchema { get; set; }

            /// <summary>
            /// The profiles that represents the format of the output messages from this Http request. This is a profile used for the generation of output documents.
            /// </summary>
            public Collection<string> OutputSchemaSet
            {
                get { return _outputSchemas; }
                // Unlike OutputHttpHeaders, the schema sets can be replaced. Assigning one swaps
                // the whole collection that Initialize registered.
                set { _outputSchemas = value; }
            }


            /// <summary>
            /// Are HTTP response headers available to consume?
            /// </summary>
            public bool AreResponseHttpHeadersAvailable { get; set; }            

            /// <summary>
            /// Gets the HTTP response headers, which can be consumed.
            /// </summary>
            [TypeConstraint(typeof(string))]
            public Collection<string> OutputHttpHeaders
            {
                get { return _OutputHttpHeaders; }
            }

            /// <summary>
            /// Profile used to encode error response coming from the web service
            /// </summary>            
            public string ErrorSchema { get; set; }

            /// <summary>
            /// The profiles used to encode error response coming from the web service
            /// </summary>
            public Collection<string> ErrorSchemaSet
            {
                get { return _errorSchemas; }
                set { _errorSchemas = value; }
            }

            /// <summary>
            /// Was the built in error schema overridden for this web service?
            /// </summary>
            public bool IsOverriddenBuiltInErrorSchema { get; set; }            

            /// <summary>
            /// Is this web service to serve as an XML or Document data service?
            /// </summary>
            public bool IsDataExposed { get; set; }            
           
            /// <summary>
            /// The method of making data available for consumption through this web service.
            /// </summary>
            public ExposingDataMode MakingDataAvailableMode { get; set; }           

            public enum ExposingDataMode
            {
                XML,
                Document
            }
        }

        #endregion

        #region RequestSettings
        public class RequestSettings : LanrinexObject
        {
            Type _selfType = System.Reflection.MethodBase.GetCurrentMethod().DeclaringType;

            OperationSchemaInfo _operationSchemaInfo;
                 
            Collection<string> _inputSchemas;           

            ExportParameter _rootUrl;

            /// <summary>
            /// These field initializers are overwritten by Initialize, which supplies the
            /// project-registered collections through out parameters.
            /// </summary>
            Collection<SimpleParameter> _HttpQueryParameters = new Collection<SimpleParameter>();

            Collection<Header> _inputHttpHeaders = new Collection<Header>();

            Collection<Parameter> _inputParameters = new Collection<Parameter>();

            /// <summary>
            ///  Contains the Http-read inputs settings.
            /// </summary>
            internal RequestSettings()
            {           

            }

            internal override IEnumerable<LanrinexObjectProperty> WriteXmlElementSax()
            {
                foreach (var property in base.WriteXmlElementSax())
                {
                    yield return property;
                }

                foreach (var property in writePublicPropertiesSax(_selfType))
                    yield return property;
            }


            protected override void OnElementSax(string name)
            {
                if (!AssignPropertyFromReaderSax(_selfType, name))
                {
                    base.OnElementSax(name);

                }
            }


            protected override void OnAttributeSax(string name, string value)
            {
                if (!AssignPropertyFromAttributeSax(_selfType, name, value))
                {
                    base.OnAttributeSax(name, value);

                }

            }    
       

            internal override void Initialize()
            {
                // The factories pass this settings object's GUID, so items created by the
                // collection belong to the request settings, not to the operation.
                Project.CreateCollection<SimpleParameter>(
                out _HttpQueryParameters, 
                new Type[] { typeof(SimpleParameter) }, 
                new ObjectConstructor[] { delegate(Lanrinex lanrinex)
                {
                    return lanrinex.CreateSimpleParameter(GUID);
                } },
                GUID);

                Project.CreateCollection<Header>(
                out _inputHttpHeaders, 
                new Type[] { typeof(Header) },
                new ObjectConstructor[] { delegate(Lanrinex lanrinex)
                {
                    return lanrinex.CreateHeader(GUID);
                } },
                GUID);

                Project.CreateCollection<Parameter>(
                out _inputParameters,
                new Type[] { typeof(Parameter) },
                new ObjectConstructor[] { delegate(Lanrinex lanrinex)
                {
                    return lanrinex.CreateParameter(GUID);
                } },
                GUID);

                Project.CreateCollection<string>(
                out _inputSchemas,
                new Type[] { typeof(string) },
                new ObjectConstructor[] { delegate(Lanrinex lanrinex)
                {
                    return "";
                } },
                GUID);

                // RootUrl gets its display name from updateNames after it is created. Moving
                // updateNames above this line would dereference a null parameter.
                _rootUrl = Project.CreateExportParameter(GUID);

                _operationSchemaInfo = Project.CreateOperationSchemaInfo(GUID);

                updateNames();
            }

            /// <summary>
            /// Has the information about the schema format (json, plain array, ...
            /// </summary>
            public OperationSchemaInfo OperationSchemaInfo
            {
                get { return _operationSchemaInfo; }
            }

            /// <summary>
            /// The batch-restricted URL. This will ALWAYS contain the {NumOfRecords}.
            /// </summary>        
            public string BatchUrl { get; set; }
           
            public PostingModeEnum PostingMode { get; set; }           

            /// <summary>
            /// This method will be used to do an http-action against the url specified by the specified parameter.
            /// </summary>
            public bool UseWebServiceUrl { get; set; }          

            /// <summary>
            /// If true, params will be put in the URL. Otherwise, params will be put in the header of the 
            /// http-output.
            /// </summary>
            public bool EncodeParametersInUrl { get; set; }           

            /// <summary>
            /// Used in the HttpQuery option to populate query (GET or POST) name=value pairs (Like custname=blah&amp;company=xyzcorp).
            /// </summary>
            [TypeConstraint(typeof(SimpleParameter))]
            public Collection<SimpleParameter> HttpQueryParameters { get { return _HttpQueryParameters; } }            

            /// <summary>
            /// The HTTP header.
            /// </summary>
            [TypeConstraint(typeof(Header))]
            public Collection<Header> InputHttpHeaders { get { return _inputHttpHeaders; } }            

            /// <summary>
            /// The input parameters for XML message.
            /// </summary>
            [TypeConstraint(typeof(Parameter))]
            public Collection<Parameter> InputParameters { get { return _inputParameters; } } 


            /// <summary>
            /// Will the next step after completing an http-connect add to the message body before going out? Otherwise ignore.
            /// </summary>
            public bool WriteCustomMessageBody { get; set; }

            /// <summary>
            /// Does the Http output step want to send its custom content type to the next step?
            /// </summary>
            public bool SendCustomHttpMessageType { get; set; }

            /// <summary>
            /// If SendCustomHttpMessageType = true, pass this class into the next message set.
            /// </summary>
            public string CustomMessageType { get; set; }            

            public HttpOperationType Type { get; set; }

            /// <summary>
            /// The profile that represents the format of the input messages to this request. 
            /// This is a profiles used for the generation of XML documents.
            /// </summary>
            public string InputSchema { get; set; }

            /// <summary>
            /// The profiles that represents the format of the input messages to this Http request. 
            /// This is a profile used for the generation of XML documents.
            /// </summary>
            public Collection<string> InputSchemaSet
            {
                get { return _inputSchemas; }
                set { _inputSchemas = value; }
            }

            /// <summary>
            /// The name of the document or set of document to convert into a Mime-encoded document. 
            /// </summary>
            public string SendDocumentAsMultiPartFormData { get; set; }

            /// <summary>
            /// The element name under the root MultiPartFormDataMessage node.
            /// </summary>
            public string MultiPartFormDataElementName { get; set; }

            /// <summary>
            /// Is the Url made available at config?
            /// </summary>
            public bool IsUrlMadeAvailableAtConfigTime { get; set; }

            /// <summary>
            /// The submitted or posted url to be used as the full URL
            /// </summary>
            public ExportParameter RootUrl { get { return _rootUrl; } }
            
            /// <summary>
            /// The default resource path to augment a base URL with.
            /// </summary>
            public string ResourcePath { get; set; }

            public bool DoNotResolveSingleBrackets { get; set; }
            
            /// <summary>
            /// Contains the Post data.
            /// </summary>
            public string Body { get; set; }           

            private void updateNames()
            {
                // The name is taken from the language constants, with the given fallback default.
                _rootUrl.Name = LangaugeConstants.GetStringDefault(14, "<URL>");
            }

            public enum PostingModeEnum
            {
                XMLDocument,
                HttpQuery,
                PostOutputFromAnotherTask,
                Unknown,
            }
                  

        }
        #endregion       
       
        public enum HttpOperationType
        {
            GET,
            POST,
            PUT,
            DELETE
        }        

    }

    /// <summary>
    /// Base class for all the different kinds of operations
    /// </summary>
    public abstract class Operation : LanrinexObject
    {
        string _name;

        internal delegate void OperationNameChangingHandler(Operation operation, string newName);
        internal event OperationNameChangingHandler OnNameChanging;

        Type _selfType = System.Reflection.MethodBase.GetCurrentMethod().DeclaringType;

        
		internal Operation()
		{
            // default values            
            Available = true;
		}

        public virtual string GetOutputContentType()
        {
            return null;
        }

        /// <summary>
        /// Text to describe the webservice
        /// </summary>
        public string Description
        {
            get;
            set;
        }

        public string Name
        {
            get { return _name; }
            set
            {
                // Subscribers are told the new name before it is stored, so during the event Name
                // still returns the old value.
                if (OnNameChanging != null)
                    OnNameChanging(this, value);
                _name = value;
            }
        }

        /// <summary>
        /// True if the operation is available, False otherwise
        /// </summary>
        public bool Available
        {
            get;
            set;
        }       

        /// <summary>
        /// The BatchUrl will be used under certain Web Service configurations to retrieve a batch of records one at a time
        /// </summary>
        public string BatchUrl
        {
            get;
            set;
        }

        /// <summary>
        /// Whether the operation is batchable.
        /// </summary>
        public bool SupportsBatchProcessing
        {
            get;
            set;
        }

        internal override IEnumerable<LanrinexObjectProperty> WriteXmlElementSax()
        {
            foreach (var property in base.WriteXmlElementSax())
            {
                yield return property;
            }

            foreach (var property in writePublicPropertiesSax(_selfType))
                yield return property;
        }


        protected override void OnElementSax(string name)
        {
            if (!AssignPropertyFromReaderSax(_selfType, name))
            {
                base.OnElementSax(name);

            }
        }


        protected override void OnAttributeSax(string name, string value)
        {
            if (!AssignPropertyFromAttributeSax(_selfType, name, value))
            {
                base.OnAttributeSax(name, value);

            }

        }
    }

    public class OperationDesign : LanrinexObject
    {
        Type _selfType = System.Reflection.MethodBase.GetCurrentMethod().DeclaringType;

        LanrinexLargeString _mappingXml;
       

       internal OperationDesign() { }

        internal override void Initialize()
        {
 	         base.Initialize();           
             _mappingXml = Project.CreateLargeString(GUID);
        }

        /// <summary>
        /// Gets or sets the mapping XML.
        /// </summary>
        /// <value>The mapping XML.</value>
        public LanrinexLargeString MappingXML
        {
            get
            {
                return _mappingXml;
            }
            set
            {
                // Setting the mapping XML copies its content into the large string owned by this
                // design, so the instance created in Initialize is kept and the caller's object is
                // not shared.
                _mappingXml.CopyFrom(value);
            }
        }

        [LanrinexObjectReference("OperationRef")]
        public Operation Operation
        {
            get;
            set;
        }

        [OptionalReference]
        [TypeConstraint(typeof(HttpOperation))]
        [TypeConstraint(typeof(MultipleMessageInputData))]
        [LanrinexObjectReference("DocumentSourceRef")]
        public LanrinexObject DocumentSource
        {
            get;
            set;
        }

        public DocumentSourceTypeEnum DocumentSourceMode
        {
            get;
            set;
        }

        /// <summary>
        /// The name of the element to be utilized as the root when the Output Schema must be Valid,
        /// i.e. a specific name should be assigned instead of the application default.
        /// </summary>
        public string AlternativeOutputSchemaRootNodeName
        {
            get;
            set;
        }

        internal override IEnumerable<LanrinexObjectProperty> WriteXmlElementSax()
        {


            foreach (var property in base.WriteXmlElementSax())
            {
                yield return property;
            }

            // The Operation and DocumentSource references are written only when set, and are
            // always excluded from the public-property pass. InputData is excluded as well.
            if (this.Operation != null)
            foreach (var property in writeXml("OperationRef", this.Operation.GUID))
                yield return property;

            if (DocumentSource != null)
                foreach (var property in writeXml("DocumentSourceRef", DocumentSource.GUID))
                    yield return property;
            {
                var exclude = new List<string>();
                exclude.Add("Operation");
                exclude.Add("DocumentSource");
                exclude.Add("InputData");

                foreach (var property in writePublicPropertiesSax(_selfType, exclude))
                    yield return property;
            }
        }


        protected override void OnElementSax(string name)
        {
            if (!AssignPropertyFromReaderSax(_selfType, name))
            {
                base.OnElementSax(name);

            }
        }


        protected override void OnAttributeSax(string name, string value)
        {
            switch (name)
            {
                case "OperationRef":
                    {
                        string operationRef = value;

                        // Resolving the operation is deferred, so the referenced operation may be
                        // loaded later in the same document than this design. Resolving it at once
                        // could fail to find it.
                        Project.AddDeferrableTask(delegate()
                        {
                            Operation = (Operation)Project.GetRefObject(new Guid(operationRef));
                            return Operation;
                        });
                        break;
                    }
                case "DocumentSourceRef":
                    {
                        string objectRef = value;
                        // An empty reference clears the document source. Any other value must
                        // parse as a GUID and is resolved deferred, like the operation reference.
                        if (String.IsNullOrEmpty(objectRef))
                        {
                            DocumentSource = null;
                        }
                        else
                        {
                            Project.AddDeferrableTask(delegate()
                            {
                                DocumentSource = Project.GetRefObject(new Guid(objectRef));
                                return DocumentSource;
                            });
                        }
                        break;
                    }
                default:
                    if (!AssignPropertyFromAttributeSax(_selfType, name, value))
                    {
                        base.OnAttributeSax(name, value);
                       
                    }
                    break;

            }
                     
        }
       

        public enum DocumentSourceTypeEnum
        {
            NoneSelected,
            FromInput,
            FromOperation,
        }
    }

    /// <summary>
    /// Extends SimpleParameter with its own reflection pass. Base properties are written first,
    /// then this type's public properties.
    /// </summary>
    public class Parameter : SimpleParameter
    {
        Type _selfType = System.Reflection.MethodBase.GetCurrentMethod().DeclaringType;

        internal Parameter() { }

        internal override IEnumerable<LanrinexObjectProperty> WriteXmlElementSax()
        {
            foreach (var property in base.WriteXmlElementSax())
            {
                yield return property;
            }

            foreach (var property in writePublicPropertiesSax(_selfType))
                yield return property;
        }


        protected override void OnElementSax(string name)
        {
            if (!AssignPropertyFromReaderSax(_selfType, name))
            {
                base.OnElementSax(name);

            }
        }


        protected override void OnAttributeSax(string name, string value)
        {
            if (!AssignPropertyFromAttributeSax(_selfType, name, value))
            {
                base.OnAttributeSax(name, value);

            }

        }
    }

}
