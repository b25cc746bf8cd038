/*
 * Immutable description of one ShareFile environment's API and app control planes, together with
 * the OAuth client id and secret that go with them. OAuthServiceFactory passes ClientId and
 * ClientSecret to the OAuthService it builds.
 */
using System.Diagnostics;

namespace Mitero.Auth
{
    /// <summary>
    /// The app / api control plane pair, by production Environment
    /// </summary>
    [DebuggerDisplay("Environment = {Environment}, ApiCP = {ApiCP}, AppCP = {AppCP}")]
    public class ShareFileControlPlane
    {
        public ShareFileEnvironment Environment { get; }
        public string ApiCP { get; }
        public string AppCP { get; }
        public string ClientId { get; }
        public string ClientSecret { get; }

        /// <summary>
        /// Set only through the constructor. It is false unless isDefault is passed.
        /// </summary>
        public bool IsDefault { get; }

        public ShareFileControlPlane(ShareFileEnvironment environment, string apiCp, string appCp, string clientId, string clientSecret, bool isDefault = false)
        {
            Environment = environment;
            ApiCP = apiCp;
            AppCP = appCp;
            ClientId = clientId;
            ClientSecret = clientSecret;
            IsDefault = isDefault;
        }
    }
}
