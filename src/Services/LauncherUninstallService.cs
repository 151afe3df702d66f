/*
 * Runs the interactive uninstall: it finds the install path through the system registrator,
 * refuses while the launcher is running, and asks the user to confirm. It then unregisters the
 * launcher and deletes its binary folder and its data folder under the common application data
 * directory. It returns true only when everything finished, and false when the launcher is running
 * or the user cancels; any exception is shown in a message box and rethrown. The wait cursor set
 * at the start is restored in finally.
 */
using System.ComponentModel.Composition;
using System.Diagnostics;
using System.IO;
using System.Windows.Forms;
using Lansato.Launcher.Shared.Logging.Interfaces;
using Lansato.Launcher.Shared.Services.Interfaces;
using Lansato.Launcher.Shared.Utils;
using NLog;

namespace Lansato.Launcher.Runner.Services
{
	[PartCreationPolicy(CreationPolicy.Shared)]
	[Export(typeof(LauncherUninstallService))]
	public class LauncherUninstallService
	{
		private readonly IExistingLauncherChecker _existingLauncherChecker;
		private readonly ILauncherStructureProvider _launcherStructureProvider;
		private readonly ILauncherInSystemRegistrator _launcherInSystemRegistrator;

		private readonly ILogger _logger;

		[ImportingConstructor]
		public LauncherUninstallService(ILoggerFactory loggerFactory,
			IExistingLauncherChecker existingLauncherChecker,
			ILauncherStructureProvider launcherStructureProvider,
			ILauncherInSystemRegistrator launcherInSystemRegistrator)
		{
			_existingLauncherChecker = existingLauncherChecker;
			_launcherStructureProvider = launcherStructureProvider;
			_launcherInSystemRegistrator = launcherInSystemRegistrator;

			_logger = loggerFactory.GetCurrentClassLogger<LauncherUninstallService>();

		}

		public bool Uninstall()
		{
			_logger.Trace("Uninstall launcher!");

			var uninstallLauncherKey = "4game2.0";
			var launcherName = "4game";
			try
			{
				Cursor.Current = Cursors.WaitCursor;
				// Pumps pending window messages so the cursor change shows while the work runs.
				Application.DoEvents();

				var launcherInstallPath = _launcherInSystemRegistrator.GetInstallPath(uninstallLauncherKey);
				_launcherStructureProvider.BaseDirectory = launcherInstallPath;

				var launcherExe = _launcherStructureProvider.GetLauncherExeFilePath();
				var existingLauncherProcess = _existingLauncherChecker.GetExistingLauncherProcessOrDefault(launcherExe);
				if (existingLauncherProcess != null)
				{
					_logger.Error($"Running launcher process {existingLauncherProcess.Id} was found");
					MessageBox.Show($"{launcherName} still running. Please close it and run uninstall.",
						"Uninstall error", MessageBoxButtons.OK, MessageBoxIcon.Error);
					return false;
				}

				if (
					MessageBox.Show($"Do you want to uninstall {launcherName}?",
						$"Uninstall {launcherName}", MessageBoxButtons.OKCancel, MessageBoxIcon.Question,
						MessageBoxDefaultButton.Button2) == DialogResult.OK)
				{
					_logger.Trace("Delete bin folder");
					// Only the path is read here; nothing is deleted until Unregister returns, so
					// an exception from Unregister leaves the files in place.
					var launcherWorkingDir = _launcherStructureProvider.GetBinaryFolderPath();

					_logger.Trace("Unregister in system");
					_launcherInSystemRegistrator.Unregister(new LauncherUnregistrationData
					{
						Name = launcherName,
						Key = uninstallLauncherKey,
						UrlSchemeName = "forgame"
					});

					FileSystemHelper.DeleteDirectoryIfExists(launcherWorkingDir, true);

					// Removes the folder named by the uninstall key under
					// CommonApplicationData\Lansato, if present.
					FileSystemHelper.DeleteDirectoryIfExists(Path.Combine(Path.Combine(System.Environment.GetFolderPath(System.Environment.SpecialFolder.CommonApplicationData), "Lansato"), uninstallLauncherKey), true);
				}
				else
				{
					_logger.Trace("User deny uninstall");
					return false;
				}
			}
			catch
			{
				MessageBox.Show($"Error occured while uninstalling {launcherName}!", $"Uninstall {launcherName}",
					MessageBoxButtons.OK, MessageBoxIcon.Error);
				// Rethrows so the caller still sees the failure after the user has been told.
				throw;
			}
			finally
			{
				Cursor.Current = Cursors.Default;
				Application.DoEvents();
			}
			return true;
		}
	}
}
