/*
 * Extends the parser data with a settable error message text.
 */
namespace solvelio
{
    public class JsonParserDataExtended : JsonParserData
    {
        public string ErrorMessage { get; set; }
    }
}
