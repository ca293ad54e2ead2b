/*
 * Three-state validation outcome; Unknown, value 0, is the enum's default value.
 */
namespace talridor.SchemaEditor
{
  internal enum SchemaVlidationResult
  {
    Unknown,
    Valid,
    Invalid
  }
}
