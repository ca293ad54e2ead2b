using System.Collections.Generic;
using System.Runtime.InteropServices;

namespace renvono
{
    /// <summary>
    /// A named entry of a dictionary handed to a script: Value reads and writes the entry, a
    /// missing entry reads as empty.
    /// </summary>
    [ComVisible(true)]
    [ClassInterface(ClassInterfaceType.AutoDispatch)]
    public class ReadWriteNameValuePair
    {
        private readonly Dictionary<string, string> _values;

        public ReadWriteNameValuePair(Dictionary<string, string> values, string name)
        {
            _values = values;
            Name = name;
        }

        public string Name { get; private set; }

        public string Value
        {
            get
            {
                string value;
                return _values.TryGetValue(Name, out value) ? value : string.Empty;
            }
            set { _values[Name] = value; }
        }
    }
}
