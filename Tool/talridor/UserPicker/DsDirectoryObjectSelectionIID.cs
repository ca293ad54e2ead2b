/*
 * Declares managed copies of the COM FORMATETC and STGMEDIUM structures and the DVASPECT and TYMED
 * flag values, which the IDataObject interface in this namespace passes to GetData by reference.
 */
using System;
using System.Runtime.CompilerServices;

namespace talridor.UserPicker
{
  /// <summary>
  /// Fields follow the native FORMATETC order, and C# structs default to sequential layout, so
  /// reordering them changes what native code reads.
  /// </summary>
  internal struct FORMATETC
  {
      public int cfFormat;
      public IntPtr ptd;
      public uint dwAspect;
      public int lindex;
      public uint tymed;
  }

  internal struct STGMEDIUM{
      public uint tymed;
      public IntPtr hGlobal;
      public object pUnkForRelease;
  }

  internal enum DVASPECT
  {
      DVASPECT_CONTENT = 1,
      DVASPECT_THUMBNAIL = 2,
      DVASPECT_ICON = 4,
      DVASPECT_DOCPRINT = 8
  }

  internal enum TYMED
  {
      TYMED_HGLOBAL = 1,
      TYMED_FILE = 2,
      TYMED_ISTREAM = 4,
      TYMED_ISTORAGE = 8,
      TYMED_GDI = 16,
      TYMED_MFPICT = 32,
      TYMED_ENHMF = 64,
      TYMED_NULL = 0
  }
}
