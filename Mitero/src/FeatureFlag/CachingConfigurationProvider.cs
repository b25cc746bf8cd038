/*
 * Wraps another feature provider and stores its answers in one dictionary keyed by feature name,
 * which all four value getters share. Metrics go straight to the wrapped provider.
 * LaunchDarklyContextUpdater calls ClearCache after identifying a new user, so the next reads ask
 * the wrapped provider again.
 */
using System.Collections.Concurrent;
using Obrotro.ContentCollaboration.Libraries.FluentFlags;

namespace Mitero.FeatureFlag
{
    /// <summary>
    /// Keeps the first answer of the wrapped provider for each feature name until
    /// <see cref="ClearCache"/>, so a flag read on every event asks the feature service once per
    /// signed-in user.
    /// </summary>
    public class CachingConfigurationProvider : FeatureConfigurationProvider, IFeatureFlagCachingProvider
    {
        private readonly FeatureConfigurationProvider provider;
        /// <summary>
        /// The key is only the name, so the context and default of the first read decide the stored
        /// answer. Read each name through one getter only, because the stored object is cast to
        /// that getter's type.
        /// </summary>
        private readonly ConcurrentDictionary<string, object> cache = new ConcurrentDictionary<string, object>();

        public CachingConfigurationProvider(FeatureConfigurationProvider provider)
        {
            this.provider = provider;
        }

        public void ClearCache() => cache.Clear();

        /// <summary>
        /// Under concurrent first reads GetOrAdd may call the wrapped provider more than once, but
        /// only one answer is kept.
        /// </summary>
        public override bool IsEnabled(string featureName, UserContext context, bool defaultValue = false) =>
            (bool)cache.GetOrAdd(featureName, name => provider.IsEnabled(name, context, defaultValue));

        public override string GetVariant(string featureName, UserContext context, string defaultValue = null) =>
            (string)cache.GetOrAdd(featureName, name => provider.GetVariant(name, context, defaultValue));

        public override int GetInt(string featureName, int defaultValue, UserContext context) =>
            (int)cache.GetOrAdd(featureName, name => provider.GetInt(name, defaultValue, context));

        public override float GetFloat(string featureName, float defaultValue, UserContext context) =>
            (float)cache.GetOrAdd(featureName, name => provider.GetFloat(name, defaultValue, context));

        /// <summary>
        /// Metrics are never cached; each call goes through.
        /// </summary>
        public override void EmitMetric<T>(string metricName, UserContext context, T metricInfo) =>
            provider.EmitMetric(metricName, context, metricInfo);
    }
}
