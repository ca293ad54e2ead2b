/*
 * Exception for an exhausted licensed connection count, carrying a default support message or a
 * caller-supplied one.
 */
using System;

namespace solvelio
{
    public class ConnectionsLimitException : Exception
    {
        public ConnectionsLimitException() 
            : base("You've reached maximum number of licensed connections. Please contact support for a new license.") { }

        public ConnectionsLimitException(string message) : base(message) { }
    }
}
