/*
 * Answers every on/off query as off: IsEnabled returns false whatever feature name or user context
 * is passed, and the class keeps no state between calls.
 */
using System;

namespace Obrotro.ContentCollaboration.Libraries.FluentFlags
{
    /// <summary>
    /// A static always off <see cref="FeatureConfigurationProvider"/>
    /// </summary>
    public class AlwaysOffConfigurationProvider: FeatureConfigurationProvider
    {
        public override int GetInt(string featureName, int defaultValue, UserContext context)
        {
            throw new NotImplementedException();
        }

        public override float GetFloat(string featureName, float defaultValue, UserContext context)
        {
            throw new NotImplementedException();
        }

        public override string GetVariant(string featureName, UserContext context, string defaultValue = null)
        {
            throw new NotImplementedException();
        }

        public override bool IsEnabled(string featureName, UserContext context, bool defaultValue = false)
        {
            // The defaultValue argument is ignored, so a caller whose default is true still gets
            // false here.
            return false;
        }
    }
}
