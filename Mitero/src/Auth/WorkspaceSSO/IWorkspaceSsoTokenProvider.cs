/*
 * Contract for getting an OAuth token or DS auth context from the workspace app, and for checking
 * its signed-in user against a saved one.
 */
using System.Threading.Tasks;

using ShareFile.Api.Client.Models;
using ShareFile.Api.Client.Security.Authentication.OAuth2;

namespace Mitero.Auth.WorkspaceSSO
{
    public interface IWorkspaceSsoTokenProvider
    {
        Task<OAuthToken> GetOAuthTokenAsync();

        Task<DsAuthContext> GetDsAuthContextAsync();

        Task<bool> VerifyCurrentUserMatchesWorkspaceAsync(WorkspaceUser workspaceUser);
    }
}
