/*
 * Declares two enums: an alignment choice of center or left, and four boundary kinds.
 */
namespace talridor.OperationDesigner
{
  public enum AllignType
  {
    Center,
    Left
  }

  public enum BoundaryType
  {
    LeftHorizontal,
    RightHorizontal,
    TopVertical,
    BottomVertical
  }
}
