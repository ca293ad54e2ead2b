/*
 * Three operation kinds; IOperationDetails.OperationType reports which one applies.
 */
namespace Tool.Enums
{
    public enum OperationType
    {
        HTTP,
        WSDL,
        MULTIOP
    }
}
