/*
 * Exposes two flag-client settings through the app.config provider. Each property reads the
 * provider again on every access instead of caching the value.
 */
using System;

namespace Mitero.Settings
{
    /// <summary>
    /// Flag client settings from the add-in's app.config: LaunchDarklyMobileSdkKey and
    /// LaunchDarklyTimeoutSeconds (5 seconds when absent).
    /// </summary>
    public class LaunchDarklySettingsProvider : ILaunchDarklySettingsProvider
    {
        public const string MobileSdkKeyKey = "LaunchDarklyMobileSdkKey";
        public const string TimeoutSecondsKey = "LaunchDarklyTimeoutSeconds";

        private readonly IAppConfigSettingsProvider appConfigSettingsProvider;

        public LaunchDarklySettingsProvider(IAppConfigSettingsProvider appConfigSettingsProvider)
        {
            this.appConfigSettingsProvider = appConfigSettingsProvider ?? throw new ArgumentNullException(nameof(appConfigSettingsProvider));
        }

        public string MobileSdkKey => appConfigSettingsProvider.GetValueOrDefault<string>(MobileSdkKeyKey, null);

        /// <summary>
        /// The literal 5 makes T infer as int, so a non-integer entry such as "2.5" fails
        /// conversion and gives 5 seconds.
        /// </summary>
        public TimeSpan Timeout => TimeSpan.FromSeconds(appConfigSettingsProvider.GetValueOrDefault(TimeoutSecondsKey, 5));
    }
}
