namespace Mitero.Settings.Legacy
{
    /// <summary>
    /// Legacy centralized registry of all settings provider keys.
    /// "Legacy" keys are generally any keys that don't specify everything needed to move to a more SOLID settings model
    /// (e.g. they don't include namespaces and propertyName, or specify version, LocalOnlyVersion, etc).
    /// </summary>
    public static class LegacySettingsConstants
    {
        /// <summary>
        /// These strings are read from settings stored before, so changing their text or case loses
        /// the saved value.
        /// </summary>
        public const string InstallState = "installstate";

        public const string InstanceId = "instanceid";
        public const string AnalyticsId = "ganalyticsid";

        public const string BannerTextCultureId = "bannertextcultureid";
        public const string WhatsNewVersion = "whatsnewversion";

        public const string SubdomainList = "subdomainlist";

        public const string CanUseFileBox = "canusefilebox";

        /// <summary>
        /// The stored text is share_max_expiration, unlike the member name, and the key lookup
        /// depends on that text.
        /// </summary>
        public const string ShareIdMaxExpirationDays = "share_max_expiration";

        public const string EnableSharingConnectorItems = "enable_sharing_connector_items";
        public const string UserFullName = "userfullname";

        /// <summary>
        /// Mixed case here, unlike most keys; whether lookups ignore case is not shown, so keep the
        /// text exactly.
        /// </summary>
        public const string EnableEE = "enableEE";
        public const string EnableWorkflows = "enableWorkflows";

        public const string ReqTargetName = "reqtargetname";
        public const string ReqTargetId = "reqtargetid";

        public const string FileBoxZoneId = "fileBoxZoneId";

        /// <summary>
        /// Tracks the maximum version number canary features
        /// can be enabled on (e.g. &lt;= this version number).  This
        /// is an config driven local (not shared) setting.
        /// </summary>
        public const string MaxCanaryVersion = "maxcanaryversion";

        public const string IsArchiveAccount = "isArchiveAccount";

        public const string Username = "username";
        public const string Subdomain = "subdomain";
        /// <summary>
        /// Tld and Apicp stay as they stand; the newer key set has AppControlPlane and
        /// ApiControlPlane.
        /// </summary>
        public const string Tld = "tld";
        public const string Apicp = "apicp";

        public const string OauthAccessTkn = "oauthaccesstoken";
        public const string OauthRefreshTkn = "oauthrefreshtoken";
        public const string OauthExpiration = "oauthtokenexpiration";
    }
}
