using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Mitero.Services;
using ShareFile.Api.Client;
using ShareFile.Api.Client.Models;

namespace Mitero.Fetchers
{
	/// <summary>
	/// The Recent files entry of the item browser: a folder made up here, whose files are the
	/// account's most recently changed files, asked for from the service.
	/// </summary>
	public class RecentFilesProvider : IRecentFilesProvider
	{
		const string LogPrefix = "[RecentFilesProvider]";
		public const string RecentFilesFolderName = "Recent Files";
		const int RecentFilesCount = 25;

		private readonly IInternalShareFileClient shareFileClient;
		private readonly ILoggingService loggingService;

		public RecentFilesProvider(IInternalShareFileClient shareFileClient, ILoggingService loggingService)
		{
			this.shareFileClient = shareFileClient;
			this.loggingService = loggingService;
		}

		/// <summary>
		/// Nothing can be uploaded into or sent as this folder; only its files can be picked.
		/// </summary>
		public Folder GetRecentFilesFolder()
		{
			return new Folder
			{
				Id = ShareFileItemConstants.RecentsId,
				Name = RecentFilesFolderName,
				FileName = RecentFilesFolderName,
				url = shareFileClient.Items.GetAlias(ShareFileItemConstants.RecentsId),
				Info = new ItemInfo { CanSend = false, CanUpload = false },
			};
		}

		public async Task<IReadOnlyList<File>> GetRecentFilesAsync(CancellationToken token = default(CancellationToken))
		{
			var query = ItemQuerySelects.ApplyRecentsSelects(shareFileClient.Items.GetRecentFiles(RecentFilesCount));
			var result = await query.ExecuteAsync(token);
			var files = result?.Feed?.OfType<File>().ToList() ?? new List<File>();
			loggingService.Debug($"{LogPrefix} {files.Count} recent files");
			return files;
		}
	}
}
