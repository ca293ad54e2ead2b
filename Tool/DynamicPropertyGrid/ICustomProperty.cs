/*
 * Gives an object a dictionary of named property attributes, hidden from property grid display.
 */
using System.Collections.Generic;
using System.ComponentModel;

namespace DynamicPropertyGrid
{
  public interface ICustomProperty
  {
    [Browsable(false)]
    Dictionary<string, PropertyAttributes> CustomProperties
    {
      get;
      set;
    }
  }
}
