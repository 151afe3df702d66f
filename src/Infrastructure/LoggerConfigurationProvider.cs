/*
 * Supplies, as one shared MEF export, the log file path: runner.log under the user's temp folder,
 * in the subfolders 4game2.0 and launcher.
 */
using System.ComponentModel.Composition;
using Lansato.Launcher.Shared.Logging.Interfaces;

namespace Lansato.Launcher.Runner.Infrastructure
{
	[PartCreationPolicy(CreationPolicy.Shared)]
	[Export(typeof(ILoggerConfigurationProvider))]
	public class LoggerConfigurationProvider : ILoggerConfigurationProvider
	{
		public string LogPath { get; }

		public LoggerConfigurationProvider()
		{
			LogPath = System.IO.Path.Combine(System.IO.Path.GetTempPath(), "4game2.0",
				"launcher", "runner.log");
		}
	}
}
