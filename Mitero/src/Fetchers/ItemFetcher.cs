/*
 * Loads folder listings from the remote file-sharing service for navigation.
 * GetRootLevelItemsAsync builds the top level from the local recent-files folder, an optional
 * FileBox and the user's top folders, and calls GetChildrenAsync to unwrap personal cloud
 * connectors. GetChildrenAsync either lists recent files locally or builds a children query whose
 * selects depend on the parent's kind. It runs that query through the connector auth service and
 * repoints redirected folders.
 */
using Mitero.Extensions;
using Mitero.Models;
using Mitero.Services;
using ShareFile.Api.Client;
using ShareFile.Api.Client.Entities;
using ShareFile.Api.Client.Enums;
using ShareFile.Api.Client.Extensions;
using ShareFile.Api.Client.Models;
using ShareFile.Api.Client.Requests;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Mitero.Auth.Connector;

namespace Mitero.Fetchers
{
	public class ItemFetcher : IItemFetcher
	{
		const string LogPrefix = "[ItemFetcher]";

		private readonly IInternalShareFileClient shareFileClient;
		private readonly IConnectorAuthService connectorAuthService;
		private readonly ISettingsProvider settingsProvider;
		private readonly IRecentFilesProvider recentFilesProvider;
		private readonly ILoggingService loggingService;

		public ItemFetcher(IInternalShareFileClient shareFileClient,
			IConnectorAuthService connectorAuthService,
			ISettingsProvider settingsProvider,
			IRecentFilesProvider recentFilesProvider,
			ILoggingService loggingService)
		{
			this.shareFileClient = shareFileClient;
			this.connectorAuthService = connectorAuthService;
			this.settingsProvider = settingsProvider;
			this.recentFilesProvider = recentFilesProvider;
			this.loggingService = loggingService;
		}

		public async Task<Folder> GetTopFolderAsync(CancellationToken token = default)
		{
			// The Top alias is fetched without expanding children; the cast gives null if the
			// result is not a Folder.
			return await shareFileClient.Items.Get(shareFileClient.Items.GetAlias(ItemAlias.Top), false).ExecuteAsync(token) as Folder;
		}

		public async Task<IEnumerable<Item>> GetRootLevelItemsAsync(CancellationToken token = default)
		{
			// Each folder becomes a task, so connector unwrapping runs concurrently; non-folder
			// feed entries are dropped.
			var personalFolderTasks = (await shareFileClient.Users.GetTopFolders().ExecuteAsync(token))
											.Feed
											.OfType<Folder>()
											.Select(async child =>
											{
												// For consumer personal cloud connector, we are showing
												// root level children directly without showing the root level itself
												if(ConnectorGroups.IsPersonalCloudConnector(child.Id))
												{
													// A connector is replaced by its first child; a null
													// or empty listing yields null, which is filtered
													// out below.
													return (await GetChildrenAsync(child, token))?.FirstOrDefault();
												}
												return child;
											});

			var personalFolders = await Task.WhenAll(personalFolderTasks);

			// Order is fixed: recent files, then FileBox when allowed (a null CanUseFileBox counts
			// as false), then the top folders in feed order.
			var results = new List<Item> { recentFilesProvider.GetRecentFilesFolder() };

			//if FileBox is enabled, add it to list
			if (settingsProvider.ShareFileSettings.User.CanUseFileBox.GetValueOrDefault())
			{
				results.Add(settingsProvider.ShareFileSettings.FileBox);
			}

			results.AddRange(personalFolders.Where(folder => folder != null));

			return results;
		}

		/// <summary>
		/// Gets the children of the given folder.
		/// </summary>
		/// <param name="parent">Folder to fetch children of.</param>
		/// <param name="token"></param>
		/// <returns>The collection of child items of the parent, or null if the request returned no result.</returns>
		public Task<IReadOnlyList<Item>> GetChildrenAsync(Folder parent, CancellationToken token = default)
		{
			// Checked outside the async method so a null parent throws at the call, not inside the
			// returned task.
			if (parent == null)
				throw new ArgumentNullException(nameof(parent));

			return GetChildrenInternalAsync(parent, token);
		}

		private async Task<IReadOnlyList<Item>> GetChildrenInternalAsync(Folder parent, CancellationToken token = default)
		{
			if (parent.IsRecentsFolder())
			{
				return await recentFilesProvider.GetRecentFilesAsync(token);
			}

			var itemGetChildQuery = shareFileClient.Items.GetChildren(
				parent.GetUrl(),
				showHidden: false,
				ItemOrderingMode.OrderByType);

			itemGetChildQuery = AddItemSelects(itemGetChildQuery, parent);

			// On re-auth this can return null
			var itemsResult = await connectorAuthService.TryExecuteAsync(itemGetChildQuery, parent, token);

			// A null result is returned to the caller as null, not as an empty list.
			if (itemsResult == null)
			{
				loggingService.Info(LogPrefix + " Null result returned from GetChildren() API call.");
				return null;
			}

			var itemList = itemsResult.Feed.ToList();

			// Folders with HasRemoteChildren true and a redirection Uri get their url overwritten
			// in place with that Uri, so each returned folder points at its redirected location.
			Action<Item> redirectionWork = item =>
			{
				if (item is Folder folder)
				{
					if (folder.HasRemoteChildren.GetValueOrDefault())
					{
						if (folder.Redirection?.Uri != null)
						{
							folder.url = folder.Redirection.Uri;
						}
					}
				}
			};

			itemList.ForEach(redirectionWork);

			return itemList;
		}

		private IQuery<ODataFeed<Item>> AddItemSelects(IQuery<ODataFeed<Item>> query, Folder parent)
		{
			// Connector items get the base selects minus the Parent fields.
			query = parent.url.IsConnectorItem() ? ItemQuerySelects.ApplyBaseSelectsForConnector(query)
				: ItemQuerySelects.ApplyBaseSelects(query);

			if (this.ShouldExpandZone(parent))
			{
				query = ItemQuerySelects.ApplyZoneSelects(query);
			}

			return query;
		}

		/// <summary>
		/// Zone fields are requested only for personal, all-shared, favorites or connector-root
		/// folders.
		/// </summary>
		private bool ShouldExpandZone(Folder folder)
		{
			return folder.IsPersonalFolder()
				   || folder.IsAllShared()
				   || folder.IsFavoritesFolder()
				   || folder.IsConnectorRoot();
		}
	}
}
