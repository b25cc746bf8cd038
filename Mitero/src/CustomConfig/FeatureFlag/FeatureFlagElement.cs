namespace Mitero.CustomConfig.FeatureFlag
{
    using System.Configuration;

    /// <summary>
    /// One feature entry of the featureFlags section in the add-in's configuration file.
    /// </summary>
    public class FeatureFlagElement : ConfigurationElement
    {
        [ConfigurationProperty("feature", IsKey = true, IsRequired = true)]
        public string Feature
        {
            get { return (string)this["feature"]; }
            set { this["feature"] = value; }
        }
    }
}
