/*
 * Two static classes of string constants used as feature-flag keys. FeatureNames holds the names
 * the cache uses for known feature-service features.
 */
namespace Mitero.FeatureFlag
{
    /// <summary>
    /// Strings used in the cache to represent known feature service feature names
    /// </summary>
    public static class FeatureNames
    {
        public const string UseWebView2 = "use-webview2";
        public const string SentryReporting = "sentry-reporting";
        public const string UseTextDummyAttachment = "use-text-dummy-attachment";
        public const string PendoSamplingPercentage = "pendo-sampling-percentage";
    }

    /// <summary>
    /// This key set is separate from FeatureNames, and each value differs from those there except
    /// PendoSamplingPercentage.
    /// </summary>
    public static class FlagKeys
    {
        public const string ReportingRegistration = "reporting-registration";
        public const string LoginViewWebView2Control = "webview2-loginUI";
        public const string ConnectorAuthViewWebView2Control = "webview2-connectorAuthUI";
        public const string EncryptedEmailViewWebView2Control = "webview2-EEAuthUI";
        public const string CreateDummyAttachmentFile = "create-dummy-attachment-file";
        /// <summary>
        /// This is the same string as FeatureNames.PendoSamplingPercentage, so a lookup under
        /// either constant hits the same key.
        /// </summary>
        public const string PendoSamplingPercentage = "pendo-sampling-percentage";
    }
}
