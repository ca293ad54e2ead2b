/*
 * Holds one operation that can be sent in a batch, together with its operation name, a mapping and
 * a node name, all readable and replaceable through properties.
 */
using Tool.Interfaces.Runtime;
using Tool.Classes;
using Lanrinex;

namespace Tool.Classes.Runtime
{
    public class BatchOperationInternalOperationContainer
    {
        ICanBeSentInABatch _operation;
        LargeString _mapping;
        /// <summary>
        /// NodeName's backing field is public as well, so other code can change it directly without
        /// going through the property.
        /// </summary>
        public string _nodeName;
        string _operationName;

        public ICanBeSentInABatch Operation
        {
            get
            {
                return _operation;
            }
            set
            {
                _operation = value;
            }
        }

        public LargeString Mapping
        {
            get
            {
                return _mapping;
            }
            set
            {
                _mapping = value;
            }
        }
        
        public string NodeName
        {
            get
            {
                return _nodeName;
            }
            set
            {
                _nodeName = value;
            }
        }

        public string OperationName
        {
            get
            {
                return _operationName;
            }
            set
            {
                _operationName = value;
            }
        }
        
        public BatchOperationInternalOperationContainer(ICanBeSentInABatch thisOperation, string operationName, LargeString mapping, string nodeName)
        {
            _operation = thisOperation;
            _operationName = operationName;
            // The constructor gives the container its own LargeString filled through CopyFrom. The
            // Mapping setter instead stores whatever instance it is handed.
            _mapping = new LargeString();
            _mapping.CopyFrom(mapping);
            _nodeName = nodeName;
        }
    }
}
