/*
 * Parameter kinds, returned by IParameterDetails.Type: HTTP query, HTTP header or input.
 */
namespace Tool.Enums
{
    public enum ParameterType
    {
        HTTPQuery,
        HTTPHeader,
        Input
    }
}
