using System;
using System.Collections.Generic;
using System.Linq;

namespace Obrotro.ContentCollaboration.Libraries.FluentFlags
{
    /// <summary>
    /// An in-memory alternating on/off provider for feature flags.
    /// </summary>
    /// <remarks>
    /// Useful for testing with feature flags and you are still evolving tests to 
    /// always pass regardless of behavior - this force's a repeated "alternation" pattern
    /// that can help with this testing.
    /// </remarks>
    public class AlternatingFlagProvider : FeatureConfigurationProvider
    {
        /// <summary>
        /// A single toggle is shared by IsEnabled, GetInt and GetFloat, so a call to one moves the
        /// sequence for the others and for every feature name.
        /// </summary>
        private bool _current;

        private readonly List<string> _variants;
        private int _nextVariantIndex;

        /// <summary>
        /// The default cycle gives the variant strings "true", then "false", then repeats.
        /// </summary>
        public AlternatingFlagProvider() : this(new List<string> { "true", "false" })
        {
        }

        public AlternatingFlagProvider(IEnumerable<string> variants)
        {
            var variantList = variants?.ToList();
            // The list is copied, so later changes to the caller's sequence do not affect the
            // cycle.
            _variants = variantList ?? throw new ArgumentNullException(nameof(variants));
            _nextVariantIndex = 0;
        }

        public override string GetVariant(string featureName, UserContext context, string defaultValue = null)
        {
            // The index wraps before reading. An empty list makes the index access throw
            // ArgumentOutOfRangeException.
            if (_nextVariantIndex >= _variants.Count)
            {
                _nextVariantIndex = 0;
            }

            var next = _variants[_nextVariantIndex];
            _nextVariantIndex++;

            return next;
        }

        public override int GetInt(string featureName, int defaultValue, UserContext context)
        {
            _current = !_current;
            // The toggle becomes 1 or 0; starting from false, the first call returns 1.
            return Convert.ToInt32(_current);
 
        }

        public override float GetFloat(string featureName, float defaultValue, UserContext context)
        {
            _current = !_current;
            return (float)Convert.ToDouble(_current);
        }

        public override bool IsEnabled(string featureName, UserContext context, bool defaultValue = false)
        {
            // Starting from false, calls return true, false, true and so on; featureName, context
            // and default are ignored.
            return _current = !_current;
        }
    }
}
