/*
 * Applies a pending launcher update when the conditions allow it.
 */
namespace Lansato.Launcher.Shared.Services.Interfaces
{
	public interface ILauncherUpdatesRollStrategy
	{
		void RollUpdatesIfReady();
	}
}
