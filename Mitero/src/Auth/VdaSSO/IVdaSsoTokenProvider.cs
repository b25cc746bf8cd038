/*
 * Async OAuthToken source whose tryLoadFromFile flag is true when the caller omits it.
 */
using System.Threading.Tasks;
using ShareFile.Api.Client.Security.Authentication.OAuth2;

namespace Mitero.Auth.VdaSSO
{
    public interface IVdaSsoTokenProvider
    {
        Task<OAuthToken> GetOAuthToken(bool tryLoadFromFile = true);
    }
}
