using System.Collections.Generic;

namespace Tool.Interfaces
{
    /// <summary>
    /// Represent object that can be asked for constant values which are loaded from the parent configuration
    /// </summary>
    public interface IExposeConstants
    {
        /// <summary>
        /// Keys are constant names and values are their text, taken from the parent configuration.
        /// </summary>
        Dictionary<string,string> Constants { get; }
    }
}
