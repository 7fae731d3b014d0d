using Opencoding.CommandHandlerSystem;
using TORLAVAN.Model;

namespace TORLAVAN
{
	/// <summary>
	/// Holds the debug console's commands, made once at start by ApplicationController, which registers
	/// them with the console's command handler system.
	/// </summary>
	public class DebugCommands
	{
		public DebugCommands()
		{
			CommandHandlers.RegisterCommandHandlers(this);
		}

		[CommandHandler]
		void ToggleUnlockActivities(bool unlock)
		{
			DebugProxy.ToggleUnlockActivities(unlock);
		}

		[CommandHandler]
		void ToggleUnlockItems(bool unlock)
		{
			DebugProxy.ToggleUnlockItems(unlock);
		}
	}
}
