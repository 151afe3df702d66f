/*
 * Reads an install location by key and removes a launcher's system registration.
 */
namespace Lansato.Launcher.Shared.Services.Interfaces
{
	public interface ILauncherInSystemRegistrator
	{
		string GetInstallPath(string key);

		void Unregister(LauncherUnregistrationData data);
	}
}
