/*
 * Asynchronously supplies an OAuthToken; callers pass no arguments.
 */
using System.Threading.Tasks;
using ShareFile.Api.Client.Security.Authentication.OAuth2;

namespace Mitero.Auth
{
    public interface IOAuthTokenProvider
    {
        Task<OAuthToken> GetOAuthToken();
    }
}
