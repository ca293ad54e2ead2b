/*
 * Describes one operation for callers: its identity and kind, whether it takes a document, its
 * request parameters split into operation and global headers, and its response headers and content
 * type. The input, output and static error schemas each come as schema text plus an XmlSchemaSet,
 * and the fault schema as text only.
 */
using System;
using Lanrinex;
using System.Xml.Schema;
using System.Collections.Generic;
using Tool.Enums;

namespace Tool.Interfaces
{
    public interface IOperationDetails
    {
        bool AllowsDocumentInput { get; }

        string Name { get; }

        string NameWithProject { get; }

        Guid OperationID { get; }

        string InputSchema { get; }

        XmlSchemaSet InputSchemaSet { get; }

        IList<IParameterDetails> ParametersHeaders { get; }

        IList<IParameterDetails> GlobalParametersHeaders { get; }

        bool ResponseHeadersAvailable { get; }

        IList<string> ResponseHeaders { get; }

        string ResponseContentType { get; }

        string OutputSchema { get; }

        XmlSchemaSet OutputSchemaSet { get; }

        string StaticErrorSchema { get; }

        XmlSchemaSet StaticErrorSchemaSet { get; }
        /// <summary>
        /// Takes a schema set from the caller, unlike the parameterless StaticErrorSchemaSet above.
        /// </summary>
        XmlSchemaSet GetErrorSchemaSet(XmlSchemaSet destinationSchemaSet);

        string FaultSchema { get; }

        OperationType OperationType { get; }

        bool UsesOldStyleWrappers { get; }

        HttpOperation.HttpOperationType HttpOperationType { get; }

        bool AllowCookieMapping { get; }

        bool HasOutputXml { get; }
        bool HasErrorXml { get; }
    }
}
