using System.IO;
using System.Xml.Schema;
using solvelio.Interfaces;
using TIAPI.StrongTypes;

namespace Tool.Interfaces.Runtime
{
    /// <summary>
    /// Completely abstracts the process of calling a web service operation. The calling class
    /// doesn't need to worry as to whether the operators are http, or soap or multi operations.
    /// 
    /// There is a batch version of this called CanBeSentInABatch which should be used wherever possible.
    /// </summary>
    public interface IWebServiceOperationCall
    {
        /// <summary>
        /// Must be called before LoadCallData and before any call is made. It supplies the step and
        /// global stores, logging and the resolved schema.
        /// </summary>
        void InitialiseOp(IStoreEntry stepData, IStoreEntry globalData, IStatusUpdater statusUpdater,
            ILogger logger, XmlSchemaSet resolvedOperationSchema, IConfigurationCollectionFactory ccFactory,
            IWebServiceNamespaceResolverFactory resolverFactory);

        /// <summary>
        /// Loads up input xml that will be used when call is made
        /// </summary>
        void LoadCallData(string xmlCallData, Stream documentStream, string documentContentType, string cookies);

        /// <summary>
        /// These results are read after the call has finished.
        /// </summary>
        string OutputXmlSchema { get; }

        string OutputXml { get; }

        string ErrorXml { get; }

        /// <summary>
        /// Carries a document returned by the call, with its type given in
        /// OutputDocumentContentType.
        /// </summary>
        Stream OutputDocumentStream { get; }

        string OutputDocumentContentType { get; }

        string InputXmlSchema { get; }

        bool AllowCookieMapping { get; }

        string Cookies { get; }
    }
}
