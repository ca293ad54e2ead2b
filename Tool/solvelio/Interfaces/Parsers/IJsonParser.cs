/*
 * Converts between JSON and XML, with both directions taking and returning JsonParserData.
 */
namespace solvelio.Interfaces.Parsers
{
    public interface IJsonParser 
    {
        JsonParserData ToJson(JsonParserData data);
        JsonParserData ToXml(JsonParserData data);
    }
}
