/*
 * IParser variant that exposes a settable list of HttpOperation.
 */
using System.Collections.Generic;
using Lanrinex;

namespace solvelio.Interfaces.Parsers
{
    public interface ISDATAParser : IParser
    {
        List<HttpOperation> Operations { get; set; }
        void Parse();
    }
}
