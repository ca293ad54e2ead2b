/*
 * Bit flags that describe how a named item is added to a script engine.
 */
using System;
namespace Tool.Enums
{
	[Flags]
	public enum ScriptItemFlags : uint
	{
		SCRIPTITEM_ISVISIBLE = 2,
		SCRIPTITEM_ISSOURCE = 4,
		SCRIPTITEM_GLOBALMEMBERS = 8,
		SCRIPTITEM_ISPERSISTENT = 64,
		SCRIPTITEM_ISEXPRESSION = 32,
		SCRIPTITEM_CODEONLY = 512,
		SCRIPTITEM_NOCODE = 1024,
		/// <summary>
		/// This equals every member above except SCRIPTITEM_ISEXPRESSION: 2+4+8+64+512+1024 = 1614.
		/// </summary>
		SCRIPTITEM_ALL_FLAGS = 1614
	}
}
