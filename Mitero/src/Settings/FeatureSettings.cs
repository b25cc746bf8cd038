using System;

namespace Mitero.Settings
{
    /// <summary>
    /// Feature switches set locally in the add-in's app.config under the names in
    /// <see cref="LocalFeatureNames"/>; a missing or unreadable entry reads as null.
    /// </summary>
    public class FeatureSettings : IFeatureSettings
    {
        private readonly IAppConfigSettingsProvider appConfigSettingsProvider;

        public FeatureSettings(IAppConfigSettingsProvider appConfigSettingsProvider)
        {
            this.appConfigSettingsProvider = appConfigSettingsProvider ?? throw new ArgumentNullException(nameof(appConfigSettingsProvider));
        }

        public bool? UseWebView2 => Get<bool>(LocalFeatureNames.UseWebView2);

        public bool? IsSentryReportingEnabled => Get<bool>(LocalFeatureNames.SentryReporting);

        public bool? UseTextDummyAttachment => Get<bool>(LocalFeatureNames.UseTextDummyAttachment);

        public int? PendoSamplingPercentage => Get<int>(LocalFeatureNames.PendoSamplingPercentage);

        private T? Get<T>(string key) where T : struct
        {
            return appConfigSettingsProvider.TryGetValue(key, out T value) ? value : (T?)null;
        }
    }
}
