using System;

namespace renvono
{
    /// <summary>
    /// Exception that indicates that a searched element could 
    /// not be found in a specific list or collection.
    /// </summary>
    class ItemNotFoundInCollectionException : System.ApplicationException
    {
        /// <summary>
        /// Use when no other exception caused the failed lookup; InnerException stays null.
        /// </summary>
        public ItemNotFoundInCollectionException(string messageText) : base(messageText) {}

        /// <summary>
        /// Keeps the causing exception available to callers as InnerException.
        /// </summary>
        public ItemNotFoundInCollectionException(
                string messageText, 
                Exception innerException) : base(messageText, innerException) {}
    }
}
