namespace talridor.OperationDesigner
{
    /// <summary>
    /// What is dragged onto the design surface: a web-service operation from the tree (Operation
    /// null), or an operation already on the surface being moved.
    /// </summary>
    public class DraggedOperation
    {
        public DraggedOperation(Operation operation, global::Lanrinex.Operation operationDefinition, WebServiceTypeEnum webServiceType)
        {
            Operation = operation;
            OperationDefinition = operationDefinition;
            WebServiceType = webServiceType;
        }

        public Operation Operation { get; private set; }

        public global::Lanrinex.Operation OperationDefinition { get; private set; }

        public WebServiceTypeEnum WebServiceType { get; private set; }
    }
}
