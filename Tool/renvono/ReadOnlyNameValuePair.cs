using System.Runtime.InteropServices;

namespace renvono
{
    /// <summary>A named value handed to a script that it may read only.</summary>
    [ComVisible(true)]
    [ClassInterface(ClassInterfaceType.AutoDispatch)]
    public class ReadOnlyNameValuePair
    {
        public ReadOnlyNameValuePair(string name, string value)
        {
            Name = name;
            Value = value;
        }

        public string Name { get; private set; }
        public string Value { get; private set; }
    }
}
