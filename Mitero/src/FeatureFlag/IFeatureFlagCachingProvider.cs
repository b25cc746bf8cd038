/*
 * Declares a single operation for clearing cached feature-flag values.
 */
namespace Mitero.FeatureFlag
{
    public interface IFeatureFlagCachingProvider
    {
        void ClearCache();
    }
}
