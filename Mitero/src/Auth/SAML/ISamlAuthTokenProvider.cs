/*
 * No-argument async OAuthToken source, declared apart from IOAuthTokenProvider.
 */
using System.Threading.Tasks;
using ShareFile.Api.Client.Security.Authentication.OAuth2;

namespace Mitero.Auth.SAML
{
    public interface ISamlAuthTokenProvider
    {
        Task<OAuthToken> GetOAuthToken();
    }
}
