/*
 * Declares an empty internal class in the Tool namespace.
 */
using TIAPI.StrongTypes;

namespace Tool
{
    class ToolGlobal
    {
    }
}
