/*
 * Names the two directions a piece of work can run in: import or export.
 */
namespace Tool.Helpers
{
  public enum WorkMode { Import, Export }
}
