/*
 * Combines sending, data transformation and constants, and reports whether it wraps multiple
 * operations.
 */
using Tool.Interfaces;
using Tool.Interfaces.Runtime;

namespace solvelio.Shared.Interfaces
{
    public interface IWebServiceOperationCaller : ISendWebServiceMessage, ITransformData, IExposeConstants
    {
        bool WrapsMultipleOperation { get; }
    }
}
