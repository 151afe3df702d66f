/*
 * Names the shortcut, uninstall key and URL scheme that unregistration deletes.
 */
namespace Lansato.Launcher.Shared.Services.Interfaces
{
	public class LauncherUnregistrationData
	{
		public string Name { get; set; }

		public string Key { get; set; }

		public string UrlSchemeName { get; set; }
	}
}
