/*
 * Finds a running launcher by process name and full executable path, and can block until that
 * process exits or a timeout passes. Waiting reuses the lookup, so nothing is awaited when no
 * matching process runs.
 */
using System;
using System.ComponentModel.Composition;
using System.Diagnostics;
using System.IO;
using System.Linq;
using Lansato.Launcher.Shared.Services.Exceptions;
using Lansato.Launcher.Shared.Services.Interfaces;

namespace Lansato.Launcher.Shared.Services
{
	[Export(typeof(IExistingLauncherChecker))]
	public class ExistingLauncherChecker : IExistingLauncherChecker
	{
		/// <summary>
		/// Returns the running process whose name and main module are the given launcher, or null.
		/// </summary>
		public Process GetExistingLauncherProcessOrDefault(string launcherExe)
		{
			// A relative path resolves against the current directory, so both sides of the later
			// comparison are absolute paths.
			var launcherPath = Path.GetFullPath(launcherExe);
			// The name lookup drops folder and extension, so bin\launcher.exe searches for
			// launcher. The path check then rejects same-named processes from other folders,
			// ignoring case.
			return Process.GetProcessesByName(Path.GetFileNameWithoutExtension(launcherPath))
				.FirstOrDefault(p => string.Equals(Path.GetFullPath(p.MainModule.FileName), launcherPath, StringComparison.OrdinalIgnoreCase));
		}

		public void WaitAlreadyRunningLauncherForExit(string launcherExe, TimeSpan timeout)
		{
			var process = GetExistingLauncherProcessOrDefault(launcherExe);
			// A 5-second timeout waits 5000 ms. A false result from WaitForExit means the process
			// outlived it.
			if (process != null && !process.WaitForExit((int) timeout.TotalMilliseconds))
			{
				throw new ProcessWaitingTimeoutException($"Launcher process {process.Id} still runs after {timeout}");
			}
		}
	}
}
