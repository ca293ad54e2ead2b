namespace solvelio.Exceptions
{
    /// <summary>
    /// The exception that is thrown when web service transform data failed.
    /// </summary>
    public class WebServiceTransformDataFailedException : System.Exception
    {
        #region constructors
        /// <summary>
        /// Initializes a new instance of the <see cref="WebServiceTransformDataFailedException"/> class.
        /// </summary>
        public WebServiceTransformDataFailedException()
            : base()
        {
        }
        /// <summary>
        /// Initializes a new instance of the <see cref="WebServiceTransformDataFailedException"/> class with a specified error message.
        /// </summary>
        /// <param name="message">The error message that explains the reason for the exception.</param>
        public WebServiceTransformDataFailedException(string message)
            : base(message)
        {
        }
        /// <summary>
        /// Initializes a new instance of the <see cref="WebServiceTransformDataFailedException"/> class with a specified error message and a reference to the inner exception that is the cause of this exception.
        /// </summary>
        /// <param name="message">The error message that explains the reason for the exception.</param>
        /// <param name="inner">The exception that is the cause of the current exception.</param>
        public WebServiceTransformDataFailedException(string message, System.Exception inner)
            : base(message, inner)
        {
        }
        #endregion
    }
}
