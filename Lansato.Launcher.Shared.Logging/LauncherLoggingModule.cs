namespace Lansato.Launcher.Shared.Logging
{
	/// <summary>
	/// Marks the logging assembly so that it can be added to the composition catalog.
	/// </summary>
	public class LauncherLoggingModule
	{
	}
}
