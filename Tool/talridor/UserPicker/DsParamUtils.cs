/*
 * Declares the interop layouts and COM interfaces for the Windows Active Directory object picker
 * dialog. A caller fills DSOP_INIT_INFO, pointing it at an unmanaged array of scope records, and
 * passes it to IDsObjectPicker.Initialize. It then calls InvokeDialog, which returns an
 * IDataObject from which the selection is read as a DS_SELECTION_LIST of DS_SELECTION entries.
 */
using System;
using System.Runtime.InteropServices;
using System.Runtime.CompilerServices;

namespace talridor.UserPicker
{
  #region Sturct Definitions

  #region DSOP Dialog Box Structs
  /// <summary>
  /// Sequential layout mirrors the native scope record field for field, and cbSize holds the
  /// record's size in bytes, as the Windows cbSize convention requires.
  /// </summary>
  [Serializable, StructLayout(LayoutKind.Sequential, CharSet = CharSet.Auto)]
  internal struct DSOP_SCOPE_INIT_INFO
  {
    public uint cbSize;
    public uint flType;
    public uint flScope;
    /// <summary>
    /// Marshalled inline as an embedded structure, not a pointer, so the uplevel and downlevel
    /// flags occupy bytes inside this record.
    /// </summary>
    [MarshalAs(UnmanagedType.Struct)]
    public DSOP_FILTER_FLAGS FilterFlags;
    /// <summary>
    /// LPWStr marshals these as pointers to UTF-16 strings whatever the struct's CharSet, and a
    /// null string becomes a null pointer.
    /// </summary>
    [ MarshalAs(UnmanagedType.LPWStr)]
    public string pwzDcName;
    [MarshalAs(UnmanagedType.LPWStr)]
    public string pwzADsPath;
    public uint hr;
  }

  [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Auto)]
  internal struct DSOP_FILTER_FLAGS
  {
    public DSOP_UPLEVEL_FILTER_FLAGS Uplevel;
    public uint flDownlevel;
  }

  [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Auto)]
  internal struct DSOP_UPLEVEL_FILTER_FLAGS
  {
    public uint flBothModes;
    public uint flMixedModeOnly;
    public uint flNativeModeOnly;
  }

  [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Auto)]
  internal struct DSOP_INIT_INFO
  {
    public uint      cbSize;
    [MarshalAs(UnmanagedType.LPWStr)]
    public string     pwzTargetComputer;
    public uint      cDsScopeInfos;
    /// <summary>
    /// Pointer to unmanaged memory holding cDsScopeInfos consecutive DSOP_SCOPE_INIT_INFO records.
    /// </summary>
    public IntPtr     aDsScopeInfos;
    public uint      flOptions;
    public uint      cAttributesToFetch;
    /// <summary>
    /// Pointer to an array of cAttributesToFetch string pointers naming the attributes to fetch for
    /// each selection.
    /// </summary>
    public IntPtr      apwzAttributeNames;
  }

  [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Auto)]
  internal struct DS_SELECTION
  {
    [MarshalAs(UnmanagedType.LPWStr)]
    public string     pwzName;
    [MarshalAs(UnmanagedType.LPWStr)]
    public string     pwzADsPath;
    [MarshalAs(UnmanagedType.LPWStr)]
    public string     pwzClass;
    [MarshalAs(UnmanagedType.LPWStr)]
    public string     pwzUPN;
    /// <summary>
    /// Points to the fetched attribute values for this selection, one VARIANT per requested
    /// attribute.
    /// </summary>
    public IntPtr     pvarFetchedAttributes;
    public uint       flScopeType;
  }

  [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Auto)]
  internal struct DS_SELECTION_LIST
  {
    /// <summary>
    /// cItems counts the returned selections, and cFetchedAttributes counts the attribute values
    /// each selection carries.
    /// </summary>
    public uint        cItems;
    public uint        cFetchedAttributes;
    public DS_SELECTION[] aDsSelection;
  }
  #endregion

  #endregion

  #region Interface Definitions

  #region IDsObjectPicker Interface

  /// <summary>
  /// The IDsObjectPicker interface allows users to browse and select objects such as 
  /// users, groups, computers, or custom object types in the Active Directory tree. 
  /// Applications must first initialize the object picker with a target computer, 
  /// one or more scopes, a list of selectable object types, and other options.
  /// </summary>
  [ComImport,
		Guid("0C87E64E-3B7A-11D2-B9E0-00C04FD8DBF7"),
		InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
  internal interface IDsObjectPicker
  {
    /// <summary>
    /// Methods of this IUnknown-based interface are called by vtable slot in declaration order, so
    /// Initialize must stay declared before InvokeDialog. PreserveSig returns the HRESULT as an int
    /// instead of turning failure codes into exceptions.
    /// </summary>
    [PreserveSig]
    int Initialize(ref DSOP_INIT_INFO pInitInfo);

    /// <summary>
    /// Also returns a raw HRESULT, and the out data object is meaningful only when the call
    /// succeeds.
    /// </summary>
    [PreserveSig]
    int InvokeDialog(//HWND
                      [In] IntPtr HWND,
                     //LPDATAOBJECT     
                      [Out] out IDataObject lpDataObject);
  }
  #endregion

  #region IDataObject Interface
  // interface declaration
  // declaration of the IDataObject interface managed class
  [ComImport,
		Guid("0000010e-0000-0000-C000-000000000046"), 
		InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
  internal interface IDataObject
  {
    //GetData
    [PreserveSig()]
    int GetData(ref FORMATETC pFormatEtc,
      ref STGMEDIUM b);

    //GetDataHere
    void GetDataHere(ref FORMATETC pFormatEtc,
      ref STGMEDIUM b);

    //QueryGetDataSTGMEDIUM
    [PreserveSig()]
    int QueryGetData(IntPtr a);


    //GetCanonicalFormatEtc
    [PreserveSig()]
    int GetCanonicalFormatEtc(IntPtr a, 
      IntPtr b);

    //SetData
    [PreserveSig()]
    int SetData(IntPtr a, 
      IntPtr b, 
      int c);

    //EnumFormatEtc
    [PreserveSig()]
    int EnumFormatEtc(uint a, IntPtr b);

    //DAdvise
    [PreserveSig()]
    int DAdvise(IntPtr a, 
      uint b, 
      IntPtr c, 
      ref uint d);

    //DUnadvise
    [PreserveSig()]
    int DUnadvise(uint a);


    //EnumDAdvise
    [PreserveSig()]
    int EnumDAdvise(IntPtr a);
  }

  #endregion

  #endregion
}
