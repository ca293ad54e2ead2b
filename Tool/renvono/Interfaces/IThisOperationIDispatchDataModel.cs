using System.Runtime.InteropServices;

namespace renvono.Interfaces
{
    /// <summary>
    /// The script's view of ThisOperation: a named parameter or header comes back as a pair whose
    /// Value reads and writes the operation's data.
    /// </summary>
    [ComVisible(true)]
    [InterfaceType(ComInterfaceType.InterfaceIsIDispatch)]
    public interface IThisOperationIDispatchDataModel
    {
        ReadWriteNameValuePair Parameters(string name);
        ReadWriteNameValuePair Headers(string name);
        string URL { get; set; }
        string XML { get; set; }
        string JSON { get; set; }
        string Document { get; set; }
        string MessageBody { get; set; }
    }
}
