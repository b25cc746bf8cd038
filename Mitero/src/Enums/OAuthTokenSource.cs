/*
 * Token origin with pinned values; Unknown is 0, the default value.
 */
namespace Mitero.Enums
{
    public enum OAuthTokenSource
    {
        Unknown = 0,
        VdaSso = 1,
        SamlIntegrated = 2,
        WebPop = 3,
        WorkspaceSso = 4,
    }
}
