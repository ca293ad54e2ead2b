/*
 * Mutable holder for a single string value.
 */
namespace Tool.Helpers
{
    public class StringWrapper
    {
        public string Value { get; set; }
    }
}
