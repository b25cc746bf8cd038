/*
 * Moves each immediate subdirectory of a source directory into a destination directory, creating
 * the destination if needed. It reports success as a bool and logs each failure; files lying
 * directly in the source stay where they are.
 */
using System;
using System.Diagnostics;
using System.IO;

namespace Mitero.Helpers
{
	public static class DirectoryHelper
	{
		private const string LogPrefix = "[DirectoryHelper]";

		public static bool MoveSubDirectories(string sourceDirName, string destDirName)
		{
			DirectoryInfo sourceDir = new DirectoryInfo(sourceDirName);
			if (!sourceDir.Exists)
			{
				LoggingHelper.LoggingService.Debug($"{LogPrefix} {sourceDirName} does not exist");
				return false;
			}

			if (!Directory.Exists(destDirName))
			{
				LoggingHelper.LoggingService.Info($"{LogPrefix} Creating {destDirName}");
				Directory.CreateDirectory(destDirName);
			}

			DirectoryInfo[] subDirs = sourceDir.GetDirectories();
			// No subdirectories also gives false, even if the destination was just created above.
			if (subDirs.Length == 0)
			{
				LoggingHelper.LoggingService.Debug($"{LogPrefix} No subdirectories present in {sourceDirName}");
				return false;
			}

			foreach (DirectoryInfo subDirectory in subDirs)
			{
				try
				{
					string destSubDirectoryPath = Path.Combine(destDirName, subDirectory.Name);
					// Directory.Move relocates the whole subtree, and it throws if that name
					// already exists at the destination.
					Directory.Move(subDirectory.FullName, destSubDirectoryPath);
				}
				catch (Exception ex)
				{
					LoggingHelper.LoggingService.Error(ex, $"{LogPrefix} Copying of {subDirectory} failed");
					// Stops at the first failure. Subdirectories moved before it remain at the
					// destination, so false can mean a partial move.
					return false;
				}
			}

			return true;
		}
	}
}
