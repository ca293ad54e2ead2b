using System.Windows.Forms;
using IWNetTypes.Mapper;

namespace Tool
{
  /// <summary>
  /// Tells which message role a mapping applies to.
  /// </summary>
  public enum MultipleMessageMappingType
  {
    Input, Output, Error
  }
}

namespace Tool.Controls
{
  /// <summary>
  /// occurs before change to available messages
  /// </summary>
  public delegate void PreAvailableChangeEventHandler(object sender, PreAvailableChangeEventArgs e);

  /// <summary>
  /// occurs when delete button is clicked
  /// </summary>
  public delegate void PreRemoveEventHandler(object sender, PreRemoveEventArgs e);
}
