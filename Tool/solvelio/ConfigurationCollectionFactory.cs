/*
 * Implements IConfigurationCollectionFactory by delegating to Tool.ConfigurationCollection: one
 * method wraps a store entry in a new collection, and the other forwards an id lookup to the
 * static FindConfiguration.
 */
using solvelio.Interfaces;

namespace solvelio
{
    public class ConfigurationCollectionFactory : IConfigurationCollectionFactory
    {
        public Tool.IConfigurationCollection CreateInstance(TIAPI.StrongTypes.IStoreEntry globalData)
        {
            return new Tool.ConfigurationCollection(globalData);
        }

        public Tool.BCL.ILanrinexDeferrableLoadWrapper FindConfiguration(System.Guid id)
        {
            return Tool.ConfigurationCollection.FindConfiguration(id);
        }
    }
}
