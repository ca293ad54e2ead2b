/*
 * Produces VBScript from a LargeString transformation and an INamespaceResolver.
 */
using Lanrinex;
using TIAPI.StrongTypes;

namespace solvelio.Interfaces
{
    public interface IDtlReader
    {
        string ReadVBScript(LargeString transformationString, INamespaceResolver namespaceResolver);
    }
}
