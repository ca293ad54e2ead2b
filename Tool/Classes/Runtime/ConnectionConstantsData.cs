/*
 * Keeps a string dictionary of connection constants and exposes it as ICustomData through a
 * wrapper class that is generated and compiled at construction; the wrapper's properties read and
 * write this same dictionary.
 */
using System.Collections.Generic;
using TIAPI.StrongTypes;

namespace Tool.Classes.Runtime
{
    internal class ConnectionConstantsData
    {
        Dictionary<string, string> _dict;
        ICustomData _wrapper;

        public ConnectionConstantsData(Dictionary<string, string> constantsDictionary)
        {
            _dict = constantsDictionary;
            _wrapper = (TIAPI.StrongTypes.ICustomData)DynamicICustomDataDictionaryWrapperFactory.CreateDynamicWrapper(_dict, "ConnectionConstantDataWrapper");
        }

        public ICustomData CustomData
        {
            get { return _wrapper; }
        }
    }
}
