/*
 * Deletes a directory only when it exists, so a missing path raises no error.
 */
using System.IO;

namespace Lansato.Launcher.Shared.Utils
{
	public static class FileSystemHelper
	{
		public static void DeleteDirectoryIfExists(string path, bool recursive)
		{
			if (Directory.Exists(path))
			{
				Directory.Delete(path, recursive);
			}
		}
	}
}
