/*
 * Derives the launcher's file and folder paths from a settable base directory.
 */
namespace Lansato.Launcher.Shared.Services.Interfaces
{
	public interface ILauncherStructureProvider
	{
		string BaseDirectory { get; set; }

		string GetLauncherExeFilePath();

		string GetBinaryFolderPath();
	}
}
