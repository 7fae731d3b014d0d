namespace TORLAVAN
{
	/// <summary>
	/// Holds the debug console's commands, made once at start by ApplicationController. This build
	/// has no command console (Opencoding's command handler system is not part of it), so there is no
	/// command to register.
	/// </summary>
	public class DebugCommands
	{
	}
}
