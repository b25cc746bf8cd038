/*
 * No-argument async OAuthToken source, distinct from the SAML and VDA SSO providers.
 */
using System.Threading.Tasks;
using ShareFile.Api.Client.Security.Authentication.OAuth2;

namespace Mitero.Auth.WebPop
{
    public interface IWebPopAuthTokenProvider
    {
        Task<OAuthToken> GetOAuthToken();
    }
}
