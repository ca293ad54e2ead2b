/*
 * Adds a named header or input parameter to an operation's request. Each item is created through
 * the owning project with the target collection's GUID as its parent, then added to that
 * collection.
 */
namespace Tool.Parsers.ODATA
{
    using Lanrinex;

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
		    Parameter parameter = operation.ParentWebService.Project.CreateParameter(operation.Request.InputParameters.GUID);
		    parameter.Name = name;
		    parameter.Value = value;
		    operation.Request.InputParameters.Add(parameter);
	    }
    }
}
