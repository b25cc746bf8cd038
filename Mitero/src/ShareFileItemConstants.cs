/*
 * Constant ShareFile item ids and id prefixes, kept as plain strings for comparison with item ids.
 */
namespace Mitero
{
    public static class ShareFileItemConstants
    {
        public const string TopID = "top";
        public const string ConnectorsID = "connectors";
        public const string SharepointConnectorID = "sharepointconnectors";
        public const string NetworkShareConnectorID = "networkshareconnectors";
        public const string HomeID = "home";
        public const string MyFoldersID = "myfolders";
        public const string FavoritesID = "favorites";
        public const string AllSharedID = "allshared";
        public const string BoxID = "box";
        public const string RootID = "root";
        public const string VRootID = "vroot";
        /// <summary>
        /// This and the two later Prefix constants hold leading text, not whole ids: an id "c-123"
        /// starts with ConnectorPrefix.
        /// </summary>
        public const string ConnectorPrefix = "c-";
        public const string ConnectorValue = "connector";
        public const string PersonalFolderIdPrefix = "foh";
        public const string RemoteRedirectionIdPrefix = "for";
        public const string RecentsId = "recents";
    }
}
