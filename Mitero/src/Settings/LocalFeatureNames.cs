/*
 * String keys for local features. The first two equal their constant names, and the last two are
 * stored under different strings.
 */
namespace Mitero.Settings
{
    public static class LocalFeatureNames
    {
        public const string UseWebView2 = nameof(UseWebView2);
        public const string SentryReporting = nameof(SentryReporting);
        public const string UseTextDummyAttachment = "UseTextAttachment";
        public const string PendoSamplingPercentage = "AnalyticsSampleRate";
    }
}
