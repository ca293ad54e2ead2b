/*
 * Extends INamespaceResolver with text expansion, plain or URL-encoded, added script functions,
 * two replaceable marker dictionaries, and access to the current multi-service, service and
 * operation data models.
 */
using System.Collections.Generic;
using System.Security.Cryptography.X509Certificates;
using renvono.Interfaces;
using TIAPI.StrongTypes;

namespace Tool.Interfaces.Runtime
{
    /// <summary>
    /// The callback receives a replacement by reference, so it can rewrite the value in place.
    /// </summary>
    public delegate void ExpandTextCallback(ref string replacement);

    public interface IWebServiceNamespaceResolver : INamespaceResolver
    {
        void AddFunction(string script);

        string ExpandText(string sourceText);

        void SetCustomMarkerResolver(Dictionary<string, string> customMarkerResolver);

        void SetThisServiceMarkerResolver(Dictionary<string, string> customMarkerResolver);

        IThisMultiServiceManagedDataModel ThisMultiService { get; }

        IThisServiceManagedDataModel ThisService { get; }

        IThisOperationManagedDataModel ThisOperation { get; }

        string ExpandTextUrlEncoded(string sourceText);
        string ExpandTextUrlEncoded(string sourceText, ExpandTextCallback callback);
    }
}
