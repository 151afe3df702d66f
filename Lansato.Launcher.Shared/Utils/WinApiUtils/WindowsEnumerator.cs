/*
 * Collects the top-level windows owned by one process id, with their titles. EnumWindows calls
 * back once for each window, and only windows whose owning process matches are kept. Each
 * GetEnumerator call takes a fresh snapshot into a list.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using System.Text;

namespace Lansato.Launcher.Shared.Utils.WinApiUtils
{
	/// <summary>
	/// Lists the top-level windows of one process with their titles, visible or not.
	/// </summary>
	public class WindowsEnumerator : IEnumerable<WindowInfo>
	{
		private delegate bool EnumWindowsProc(IntPtr hWnd, IntPtr lParam);

		[DllImport("user32.dll")]
		private static extern bool EnumWindows(EnumWindowsProc enumProc, IntPtr lParam);

		[DllImport("user32.dll")]
		private static extern uint GetWindowThreadProcessId(IntPtr hWnd, out uint processId);

		[DllImport("user32.dll", EntryPoint = "GetWindowTextW", CharSet = CharSet.Unicode)]
		private static extern int GetWindowText(IntPtr hWnd, StringBuilder text, int maxCount);

		private readonly int _processId;

		public WindowsEnumerator(int processId)
		{
			_processId = processId;
		}

		public IEnumerator<WindowInfo> GetEnumerator()
		{
			var windows = new List<WindowInfo>();
			// The callback runs synchronously inside EnumWindows, so the list is complete when
			// EnumWindows returns. Returning true keeps the enumeration going.
			EnumWindows((hWnd, lParam) =>
				{
					GetWindowThreadProcessId(hWnd, out var processId);
					if (processId == _processId)
					{
						// Titles longer than 255 characters are cut to fit this buffer.
						var title = new StringBuilder(256);
						GetWindowText(hWnd, title, title.Capacity);
						windows.Add(new WindowInfo { Title = title.ToString() });
					}
					return true;
				}, IntPtr.Zero);
			return windows.GetEnumerator();
		}

		IEnumerator IEnumerable.GetEnumerator()
		{
			return GetEnumerator();
		}
	}

	public class WindowInfo
	{
		public string Title { get; set; }
	}
}
