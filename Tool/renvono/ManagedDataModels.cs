/*
 * Holds the data a running operation, service or multi-service call carries, as plain mutable
 * objects that the IDispatch wrappers read and write. Each dictionary is created once per instance
 * and handed out without copying, so callers and pair objects share and change the same
 * collection.
 */
using System.Collections.Generic;
using renvono.Interfaces;

namespace renvono
{
    public class ThisOperationManagedDataModel : IThisOperationManagedDataModel
    {
        /// <summary>
        /// Readonly fields with getter-only properties: the collections can be filled or emptied
        /// but never replaced.
        /// </summary>
        private readonly Dictionary<string, string> _parameters = new Dictionary<string, string>();
        private readonly Dictionary<string, string> _headers = new Dictionary<string, string>();

        public Dictionary<string, string> Parameters { get { return _parameters; } }
        public Dictionary<string, string> Headers { get { return _headers; } }
        public string URL { get; set; }
        public string XML { get; set; }
        public string JSON { get; set; }
        public string Document { get; set; }
        public string MessageBody { get; set; }
        /// <summary>
        /// These two have both accessors here, while the interface gives MessageType only a getter
        /// and DoNotResolveSingleBrackets only a setter.
        /// </summary>
        public string MessageType { get; set; }
        public bool DoNotResolveSingleBrackets { get; set; }
    }

    public class ThisServiceManagedDataModel : IThisServiceManagedDataModel
    {
        private readonly Dictionary<string, string> _constants = new Dictionary<string, string>();

        public Dictionary<string, string> Constants { get { return _constants; } }
        public string URL { get; set; }
    }

    public class ThisMultiServiceManagedDataModel : IThisMultiServiceManagedDataModel
    {
        private readonly Dictionary<string, string> _constants = new Dictionary<string, string>();

        public Dictionary<string, string> Constants { get { return _constants; } }
    }

    public class HTTPUtilitiesManagedDataModel
    {
    }
}
