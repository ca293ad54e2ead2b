using Lanrinex;
using Tool.Interfaces.Runtime;

namespace Tool.Classes.Runtime
{
    //Temp bulk operation class so we can keep the mapping onto the operation in the same object
    public class BatchOperationInternalOperationContainer 
    {
        /// <summary>
        /// Pairs a batch operation with its own mapping and node name.
        /// </summary>
        private ICanBeSentInABatch _operation;
        private LargeString _mapping;
        public string _nodeName;
        private string _operationName;


        public ICanBeSentInABatch Operation
        {
            get { return _operation; }
            set { _operation = value; }
        }

        public LargeString Mapping
        {
            get { return _mapping; }
            set { _mapping = value; }
        }

        public string NodeName
        {
            get { return _nodeName; }
            set { _nodeName = value; }
        }

        public string OperationName
        {
            get { return _operationName; }
            set { _operationName = value; }
        }

        public BatchOperationInternalOperationContainer(ICanBeSentInABatch thisOperation, string operationName, LargeString mapping, string nodeName)
		{
			_operation = thisOperation;
			_operationName = operationName;
			_mapping = new LargeString();
			// Stores a copy so later changes to the caller's mapping do not reach this operation.
			_mapping.CopyFrom(mapping); //Neeed to create a copy as is passed in by reference
			_nodeName = nodeName;
		}
    }
}
