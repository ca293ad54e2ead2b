using System.Collections.Generic;

namespace renvono.Interfaces
{
    /// <summary>The constants of a multiple-operation call as the runtime sees them.</summary>
    public interface IThisMultiServiceManagedDataModel
    {
        Dictionary<string, string> Constants { get; }
    }
}
