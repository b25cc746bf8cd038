namespace Mitero.Settings
{
    /// <summary>
    /// Null means the flag is not defined, so the caller has to pick its own default.
    /// </summary>
    public interface IFeatureSettings
    {
        /// <summary>
        /// Determines whether webview2 will be used
        /// 
        /// Return null if it isn't defined
        /// </summary>
        bool? UseWebView2 { get; }

        /// <summary>
        /// Flag for whether to enable sentry reporting
        /// 
        /// Returns null if it is not defined
        /// </summary>
        bool? IsSentryReportingEnabled { get; }

        /// <summary>
        /// Flag for whether to use the text dummy attachment when there is a variation flip
        /// 
        /// Return null if it isn't defined
        /// </summary>
        bool? UseTextDummyAttachment { get; }

        /// <summary>
        /// The sampling percentage for pendo events
        /// 
        /// Return null if it isn't defined
        /// </summary>
        int? PendoSamplingPercentage { get; }
    }
}
