/*
 * Holds the HTTP method names DELETE, GET, POST and PUT as string constants.
 */
namespace Tool.Classes.Runtime
{
    internal class HttpHelper
    {
        public const string DELETE = "DELETE";
        public const string GET = "GET";
        public const string POST = "POST";
        public const string PUT = "PUT";
    }
}
