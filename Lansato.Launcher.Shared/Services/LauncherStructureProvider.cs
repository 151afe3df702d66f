using System.ComponentModel.Composition;
using System.IO;
using Lansato.Launcher.Shared.Services.Interfaces;

namespace Lansato.Launcher.Shared.Services
{
	/// <summary>
	/// One shared instance: the launcher lies in the bin folder under the base directory.
	/// </summary>
	[PartCreationPolicy(CreationPolicy.Shared)]
	[Export(typeof(ILauncherStructureProvider))]
	public class LauncherStructureProvider : ILauncherStructureProvider
	{
		public string BaseDirectory { get; set; }

		public string GetLauncherExeFilePath()
		{
			return Path.Combine(GetBinaryFolderPath(), "launcher.exe");
		}

		public string GetBinaryFolderPath()
		{
			return Path.Combine(BaseDirectory, "bin");
		}
	}
}
