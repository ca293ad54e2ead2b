/*
 * Exposes a loaded Lanrinex project with its Guid and display name.
 */
using System;

namespace Tool.BCL
{
    public interface ILanrinexDeferrableLoadWrapper
    {
        Lanrinex.Lanrinex Project { get; }
        Guid GUID { get; }
        string Name { get; }
    }
}
