/*
 * Reports whether a file named marker.dat exists in the application data folder, checking through
 * an injected file system abstraction.
 */
using System;
using System.IO;
using System.IO.Abstractions;
using Mitero.Services;

namespace Mitero.Helpers
{
	public class ShellMessageHelper : IShellMessageHelper
	{
		private readonly IFileSystem fileSystem;
		private readonly ILoggingService loggingService;
		public ShellMessageHelper(IFileSystem fileSystem, ILoggingService loggingService)
		{
			this.fileSystem = fileSystem;
			this.loggingService = loggingService;
		}

		public bool ShellMessageExists
		{
			get
			{
				try
				{
					// Each read checks the file system again; the result is not cached.
					return this.fileSystem.FileInfo.FromFileName(Path.Combine(Globals.AppDataPath, "marker.dat")).Exists;
				}
				catch (Exception ex)
				{
					this.loggingService.Error(ex, "Exception caught checking if shell message exists");
					// Any error while checking is logged and counts as no message.
					return false;
				}
			}
		}
	}
}
