/*
 * String constants for the opening and closing tags of batch and changeset elements.
 */
namespace Tool.Classes.Runtime
{
    public class ResponseXmlBuilderHelper 
    {
        public const string CHANGESET_START = @"<changeset>";
        public const string CHANGESET_END = @"</changeset>";
        public const string BATCH_START = @"<batch>";
        public const string BATCH_END = @"</batch>";
    }
}
