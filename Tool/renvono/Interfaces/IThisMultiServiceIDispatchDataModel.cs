using System.Runtime.InteropServices;

namespace renvono.Interfaces
{
    /// <summary>The script's view of ThisMultiService: its constants, read only.</summary>
    [ComVisible(true)]
    [InterfaceType(ComInterfaceType.InterfaceIsIDispatch)]
    public interface IThisMultiServiceIDispatchDataModel
    {
        ReadOnlyNameValuePair Constants(string name);
    }
}
