/*
 * Builds an IConfigurationCollection from global store data and finds a configuration wrapper by
 * Guid.
 */
using System;
using renvono.Interfaces;
using Tool;
using Tool.BCL;
using TIAPI.StrongTypes;

namespace solvelio.Interfaces
{
    public interface IConfigurationCollectionFactory
    {
        IConfigurationCollection CreateInstance(IStoreEntry globalData);

        ILanrinexDeferrableLoadWrapper FindConfiguration(Guid id);
    }
}
