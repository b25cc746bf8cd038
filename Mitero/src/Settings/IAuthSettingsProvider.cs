using ShareFile.Api.Client.Security.Authentication.OAuth2;
using Mitero.Enums;

namespace Mitero.Settings
{
    /// <summary>
    /// Token and account details. The Preconfigured values come from installation; the
    /// LastAuthenticated values come from the last successful login.
    /// </summary>
    public interface IAuthSettingsProvider
    {
        OAuthToken Token { get; set; }

        /// <summary>
        /// Stores the token of an OAuth response as the current token.
        /// </summary>
        void SetOAuthToken(OAuthResponseBase response);

        /// <summary>
        /// The API address of the signed-in account: https://{subdomain}.{api control plane}/
        /// </summary>
        string FullyQualifiedBaseUrl { get; }

        /// <summary>
        /// The workspace app user the token was obtained for, if any.
        /// </summary>
        Auth.WorkspaceSSO.WorkspaceUser WorkspaceUser { get; set; }
        OAuthTokenSource OAuthTokenSource { get; set; }
        string NetworkCredentials { get; set; }
        void Save();

        string PreconfiguredSubdomain { get; }

        string PreconfiguredAppControlPlane { get; }

        string PreconfiguredApiControlPlane { get; }

        string PreconfiguredSamlProvider { get; }
        string LastAuthenticatedSubdomain { get; }

        /// <summary>
        /// The App CP associated with the account last used to log in successfully.
        /// </summary>
        string LastAuthenticatedAppControlPlane { get; }

        /// <summary>
        /// The API CP associated with the account last used to log in successfully.
        /// </summary>
        string LastAuthenticatedApiControlPlane { get; }

        /// <summary>
        /// Check these before using Token.
        /// </summary>
        bool IsTokenEmpty { get; }

        bool IsTokenExpired { get; }

    }
}
