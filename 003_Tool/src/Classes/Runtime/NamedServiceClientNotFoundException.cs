/*
 * Raised when no exported type in a loaded assembly has the requested service client name.
 */
using System;

namespace Tool.Classes.Runtime
{
    public class NamedServiceClientNotFoundException : Exception
    {
        public NamedServiceClientNotFoundException()
        { }

        public NamedServiceClientNotFoundException(string message)
            : base(message) 
        {
        }
        
    }
}
