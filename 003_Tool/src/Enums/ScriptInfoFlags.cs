/*
 * Bit flags to request a script item's object, its type information, or both.
 */
using System;

namespace Tool.Enums
{
	[Flags]
	public enum ScriptInfoFlags : uint
	{
		SCRIPTINFO_IUNKNOWN = 0x01,
		SCRIPTINFO_ITYPEINFO = 0x02,
		SCRIPTINFO_ALL_FLAGS = (SCRIPTINFO_IUNKNOWN | SCRIPTINFO_ITYPEINFO)
	}
}
