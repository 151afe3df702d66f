using System;
using System.IO;
using System.IO.Pipes;

namespace Lansato.Launcher.Shared.Services
{
	/// <summary>
	/// Client of the launcher's named pipe. Ping and wake-up share one connection, since a second
	/// connection right after a closed one can be lost.
	/// </summary>
	public class LauncherIpcClient
	{
		private readonly NamedPipeClientStream _pipe = new NamedPipeClientStream(".", "Lansato.Launcher", PipeDirection.Out);

		public bool PingExists()
		{
			try
			{
				_pipe.Connect(1000);
				return true;
			}
			catch (TimeoutException)
			{
				return false;
			}
		}

		/// <summary>
		/// Sends the arguments to the launcher as one line, then closes the connection.
		/// </summary>
		public void WakeUp(string args)
		{
			if (!_pipe.IsConnected)
			{
				_pipe.Connect(1000);
			}
			using (var writer = new StreamWriter(_pipe))
			{
				writer.WriteLine(args);
			}
		}
	}
}
