/*
 * Raised when a launcher process is still running after the allowed waiting time.
 */
using System;

namespace Lansato.Launcher.Shared.Services.Exceptions
{
	public class ProcessWaitingTimeoutException : Exception
	{
		public ProcessWaitingTimeoutException(string message) : base(message)
		{
		}
	}
}
