/*
 * Async save and load of an OAuthToken; LoadAsync returns one token and SaveAsync returns nothing.
 */
using System.Threading.Tasks;
using ShareFile.Api.Client.Security.Authentication.OAuth2;

namespace Mitero.Auth.VdaSSO
{
    public interface IVdaSsoTokenStorageProvider
    {
        Task SaveAsync(OAuthToken token);
        Task<OAuthToken> LoadAsync();
    }
}
