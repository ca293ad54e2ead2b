/*
 * Holds the literal open and close tags used for changeset and batch wrapper elements.
 */
namespace Tool.Classes.Runtime
{
    public class ResponseXmlBuilderHelper
    {
        // Changeset Element Strings
        public const string CHANGESET_START = "<changeset>";
        public const string CHANGESET_END = "</changeset>";

        // Batch Element Strings
        public const string BATCH_START = "<batch>";
        public const string BATCH_END = "</batch>";
    }
}
