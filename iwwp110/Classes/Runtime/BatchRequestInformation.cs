namespace Tool.Classes.Runtime
{
    using Tool.Interfaces.Runtime;

    /// <summary>
    /// Information used to make batch web service calls
    /// </summary>
    public class BatchRequestInformation
    {
        /// <summary>
        /// Entries can share one wrapper instance, so the wrapper's state holds only the last part
        /// loaded into it.
        /// </summary>
        private ICanBeSentInABatch _obj;
        /// <summary>
        /// Anchors this part's output or error XML in the batch reply. It is null for changesets,
        /// whose containers are built without a name.
        /// </summary>
        private string _nodeName;

        /// <summary>
        /// Initializes a new instance of the <see cref="BatchRequestInformation"/> class.
        /// </summary>
        /// <param name="obj">The wrapper object</param>
        /// <param name="nodeName">The node name</param>
        public BatchRequestInformation(ICanBeSentInABatch obj, string nodeName)
        {
            _obj = obj;
            _nodeName = nodeName;
        }

        /// <summary>
        /// Gets the Wrapper
        /// </summary>
        public ICanBeSentInABatch Wrapper
        {
            get { return _obj; }
        }

        /// <summary>
        /// Gets the string to use to anchor the output nodes
        /// </summary>
        public string NodeName
        {
            get { return _nodeName; }
        }
    }
}
