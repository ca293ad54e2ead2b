namespace Tool.Classes
{
    /// <summary>
    /// This class represents the exception thrown by Atom feed representing a SDataResponse that 
    /// contains an SDataError XML.
    /// </summary>
    public class ErrorResponseException : System.ApplicationException
    {
        /// <summary>
        /// Error detail XML.
        /// </summary>
        private string _errorDetailXml;

        #region Constructors

        /// <summary>
        /// Initializes a new instance of the <see cref="ErrorResponseException"/> class.
        /// </summary>
        /// <param name="httpCode">The http code.</param>
        /// <param name="httpDescription">The http description.</param>
        /// <param name="errorDetailXml">The error detail XML.</param>
        public ErrorResponseException(int httpCode, string httpDescription, string errorDetailXml)
            : base(httpDescription)
        {
            // The detail XML is stored unchanged and may be null or empty; the message comes from
            // httpDescription.
            _errorDetailXml = errorDetailXml;
        }

        #endregion //Constructors

        #region Properties

        /// <summary>
        /// Gets the error detail XML.
        /// </summary>
        /// <value>The error detail XML.</value>
        public string ErrorDetailXml
        {
            get { return _errorDetailXml; }
        }

        #endregion Properties
    }
}
