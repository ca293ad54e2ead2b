/*
 * Holds the outcome of a validation as a flag plus messages, either valid with an empty list or
 * invalid with one message.
 */
using System.Collections.Generic;

namespace Tool
{
    public class ValidationResult
    {
        public ValidationResult()
        {
            this.IsValid = true;
            this.ErrorMessages = new List<string>();
        }

        /// <summary>
        /// Callers may still add further messages to the list after this.
        /// </summary>
        public ValidationResult(string errorMessage)
        {
            this.IsValid = false;
            this.ErrorMessages = new List<string>();
            this.ErrorMessages.Add(errorMessage);
        }

        public List<string> ErrorMessages
        {
            get;
            set;
        }

        public bool IsValid
        {
            get;
            set;
        }
    }
}
