/*
 * Brings the launcher up: it applies ready updates, builds the launcher command line, and then
 * either hands the arguments to an already running launcher over IPC or starts a new process. A
 * running launcher is reused only when it still owns a window titled "4game" and answers the IPC
 * ping; otherwise it is killed if still alive and replaced. The base directory for launcher paths
 * is fixed in the constructor from the current directory.
 */
using System;
using System.ComponentModel.Composition;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using Lansato.Launcher.Shared.Logging.Interfaces;
using Lansato.Launcher.Shared.Services;
using Lansato.Launcher.Shared.Services.Exceptions;
using Lansato.Launcher.Shared.Services.Interfaces;
using Lansato.Launcher.Shared.Utils.WinApiUtils;
using NLog;

namespace Lansato.Launcher.Runner.Services
{
	[Export(typeof(LauncherRunnerService))]
	public class LauncherRunnerService
	{
		private readonly ILauncherStructureProvider _folderStructureProvider;
		private readonly IExistingLauncherChecker _existingLauncherChecker;
		private readonly ILauncherUpdatesRollStrategy _updatesRollStrategy;

		private readonly ILogger _logger;

		[ImportingConstructor]
		public LauncherRunnerService(
			ILoggerFactory loggerFactory,
			ILauncherStructureProvider folderStructureProvider,
			IExistingLauncherChecker existingLauncherChecker,
			ILauncherUpdatesRollStrategy updatesRollStrategy)
		{
			_folderStructureProvider = folderStructureProvider;
			_existingLauncherChecker = existingLauncherChecker;
			_updatesRollStrategy = updatesRollStrategy;

			_logger = loggerFactory.GetCurrentClassLogger<LauncherRunnerService>();

			// Main sets the current directory to the runner's folder before resolving this
			// service, so launcher paths resolve relative to that folder.
			_folderStructureProvider.BaseDirectory = Directory.GetCurrentDirectory();
		}

		public void RunLauncher(string[] args)
		{
			_logger.Trace("Start running launcher..");

			_logger.Trace("Check for ready updates..");
			// Updates are rolled before the launcher path is read and before any process is
			// checked or started.
			_updatesRollStrategy.RollUpdatesIfReady();

			var launcherExe = _folderStructureProvider.GetLauncherExeFilePath();
			var launcherWorkingDirectory = Path.GetDirectoryName(launcherExe);
			// Each argument is quoted and preceded by a space, e.g. ["a", "b c"] gives " \"a\" \"b
			// c\"", so arguments containing spaces stay intact. Trailing backslashes are doubled so
			// that they do not escape the closing quote.
			var argumentsString = args.Aggregate("", (a, s) => a + " " + $"\"{Regex.Replace(s, @"\\+$", "$0$0")}\"");
			// The aggregate already starts with a space, so ["a"] becomes /4  "a" with two spaces.
			argumentsString = $"/4 {argumentsString}";

			_logger.Trace($"Start running launcher with args ({argumentsString})..");

			var existingLauncherProcess = _existingLauncherChecker.GetExistingLauncherProcessOrDefault(launcherExe);
			if (existingLauncherProcess != null)
			{
				try
				{
					// Gives the running launcher up to one second to exit; a timeout is ignored
					// and the process is then inspected as it is.
					_existingLauncherChecker.WaitAlreadyRunningLauncherForExit(launcherExe, TimeSpan.FromSeconds(1));
				}
				catch (ProcessWaitingTimeoutException)
				{
				}
				existingLauncherProcess.Refresh();
				// After Refresh, a process that exited during the wait has no windows, so it
				// counts as not responding and a new launcher is started.
				var isProcessNotResponding = !new WindowsEnumerator(existingLauncherProcess.Id).Where(e => e.Title == "4game").Any();
				if (!isProcessNotResponding)
				{
					var wokeUpResult = TryWakeUpLauncher(argumentsString);
					if (!wokeUpResult)
					{
						_logger.Warn("Launcher wann't wake up.");
					}
					isProcessNotResponding = !wokeUpResult;
				}
				
				if (isProcessNotResponding)
				{
					// A launcher that exited during the wait needs no kill.
					if (!existingLauncherProcess.HasExited)
					{
						_logger.Warn("Kill existing launcher");
						existingLauncherProcess.Kill();
						existingLauncherProcess.WaitForExit();
					}
					StartLauncher(launcherExe, launcherWorkingDirectory, argumentsString);
				}
			}
			else
			{
				StartLauncher(launcherExe, launcherWorkingDirectory, argumentsString);
			}
		}

		/// <summary>
		/// Returns true only when the ping succeeds and WakeUp completes; any exception is logged
		/// and yields false, which makes RunLauncher replace the launcher.
		/// </summary>
		private bool TryWakeUpLauncher(string argumentsString)
		{
			var launcherIpcClient = new LauncherIpcClient();

			try
			{
				if (launcherIpcClient.PingExists())
				{
					launcherIpcClient.WakeUp(argumentsString);
					return true;
				}
			}
			catch (Exception e)
			{
				_logger.Error(e, "Problem while wakeup launcher.");
			}
			return false;
		}

		private void StartLauncher(string launcherExe, string launcherWorkingDirectory, string argumentsString)
		{
			var startInfo = new ProcessStartInfo()
			{
				FileName = launcherExe,
				Arguments = argumentsString,
				WorkingDirectory = launcherWorkingDirectory,
				UseShellExecute = false
			};

			Process.Start(startInfo);
		}
	}
}
