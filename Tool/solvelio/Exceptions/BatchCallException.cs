namespace solvelio.Exceptions
{
    /// <summary>
    /// The exception that is thrown when BatchCallException failed.
    /// </summary>
    public class BatchCallException : System.Exception
    {
        #region constructors
        /// <summary>
        /// Initializes a new instance of the <see cref="BatchCallException"/> class.
        /// </summary>
        public BatchCallException()
            : base()
        {
        }
        /// <summary>
        /// Initializes a new instance of the <see cref="BatchCallException"/> class with a specified error message.
        /// </summary>
        /// <param name="message">The error message that explains the reason for the exception.</param>
        public BatchCallException(string message)
            : base(message)
        {
        }
        /// <summary>
        /// Initializes a new instance of the <see cref="BatchCallException"/> class with a specified error message and a reference to the inner exception that is the cause of this exception.
        /// </summary>
        /// <param name="message">The error message that explains the reason for the exception.</param>
        /// <param name="inner">The exception that is the cause of the current exception.</param>
        public BatchCallException(string message, System.Exception inner)
            : base(message, inner)
        {
        }
        #endregion
    }
}
