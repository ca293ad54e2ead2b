/*
 * Describes one configuration: its name, ID and core version, its operations and its constants,
 * with lookup of an operation by name or by Guid.
 */
using System;
using System.Xml.Schema;
using System.Collections.Generic;

namespace Tool.Interfaces
{
    public interface IConfigurationDetails
    {
        string Name { get; }

        Guid ConfigurationID { get; }

        string CoreVersion { get; }

        bool OperationExists(string operationName);

        IOperationDetails GetOperationDetails(string operationName);

        IOperationDetails GetOperationDetails(Guid operationID);

        List<IOperationDetails> Operations { get; }

        IList<string> Constants { get; }
    }
}
