/*
 * Holds the string keys that settings providers use, grouped into one nested static class per
 * provider. Each key is the group name, a dot, then the setting name, so keys in different groups
 * cannot collide. These are const values, so they are compiled into callers. Changing a string
 * means entries already stored under the old text are no longer found by that key.
 */
namespace Mitero.Settings
{
    /// <summary>
    /// Centralized registry of all settings provider keys
    /// </summary>
    public static class SettingsProviderKeys
    {
        /// <summary>
        /// Sign-in keys: user name, subdomain, control planes, token data and network credentials.
        /// </summary>
        public static class AuthSettingsProvider
        {
            public const string UserName = "AuthSettingsProvider.UserName";
            public const string Subdomain = "AuthSettingsProvider.Subdomain";
            public const string AppControlPlane = "AuthSettingsProvider.AppControlPlane";
            public const string ApiControlPlane = "AuthSettingsProvider.ApiControlPlane";
            /// <summary>
            /// The constant name is shortened, but the stored key spells AccessToken in full. The
            /// same holds for RefreshTkn and TknExpiration.
            /// </summary>
            public const string AccessTkn = "AuthSettingsProvider.AccessToken";
            public const string RefreshTkn = "AuthSettingsProvider.RefreshToken";
            public const string TknExpiration = "AuthSettingsProvider.TokenExpiration";
            public const string OAuthTknSource = "AuthSettingsProvider.OAuthTokenSource";
            public const string NetworkCredentials = "AuthSettingsProvider.NetworkCredentials";
        }

        /// <summary>
        /// Keys for plugin-wide state such as plugin state, identifiers, banner culture and skipped
        /// prompts.
        /// </summary>
        public static class PluginSettings
        {
            public const string PluginState = "PluginSettings.PluginState";
            public const string AnalyticsId = "PluginSettings.AnalyticsId";
            public const string InstanceId = "PluginSettings.InstanceId";
            public const string BannerTextCultureId = "PluginSettings.BannerTextCultureId";
            public const string BannerResourceCulture = "PluginSettings.BannerResourceCulture";
            /// <summary>
            /// The constant is named as a prefix, while its value is the plain key text ending in
            /// SkipWorkflowHelp.
            /// </summary>
            public const string SkipWorkflowHelpPrefix = "PluginSettings.SkipWorkflowHelp";
            public const string LegacyWhatsNewVersion = "PluginSettings.WhatsNewVersion";
            public const string DisplayUpdateInstalledUntil = "PluginSettings.DisplayUpdateInstalledUntil";
            public const string SkipNavigationWarning = "PluginSettings.SkipNavigationWarning";
        }

        /// <summary>
        /// The only key for the Sentry provider, holding a user id.
        /// </summary>
        public static class SentrySettingsProvider
        {
            public const string SentryUserId = "SentrySettingsProvider.SentryUserId";
        }

        /// <summary>
        /// Keys for ShareFile account data. Several match members of IShareFileSettings, such as
        /// Account, User, FileBox and the request target folder.
        /// </summary>
        public static class ShareFileSettings
        {
            public const string Account = "ShareFileSettings.Account";
            public const string User = "ShareFileSettings.User";
            public const string FileBox = "ShareFileSettings.FileBox";
            public const string AccessRights = "ShareFileSettings.AccessRights";
            public const string RequestTargetFolderId = "ShareFileSettings.RequestTargetFolderId";
            public const string RequestTargetFolderName = "ShareFileSettings.RequestTargetFolderName";
            /// <summary>
            /// LegacySettingsConstants also has a MaxCanaryVersion key with different text, so the
            /// two name separate stored entries.
            /// </summary>
            public const string MaxCanaryVersion = "ShareFileSettings.MaxCanaryVersion";
            public const string CanUseFileBox = "ShareFileSettings.CanUseFileBox";
            public const string Subdomains = "ShareFileSettings.Subdomains";
            public const string UserFullName = "ShareFileSettings.UserFullName";
            public const string EncryptedEmailEnabled = "ShareFileSettings.EncryptedEmailEnabled";
            public const string WorkflowsEnabled = "ShareFileSettings.WorkflowsEnabled";
            public const string ShareMaxExpirationDays = "ShareFileSettings.ShareMaxExpirationDays";
            public const string ConnectorSharingEnabled = "ShareFileSettings.ConnectorSharingEnabled";
            public const string PersonalCloudConnectorsEnabled = "ShareFileSettings.PersonalCloudConnectorsEnabled";
            public const string IsArchiveAccount = "ShareFileSettings.IsArchiveAccount";
            public const string FileBoxZoneId = "ShareFileSettings.FileBoxZoneId";
            public const string FileBoxExpirationDays = "ShareFileSettings.FileBoxExpirationDays";
        }
    }
}
