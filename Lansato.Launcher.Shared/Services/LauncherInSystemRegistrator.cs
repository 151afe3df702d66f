using System;
using System.ComponentModel.Composition;
using System.IO;
using Lansato.Launcher.Shared.Services.Interfaces;
using Microsoft.Win32;

namespace Lansato.Launcher.Shared.Services
{
	/// <summary>
	/// Reads and removes the launcher's registration for the current user.
	/// </summary>
	[Export(typeof(ILauncherInSystemRegistrator))]
	public class LauncherInSystemRegistrator : ILauncherInSystemRegistrator
	{
		private const string UninstallKeyPath = @"Software\Microsoft\Windows\CurrentVersion\Uninstall\";

		public string GetInstallPath(string key)
		{
			using (var registryKey = Registry.CurrentUser.OpenSubKey(UninstallKeyPath + key))
			{
				return registryKey?.GetValue("InstallLocation") as string
					?? throw new InvalidOperationException($"Launcher {key} is not registered");
			}
		}

		/// <summary>
		/// Deletes the uninstall key, the URL scheme and the desktop shortcut.
		/// </summary>
		public void Unregister(LauncherUnregistrationData data)
		{
			Registry.CurrentUser.DeleteSubKeyTree(UninstallKeyPath + data.Key, false);
			Registry.CurrentUser.DeleteSubKeyTree(@"Software\Classes\" + data.UrlSchemeName, false);
			File.Delete(Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.DesktopDirectory), data.Name + ".lnk"));
		}
	}
}
