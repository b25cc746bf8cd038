// Stands in for the cloud API client (ShareFile.Api.Client): the process-wide single sign-on mode.
namespace ShareFile.Api.Client
{
    public enum SsoMode
    {
        Inactive,
        Active,
    }

    /// <summary>Whether Windows single sign-on (Negotiate) has worked in this process.</summary>
    public static class AuthService
    {
        static volatile SsoMode ssoMode;

        public static SsoMode SsoMode => ssoMode;

        public static void SetSsoMode(SsoMode mode) => ssoMode = mode;
    }
}
