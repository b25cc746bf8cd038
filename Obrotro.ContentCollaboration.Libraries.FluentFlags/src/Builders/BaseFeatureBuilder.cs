/*
 * Holds what every feature builder shares: a feature name that must not be blank, an optional
 * OnExecution callback, and a configuration provider that SetProvider accepts at most once.
 */
using System;

namespace Obrotro.ContentCollaboration.Libraries.FluentFlags.Builders
{
    public abstract class BaseFeatureBuilder
    {
        protected BaseFeatureBuilder(string featureName)
        {
            // Empty and whitespace-only names also raise ArgumentNullException, not
            // ArgumentException.
            if (String.IsNullOrWhiteSpace(featureName))
            {
                throw new ArgumentNullException(nameof(featureName));
            }

            FeatureName = featureName;
        }

        public void SetProvider(FeatureConfigurationProvider configurationProvider)
        {
            if (configurationProvider == null) 
            { 
                throw new ArgumentNullException(nameof(configurationProvider)); 
            }

            // A provider that is already present makes a second call throw, including one a
            // derived constructor copied in.
            if(ConfigurationProvider != null) 
            { 
                throw new ArgumentException("Cannot define provider twice.", nameof(configurationProvider)); 
            }

            ConfigurationProvider = configurationProvider;
        }

        public string FeatureName { get; protected set; }

        public FeatureConfigurationProvider ConfigurationProvider { get; protected set; }

        public Action<FlagExecutionContext> OnExecution { get; protected set; }
    }
}
