using System;

namespace Tool.Enums
{
    /// <summary>
    /// Specifies the states a script engine can be in.
    /// </summary>
    /// <remarks>
    /// This enumeration provides similar functionality to OLEIOC objectready state propoerty.
    /// </remarks>
    public enum ScriptState : uint
    {
        SCRIPTSTATE_UNINITIALIZED = 0,
        /// <summary>
        /// Keep 5 here. Giving it a value between the others would collide with STARTED through
        /// CLOSED.
        /// </summary>
        SCRIPTSTATE_INITIALIZED = 5,
        SCRIPTSTATE_STARTED = 1,
        SCRIPTSTATE_CONNECTED = 2,
        SCRIPTSTATE_DISCONNECTED = 3,
        SCRIPTSTATE_CLOSED = 4
    }

    /// <summary>
    /// Specifies script thread states.
    /// </summary>
    /// <remarks>
    /// The script thread states are ultimetely controlled by the script engines, and not by an application.
    /// The IActiveScriptSite interface provides the application with a method by which the application can 
    /// determine the current states of the scripts thread (GetScriptThreadState).
    /// </remarks>
    public enum ScriptThreadState : uint
    {
        /// <summary>
        /// Zero means no script is running on the thread, so a default-initialised field reads as
        /// NOTINSCRIPT.
        /// </summary>
        SCRIPTTHREADSTATE_NOTINSCRIPT    =    0,
        SCRIPTTHREADSTATE_RUNNING        =    1
    }

    /// <summary>
    /// The following table defines flags that describe properties of collections of scripting 
    /// objects known by the scripting host.
    /// </summary>
    [Flags]
    public enum ScriptInfoFlags : uint
    {
        SCRIPTINFO_IUNKNOWN = 0x00000001, // The returned pointer supports the IUnknown interface.
        SCRIPTINFO_ITYPEINFO = 0x00000002, // The returned pointer supports the ITypeInfo interface.
        /// <summary>
        /// Combines both bits, so it equals 0x3.
        /// </summary>
        SCRIPTINFO_ALL_FLAGS = SCRIPTINFO_IUNKNOWN | SCRIPTINFO_ITYPEINFO,
    }

    /// <summary>
    /// Values are single bits and can be combined with bitwise OR.
    /// </summary>
    [Flags]
    public enum ScriptItemFlags : uint
    {
        /// <summary>
        /// The scripting object is to be exposed as a member of the scripting language's global object.
        /// This flag is mutually exclusive with SCRIPTEXTRAFLAGNAME_ISNAMEDBYRUNTIME.
        /// </summary>
        SCRIPTITEM_ISVISIBLE            = 0x00000002,

        /// <summary>
        /// The scripting object is to be exposed as a source of methods and events. 
        /// If connection points are provided for the scripting object, 
        /// the exposed method list and connection point list will be determined by this flag. 
        /// This flag can co-exist with the SCRIPTITEM_ISVISIBLE flag.
        /// </summary>
        SCRIPTITEM_ISSOURCE                = 0x00000004,

        /// <summary>
        /// The scripting object is to be exposed as a part of the global name space 
        /// rather than as a scripting object of its own.
        /// </summary>
        SCRIPTITEM_GLOBALMEMBERS        = 0x00000008,

        /// <summary>
        /// These values are not in ascending order, so check for collisions by bit value when
        /// adding members.
        /// </summary>
        SCRIPTITEM_ISPERSISTENT            = 0x00000040,
        SCRIPTITEM_ISEXPRESSION            = 0x00000020,
        SCRIPTITEM_CODEONLY                = 0x00000200,
        SCRIPTITEM_NOCODE                = 0x00000400,
        /// <summary>
        /// This is the OR of the six members listed, 0x2|0x4|0x8|0x40|0x200|0x400 = 0x64E.
        /// </summary>
        SCRIPTITEM_ALL_FLAGS =
            SCRIPTITEM_ISVISIBLE |
            SCRIPTITEM_ISSOURCE |
            SCRIPTITEM_GLOBALMEMBERS |
            SCRIPTITEM_ISPERSISTENT |
            SCRIPTITEM_CODEONLY |
            SCRIPTITEM_NOCODE
    }
}
