/*
 * Script engine lifecycle states; the values are explicit, so INITIALIZED is 5, not 1.
 */
namespace Tool.Enums
{
	public enum ScriptState : uint
	{
		SCRIPTSTATE_UNINITIALIZED = 0,
		SCRIPTSTATE_INITIALIZED = 5,
		SCRIPTSTATE_STARTED = 1,
		SCRIPTSTATE_CONNECTED = 2,
		SCRIPTSTATE_DISCONNECTED = 3,
		SCRIPTSTATE_CLOSED = 4
	}
}
