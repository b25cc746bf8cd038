/*
 * Constant string keys, each naming one of two configuration providers.
 */
namespace Mitero.Configuration
{
    public static class ServiceKeys
    {
        public const string LaunchDarklyProviderKey = "launchDarkly";
        public const string LocalConfigProviderKey = "localConfig";
    }
}
