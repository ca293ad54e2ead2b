/*
 * Pairs one step's message sender with its mapping data and the node name its results are filed
 * under.
 */
using Tool.Interfaces.Runtime;
using Lanrinex;

namespace Tool.Classes.Runtime
{
    class MultipleOperationContainer
    {
        public ISendWebServiceMessage MessageWrapper { get; set; }
        public LanrinexLargeString MappingData { get; set; }
        public string NodeName { get; set; }

        public MultipleOperationContainer(ISendWebServiceMessage messageWrapper, LanrinexLargeString mappingData, string nodeName)
        {
            MessageWrapper = messageWrapper;
            // MappingData gets its own new instance, filled from the argument by CopyFrom, instead
            // of holding the caller's object.
            MappingData = new LanrinexLargeString();
            MappingData.CopyFrom(mappingData);
            NodeName = nodeName;
        }
    }
}
