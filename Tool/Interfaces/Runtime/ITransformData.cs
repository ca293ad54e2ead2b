/*
 * Gets VBScript through an IDtlReader, whose ReadVBScript also takes an INamespaceResolver like
 * the write-only one set here.
 */
using solvelio.Interfaces;
using TIAPI.StrongTypes;
using Tool.Enums;

namespace Tool.Interfaces.Runtime
{
    public interface ITransformData : ISharedDatabaseConnections
    {
        INamespaceResolver NamespaceResolver { set; }
        string GetVBScript(IDtlReader dtlReader);
    }
}
