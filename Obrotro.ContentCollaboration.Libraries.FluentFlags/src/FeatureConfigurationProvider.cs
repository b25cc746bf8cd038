using Obrotro.ContentCollaboration.Libraries.FluentFlags.MetricEmitter;

namespace Obrotro.ContentCollaboration.Libraries.FluentFlags
{
    /// <summary>
    /// Implement this interface to be able to respond to feature flag queries.
    /// </summary>
    /// <remarks>
    /// The fluent flags library will call one of the VariantXXXXX() methods as defined
    /// by the application - based on the feature being queried.  If <see cref="featureName"/>
    /// is unknown, the implementation should pass back the default value.
    ///  
    /// Obviously, details are defined by each implementation and each application.
    /// 
    /// There are a few providers that are "direct providers" (such as <see cref="AlwaysOffConfigurationProvider"/>,
    /// <see cref="AlwaysOnConfigurationProvider"/>, and <see cref="AlternatingFlagProvider"/>) that 
    /// provide different capabilities. Note that the <see cref="AlwaysOffConfigurationProvider"/> and
    /// the <see cref="AlwaysOnConfigurationProvider"/> basically be able to resolve anything since it is a 
    /// static off or on and are meant for development or break-glass/emergency disable or force-on overrides.
    /// 
    /// The <see cref="AlternatingFlagProvider"/> though is meant for testing and testing only. It is meant to flip
    /// every time it is queried and extend and use inside an application.
    /// </remarks>
    public abstract class FeatureConfigurationProvider: IConfigurationProviderMetricEmitter
    {
        /// <summary>
        /// Parameter order differs: IsEnabled and GetVariant take context before an optional
        /// default, while GetInt and GetFloat take a required default before context.
        /// </summary>
        public abstract bool IsEnabled(string featureName, UserContext context, bool defaultValue = false);
        public abstract string GetVariant(string featureName, UserContext context, string defaultValue = null);
        public abstract int GetInt(string featureName, int defaultValue, UserContext context);

        public abstract float GetFloat(string featureName, float defaultValue, UserContext context);

        /// <summary>
        /// The base does nothing, so providers that do not override it emit no metrics.
        /// </summary>
        public virtual void EmitMetric<T>(string metricName, UserContext context, T metricInfo)
            where T : IMetricType
        {
            // do nothing
        }
    }
}
