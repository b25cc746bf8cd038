/*
 * Adapts a LaunchDarkly client SDK instance to the FluentFlags provider and metric-emitter
 * contracts. Each flag lookup hands the feature name and default to the matching typed variation
 * call on the wrapped client, so the context parameter plays no part in evaluation. Metrics become
 * tracked events on the same client.
 */
using Obrotro.ContentCollaboration.Libraries.FluentFlags.MetricEmitter;
using LaunchDarkly.Sdk;
using LaunchDarkly.Sdk.Client.Interfaces;
using System;

namespace Obrotro.ContentCollaboration.Libraries.FluentFlags.LaunchDarkly.Client
{
    /// <summary>
    /// Launch darkly implementation of <see cref="FeatureConfigurationProvider"/>
    /// Supports <see cref="IConfigurationProviderMetricEmitter"/>
    /// </summary>
    public class LaunchDarklyProvider : FeatureConfigurationProvider, IConfigurationProviderMetricEmitter
    {
        /// <summary>
        /// Shared by every lookup and metric call; set once and never replaced.
        /// </summary>
        private readonly ILdClient _ldClient;

        /// <summary>
        /// Launch darkly constructor
        /// </summary>
        /// <param name="ldClient">LaunchDarkly client from NuGet package : LaunchDarkly.ClientSdk</param>
        public LaunchDarklyProvider(ILdClient ldClient)
        {
            // Rejecting null here lets every other method call the client without a check.
            _ldClient = ldClient ?? throw new ArgumentNullException(nameof(ldClient));
        }

        /// <inheritdoc/>
        public override string GetVariant(string featureName, UserContext context, string defaultValue = null)
        {
            // The caller's default, including null, is passed through as the client's fallback
            // value.
            return _ldClient.StringVariation(featureName, defaultValue);
        }

        /// <inheritdoc/>
        public override bool IsEnabled(string featureName, UserContext context, bool defaultValue = false)
        {
            return _ldClient.BoolVariation(featureName, defaultValue);
        }

        /// <inheritdoc/>
        public override int GetInt(string featureName, int defaultValue, UserContext context)
        {
            return _ldClient.IntVariation(featureName, defaultValue);
        }

        /// <inheritdoc/>
        public override float GetFloat(string featureName, float defaultValue, UserContext context)
        {
            return _ldClient.FloatVariation(featureName, defaultValue);
        }

        /// <inheritdoc/>
        public override void EmitMetric<T>(string metricName, UserContext context, T metricInfo)
        {
            // Only FlagNumeric and FlagString payloads produce an event; a metricInfo of any other
            // type sends nothing and raises no error.
            if (metricInfo is FlagNumeric flagNum)
                _ldClient.Track(metricName, LdValue.Of(flagNum.Value));
            else if (metricInfo is FlagString flagStr)
                _ldClient.Track(metricName, LdValue.Of(flagStr.Value));
        }
    }
}
