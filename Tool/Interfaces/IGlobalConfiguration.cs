/*
 * Holds the configurations and finds one by name or by Guid as IConfigurationDetails.
 */
using System;
using System.Collections.Generic;

namespace Tool.Interfaces
{
    public interface IGlobalConfiguration
    {
        IList<IConfigurationDetails> Configurations { get; }

        IConfigurationDetails GetConfiguration(string connectionName);

        IConfigurationDetails GetConfiguration(Guid connectionID);
    }
}
