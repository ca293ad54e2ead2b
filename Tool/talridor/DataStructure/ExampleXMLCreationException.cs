using System;

namespace talridor.DataStructure
{
    /// <summary>
    /// Thrown when no example XML can be written for a schema, so the data structure editor cannot
    /// show it as a tree. The message is the cause's.
    /// </summary>
    [Serializable]
    public class ExampleXMLCreationException : Exception
    {
        public ExampleXMLCreationException(Exception innerException)
            : base(innerException.Message, innerException)
        {
        }
    }
}
