using System.Runtime.InteropServices;

namespace renvono.Interfaces
{
    /// <summary>The script's view of ThisService: its constants, read only, and its URL.</summary>
    [ComVisible(true)]
    [InterfaceType(ComInterfaceType.InterfaceIsIDispatch)]
    public interface IThisServiceIDispatchDataModel
    {
        ReadOnlyNameValuePair Constants(string name);
        string URL { get; }
    }
}
