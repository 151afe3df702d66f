namespace Lansato.Launcher.Shared
{
	/// <summary>
	/// Marks the shared assembly so that it can be added to the composition catalog.
	/// </summary>
	public class LauncherSharedModule
	{
	}
}
