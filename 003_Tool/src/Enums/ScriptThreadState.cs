/*
 * Says whether a script thread is currently running script code.
 */
namespace Tool.Enums
{
	public enum ScriptThreadState : uint
	{
		SCRIPTTHREADSTATE_NOTINSCRIPT = 0,
		SCRIPTTHREADSTATE_RUNNING = 1
	}
}
