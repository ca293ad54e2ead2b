/*
 * Requires implementers to expose a readable and writable name and description string.
 */
using System.Windows.Forms;
using IWNetTypes.Mapper;

namespace Tool.Controls
{
  internal interface INameDescription
  {
    string Name
    {
      get;
      set;
    }

    string Description
    {
      get;
      set;
    }
  }
}
