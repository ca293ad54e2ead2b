using System.Collections.Generic;

namespace renvono.Interfaces
{
    /// <summary>The running web service's constants and URL as the runtime sees them.</summary>
    public interface IThisServiceManagedDataModel
    {
        Dictionary<string, string> Constants { get; }
        string URL { get; set; }
    }
}
