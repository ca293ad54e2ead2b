/*
 * Defines an exception type that carries only a message, passed to Exception.
 */
using System;

namespace solvelio
{
    public class RuntimeX509Exception : Exception
    {
        public RuntimeX509Exception(string message)
            : base(message)
        {

        }
    }
}
