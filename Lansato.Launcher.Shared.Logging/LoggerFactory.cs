using System.ComponentModel.Composition;
using Lansato.Launcher.Shared.Logging.Interfaces;
using NLog;
using NLog.Config;
using NLog.Targets;

namespace Lansato.Launcher.Shared.Logging
{
	/// <summary>
	/// Sends every level, Trace included, to the file that the configuration provider names;
	/// each logger is named after its class.
	/// </summary>
	[PartCreationPolicy(CreationPolicy.Shared)]
	[Export(typeof(ILoggerFactory))]
	public class LoggerFactory : ILoggerFactory
	{
		[ImportingConstructor]
		public LoggerFactory(ILoggerConfigurationProvider configurationProvider)
		{
			var configuration = new LoggingConfiguration();
			configuration.AddRuleForAllLevels(new FileTarget("file") { FileName = configurationProvider.LogPath });
			LogManager.Configuration = configuration;
		}

		public ILogger GetCurrentClassLogger<T>()
		{
			return LogManager.GetLogger(typeof(T).FullName);
		}
	}
}
