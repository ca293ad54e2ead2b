/*
 * Extension methods that attach a named value to an operation's request, as a header or as an
 * input parameter. Each item is created through the owning project with the target collection's
 * GUID, then added to that collection.
 */
using Lanrinex;

namespace Tool.Parsers.ODATA
{
    static class Extensions
    {
        internal static void AddRequestHeader(this HttpOperation operation, string name, string value)
        {
            Header header = operation.ParentWebService.Project.CreateHeader(operation.Request.InputHttpHeaders.GUID);
            header.Name = name;
            header.Value = value;
            operation.Request.InputHttpHeaders.Add(header);
        }

        internal static void AddInputParameter(this HttpOperation operation, string name, string value)
        {
            Parameter param = operation.ParentWebService.Project.CreateParameter(operation.Request.InputParameters.GUID);
            param.Name = name;
            param.Value = value;
            operation.Request.InputParameters.Add(param);
        }
    }
}
