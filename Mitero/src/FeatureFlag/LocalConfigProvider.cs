/*
 * Answers a few feature names from nullable values in the local feature settings. A name that is
 * not mapped, or a mapped setting that is null, counts as undefined, and the getters then return
 * the caller's default. The IsFlagDefined and IsNumericDefined methods let a caller tell a local
 * answer from that fallback. The UserContext argument is never read.
 */
using Mitero.Settings;
using Obrotro.ContentCollaboration.Libraries.FluentFlags;

namespace Mitero.FeatureFlag
{
    /// <summary>
    /// Answers features from the local feature settings, by the feature service names in
    /// <see cref="FeatureNames"/>. A feature the settings leave undefined gets the caller's default.
    /// </summary>
    public class LocalConfigProvider : FeatureConfigurationProvider, ILocalConfig
    {
        private readonly IFeatureSettings featureSettings;

        public LocalConfigProvider(IFeatureSettings featureSettings)
        {
            this.featureSettings = featureSettings;
        }

        /// <summary>
        /// True only when the name is mapped and its setting holds a value.
        /// </summary>
        public bool IsFlagDefined(string featureName) => GetFlag(featureName).HasValue;

        public bool IsNumericDefined(string featureName) => GetNumeric(featureName).HasValue;

        /// <summary>
        /// The local settings hold no named variants.
        /// </summary>
        public bool IsVariantDefined(string featureName) => false;

        /// <summary>
        /// For example, if UseWebView2 is null in the settings, or the name is unknown, the
        /// caller's defaultValue is returned.
        /// </summary>
        public override bool IsEnabled(string featureName, UserContext context, bool defaultValue = false) =>
            GetFlag(featureName) ?? defaultValue;

        /// <summary>
        /// Variants always fall back, consistent with IsVariantDefined returning false.
        /// </summary>
        public override string GetVariant(string featureName, UserContext context, string defaultValue = null) =>
            defaultValue;

        public override int GetInt(string featureName, int defaultValue, UserContext context) =>
            GetNumeric(featureName) ?? defaultValue;

        /// <summary>
        /// The numeric setting is widened to float, so 25 is returned as 25f.
        /// </summary>
        public override float GetFloat(string featureName, float defaultValue, UserContext context) =>
            GetNumeric(featureName) ?? defaultValue;

        /// <summary>
        /// Only these three names map to flags; any other name is undefined.
        /// </summary>
        private bool? GetFlag(string featureName)
        {
            switch (featureName)
            {
                case FeatureNames.UseWebView2:
                    return featureSettings.UseWebView2;
                case FeatureNames.SentryReporting:
                    return featureSettings.IsSentryReportingEnabled;
                case FeatureNames.UseTextDummyAttachment:
                    return featureSettings.UseTextDummyAttachment;
                default:
                    return null;
            }
        }

        /// <summary>
        /// Only the sampling percentage is numeric; any other name gives null and so the default.
        /// </summary>
        private int? GetNumeric(string featureName) =>
            featureName == FeatureNames.PendoSamplingPercentage ? featureSettings.PendoSamplingPercentage : null;
    }
}
