/*
 * Configuration provider that ignores the feature name and the user context and always returns the
 * caller's default value.
 */
namespace Obrotro.ContentCollaboration.Libraries.FluentFlags.DefaultProviders
{
    public class AlwaysDefaultConfigurationProvider : FeatureConfigurationProvider
    {
        public override int GetInt(string featureName, int defaultValue, UserContext context) =>
            defaultValue;

        public override float GetFloat(string featureName, float defaultValue, UserContext context) =>
            defaultValue;

        /// <summary>
        /// With no default passed, GetVariant returns null and IsEnabled returns false.
        /// </summary>
        public override string GetVariant(string featureName, UserContext context, string defaultValue = null) =>
            defaultValue;

        public override bool IsEnabled(string featureName, UserContext context, bool defaultValue = false) =>
            defaultValue;
    }
}
