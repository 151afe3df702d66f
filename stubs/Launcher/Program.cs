// Stand-in for the launcher: a window titled "4game" that lists the arguments it was started with
// and each line received on its pipe, and appends each to received.txt beside its executable.
using System;
using System.Diagnostics;
using System.IO;
using System.IO.Pipes;
using System.Linq;
using System.Threading;
using System.Windows.Forms;

namespace Lansato.Launcher.Stub
{
	static class Program
	{
		static ListBox _lines;

		[STAThread]
		static void Main(string[] args)
		{
			_lines = new ListBox { Dock = DockStyle.Fill };
			var form = new Form { Text = "4game" };
			form.Controls.Add(_lines);
			Record("started: " + string.Join(" ", args.Select(a => $"\"{a}\"")));
			form.Load += (s, e) => new Thread(Listen) { IsBackground = true }.Start();
			Application.Run(form);
		}

		static void Listen()
		{
			while (true)
			{
				using (var pipe = new NamedPipeServerStream("Lansato.Launcher", PipeDirection.In))
				using (var reader = new StreamReader(pipe))
				{
					pipe.WaitForConnection();
					string line;
					while ((line = reader.ReadLine()) != null)
					{
						var received = line;
						_lines.Invoke(new Action(() => Record("woken: " + received)));
					}
				}
			}
		}

		static void Record(string line)
		{
			_lines.Items.Add(line);
			var folder = Path.GetDirectoryName(Process.GetCurrentProcess().MainModule.FileName);
			File.AppendAllText(Path.Combine(folder, "received.txt"), line + Environment.NewLine);
		}
	}
}
