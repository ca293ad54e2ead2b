using System;
using System.Windows.Forms;

namespace talridor.UserPicker
{
  /// <summary>
  /// Locations in which objects can be searched.
  /// </summary>
  [FlagsAttribute()]
  public enum Locations : int
  {
    /// <summary>
    /// These are bit flags, so values combine with OR.
    /// </summary>
    None = 0,
    LocalComputer = 1,
    JoinedDomain = 2,
    EnterpriseDomain = 4,
    GlobalCatalog = 8,
    ExternalDomain = 16,
    Workgroup = 32,
    UserEntered = 64,
    /// <summary>
    /// All is the OR of every flag above: 1+2+4+8+16+32+64 = 127. Adding a flag requires updating
    /// it.
    /// </summary>
    All = 127
  }

  /// <summary>
  /// Types of objects to select from a scope.
  /// </summary>
  [FlagsAttribute()]
  public enum ObjectTypes : int
  {
    None = 0,
    Users = 1,
    Groups = 2,
    Computers = 4,
    Contacts = 8,
    BuiltInGroups = 16,
    WellKnownPrincipals = 32,
    /// <summary>
    /// All is 1+2+4+8+16+32 = 63.
    /// </summary>
    All = 63                  
  }
}
