/*
 * An operation call that also tracks call counts and runs DoCall.
 */
namespace Tool.Interfaces.Runtime
{
    public interface ISendWebServiceMessage : IWebServiceOperationCall, IWebServiceRuntimeStatusInformation
    {
		void DoCall();
    }
}
