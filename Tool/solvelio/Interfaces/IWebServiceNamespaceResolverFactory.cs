/*
 * Creates IWebServiceNamespaceResolver instances; IWebServiceOperationCall.InitialiseOp takes this
 * factory.
 */
using Tool.Interfaces.Runtime;

namespace solvelio.Interfaces
{
    public interface IWebServiceNamespaceResolverFactory
    {
        IWebServiceNamespaceResolver CreateInstance();
    }
}
