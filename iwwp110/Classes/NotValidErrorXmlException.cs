namespace Tool.Classes
{
    /// <summary>
    /// Represents an exception thrown when given XML does not conform the SDataError.xml file.
    /// </summary>
    public class NotValidErrorXmlException : System.ApplicationException
    {
    }
}
