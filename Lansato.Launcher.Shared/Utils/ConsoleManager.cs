using System;
using System.Runtime.InteropServices;

namespace Lansato.Launcher.Shared.Utils
{
	public static class ConsoleManager
	{
		private const int SwHide = 0;

		[DllImport("kernel32.dll")]
		private static extern IntPtr GetConsoleWindow();

		[DllImport("user32.dll")]
		private static extern bool ShowWindow(IntPtr hWnd, int nCmdShow);

		/// <summary>
		/// Hides the console window of the process, when it has one.
		/// </summary>
		public static void HideConsole()
		{
			var handle = GetConsoleWindow();
			if (handle != IntPtr.Zero)
			{
				ShowWindow(handle, SwHide);
			}
		}
	}
}
