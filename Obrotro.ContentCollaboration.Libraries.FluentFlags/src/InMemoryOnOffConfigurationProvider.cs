using System;
using System.Collections.Generic;
using System.Collections.Immutable;

namespace Obrotro.ContentCollaboration.Libraries.FluentFlags
{
    /// <summary>
    /// A basic in-memory feature configuration provider that provides just basic on and off semantics.
    /// </summary>
    public class InMemoryOnOffConfigurationProvider : FeatureConfigurationProvider
    {
        private readonly ImmutableDictionary<string, bool> _features;

        /// <summary>
        /// Create in-memory instance.
        /// </summary>
        /// <param name="features">collection feature/state to use.</param>
        public InMemoryOnOffConfigurationProvider(IDictionary<string, bool> features)
        {
            // Keys are matched ignoring case, so "Beta" and "beta" name the same feature; input
            // that differs only by case makes ToImmutableDictionary throw on the duplicate key.
            _features = features?.ToImmutableDictionary(kvp => kvp.Key, kvp => kvp.Value, StringComparer.OrdinalIgnoreCase)
                ?? throw new ArgumentNullException(nameof(features));
        }


        public override bool IsEnabled(string featureName, UserContext context, bool defaultValue = false)
        {
            // An unknown name returns defaultValue, and a null name throws from the dictionary lookup.
            return _features.TryGetValue(featureName, out bool state) ? state : defaultValue;
        }

        public override string GetVariant(string featureName, UserContext context, string defaultValue = null)
        {
            // Note: For this "off/on" model - there is no notion of variants.
            // This method will always throw an exception.
            throw new NotImplementedException();
        }

        public override int GetInt(string featureName, int defaultValue, UserContext context)
        {
            // Note: For this "off/on" model - there is no notion of numerics.
            // This method will always throw an exception.
            throw new NotImplementedException();
        }

        public override float GetFloat(string featureName, float defaultValue, UserContext context)
        {
            // Note: For this "off/on" model - there is no notion of floatigns.
            // This method will always throw an exception.
            throw new NotImplementedException();
        }
    }
}
