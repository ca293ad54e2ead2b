/*
 * Static lookups that find an operation by id within a loaded web service configuration, and find
 * a configuration by id in a global store.
 */
using System;
using Lanrinex;
using Tool.BCL;
using Tool.Classes.Runtime;
using TIAPI.StrongTypes;
using solvelio.Interfaces;

namespace Tool.Classes.Runtime
{
    public class LanrinexRuntimeUtils
    {
        /// <summary>
        /// Accepts either an Operation or an OperationDesign, which is unwrapped to its Operation.
        /// Any other result of GetRefObject, including null, yields null.
        /// </summary>
        public static Operation LookupOperationFromId(Guid Id, Lanrinex.Lanrinex webServiceConfiguration)
        {
            Operation operation = null;
            Lanrinex.LanrinexObject thisObj = webServiceConfiguration.GetRefObject(Id);
            if (thisObj is Operation)
            {
                operation = thisObj as Operation;
            }
            else if (thisObj is OperationDesign)
            {
                operation = (thisObj as OperationDesign).Operation;
            }
            return operation;
        }

        /// <summary>
        /// Loads the store into a collection, then asks the factory, not the collection, to find
        /// the id. A null store and an id with no match both end in the same exception.
        /// </summary>
        public static Lanrinex.Lanrinex LookupWebServiceConfigurationFromId(Guid Id, IStoreEntry globalData, IConfigurationCollectionFactory ccFactory)
        {
            if (globalData != null)
            {
                IConfigurationCollection configCollection = ccFactory.CreateInstance(globalData);
                configCollection.LoadConfigFromStore();
                ILanrinexDeferrableLoadWrapper webServiceConfigWrapper = ccFactory.FindConfiguration(Id);
                if (webServiceConfigWrapper != null)
                {
                    return webServiceConfigWrapper.Project;
                }
            }
            throw new Exception("The step configuration references a global configuration entry which doesn't exist");
        }
    }
}
