/*
 * Entry point of the runner: it hooks process-wide exception logging, hides the console and builds
 * a MEF container from three assemblies. It then either runs the uninstall flow or starts the
 * launcher. Only an exact, case-sensitive first argument "uninstall" selects the uninstall flow;
 * any other arguments go unchanged to LauncherRunnerService.RunLauncher. The exit code is 0 on
 * success and 1 on a composition failure, a refused or failed uninstall, or any exception caught
 * in Main.
 */
using System;
using System.ComponentModel.Composition;
using System.ComponentModel.Composition.Hosting;
using System.IO;
using System.Reflection;
using System.Threading.Tasks;
using CommandLine;
using Lansato.Launcher.Runner.Services;
using Lansato.Launcher.Shared;
using Lansato.Launcher.Shared.Logging;
using Lansato.Launcher.Shared.Logging.Interfaces;
using Lansato.Launcher.Shared.Utils;
using NLog;

namespace Lansato.Launcher.Runner
{
	class Program
	{
		static ILogger _logger;

		class Options
		{
			[Verb("uninstall", HelpText = "Uninstalls launcher")]
			public class Uninstall
			{
			}
		}

		static int Main(string[] args)
		{
			AppDomain.CurrentDomain.UnhandledException += AppDomainUnhandledException;
			TaskScheduler.UnobservedTaskException += TaskSchedulerUnobservedTaskException;

			ConsoleManager.HideConsole();
			// The current directory must be the executable's folder before the services are
			// resolved, because LauncherRunnerService takes it as the launcher base directory in
			// its constructor.
			Directory.SetCurrentDirectory(Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location));
			var container = ConfigureServicesContainer();
			if (container==null)
			{
				// _logger is still null at this point, so LogException wrote nothing and the
				// composition error reached only the console.
				Environment.Exit(1);
				return 1;
			}
			var loggerFactory = container.GetExport<ILoggerFactory>()?.Value;
			ConfigureLogging();
			var logger = loggerFactory.GetCurrentClassLogger<Program>();
			_logger = logger;
			var isUninstall = args.Length > 0 && string.Equals(args[0], "uninstall");
			try
			{
				if (isUninstall)
				{
					// Parse errors are logged as Fatal with their tag and give exit code 1; an
					// exception thrown by Uninstall, which it rethrows after showing a message,
					// lands in the catch below.
					var result = Parser.Default.ParseArguments<Options.Uninstall>(args)
						.MapResult(
							(Options.Uninstall opts) =>
								{
									logger.Trace("Start to uninstall laucnher");
									var uninstallService = container.GetExport<LauncherUninstallService>()?.Value;
									if (uninstallService.Uninstall())
									{
										return 0;
									}

									return 1;
								},
							errors =>
								{
									foreach (var error in errors)
									{
										logger.Fatal($"Problem with running {error.Tag:G}");
									}

									return 1;
								});
					Environment.Exit(result);
					return result;
				}
				else
				{
					var service = container.GetExport<LauncherRunnerService>()?.Value;
					logger.Trace("Start runing launcher..");
					// Returns once the launcher has been woken or started without waiting for it,
					// and Main then exits with 0.
					service.RunLauncher(args);
				}
			}
			catch (Exception ex)
			{
				LogUnhandledException("App", ex);
				Environment.Exit(1);
				return 1;
			}
			return 0;
		}

		private static CompositionContainer ConfigureServicesContainer()
		{
			Console.WriteLine("Welcome to runner console");

			var catalog = new AggregateCatalog
				              {
									Catalogs =
										{
											new AssemblyCatalog(typeof (Program).Assembly),
											new AssemblyCatalog(typeof (LauncherLoggingModule).Assembly),
											new AssemblyCatalog(typeof (LauncherSharedModule).Assembly),
										}
								  };

			var container = new CompositionContainer(catalog);

			try
			{
				var loggerFactory = container.GetExport<ILoggerFactory>()?.Value;
				var logger = loggerFactory.GetCurrentClassLogger<Program>();
				container.ComposeParts();
			}
			catch (CompositionException compositionException)
			{
				Console.WriteLine(compositionException.ToString());
				LogException(compositionException, "Problem with composition");
				return null;
			}

			return container;
		}

		static void AppDomainUnhandledException(object sender, UnhandledExceptionEventArgs e)
		{
			LogUnhandledException("AppDomain", (Exception) e.ExceptionObject);
		}

		private static void TaskSchedulerUnobservedTaskException(object sender, UnobservedTaskExceptionEventArgs e)
		{
			LogUnhandledException("TaskScheduler", e.Exception);
		}

		private static void LogUnhandledException(string type, Exception ex)
		{
			LogException(ex, $"{type}. Unhandled exception in application");
		}

		/// <summary>
		/// Because of the null-conditional call, exceptions raised before Main assigns _logger are
		/// not logged anywhere.
		/// </summary>
		private static void LogException(Exception exception, string message)
		{
			_logger?.Fatal(exception, message);
		}

		private static void ConfigureLogging()
		{
		}
	}
}
