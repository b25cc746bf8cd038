using System;
using System.Text;
using System.Text.RegularExpressions;
using ShareFile.Api.Client.Models;

namespace Mitero.Extensions
{
    /// <summary>
    /// What the cloud items are: special folders by their well-known ids, connector items by the
    /// API that serves them.
    /// </summary>
    public static class ItemExtensions
    {
        private static readonly Regex VersionSegment = new Regex(@"^v\d+/?$", RegexOptions.IgnoreCase);

        /// <summary>
        /// The API name serving the object ("sf" for the cloud store, "cifs", "sp", "dropbox", ...),
        /// or null without a URL.
        /// </summary>
        public static string GetProvider(this ODataObject obj) => UriExtensions.GetProviderOrNull(obj?.url);

        /// <summary>
        /// Where the folder's content is: the target of a link, else the folder's own URL.
        /// </summary>
        public static Uri GetUrl(this Folder folder) =>
            folder is SymbolicLink link && link.Link != null ? link.Link : folder.url;

        /// <summary>
        /// The API endpoint the object belongs to, e.g. "https://host/sf/v3/" for
        /// "https://host/sf/v3/Items(x)": everything up to the version segment.
        /// </summary>
        public static Uri GetEndpointUri(this ODataObject obj)
        {
            var url = obj?.url;
            if (url == null || !url.IsAbsoluteUri)
            {
                return url;
            }

            var endpoint = new StringBuilder(url.GetLeftPart(UriPartial.Authority));
            var segments = url.Segments;
            for (var i = 0; i < segments.Length; i++)
            {
                endpoint.Append(segments[i]);
                if (VersionSegment.IsMatch(segments[i]))
                {
                    return new Uri(endpoint.ToString().TrimEnd('/') + "/");
                }
            }

            // No version in the path: the endpoint is the API name alone.
            return new Uri(url.GetLeftPart(UriPartial.Authority) + (segments.Length > 1 ? "/" + segments[1].TrimEnd('/') + "/" : "/"));
        }

        /// <summary>
        /// True for a connector (its id is a connector group id, "c-...") and for anything a
        /// connector API serves.
        /// </summary>
        public static bool IsConnectorItem(this Item item) =>
            HasIdPrefix(item, ShareFileItemConstants.ConnectorPrefix) || item.url.IsConnectorItem();

        /// <summary>
        /// True for the folders that list connectors and for a connector itself.
        /// </summary>
        public static bool IsConnectorRoot(this Folder folder) =>
            HasId(folder, ShareFileItemConstants.ConnectorsID)
            || HasId(folder, ShareFileItemConstants.SharepointConnectorID)
            || HasId(folder, ShareFileItemConstants.NetworkShareConnectorID)
            || HasIdPrefix(folder, ShareFileItemConstants.ConnectorPrefix);

        /// <summary>
        /// A connector folder the user put in the favorites folder.
        /// </summary>
        public static bool IsFavoritedConnectorItem(this Folder folder) =>
            HasId(folder.Parent, ShareFileItemConstants.FavoritesID) && folder.GetUrl().IsConnectorItem();

        public static bool IsAllShared(this Folder folder) => HasId(folder, ShareFileItemConstants.AllSharedID);

        public static bool IsFavoritesFolder(this Folder folder) => HasId(folder, ShareFileItemConstants.FavoritesID);

        public static bool IsRecentsFolder(this Folder folder) => HasId(folder, ShareFileItemConstants.RecentsId);

        /// <summary>
        /// The user's own home folder.
        /// </summary>
        public static bool IsPersonalFolder(this Folder folder) =>
            folder?.Info?.IsMyHomeFolder == true
            || HasId(folder, ShareFileItemConstants.HomeID)
            || HasIdPrefix(folder, ShareFileItemConstants.PersonalFolderIdPrefix);

        private static bool HasId(ODataObject obj, string id) =>
            string.Equals(obj?.Id, id, StringComparison.OrdinalIgnoreCase);

        private static bool HasIdPrefix(ODataObject obj, string prefix) =>
            obj?.Id != null && obj.Id.StartsWith(prefix, StringComparison.OrdinalIgnoreCase);
    }
}
