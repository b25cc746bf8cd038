/*
 * Holds the OData field lists that trim item queries to what the client reads, and applies them as
 * chained $select and $expand options. Fetchers pick one entry point per listing kind: the full
 * base set for regular folders, the same set minus Parent fields for connector items, or a
 * file-oriented set for recent items. An extra Zone set is added on top when zone details are
 * needed.
 */
using ShareFile.Api.Client.Models;
using ShareFile.Api.Client.Requests;

namespace Mitero.Fetchers
{
	internal class ItemQuerySelects
	{
		private static readonly string[] ItemExpands =
			new string[]
			{
				"Creator",
				"Favorite",
				"ItemOperations",
				"Zone",
			};

		/// <summary>
		/// Fields common to every item type; paths with a slash reach into expanded navigation
		/// properties.
		/// </summary>
		private static readonly string[] ItemSelects =
			new string[]
			{
				"Id",
				"url",
				"ClientCreatedDate",
				"ClientModifiedDate",
				"CreationDate",
				"CreatorNameShort",
				"ExpirationDate",
				"FileName",
				"FileSizeBytes",
				"HasMultipleVersions",
				"Name",
				"ProgenyEditDate",
				"StreamID",
				"Favorite/url",
				"AssociatedFolderTemplateID",
				"Creator/Id",
				"Zone/Id",
				"Zone/Name",
				"Zone/Secret",
				"Zone/ZoneType",
			};

		private static readonly string[] FileExpands =
			new string[]
			{
				"FileLockInfo",
				"Info"
			};

		private static readonly string[] FileSelects =
			new string[]
			{
				"Hash",
				"VirusStatus",
				"Info/CanSend",
			};

		private static readonly string[] FolderExpands =
			new string[]
			{
				"Bundle",
				"Info",
				"Redirection",
			};

		/// <summary>
		/// HasRemoteChildren and Redirection/Uri are what ItemFetcher reads to repoint redirected
		/// folders.
		/// </summary>
		private static readonly string[] FolderSelects =
			new string[]
			{
				"HasRemoteChildren",
				"Redirection/Uri",
				"Redirection/Available",
				"Info/CanAddFolder",
				"Info/CanDeleteCurrentItem",
				"Info/CanDeleteChildItems",
				"Info/CanDownload",
				"Info/CanManagePermissions",
				"Info/CanSend",
				"Info/CanUpload",
				"Info/CanView"
			};

		private static readonly string[] SymbolicLinkSelects =
			new string[]
			{
				"Link",
			};

		private static readonly string[] LinkSelects =
			new string[]
			{
				"Uri",
			};

		/// <summary>
		/// Added by ApplyZoneSelects; Zone/Id and Zone/ZoneType also appear in ItemSelects.
		/// </summary>
		private static readonly string[] ZoneSelects =
			new string[]
			{
				"Zone/Id",
				"Zone/ZoneType",
				"Zone/ZoneServices",
				"Zone/IsHIPAAZone",
				"Zone/Version",
			};

		private static readonly string[] ParentExpands =
			new string[]
			{
				"Parent",
			};

		private static readonly string[] ParentSelects =
			new string[]
			{
				"Parent/StreamID",
				"Parent/Id",
				"Parent/url",
			};

		public static IQuery<ODataFeed<Item>> ApplyBaseSelects(IQuery<ODataFeed<Item>> query)
		{
			return query
				.Select(ItemSelects)
				.Select(FileSelects)
				.Select(FolderSelects)
				.Select(SymbolicLinkSelects)
				.Select(LinkSelects)
				.Select(ParentSelects)
				.Expand(ItemExpands)
				.Expand(FileExpands)
				.Expand(FolderExpands)
				.Expand(ParentExpands)
				.OrderBy("Name", SortDirection.Ascending);
		}

		/// <summary>
		/// Same as ApplyBaseSelects but without ParentSelects and ParentExpands, so no Parent data
		/// is requested for connector items.
		/// </summary>
		public static IQuery<ODataFeed<Item>> ApplyBaseSelectsForConnector(IQuery<ODataFeed<Item>> query)
		{
			return query
				.Select(ItemSelects)
				.Select(FileSelects)
				.Select(FolderSelects)
				.Select(SymbolicLinkSelects)
				.Select(LinkSelects)
				.Expand(ItemExpands)
				.Expand(FileExpands)
				.Expand(FolderExpands)
				.OrderBy("Name", SortDirection.Ascending);
		}

		/// <summary>
		/// Recent-items feed variant: it has no folder, symbolic link or link fields and no name
		/// ordering, but it also expands SemanticPath.
		/// </summary>
		public static IQuery<ODataFeed<Item>> ApplyRecentsSelects(IQuery<ODataFeed<Item>> query)
		{
			return query
				.Select(ItemSelects)
				.Select(FileSelects)
				.Select(ParentSelects)
				.Expand(ItemExpands)
				.Expand(FileExpands)
				.Expand(ParentExpands)
				.Expand("ItemOperations,SemanticPath");
		}

		/// <summary>
		/// Single-item variant of the recents selects, identical except that SemanticPath is not
		/// expanded.
		/// </summary>
		public static IQuery<Item> ApplyRecentsSelects(IQuery<Item> query)
		{
			return query
				.Select(ItemSelects)
				.Select(FileSelects)
				.Select(ParentSelects)
				.Expand(ItemExpands)
				.Expand(FileExpands)
				.Expand(ParentExpands)
				.Expand("ItemOperations");
		}

		/// <summary>
		/// ItemFetcher chains this after a base set; on its own it selects only zone fields.
		/// </summary>
		public static IQuery<ODataFeed<Item>> ApplyZoneSelects(IQuery<ODataFeed<Item>> query)
		{
			return query
				.Select(ZoneSelects);
		}
	}
}
