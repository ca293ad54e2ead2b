/*
 * Settable total call count and the current call's number within it.
 */
namespace Tool.Interfaces.Runtime
{
    public interface IWebServiceRuntimeStatusInformation
    {
        int TotalCalls { get; set; }
        int ThisCallNo { get; set; }
    }
}
