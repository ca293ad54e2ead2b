using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using Tool.Helpers;
using Lanrinex;

namespace Tool.AdvancedHTTPMessage
{
    /// <summary>
    /// The model.
    /// </summary>
    public class AdvancedHTTPMessageBindingObject : BindingObject
    {

        #region Fields
        private List<StringWrapper> _outputHeaders;
        private HttpOperation _operation;
        #endregion

        #region Constant
        /// <summary>
        /// A batch URL shorter than this fails validation, and this number is also inserted into
        /// the error message.
        /// </summary>
        private const uint MINIMUM_BATCH_URL_LENGTH = 12;
        #endregion


        /// <summary>
        /// An object from which to retrieve and store settings used in the Advanced HTTP Message Settings dialog.
        /// </summary>
        /// <param name="operation">
        /// The <see cref="HttpOperation"/> from which to retrieve necessary data.
        /// </param>
        public AdvancedHTTPMessageBindingObject(HttpOperation operation)
        {
            // Headers are copied into wrappers, so grid edits do not reach the operation until
            // UpdateLanrinexObjects runs.
            _outputHeaders = new List<StringWrapper>();
            foreach (string s in operation.Response.OutputHttpHeaders)
            {
                _outputHeaders.Add(new StringWrapper { Value = s });
            }
            _operation = operation;
        }

        #region Properties

        /// <summary>
        /// The selected operation
        /// </summary>
        public HttpOperation Operation
        {
            get
            {
                return _operation;
            }
        }

        /// <summary>
        /// The out put headers.
        /// </summary>
        public List<StringWrapper> OutputHeaders
        {
            get
            {
                return _outputHeaders;
            }
        }

        /// <summary>
        /// The in put headers.
        /// </summary>
        public Collection<Header> InputHeaders
        {
            get
            {
                return _operation.Request.InputHttpHeaders;
            }
        }

        /// <summary>
        /// The message body.
        /// </summary>
        public string MessageBody
        {
            get
            {
                return _operation.Request.Body;
            }
            set
            {
                _operation.Request.Body = value;
            }
        }

        /// <summary>
        /// Whether or not to write the message body.
        /// </summary>
        public bool WriteCustomMessageBody
        {
            get
            {
                return _operation.Request.WriteCustomMessageBody;
            }
            set
            {
                _operation.Request.WriteCustomMessageBody = value;
            }
        }

        /// <summary>
        /// Whether or not to send a custom HTTP message type.
        /// </summary>
        public bool SendCustomHttpMessageType
        {
            get
            {
                return _operation.Request.SendCustomHttpMessageType;
            }
            set
            {
                _operation.Request.SendCustomHttpMessageType = value;
            }
        }

        /// <summary>
        /// The message type.
        /// </summary>
        public string MessageType
        {
            get
            {
                return _operation.Request.CustomMessageType;
            }
            set
            {
                _operation.Request.CustomMessageType = value;
            }
        }

        /// <summary>
        /// Whether or not to make the response headers available to the test run.
        /// </summary>
        public bool MakeResponseHeadersAvailable
        {
            get
            {
                return _operation.Response.AreResponseHttpHeadersAvailable;
            }
            set
            {
                _operation.Response.AreResponseHttpHeadersAvailable = value;
            }
        }

        /// <summary>
        /// If batch operations should be supported.
        /// </summary>
        public bool SupportsBatchProcessing
        {
            get
            {
                return _operation.SupportsBatchProcessing;
            }
            set
            {
                _operation.SupportsBatchProcessing = value;
            }
        }

        /// <summary>
        /// The batch URL.
        /// </summary>
        public string BatchUrl
        {
            get
            {
                return _operation.BatchUrl;
            }
            set
            {
                _operation.BatchUrl = value;
            }
        }

        /// <summary>
        /// Whether the batch URL text box is read only.
        /// </summary>
        public bool BatchUrlFieldReadOnly
        {
            get
            {
                // This is always the inverse of SupportsBatchProcessing, so the field can only be
                // edited while batch processing is on.
                return !SupportsBatchProcessing;
            }
        }
        #endregion

        #region Public Methods

        /// <summary>
        /// Updates the data in the Model that has to be reflected in the Lanrinex objects.
        /// </summary>
        public void UpdateLanrinexObjects()
        {
            // Clearing first makes the operation's list match the wrappers exactly, keeping their
            // order and any duplicates. A null wrapper value is stored as an empty string, so the
            // list never holds null.
            _operation.Response.OutputHttpHeaders.Clear();
            foreach (StringWrapper s in _outputHeaders)
            {
                _operation.Response.OutputHttpHeaders.Add((s.Value == null) ? "" : s.Value);
            }
        }

        /// <summary>
        /// Makes a deep copy of the BindingObject
        /// </summary>
        /// <returns>A copy of the BindingObject</returns>
        public override object Clone()
        {
            Lanrinex.Lanrinex cloneLanrinex = null;
            AdvancedHTTPMessageBindingObject cloneBO = null;

            // The whole project is cloned and the copy of this operation is then found inside it.
            // The clone is built from that copy, not from this object.
            cloneLanrinex = CloneLanrinex(_operation.Project);

            HttpOperation cloneOperation = (HttpOperation)GetObjectByObject(cloneLanrinex, _operation);
            // A null result means the operation is not reachable from the project. It is attached
            // to its parent web service only long enough to clone the project again. The clone
            // object must be built before the operation is removed, and removal leaves the
            // parent's list as it was.
            if (cloneOperation == null)
            {
                //we need to attached this operation to its parent web service
                //in order to clone it
                _operation.ParentWebService.Operations.Add(_operation);

                //clone the lanrinex again
                cloneLanrinex = CloneLanrinex(_operation.Project);

                //detatch the operation from it's parent web service (so it won't get deleted)
                cloneBO = new AdvancedHTTPMessageBindingObject((HttpOperation)GetObjectByObject(cloneLanrinex, _operation));
                _operation.ParentWebService.Operations.Remove(_operation);
            }
            else
            {
                cloneBO = new AdvancedHTTPMessageBindingObject(cloneOperation);
            }

            return cloneBO;
        }
        #endregion

        /// <summary>
        /// Does validation specific to the Advanced HTTP Message settings.
        /// </summary>
        public override ValidationResult Validate()
        {
            ValidationResult validationResult = new ValidationResult();

            if (SupportsBatchProcessing)
            {
                // The null or empty check comes first, so Length is never read on null. For
                // example, an 11-character URL fails here, while a 12-character one goes on to the
                // Uri check.
                if (String.IsNullOrEmpty(BatchUrl) || BatchUrl.Length < MINIMUM_BATCH_URL_LENGTH)
                {
                    validationResult.IsValid = false;
                    validationResult.ErrorMessages.Add(String.Format(Language.Text(LanguageConstants.AdvancedHTTPMessageSettingsBatchURLMinimumLength), MINIMUM_BATCH_URL_LENGTH));
                }
                else
                {
                    try
                    {
                        // The Uri constructor accepts only absolute URIs. A relative or malformed
                        // string throws UriFormatException and becomes a validation error instead
                        // of an exception.
                        new Uri(BatchUrl);
                    }
                    catch (UriFormatException)
                    {
                        validationResult.IsValid = false;
                        validationResult.ErrorMessages.Add(Language.Text(LanguageConstants.AdvancedHTTPMessageServiceBatchURLInvalid));
                    }
                }
            }
            return validationResult;
        }
    }
}
