/*
 * Hands out NLog loggers, each keyed by a class given as type argument.
 */
using NLog;

namespace Lansato.Launcher.Shared.Logging.Interfaces
{
	public interface ILoggerFactory
	{
		ILogger GetCurrentClassLogger<T>();
	}
}
