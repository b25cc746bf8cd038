namespace Mitero.FeatureFlag
{
    /// <summary>
    /// Used to determine the status of a variation split test Feature flag
    /// </summary>
    public interface ILocalConfig
    {
        /// <summary>
        /// Tells whether a boolean, numeric or variant value exists for the feature name, so a
        /// caller can fall back when it is absent.
        /// </summary>
        bool IsFlagDefined(string featureName);
        bool IsNumericDefined(string featureName);
        bool IsVariantDefined(string featureName);
    }
}
