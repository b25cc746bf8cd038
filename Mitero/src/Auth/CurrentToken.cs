/*
 * Reads and replaces the OAuth token held as the Bearer credential of a ShareFile client for the
 * client's BaseUri. ShareFileDataClient creates one over itself and shares it with
 * OAuthTokenRefresher, which reads the token to decide on a refresh and then writes back the
 * refreshed one.
 */
using System.Net;
using ShareFile.Api.Client;
using ShareFile.Api.Client.Credentials;
using ShareFile.Api.Client.Security.Authentication.OAuth2;

namespace Mitero.Auth
{
    public class CurrentToken
    {
        const string AuthenticationType = "Bearer";

        readonly IShareFileClient shareFileClient;

        public CurrentToken(IShareFileClient shareFileClient)
        {
            this.shareFileClient = shareFileClient;
        }

        /// <summary>
        /// Returns false, leaving token null, in three cases: the client has no BaseUri, it holds
        /// no Bearer credential for that URI, or that credential is not an OAuth2Credential with a
        /// token.
        /// </summary>
        public bool TryGet(out OAuthToken token)
        {
            token = null;

            if (shareFileClient.BaseUri == null)
            {
                return false;
            }

            NetworkCredential retrievedCredential = shareFileClient.GetCredential(shareFileClient.BaseUri, AuthenticationType);

            if (retrievedCredential == null)
            {
                return false;
            }

            // credential may not be truly OAuth2, so just in case.
            if (retrievedCredential is OAuth2Credential credential && credential.OAuthToken != null)
            {
                token = credential.OAuthToken;
                return true;
            }

            return false;
        }

        public void Set(OAuthToken newToken)
        {
            shareFileClient.AddOAuthCredentials(newToken);
        }
    }
}
