/*
 * Declares the forms-authentication outcome states, and an action that exchanges an OAuth
 * authorization code for a response, given host and token URIs.
 */
using ShareFile.Api.Client.Security.Authentication.OAuth2;
using System;
using System.Threading.Tasks;

namespace Mitero.Wpf.Actions
{
    public enum FormsAuthStatus
    {
        Incomplete,
        Success,
        OAuthError,
        TokenExchangeFailed
    }

    public interface IPersonalCloudActions
    {
        Task<ActionResult<FormsAuthenticationResponse>> ExchangeAuthorizationCodeAsync(Uri hostUri, Uri tokenUri, IOAuthResponse response);
    }
}
