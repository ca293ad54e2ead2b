namespace Tool.Parsers.JSON
{
    using System;

    /// <summary>
    /// Used by JsonSerializer.
    /// </summary>
    internal static class MiscellaneousUtils
    {
        /// <summary>
        /// Creates the exception for an argument value out of its range; the message names the actual value.
        /// </summary>
        /// <param name="paramName">Name of the parameter.</param>
        /// <param name="actualValue">The actual value.</param>
        /// <param name="message">The message.</param>
        /// <returns>The exception to throw.</returns>
        public static ArgumentOutOfRangeException CreateArgumentOutOfRangeException(string paramName, object actualValue, string message)
        {
            string newMessage = message + Environment.NewLine + string.Format("Actual value was {0}.", actualValue);

            return new ArgumentOutOfRangeException(paramName, newMessage);
        }
    }
}
