using Tool.Interfaces.Runtime;
using Tool.Classes.Runtime;

namespace Tool.Classes
{
    /// <summary>
    /// Creates web service namespace resolvers.
    /// </summary>
    public class WebServiceNamespaceResolverFactory : solvelio.Interfaces.IWebServiceNamespaceResolverFactory
    {
        /// <summary>
        /// Creates a new namespace resolver.
        /// </summary>
        /// <returns></returns>
        public IWebServiceNamespaceResolver CreateInstance()
        {
            return new WebServiceNamespaceResolver();
        }
    }
}
