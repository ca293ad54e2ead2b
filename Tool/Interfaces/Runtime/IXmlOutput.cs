/*
 * Anything holding an XML output string that can be read or replaced.
 */
namespace Tool.Interfaces.Runtime
{
    public interface IXmlOutput
    {
        string XmlOutput { get; set; }
    }
}
