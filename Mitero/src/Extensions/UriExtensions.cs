using System;
using System.Web;
using ShareFile.Api.Client;

namespace Mitero.Extensions
{
    public static class UriExtensions
    {
        /// <summary>
        /// The "root" query parameter of the URL (the connector root it points into), or null.
        /// </summary>
        public static string GetRootParam(this Uri uri)
        {
            if (uri == null || !uri.IsAbsoluteUri || string.IsNullOrEmpty(uri.Query))
            {
                return null;
            }

            return HttpUtility.ParseQueryString(uri.Query)["root"];
        }

        /// <summary>
        /// True when the URL is served by a connector API (network shares, SharePoint, personal or
        /// Office 365 clouds, ...) rather than by the cloud store itself; the provider is the API
        /// name in the path, and connector group ids are "c-" + provider.
        /// </summary>
        public static bool IsConnectorItem(this Uri uri)
        {
            var provider = GetProviderOrNull(uri);
            return provider != null && ConnectorGroups.IsConnector(ShareFileItemConstants.ConnectorPrefix + provider);
        }

        /// <summary>
        /// True when the URL is served by a personal cloud connector (Dropbox, Box, OneDrive,
        /// Google Drive).
        /// </summary>
        public static bool IsPersonalCloudConnectorItem(this Uri uri)
        {
            return Providers.IsPersonalCloudConnector(GetProviderOrNull(uri));
        }

        internal static string GetProviderOrNull(Uri uri)
        {
            return uri != null && uri.IsAbsoluteUri ? ShareFileClient.GetProvider(uri) : null;
        }
    }
}
