/*
 * End-to-end tests of the runner executable. Each test installs a fresh copy into a random temp
 * folder with a shell script and runs the runner under mono. Results are checked through the stub
 * launcher's received.txt, the shared log and mono's registry folders. The constructor and Dispose
 * wrap every test in install and cleanup, and message boxes are answered with xdotool keystrokes.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Threading;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Lansato.Launcher.Runner.Tests
{
	/// <summary>
	/// Installs with stubs/install.sh and runs the runner with mono, as users do. Runs share one
	/// pipe, registry, log and data folder, so none runs in parallel.
	/// </summary>
	public class RunnerTests : IDisposable
	{
		static readonly string LogPath = Path.Combine(Path.GetTempPath(), "4game2.0", "launcher", "runner.log");
		static readonly string DataFolder = "/usr/share/Lansato/4game2.0";
		// Mono keeps the registry in folders; this process's own view of it is cached.
		static readonly string RegistryFolder = Environment.GetEnvironmentVariable("HOME") + "/.mono/registry/CurrentUser/software/";
		static readonly string UninstallKey = RegistryFolder + "microsoft/windows/currentversion/uninstall/4game2.0";

		/// <summary>
		/// xUnit creates a new instance for each test, so each test gets its own install folder.
		/// </summary>
		readonly string _dir = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());

		public RunnerTests()
		{
			// Clearing the log first keeps earlier tests' lines out of this test's assertions.
			File.Delete(LogPath);
			Directory.CreateDirectory(DataFolder);
			Assert.Equal(0, Finish(Execute("bash", $"{Repository()}/stubs/install.sh {_dir}")));
		}

		public void Dispose()
		{
			// Launchers are found by process name, so one left running would affect the next test.
			KillLaunchers();
			Directory.Delete(_dir, true);
		}

		[Fact]
		public void StartsLauncherWithSlashFourAndQuotedArguments()
		{
			Assert.Equal(0, Run("a", "b c"));
			// The launcher must receive /4 ahead of the given arguments.
			Assert.True(WaitFor(() => Received().Contains("started: \"/4\" \"a\" \"b c\"")));
			Assert.Contains("|TRACE|", Log());
			Assert.Contains("Start running launcher with args (/4  \"a\" \"b c\")", Log());
		}

		[Fact]
		public void WakesUpRunningLauncherThroughItsPipe()
		{
			StartLauncher();
			Assert.Equal(0, Run("d", "e f"));
			Assert.True(WaitFor(() => Received().Contains("woken: /4  \"d\" \"e f\"")));
			// The running launcher must be woken, not joined by a second process.
			Assert.Single(Process.GetProcessesByName("launcher"));
			Assert.Single(Received(), line => line.StartsWith("started:"));
		}

		[Fact]
		public void KillsAndRestartsLauncherWithoutItsWindow()
		{
			// A launcher on a second display shows no window to the runner on the first one.
			var display = Execute("Xvfb", "-displayfd 1 -nolisten tcp", redirect: true);
			// Xvfb prints its display number on redirected stdout, and the launcher is started on
			// that display. The hidden argument is only recorded by the stub.
			var hidden = Execute(_dir + "/bin/launcher.exe", "hidden", ("DISPLAY", ":" + display.StandardOutput.ReadLine()));
			try
			{
				Assert.True(WaitFor(() => Received().Any()));
				Assert.Equal(0, Run("r"));
				// Passes only once the old process has exited and a fresh start was recorded.
				Assert.True(WaitFor(() => hidden.HasExited && Received().Contains("started: \"/4\" \"r\"")));
				Assert.Contains("Kill existing launcher", Log());
			}
			finally
			{
				display.Kill();
			}
		}

		[Fact]
		public void StartsLauncherWhenFoundOneExitsBeforeItsWindowIsChecked()
		{
			StartLauncher();
			// The runner's display is stopped, so the runner waits there until the launcher is gone.
			var display = Execute("Xvfb", "-displayfd 1 -nolisten tcp", redirect: true);
			var number = display.StandardOutput.ReadLine();
			// kill -STOP freezes Xvfb without ending it, and -CONT later resumes it.
			Finish(Execute("kill", $"-STOP {display.Id}"));
			var runner = Execute("mono", $"{_dir}/Lansato.Launcher.Runner.exe x", ("DISPLAY", ":" + number));
			try
			{
				Assert.True(WaitFor(() => Log().Contains("(/4  \"x\")")));
				Thread.Sleep(1000);
				// The found launcher disappears while the runner is blocked, which is the case
				// under test.
				KillLaunchers();
				Finish(Execute("kill", $"-CONT {display.Id}"));
				Assert.Equal(0, Finish(runner));
				Assert.True(WaitFor(() => Received().Contains("started: \"/4\" \"x\"")));
			}
			finally
			{
				display.Kill();
			}
		}

		[Fact]
		public void RollsStagedUpdateOnlyWhileNoLauncherRuns()
		{
			StartLauncher();
			Directory.CreateDirectory(_dir + "/update/docs");
			File.WriteAllText(_dir + "/update/docs/readme.txt", "new");
			// A running launcher blocks the roll, so the staged file must not reach bin yet.
			Assert.Equal(0, Run());
			Assert.False(File.Exists(_dir + "/bin/docs/readme.txt"));

			KillLaunchers();
			Assert.Equal(0, Run());
			Assert.Equal("new", File.ReadAllText(_dir + "/bin/docs/readme.txt"));
			Assert.False(Directory.Exists(_dir + "/update"));
			// One start comes from StartLauncher and one from the second Run. The first Run only
			// woke the running launcher.
			Assert.True(WaitFor(() => Received().Count(line => line.StartsWith("started:")) == 2));
		}

		[Fact]
		public void FailsWithoutBinFolder()
		{
			Directory.Delete(_dir + "/bin", true);
			Assert.Equal(1, Run());
			Assert.Contains("|FATAL|Lansato.Launcher.Runner.Program|App. Unhandled exception", Log());
		}

		[Fact]
		public void UninstallsWhenConfirmed()
		{
			File.WriteAllText(DataFolder + "/data.txt", "data");
			// Confirming is expected to delete bin, the data folder, the uninstall key and the URL
			// scheme, but to keep the runner executable.
			Assert.Equal(0, Uninstall("Uninstall 4game", "shift+Tab Return"));
			Assert.False(Directory.Exists(_dir + "/bin"));
			Assert.True(File.Exists(_dir + "/Lansato.Launcher.Runner.exe"));
			Assert.False(Directory.Exists(DataFolder));
			Assert.False(Directory.Exists(UninstallKey));
			Assert.False(Directory.Exists(RegistryFolder + "classes/forgame"));
			Assert.Contains("Delete bin folder", Log());
			Assert.Contains("Unregister in system", Log());
		}

		[Fact]
		public void KeepsEverythingWhenUninstallCancelled()
		{
			// Return alone is expected to cancel, giving exit code 1 with nothing removed.
			Assert.Equal(1, Uninstall("Uninstall 4game", "Return"));
			AssertStillInstalled();
		}

		[Fact]
		public void RefusesUninstallWhileLauncherRuns()
		{
			StartLauncher();
			Assert.Equal(1, Uninstall("Uninstall error", "Return"));
			AssertStillInstalled();
		}

		[Fact]
		public void FailsUninstallWhenNotInstalled()
		{
			// An empty home has an empty registry.
			Assert.Equal(1, Uninstall("Uninstall 4game", "Return", ("HOME", Directory.CreateDirectory(_dir + "/home").FullName)));
			Assert.Contains("|FATAL|Lansato.Launcher.Runner.Program|App. Unhandled exception", Log());
		}

		[Fact]
		public void RejectsUnknownUninstallOption()
		{
			Assert.Equal(1, Run("uninstall", "--bogus"));
			Assert.Contains("|FATAL|Lansato.Launcher.Runner.Program|Problem with running UnknownOptionError", Log());
		}

		void AssertStillInstalled()
		{
			Assert.True(File.Exists(_dir + "/bin/launcher.exe"));
			Assert.True(Directory.Exists(DataFolder));
			Assert.True(Directory.Exists(UninstallKey));
		}

		void StartLauncher()
		{
			// Run with no arguments starts a launcher. Waiting for its first recorded line ensures
			// it is up before the test goes on.
			Assert.Equal(0, Run());
			Assert.True(WaitFor(() => Received().Any()));
		}

		/// <summary>
		/// Runs the uninstall and answers the message box of the given title with the given keys.
		/// </summary>
		int Uninstall(string title, string keys, (string, string)? variable = null)
		{
			// The runner is not awaited yet, because its message box blocks until xdotool answers
			// it.
			var runner = Execute("mono", $"{_dir}/Lansato.Launcher.Runner.exe uninstall", variable);
			// search --sync waits until a visible window with this title exists, then focuses it
			// and sends the keys.
			Assert.Equal(0, Finish(Execute("xdotool", $"search --sync --onlyvisible --name \"{title}\" windowfocus --sync key {keys}")));
			return Finish(runner);
		}

		int Run(params string[] args)
		{
			// Each argument is wrapped in double quotes. Run("a", "b c") appends "a" and "b c"
			// after the executable, and Run() appends nothing.
			return Finish(Execute("mono", $"{_dir}/Lansato.Launcher.Runner.exe" + string.Concat(args.Select(a => $" \"{a}\""))));
		}

		string[] Received()
		{
			var path = _dir + "/bin/received.txt";
			// An absent file means nothing has been recorded yet. Returning an empty array keeps
			// WaitFor conditions from throwing.
			return File.Exists(path) ? File.ReadAllLines(path) : new string[0];
		}

		static string Log()
		{
			return File.ReadAllText(LogPath);
		}

		static void KillLaunchers()
		{
			foreach (var launcher in Process.GetProcessesByName("launcher"))
			{
				launcher.Kill();
			}
			// Kill does not wait for the process to exit, so this polls until none remain.
			Assert.True(WaitFor(() => !Process.GetProcessesByName("launcher").Any()));
		}

		static Process Execute(string file, string arguments, (string Name, string Value)? variable = null, bool redirect = false)
		{
			// UseShellExecute must be false for environment overrides and output redirection.
			var startInfo = new ProcessStartInfo(file, arguments) { UseShellExecute = false, RedirectStandardOutput = redirect };
			if (variable != null)
			{
				startInfo.EnvironmentVariables[variable.Value.Name] = variable.Value.Value;
			}
			return Process.Start(startInfo);
		}

		static int Finish(Process process)
		{
			// Waits at most 120000 ms, two minutes, so a hang fails the test.
			Assert.True(process.WaitForExit(120000));
			return process.ExitCode;
		}

		static bool WaitFor(Func<bool> condition)
		{
			// Polls up to 100 times at 200 ms, about 20 seconds. One final check means the result
			// reflects the last state.
			for (var tries = 0; tries < 100 && !condition(); tries++)
			{
				Thread.Sleep(200);
			}
			return condition();
		}

		static string Repository([CallerFilePath] string file = "")
		{
			// CallerFilePath gives this file's compile-time path. Two parent steps turn
			// /repo/tests/RunnerTests.cs into /repo.
			return Path.GetDirectoryName(Path.GetDirectoryName(file));
		}
	}
}
