using System.Runtime.InteropServices;

namespace renvono.Interfaces
{
    /// <summary>The script's HTTPUtilities item.</summary>
    [ComVisible(true)]
    [InterfaceType(ComInterfaceType.InterfaceIsIDispatch)]
    public interface IHTTPUtilitiesDispatchDataModel
    {
    }
}
