using System;
using System.Collections.Generic;

namespace talridor.OperationDesigner
{
    /// <summary>
    /// Data of the designer's operation events: the operation concerned and its neighbours in the
    /// order.
    /// </summary>
    public class OperationEventArgs : EventArgs
    {
        public OperationEventArgs()
        {
            AllOperations = new List<Operation>();
            FollowingOperations = new List<Operation>();
        }

        public Operation Operation { get; set; }

        public global::Lanrinex.OperationDesign OperationDesign { get; set; }

        public Operation PreviousOperation { get; set; }

        public List<Operation> FollowingOperations { get; set; }

        public List<Operation> AllOperations { get; set; }

        public bool ClearMappings { get; set; }

        public bool IsOperationStructureChanged { get; set; }
    }

    /// <summary>
    /// Data of the design-loaded event: the operations read from the design.
    /// </summary>
    public class DesignLoadedEventArgs : EventArgs
    {
        public DesignLoadedEventArgs()
        {
            Operations = new List<Operation>();
        }

        public List<Operation> Operations { get; private set; }
    }

    /// <summary>
    /// Whether a point lies on a container's edge, which edge, and which container.
    /// </summary>
    public class BoundaryData
    {
        public bool IsBoundary { get; set; }

        public BoundaryType BoundaryType { get; set; }

        public SurfaceObject SurfaceObject { get; set; }
    }
}
