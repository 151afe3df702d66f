/*
 * Applies a staged update by copying every file of the update folder into the bin folder under the
 * base directory, then removing the update folder. The structure provider supplies all paths, so
 * its base directory must be set before rolling. The existing-launcher checker gates the whole
 * step.
 */
using System.ComponentModel.Composition;
using System.IO;
using Lansato.Launcher.Shared.Services.Interfaces;

namespace Lansato.Launcher.Shared.Services
{
	[Export(typeof(ILauncherUpdatesRollStrategy))]
	public class LauncherUpdatesRollStrategy : ILauncherUpdatesRollStrategy
	{
		private readonly ILauncherStructureProvider _launcherStructureProvider;
		private readonly IExistingLauncherChecker _existingLauncherChecker;

		[ImportingConstructor]
		public LauncherUpdatesRollStrategy(ILauncherStructureProvider launcherStructureProvider,
			IExistingLauncherChecker existingLauncherChecker)
		{
			_launcherStructureProvider = launcherStructureProvider;
			_existingLauncherChecker = existingLauncherChecker;
		}

		/// <summary>
		/// Copies the files staged in the update folder over the bin folder, then deletes the
		/// update folder; a staged update waits while the launcher runs.
		/// </summary>
		public void RollUpdatesIfReady()
		{
			var updateFolder = Path.Combine(_launcherStructureProvider.BaseDirectory, "update");
			// With no update folder, or a launcher still running from the bin path, nothing is
			// touched and the update stays staged for a later call.
			if (!Directory.Exists(updateFolder) ||
				_existingLauncherChecker.GetExistingLauncherProcessOrDefault(_launcherStructureProvider.GetLauncherExeFilePath()) != null)
			{
				return;
			}

			var binaryFolder = _launcherStructureProvider.GetBinaryFolderPath();
			foreach (var file in Directory.GetFiles(updateFolder, "*", SearchOption.AllDirectories))
			{
				// Strips the update folder and its separator. With update folder /opt/x/update,
				// the file /opt/x/update/docs/readme.txt maps to /opt/x/bin/docs/readme.txt.
				var target = Path.Combine(binaryFolder, file.Substring(updateFolder.Length + 1));
				// Target subfolders are created first because File.Copy does not create them.
				// Overwrite is on, so files already in bin are replaced.
				Directory.CreateDirectory(Path.GetDirectoryName(target));
				File.Copy(file, target, true);
			}
			Directory.Delete(updateFolder, true);
		}
	}
}
